/*
 * Declares update flags, ordered priority enums and small state enums for connections, LEDs,
 * pairing and temperature. ItemUpdateType is a bit set, so several kinds of update travel in one
 * value and are tested with masks. Every priority enum numbers its members from zero without gaps,
 * so a member's value is its place in the order. PropertyChange and PairStatus are also bit sets,
 * and most of the other enums put their zero default first.
 */
using System;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device
{
    [Flags]
    public enum ItemUpdateType
    {
        /// <summary>
        /// Zero means no update; as with any flags enum, HasFlag(None) is true for every value, so
        /// test for it by equality.
        /// </summary>
        None = 0x00000000,

        // Context flags
        SecureLink = 0x00000001,
        Connectivity = 0x00000002,
        Address = 0x00000004,
        UserPrivileges = 0x00000008,
        CommonInformation = 0x00000010,
        DeviceInformation = 0x00000020,
        CommonSettings = 0x00000040,
        DeviceSettings = 0x00000080,
        ConnectionDetails = 0x00000100,

        // Channel flags
        General = 0x00000200,

        Temperature = 0x00000400,
        BasicInfo = 0x00000800,

        /// <summary>
        /// Covers bits 0x010 through 0x400: CommonInformation, DeviceInformation, CommonSettings,
        /// DeviceSettings, ConnectionDetails, General and Temperature. It leaves out SecureLink,
        /// Connectivity, Address, UserPrivileges and BasicInfo, so (flags &amp; ContextMask) != 0
        /// only tests the first group.
        /// </summary>
        ContextMask = 0x000007F0
    }

    public enum UuidAddressInterdependancyPriority
    {
        RemoveAll = 0,
        AddRemove = 1,
        Update = 2,
    }

    public enum SiblingsPriority
    {
        User = 0,
        PowerSavings = 1,
        Signal = 2,
        Save = 3,
    }

    public enum RS232Priority
    {
        StopStart = 0,
        SetSettings = 1,
    }

    public enum PreConnectionPriority
    {
        UpdateCommonInformation = 0,
        UpdateCommonSettings = 1,
        UpdateDeviceSettings = 2,
        VpnStatus = 3,
        TxMonitor = 4,
        AddRemove = 5,
    }

    public enum RxInformationPriority
    {
        Initialization = 0,
        SignalRxInformation = 1,
        NetworkScan = 2,
        ConnectionInfo = 3,
        Settings = 4,
        Usb = 5,
        Aggregations = 6,
        TxMonitor = 7,
        Login = 8,
        ListStoreIttem = 9,
        OsdLanguage = 10,
        KeyboardLayout = 11,
        DetectedTransmitters = 12,
    }

    public enum SettingsPriority
    {
        Initialization = 0,
        SignalCommonSettings = 1,
        SignalDeviceSettings = 2,
        SaveCommonSettings = 3,
        SaveDeviceSettings = 4,
        Reboot = 5,
    }

    /// <summary>
    /// Members run 0 to 15 with no gaps; the blank lines group them but do not change numbering.
    /// </summary>
    public enum UsbXmslControllerActionPriority
    {
        CleanUnusedDigitizerListAfterStart = 0,
        Osd = 1,
        DigitizerTouched = 2,
        UpdateUsbDevice = 3,
        FocusChanged = 4,
        RxSettingsUpdated = 5,
        Registering = 6,

        Exclusion = 7,
        ForceDeviceToOsd = 8,

        EnableUnidentifiedDigitizerDetection = 9,
        EnableDigitizerMatching = 10,
        UpdateLinkedDisplayOutputByDigitizerId = 11,

        EnablePointToPoint = 12,

        ChangeFocus = 13,

        Disconnect = 14,

        Connectivity = 15,
    }

    public enum TxInformationPriority
    {
        Initialization = 0,
        SignalTxInformation = 1,
        EdidInfo = 2,
        StreamInfo = 3,
        ThumbnailChanged = 4,
        ConnectionInfo = 5,
        Settings = 6,
        Network = 7,
        Usb = 8,
    }

    public enum NetworkPriority
    {
        SwitchEthernetInterface = 0,
        VpnStatus = 1,
        NetworkChange = 2,
    }

    public enum NetClientConnectionState
    {
        Uninitialized = 0,
        ConnectionSucceeded = 1,
        ConnectionFailed = 2,
        DisconnectionSucceeded = 3
    }

    /// <summary>
    /// Values run 0 to 5; a new member means renumbering so that FrameSkipped keeps the highest
    /// value.
    /// </summary>
    public enum StatsPriority
    {
        UpdateAndSignal = 0, // Must be the first
        AudioGlitch = 1,
        Common = 2,
        DeviceSpecific = 3,
        Latency = 4,
        FrameSkipped = 5 // Must always be last
    }

    /// <summary>
    /// VerySlowBlink is the zero value, so an unset blink mode reads as VerySlowBlink rather than
    /// Steady.
    /// </summary>
    public enum LedBlinkMode { VerySlowBlink, Steady, SlowBlink, FastBlink }

    public enum LedColor { Off, Green, Red, Amber }

    /// <summary>
    /// None is -1, so Power is 0 and Status is 1; default(LedID) is therefore Power, not None.
    /// </summary>
    public enum LedID { None = -1, Power, Status }

    /// <summary>
    /// Network holds 0 and RxSettings 5; a new member goes between them, with renumbering.
    /// </summary>
    public enum LedPriority
    {
        Network = 0, // Must be first
        CommonInformation = 1,

        RxInformation = 2,
        CommonSettings = 3,
        HostConnectivity = 4,
        RxSettings = 5, // Must be last
    }

    public enum TxUsbPriority
    {
        LocalUsbActivation = 0,
        LocalUsbDeviceChange = 1,
        Interdependency = 2,

        // Non-channel variables below
        RegisterUnregister = 3
    }

    /// <summary>
    /// Internal to this assembly, unlike the other priority enums; members run 0 to 15.
    /// </summary>
    internal enum LowLevelFrontEndPriority
    {
        HardwareMalfunction = 0,
        FailSecureSession = 1,
        FailSecureLink = 2,
        ContentKey = 3,
        MonitorHotPlug = 4,
        VinCableDetect = 5,
        AudioOutCableDetect = 6,
        SourceChanged = 7,
        USB = 8,
        Failure = 9,
        NetClientConnection = 10,

        // Blind spots
        LocalUsbDevice = 11,
        LatencyStats = 12,
        NetServerReady = 13,
        FirstFrameReady = 14,
        NoInterest = 15
    }

    /// <summary>
    /// Each member is its own bit, so EncodingQuality | EncryptStream is 3 and all four together
    /// are 15.
    /// </summary>
    [Flags]
    public enum PropertyChange
    {
        None = 0,

        EncodingQuality = 1 << 0,
        EncryptStream = 1 << 1,
        IsAdvancedDisplayModeEnabled = 1 << 2,
        IsMaxBitRateReduced = 1 << 3
    }

    public enum NetworkProfilerState { Unknown, InProgress, Completed, Fail, Stopped }

    public enum LinkType
    {
        Unspecified,

        Secure,
        Gateway,
        Bridge
    }

    /// <summary>
    /// VideoIsPresent | AudioIsPresent gives 3, and adding IsAPair gives 7.
    /// </summary>
    [Flags]
    public enum PairStatus
    {
        None = 0,
        VideoIsPresent = 1 << 0,
        AudioIsPresent = 1 << 1,
        IsAPair = 1 << 2
    }

    public enum TemperatureState
    {
        UNKNOWN = 0, SAFE = 1, WARNING = 2, CRITICAL = 3
    }
}
