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
        SuccessWasSuperseded = -5,
        SuccessAudioInputIncompatible = -4,
        SuccessNetworkShareUnavailable = -3,
        SuccessNoInput = -2,
        SuccessNoChange = -1,
        Success = 0,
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
    }

    public enum RoutingScheme
    {
        /// <summary>
        /// Unknown is -1, so default(RoutingScheme) is Unicast, not Unknown.
        /// </summary>
        Unknown = -1,
        Unicast = 0,
        Multicast = 1,
    }
    
    /// <summary>
    /// Here zero means "not yet set", so Headphone is 1, while RxAnalogAudioOutputType starts
    /// Headphone at 0; converting between the two needs an offset of one.
    /// </summary>
    public enum RxAnalogAudioOutputId {
        Uninitialized = 0,
        Headphone = 1,
        Lineout = 2,
    }
    public enum RxAnalogAudioOutputType {
        Headphone = 0,
        Lineout = 1,
    }
    public enum RxBackChannelAudioDestination {
        None = 0,
        TxOnMonitor1 = 1,
        TxOnMonitor2 = 2,
        TxOnMonitor3 = 3,
        TxOnMonitor4 = 4,
        RegionSelection = 5,
    }
    public enum RxBackChannelAudioSource {
        Disabled = 0,
        Microphone = 1,
        LineIn = 2,
        AutoDetect = 3,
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
    }
    public enum RxRegionAudioPlayback {
        NoAudio = 0,
        DigitalAudio = 1,
        AnalogAudio = 2,
    }
    public enum RxUnmappedDisplayOutputBehaviour
    {
        Uninitialized = 0,
        Deactivate = 1,
        Activate = 2,
    }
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
        Invalid = 0, 
        Sv2Chip = 1, 
        Fpga = 2, 
        Unknown = 3 
    }
    
    public enum TemporaryOperationalMode {
        Uninitialized = 0,
        Normal = 1,
        RunningNetworkBandwidthTest = 2,
    }
    
    public enum ThumbnailType {
        Unknown = 0,
        None = 1,
        GeneratedFromCapture = 2,
        Error = 3,
        Privacy = 4,
        NoCable = 5,
        NoSignal = 6
    }
    
    [Flags]
    public enum TxInformationFlags
    {
        None = 0b_0000_0000,
        InitializingInput = 0b_0000_0001,
    }
    
    /// <summary>
    /// These are plain values, not flags; Follow (3) is its own rule, not Virtualize combined with
    /// Attach.
    /// </summary>
    public enum USBDeviceAttachRule : uint
    {
        Default = 0x00000000,

        Virtualize = 0x00000001,

        Attach = 0x00000002,
        
        Follow = 0x00000003,

        Detach = 0x00000004,
    }
    
    [Flags]
    public enum USBDeviceClass : uint
    {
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
    }

    public enum USBDeviceState : uint
    {
        Detached = 0,

        Attached = 1,

        Virtualized = 2,

        Removed = 3,
    }
    
    public enum USBDeviceType : uint
    {
        DeviceType_Other = 0x00000000,

        DeviceType_Keyboard = 0x00000001,

        DeviceType_Mouse = 0x00000002,

        DeviceType_Composite = 0x00000003,

        DeviceType_Digitizer = 0x00000004,
    }

    [Flags]
    public enum UnitComponents
    {
        /// <summary>
        /// Zero means no component is known; test features with HasFlag or a bitwise AND, not
        /// equality.
        /// </summary>
        Unknown = 0,
        HasPowerButton = 1 << 0,
        HasLcdDisplay = 1 << 1,
        HasWakeOnLanHardware = 1 << 2,
        HasPhysicalButtons = 1 << 3,
        HasTransmitterHardware = 1 << 4,
        HasReceiverHardware = 1 << 5,
        HasHdcpCapacity = 1 << 6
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
