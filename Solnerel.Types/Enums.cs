/*
 * Enumerations that give names to numeric setting values for networking, encoding, encryption,
 * serial ports, logging, monitor layouts, devices and keyboard keys. Many members reuse an earlier
 * member's number, so several names stand for one value. For such values, .NET's ToString may
 * return any of the names, and code that compares or parses values sees them as one.
 */
using System;

namespace Solnerel.Types
{
    public enum IPv4Mode
    {
        Undefined = 0,
        Dhcp = 1,
        DHCP = Dhcp,
        Manual = 2,
        /// <summary>
        /// Static is a second name for Manual (2). In IPv6Mode, Manual and Static are 3, so casting
        /// one mode enum to the other by number does not keep the meaning.
        /// </summary>
        Static = Manual,
        UseFallback = 3,
        Bonding = 4,
    }

    public enum IPv6Mode
    {
        Disabled = 0,
        AutomaticLinkLocalAddress = 1,
        AutomaticNonTemporaryAddress = 2,
        Manual = 3,
        /// <summary>
        /// Equal to Manual, so a switch cannot have both case Manual and case Static, because
        /// duplicate case values do not compile.
        /// </summary>
        Static = Manual,
    }

    /// <summary>
    /// Numbers as the API text on EthernetInterface.IpConfiguration gives them.
    /// </summary>
    [Flags]
    public enum IpConfiguration
    {
        /// <summary>
        /// With Flags set, values combine bitwise. For example, IPv4 | IPv6 is 6, and its ToString
        /// gives "IPv4, IPv6". Unknown (0) is the empty combination.
        /// </summary>
        Unknown = 0,
        Disable = 1,
        IPv4 = 2,
        IPv6 = 4,
    }

    public enum EthernetPort
    {
        None = 0,
        RJ45 = 1,
        SFP = 2,
    }

    public enum EapolVersion
    {
        Unknown = 0,
        Version1 = 1,
        Version2 = 2,
    }

    public enum IGMPv3
    {
        Disabled = 0,
        Enabled = 1,
    }

    public enum EncodingQualityLevel
    {
        /// <summary>
        /// Levels rise from 0 to 4. Mid and Default are other names for MEDIUM (2), and Best is
        /// another name for VeryHigh (4), so ordering comparisons follow quality.
        /// </summary>
        LOWEST = 0,
        LOW = 1,
        MEDIUM = 2,
        Mid = MEDIUM,
        Default = MEDIUM,
        HIGH = 3,
        VeryHigh = 4,
        Best = VeryHigh,
    }

    public enum EncryptionMode
    {
        Unknown = 0,
        /// <summary>
        /// None is 1, not 0, so an unset EncryptionMode is Unknown rather than None.
        /// </summary>
        None = 1,
        NoEncryption = None,
        Usb = 2,
        All = 3,
    }

    public enum RS232BaudRate
    {
        /// <summary>
        /// Apart from Unknown, each value is the rate itself: (int)Baud9600 is 9600. A rate number
        /// can be cast directly, and a rate with no member casts to an unnamed value.
        /// </summary>
        Unknown = 0,
        Baud1200 = 1200,
        Baud2400 = 2400,
        Baud4800 = 4800,
        Baud9600 = 9600,
        Baud19200 = 19200,
        Baud38400 = 38400,
        Baud57600 = 57600,
        Baud115200 = 115200,
        R1200000 = 1200000,
    }

    public enum ImageFileFormat
    {
        None = 0,
        Png = 1,
        Jpeg = 2,
        Bmp = 3,
    }

