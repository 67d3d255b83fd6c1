/*
 * Declares the program's shared enums with fixed numeric values: result codes, routing schemes,
 * receiver audio and display outputs, RS232 destinations, USB device rules, states, classes and
 * types, unit component flags, thumbnail kinds and user actions. No methods or state are declared.
 * ResultValue encodes success by sign, so zero or below means success. Several enums keep zero for
 * an unset or unknown state, so a default value can be told apart from a chosen one. Many enums
 * give several names to one value. The enums marked Flags hold bits that can be combined with OR.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Web;

namespace Solnerel.Types
{
    /// <summary>
    /// Negative values are success variants, zero is plain success and positive values are
    /// failures, so "value &lt;= 0" tests for any kind of success.
    /// </summary>
    public enum ResultValue
    {
        /// <summary>
        /// The success variants run from -5 up to -1, so each one passes the "value &lt;= 0" test
        /// while still telling the caller which kind of success happened; SuccessWasSuperseded (-5)
        /// is the lowest value in the enum.
        /// </summary>
        SuccessWasSuperseded = -5,
        SuccessAudioInputIncompatible = -4,
        SuccessNetworkShareUnavailable = -3,
        SuccessNoInput = -2,
        SuccessNoChange = -1,
        Success = 0,
        /// <summary>
        /// The small failures run without gaps from AggregatedFailure (1) to
        /// UnitSpecificationFailed (17), so every value from 1 to 17 has exactly one name here.
        /// </summary>
        AggregatedFailure = 1,
        InvalidParameters = 2,
        NullParameter = 3,
        LookupFailed = 4,
        InternalNullData = 5,
        SerializationError = 6,
        LowLevelFailed = 7,
        OperationFailed = 8,
        OperationInvalid = 9,
        NoInputSignal = 10,
        FormatNotSupported = 11,
        InternalDataIncorrect = 12,
        ResourceUnavailable = 13,
        OperationCanceled = 14,
        SettingsNotSupported = 15,
        AlreadyInUse = 16,
        UnitSpecificationFailed = 17,
        /// <summary>
        /// Failures fall in separate numeric ranges: small values from 1, web and authentication
        /// from 4000, remoting and connection from 5000.
        /// </summary>
        AuthenticationFailed = 4000,
        WebProtocolError = 4001,
        WebServiceCallFailed = 4002,
        WebServiceCallTimedOut = 4003,
        AuthenticationPermissionDenied = 4004,
        /// <summary>
        /// The remoting and connection failures run without gaps from 5000 to 5015, and the
        /// implicitly numbered names below carry on counting from the last of these.
        /// </summary>
        RemotingInitFailed = 5000,
        RemotingFailed = 5001,
        SV2CredentialsNotFound = 5002,
        WebResponseEmpty = 5003,
        RS232ConfigFileOpenParseError = 5004,
        RS232ConfigFileInvalid = 5005,
        RS232NetworkSetupFailed = 5006,
        RS232SerialPortOpenFailure = 5007,
        RS232SerialPortConfigureFailure = 5008,
        PipelineRuleViolationFailure = 5009,
        ConnectionNotAllowed = 5010,
        ConnectionRefused = 5011,
        HdcpConnectionRefused = 5012,
        ConnectionMethodObsolete = 5013,
        ConnectionRefusedNetworkBandwidthTest = 5014,
        OperationFailedRetryRequested = 5015,
        
        // The names the programs use: each failure has its own value, after the ones above.
        ACTION_FAILED, ANOTHER_PREVIOUS_ERROR, AUTHENTICATION_FAILED, AUTHENTICATION_PERMISSION_DENIED,
        /// <summary>
        /// Counting on from 5015, ACTION_FAILED is 5016 and AUTHENTICATION_PERMISSION_DENIED is
        /// 5019, so AbortedByUser on this line is 5020; AUTHENTICATION_FAILED (5018) therefore does
        /// not equal AuthenticationFailed (4000), and inserting or reordering a name in this list
        /// changes the number of every name after it.
        /// </summary>
        AbortedByUser, AccessDenied, ArgumentError, AuthorizationFailed,
        ChangePasswordRequestContainsNullValue, ConnectionAlgorithmInvalidForConnection,
        DEVICE_REBOOT_PENDING, DisconnectionRequestWhileNothingIsConnected, DriverOperationFailed, ERROR,
        ERROR_BAD_ARGUMENT, ERROR_INTERNAL, ERROR_NOT_FOUND, ERR_ARGUMENT_ERROR, ERR_InputValue,
        ERR_InvalidOption, ERR_NotFound, ERR_NotSupported, ERR_ResourceAccess, Error, ExtioBadArgument,
        FAILED_AMD79C875, Failed, Failed_InternalError, Failed_InvalidArgument, Failure, FailureDevice,
        FailureDomain, FeatureUnavailable, FrameRateDecimationTypeNotSupported, FunctionError,
        FunctionNotSupported, GenericError, GenericErrorMessage, GenericFail, GenericFatalError,
        GenericInternalError, Generic_Failure, HOKEY_INCOHERENT, INCORRECT_SET_CONFIG, INVALID_ARGUMENT,
        INVALID_USER, INVALID_VALUE, InternalError, InvalidArgument, InvalidArguments, InvalidMessage,
        InvalidOperation, InvalidParameter, InvalidRequest, ItemDoesNotExist, Lost, MissingFile,
        MissingMacAddress, MouseRegionTransmitterNotRegistered, NG, NOTSUPPORTED, NOT_ALLOWED, NOT_FOUND,
        NoData, NotAvailable, NotFound, NotInTheWhiteList, NotRunning, NotSupported, NotSupportedOnDevice,
        NullArgument, NullValue, OperationIncomplete, ParameterError, ParameterIsNull, ParameterOutOfRange,
        ParameterStateNotValid, RS232BaudRateNotSupported, RS232ConfigFileNotFound,
        RS232DestinationUnreachable, RS232InvalidHostAddress, RS232UnknownTcpMode, RX_SETTINGS_INCOMPLETE,
        RebootPending, RejectedGuest, RemoteOperationInvalidParameter, RemoteOperationTimeOutExpired,
        ResponseContainsErrors, ResponseValueIsNull, RxRefused, SOLNEREL_RES_GENERICERROR,
        SOLNEREL_RES_PARAMNOTINRANGE, ServerIOError, ServiceError, StatusFileNotFound, StatusRequestFailed,
        TransmitterNotReady, TransportError, UNKNOWN, UnAuthorized, UnableToProcess, Undefined,
        UnitNotInWhiteList, UserAccessDenied, UserCancelled, UserCredentialsNotValid, UserPermissionDenied,
        UuidAddressLookUpFailed, VALIDATION_FAIL, WEB_SERVICE_CALL_FAILED, WebCallException, WrongInput,
        WrongInputParameter,
        
        // Names of success: they equal Success (or SuccessNoChange where nothing was changed).
        OK = Success, Ok = Success, SUCCESS = Success, Successful = Success, NoError = Success,
        R_OK = Success, ACTION_SUCCESSFUL = Success, NotModified = SuccessNoChange,
        StatusOnly = SuccessNoChange, StateAlreadyApplied = SuccessNoChange,
        Successful_NoOperationPerformed = SuccessNoChange,
    }

    public enum RoutingScheme
    {
        /// <summary>
        /// Unknown is -1, so default(RoutingScheme) is Unicast, not Unknown.
        /// </summary>
        Unknown = -1,
        Unicast = 0,
        Multicast = 1,
        Pigeon = 2,
    }
    
    /// <summary>
    /// Here zero means "not yet set", so Headphone is 1, while RxAnalogAudioOutputType starts
    /// Headphone at 0; converting between the two needs an offset of one.
    /// </summary>
    public enum RxAnalogAudioOutputId {
        Uninitialized = 0,
        /// <summary>
        /// Headphone and FrontLeftRight are both 1, while Lineout, LineOut and RearLeftRight are
        /// all 2; for example RxAnalogAudioOutputType.Lineout (1) plus one gives this enum's
        /// Lineout (2).
        /// </summary>
        Headphone = 1,
        Lineout = 2,
        LineOut = Lineout,
        FrontLeftRight = Headphone,
        RearLeftRight = Lineout,
    }
    public enum RxAnalogAudioOutputType {
        Headphone = 0,
        Lineout = 1,
    }
    public enum RxBackChannelAudioDestination {
        /// <summary>
        /// None (0) is the default; First to Fourth and Region only rename values 1 to 5, and
        /// Hdmi_Cec (6) has no second name.
        /// </summary>
        None = 0,
        TxOnMonitor1 = 1,
        TxOnMonitor2 = 2,
        TxOnMonitor3 = 3,
        TxOnMonitor4 = 4,
        RegionSelection = 5,
        Hdmi_Cec = 6,
        First = TxOnMonitor1,
        Second = TxOnMonitor2,
        Third = TxOnMonitor3,
        Fourth = TxOnMonitor4,
        Region = RegionSelection,
    }
    public enum RxBackChannelAudioSource {
        /// <summary>
        /// Six aliases share values: None and Off equal Disabled (0), MicAudio and
        /// BUILTIN_MICROPHONE equal Microphone (1), LineInAudio equals LineIn (2) and AnyAvailable
        /// equals AutoDetect (3); values 4 to 9 have one name each, and the default is Disabled.
        /// </summary>
        Disabled = 0,
        Microphone = 1,
        LineIn = 2,
        AutoDetect = 3,
        MicAndLineInAudio = 4,
        AnalogOnly = 5,
        HDMIOnly = 6,
        AllOnlineTxs = 7,
        AllTxsInDisplayLayout = 8,
        AllTxsInFullscreenActiveLayouts = 9,
        None = Disabled,
        Off = Disabled,
        MicAudio = Microphone,
        BUILTIN_MICROPHONE = Microphone,
        LineInAudio = LineIn,
        AnyAvailable = AutoDetect,
    }
    public enum RxDisplayOutputId {
        Uninitialized = 0,
        /// <summary>
        /// DisplayN has value N + 1 because zero is kept for Uninitialized.
        /// </summary>
        Display0 = 1,
        Display1 = 2,
        Display2 = 3,
        Display3 = 4,
        /// <summary>
        /// ALL (5) and LocalLink (6) come after the four displays and have no aliases, so a range
        /// test over Display0 to Display3 (1 to 4) leaves them out.
        /// </summary>
        ALL = 5,
        LocalLink = 6,
        /// <summary>
        /// These six aliases all equal Uninitialized (0), so default(RxDisplayOutputId) matches
        /// each of them.
        /// </summary>
        Undefined = Uninitialized,
        None = Uninitialized,
        NONE = Uninitialized,
        NoDisplay = Uninitialized,
        RxDisplayOutputId_Null = Uninitialized,
        Default = Uninitialized,
        /// <summary>
        /// Each of these lines names one display by letter, ordinal, output number and role; for
        /// example A, Monitor1 and HDMI_1 all equal Display0 (1), and REPEATER equals Display3 (4).
        /// </summary>
        A = Display0, First = Display0, DispOut1 = Display0, DisplayOutput1 = Display0, Monitor1 = Display0, OUT1 = Display0, Output1 = Display0, HDMI_1 = Display0, PrimaryMain = Display0,
        B = Display1, Second = Display1, DispOut2 = Display1, DisplayOutput2 = Display1, Monitor2 = Display1, OUT2 = Display1, Output2 = Display1, PrimaryAux = Display1,
        C = Display2, Third = Display2, DispOut3 = Display2, DisplayOutput3 = Display2, Monitor3 = Display2, OUT3 = Display2, Output3 = Display2, SecondaryMain = Display2,
        D = Display3, Fourth = Display3, DispOut4 = Display3, DisplayOutput4 = Display3, Monitor4 = Display3, OUT4 = Display3, Output4 = Display3, SecondaryAux = Display3, REPEATER = Display3,
    }
    public enum RxRS232Destination
    {
        None = 0,
        TxOnMonitor1 = 1,
        TxOnMonitor2 = 2,
        TxOnMonitor3 = 3,
        TxOnMonitor4 = 4,
        /// <summary>
        /// Values 1 to 4 match the same-named members of RxBackChannelAudioDestination; value 5
        /// differs in meaning between the two.
        /// </summary>
        DefinedInAggregation = 5,
        RS232_Source = 6,
        /// <summary>
        /// Unknown equals None (0), so an unset destination and an unknown one have the same value;
        /// DisplayOut1 to DisplayOut4 and DestinationRegion only rename values 1 to 5, and
        /// RS232_Source (6) has no second name.
        /// </summary>
        Unknown = None,
        DisplayOut1 = TxOnMonitor1,
        DisplayOut2 = TxOnMonitor2,
        DisplayOut3 = TxOnMonitor3,
        DisplayOut4 = TxOnMonitor4,
        DestinationRegion = DefinedInAggregation,
    }
    public enum RxRegionAudioPlayback {
        NoAudio = 0,
        DigitalAudio = 1,
        AnalogAudio = 2,
        /// <summary>
        /// Foreground equals DigitalAudio (1) and Background equals AnalogAudio (2); NoAudio (0) is
        /// the default.
        /// </summary>
        Foreground = DigitalAudio,
        Background = AnalogAudio,
    }
    public enum RxUnmappedDisplayOutputBehaviour
    {
        /// <summary>
        /// Because zero is Uninitialized, a default value selects neither Deactivate (1) nor
        /// Activate (2).
        /// </summary>
        Uninitialized = 0,
        Deactivate = 1,
        Activate = 2,
    }
    /// <summary>
    /// Under Flags, HasFlag(Ieee802_1xEapTlsAllCertificatesAndKey) is true only when both low bits
    /// are set, so a value of 1 fails that test while 3 or 7 passes it.
    /// </summary>
    [Flags]
    public enum SecurityRelatedFiles
    {
        None = 0,
        Ieee802_1xEapTlsCertificate = 1 << 0,
        Ieee802_1xEapTlsWpaSupplicantBasicConfFile = 1 << 1,
        /// <summary>
        /// Equals Ieee802_1xEapTlsCertificate | Ieee802_1xEapTlsWpaSupplicantBasicConfFile (1 | 2),
        /// so setting it sets both of those bits.
        /// </summary>
        Ieee802_1xEapTlsAllCertificatesAndKey = 3,
        /// <summary>
        /// Bit value 4 (1 &lt;&lt; 2), separate from the three 802.1X values, so it can be combined
        /// with them.
        /// </summary>
        Syslog_TlsCertificate = 4,
    }
    
    public enum SubDeviceType { 
        /// <summary>
        /// Invalid (0) is the default, and Unknown (3) is a separate value from it.
        /// </summary>
        Invalid = 0, 
        Sv2Chip = 1, 
        Fpga = 2, 
        Unknown = 3 
    }
    
    public enum TemporaryOperationalMode {
        /// <summary>
        /// The default is Uninitialized (0), which is neither Normal nor
        /// RunningNetworkBandwidthTest.
        /// </summary>
        Uninitialized = 0,
        Normal = 1,
        RunningNetworkBandwidthTest = 2,
    }
    
    public enum ThumbnailType {
        /// <summary>
        /// Unknown (0) is the default and differs from None (1); GeneratedError and Rgb are other
        /// names for Error (3) and GeneratedFromCapture (2).
        /// </summary>
        Unknown = 0,
        None = 1,
        GeneratedFromCapture = 2,
        Error = 3,
        Privacy = 4,
        NoCable = 5,
        NoSignal = 6,
        WaitForHDCPKey = 7,
        Invalid = 8,
        GeneratedError = Error,
        Rgb = GeneratedFromCapture,
    }
    
    [Flags]
    public enum TxInformationFlags
    {
        /// <summary>
        /// Only bit 0 has a name, so any value other than None or InitializingInput carries bits
        /// with no name.
        /// </summary>
        None = 0b_0000_0000,
        InitializingInput = 0b_0000_0001,
    }
    
    /// <summary>
    /// These are plain values, not flags; Follow (3) is its own rule, not Virtualize combined with
    /// Attach.
    /// </summary>
    public enum USBDeviceAttachRule : uint
    {
        /// <summary>
        /// The underlying type is uint, and AttachToSpecificTx is another name for Attach (2).
        /// </summary>
        Default = 0x00000000,

        Virtualize = 0x00000001,

        Attach = 0x00000002,
        
        Follow = 0x00000003,

        Detach = 0x00000004,
        AttachToSpecificTx = Attach,
    }
    
    [Flags]
    public enum USBDeviceClass : uint
    {
        /// <summary>
        /// Classes combine with OR, so for example Audio | Hid is 0x0A; Out is another name for
        /// Mass_Storage (0x100).
        /// </summary>
        None = 0x00000000,

        Audio = 0x00000002,

        Comm = 0x00000004,

        Hid = 0x00000008,

        /// <summary>
        /// Bits are not in ascending order; Physical (0x20) is listed last, and bit 0x01 and bit
        /// 0x10 have no name.
        /// </summary>
        Still_Image = 0x00000040,

        Printer = 0x00000080,

        Mass_Storage = 0x00000100,

        Physical = 0x00000020,
        Out = Mass_Storage,
    }

    public enum USBDeviceState : uint
    {
        /// <summary>
        /// Disconnected equals Detached (0), USB_STATE_ENABLED equals Attached (1) and
        /// USB_STATE_DISABLED equals Removed (3), which leaves Virtualized (2) as the only state
        /// with one name.
        /// </summary>
        Detached = 0,

        Attached = 1,

        Virtualized = 2,

        Removed = 3,
        Disconnected = Detached,
        USB_STATE_DISABLED = Removed,
        USB_STATE_ENABLED = Attached,
    }
    
    public enum USBDeviceType : uint
    {
        /// <summary>
        /// AudioClass and Unknown equal DeviceType_Other (0), and VideoCapture, Digitizer,
        /// USB_DEVICE_TYPE_DIGITIZER and sig_digits all equal DeviceType_Digitizer (4); Touchscreen
        /// (5) is a separate value, 6 has no name and KVMULCTRL is 7.
        /// </summary>
        DeviceType_Other = 0x00000000,

        DeviceType_Keyboard = 0x00000001,

        DeviceType_Mouse = 0x00000002,

        DeviceType_Composite = 0x00000003,

        DeviceType_Digitizer = 0x00000004,
        Touchscreen = 0x00000005,
        AudioClass = DeviceType_Other,
        KVMULCTRL = 0x00000007,
        Unknown = DeviceType_Other,
        Keyboard = DeviceType_Keyboard,
        Mouse = DeviceType_Mouse,
        KeyboardMouse = DeviceType_Composite,
        Digitizer = DeviceType_Digitizer,
        USB_DEVICE_TYPE_DIGITIZER = DeviceType_Digitizer,
        VideoCapture = DeviceType_Digitizer,
        sig_digits = DeviceType_Digitizer,
    }

    [Flags]
    public enum UnitComponents
    {
        /// <summary>
        /// Zero means no component is known; test features with HasFlag or a bitwise AND, not
        /// equality.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Each component is one bit, from 1 &lt;&lt; 0 up to 1 &lt;&lt; 12; for example a unit
        /// with a power button and RS232 is 1 + 4096 = 4097, and HasFlag(Rs232) on that value is
        /// true.
        /// </summary>
        HasPowerButton = 1 << 0,
        HasLcdDisplay = 1 << 1,
        HasWakeOnLanHardware = 1 << 2,
        HasPhysicalButtons = 1 << 3,
        HasTransmitterHardware = 1 << 4,
        HasReceiverHardware = 1 << 5,
        HasHdcpCapacity = 1 << 6,
        EthAddress = 1 << 7,
        FiberSFP = 1 << 8,
        FrontEnd = 1 << 9,
        IdentifyLed = 1 << 10,
        MainVideo = 1 << 11,
        Rs232 = 1 << 12,
        /// <summary>
        /// These aliases name the same bits as the Has... members, so for example PowerButton and
        /// HasPowerButton give the same result in any test.
        /// </summary>
        PowerButton = HasPowerButton,
        WakeOnLan = HasWakeOnLanHardware,
        Button = HasPhysicalButtons,
        HdcpCapable = HasHdcpCapacity,
        VideoAudioTransmitterComponent = HasTransmitterHardware,
        VideoAudioReceiverComponent = HasReceiverHardware,
    }

    public enum UserAction
    {
        /// <summary>
        /// Stop is zero, so default(UserAction) is Stop.
        /// </summary>
        Stop = 0,
        Start = 1,
    }
}