    /// <summary>
    /// Syslog levels, from the most to the least detailed.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Numbers grow with severity, so a test such as level &gt;= Warn keeps Warn, Error and
        /// Fatal. The LogLevel names are other names for the short ones.
        /// </summary>
        All = 0,
        Trace = 1,
        Debug = 2,
        Info = 3,
        LogLevelInfo = Info,
        Warn = 4,
        LogLevelWarning = Warn,
        Error = 5,
        LogLevelError = Error,
        Fatal = 6,
        LogLevelFatal = Fatal,
    }

    /// <summary>
    /// Bit-like values, as Utilities.Device.Layout has them: Layout2x2 (15) masks the layouts of up to
    /// two outputs, Any (240) those of three or four.
    /// </summary>
    public enum MonitorsLayout
    {
        /// <summary>
        /// The enum has no Flags attribute, so a combination such as L1x1 | L1x2 (3) prints as "3".
        /// Masks work by AND: L2x2 (32) &amp; Any (240) is nonzero, while L1x2 (2) &amp; Any is 0.
        /// </summary>
        Unknown = 0,
        L1x1 = 1,
        L1x2 = 2,
        OneByTwo = L1x2,
        L2x1 = 4,
        L3x1 = 16,
        L2x2 = 32,
        L4x1 = 128,
        OneByFour = L4x1,
        Quad_Monitors_Horizontal = L4x1,
        Layout2x2 = 15,
        Any = 0xF0,
        /// <summary>
        /// 0x100 (256) shares no bit with Layout2x2 (15) or Any (240).
        /// </summary>
        Progressive = 0x100,
    }

    public enum Location
    {
        /// <summary>
        /// Values 0 to 8 run row by row over a three-by-three grid, so row is value / 3 and column
        /// is value % 3. For example, BottomRight (8) gives row 2, column 2.
        /// </summary>
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        Middle = MiddleCenter,
        MiddleRight = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8,
        Top = TopCenter,
        MiddleTop = TopCenter,
        Center = MiddleCenter,
        Right = MiddleRight,
        Bottom = BottomCenter,
        C = BottomLeft,
        D = BottomRight,
    }

    public enum DisplayOutputLayoutType
    {
        /// <summary>
        /// Disabled is another name for Unused (0), which is also the value of an unset field.
        /// </summary>
        Unused = 0,
        Disabled = Unused,
        FullScreen = 1,
        DynamicFullScreen = 2,
        FullScreenDynamic = DynamicFullScreen,
        Dynamic = DynamicFullScreen,
        Static = FullScreen,
        Tiled = 3,
        Tiled2x2 = Tiled,
        Quadview = Tiled,
        FourSubTiles = 4,
        DualDisplay = 5,
        SeamlessMouse = 6,
        AggregatorStream = 7,
        BestFit = 8,
        Custom = 9,
        POINT_TO_POINT = 10,
    }

    public enum FilterSourcesList
    {
        None = 0,
        ConnectableOnly = 1,
        FreeOnly = 2,
    }

    public enum GuestConnectionConstraint
    {
        /// <summary>
        /// Exclusive is another name for NoGuest (1).
        /// </summary>
        None = 0,
        NoGuest = 1,
        Exclusive = NoGuest,
        Muted = 2,
        Locked = 3,
        UsbOnly = 4,
        KickGuest = 5,
        KickMaster = 6,
        GuestLimit = 7,
        GuestAndMasterLimit = 8,
    }

    public enum ConnectableState
    {
        Unknown = 0,
        IsConnectable = 1,
        NotConnectable = 2,
        NoSignal = 3,
        GuestNotAllowed = 4,
        Lost = 5,
    }

    public enum DeviceSecretType
    {
        Uninitialized = 0,
        None = Uninitialized,
        RxSecureNodePassword = 1,
        SavedSession = 2,
    }

    public enum DeviceType
    {
        /// <summary>
        /// ExtioRX equals Receiver (1), and Unspecified equals Undefined (0). Either name compares
        /// equal to its base member.
        /// </summary>
        Undefined = 0,
        Receiver = 1,
        Rx = Receiver,
        Transmitter = 2,
        Tx = Transmitter,
        Encoder = 3,
        Dante = 4,
        Cluster = 5,
        ExtioRX = Receiver,
        Unspecified = Undefined,
    }

    public enum KeepAliveAction
    {
        /// <summary>
        /// TearDown is 0, so an unset KeepAliveAction means TearDown.
        /// </summary>
        TearDown = 0,
        Continue = 1,
        Mute = 2,
        Lock = 3,
    }

    public enum LocalConsoleInputSourceId
    {
        PimScanMain = 0,
        ExpansionWhiteBox1 = 1,
        ExpansionWhiteBox2 = 2,
        ExpansionWhiteBox3 = 3,
        ExpansionWhiteBox4 = 4,
    }

    public enum LocalConsoleModeId
    {
        Disabled = 0,
        Enabled = 1,
    }

    /// <summary>
    /// Keyboard keys by their USB HID usage ID (keyboard page), the code the hotkeys carry in
    /// their low byte.
    /// </summary>
    public enum Key
    {
        Unused = 0x00,
        None = Unused,
        ErrorUndefined = 0x03,
        A = 0x04, B = 0x05, C = 0x06, D = 0x07, E = 0x08, F = 0x09, G = 0x0A, H = 0x0B, I = 0x0C,
        J = 0x0D, K = 0x0E, L = 0x0F, M = 0x10, N = 0x11, O = 0x12, P = 0x13, Q = 0x14, R = 0x15,
        S = 0x16, T = 0x17, U = 0x18, V = 0x19, W = 0x1A, X = 0x1B, Y = 0x1C, Z = 0x1D,
        One = 0x1E, Two = 0x1F, Three = 0x20, Four = 0x21, Five = 0x22, Six = 0x23, Seven = 0x24,
        Eight = 0x25, Nine = 0x26, Zero = 0x27,
        Enter = 0x28,
        Escape = 0x29,
        Backspace = 0x2A,
        Tab = 0x2B,
        Spacebar = 0x2C,
        Minus = 0x2D,
        F1 = 0x3A, F2 = 0x3B, F3 = 0x3C, F4 = 0x3D, F5 = 0x3E, F6 = 0x3F, F7 = 0x40, F8 = 0x41,
        F9 = 0x42, F10 = 0x43, F11 = 0x44, F12 = 0x45,
        Print = 0x46,
        ScrollLock = 0x47,
        Insert = 0x49,
        Home = 0x4A,
        Delete = 0x4C,
        End = 0x4D,
        RightArrow = 0x4F,
        LeftArrow = 0x50,
        DownArrow = 0x51,
        UpArrow = 0x52,
        KeypadMinus = 0x56,
        KeypadEnter = 0x58,
        Cancel = 0x9B,
        Return = 0x9E,
        KeypadTab = 0xBA,
        KeypadBackspace = 0xBB,
        KeypadSpacebar = 0xCD,
        LeftControl = 0xE0,
        LeftShift = 0xE1,
        LeftAlt = 0xE2,
        LeftMeta = 0xE3,
        RightControl = 0xE4,
        RightShift = 0xE5,
        RightAlt = 0xE6,
        RightMeta = 0xE7,
        /// <summary>
        /// NOSYMBOL sits after the modifiers, but its value 0x01 is below A (0x04).
        /// </summary>
        NOSYMBOL = 0x01,
        /// <summary>
        /// Dead_ values start at 0x100 (256), above every one-byte value in this enum, so none of
        /// them shares a number with a usage ID above.
        /// </summary>
        Dead_grave = 0x100, Dead_acute = 0x101, Dead_circumflex = 0x102, Dead_tilde = 0x103, Dead_macron = 0x104,
        Dead_abovering = 0x105, Dead_diaeresis = 0x106, Dead_cedilla = 0x107,
    }
}
