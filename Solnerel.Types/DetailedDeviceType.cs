namespace Solnerel.Types
{
    /// <summary>
    /// Indicates a detailed device type.
    /// </summary>
    public enum DetailedDeviceType
    {
        /// <summary>
        /// Value used to indicate an error case, the device type is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The device is a receiver.
        /// </summary>
        ReceiverRole = 0x01,

        /// <summary>
        /// The device is a transmitter.
        /// </summary>
        TransmitterRole = 0x02,

        /// <summary>
        /// Bitmask that can be used to test if the device is a receiver or a transmitter.
        /// </summary>
        RoleMask = 0x03,

        /// <summary>
        /// The device supports two signals.
        /// </summary>
        DualCapacity = 0x10,

        /// <summary>
        /// The device supports four signals.
        /// </summary>
        QuadCapacity = 0x20,

        /// <summary>
        /// Bitmask that can be used to test the number of signals supported by the device.
        /// </summary>
        CapacityMask = 0x30,

        /// <summary>
        /// The device is an appliance.
        /// </summary>
        ApplianceFormat = 0x40,

        /// <summary>
        /// The device is provided as a board.
        /// </summary>
        BoardFormat = 0x80,

        /// <summary>
        /// Bitmask that can be used to test the form factor of the device.
        /// </summary>
        FormatMask = 0xC0,

        /// <summary>
        /// The device is a receiver and supports two signals. It is provided as an appliance.
        /// </summary>
        ReceiverDualAppliance = 0x51,

        /// <summary>
        /// The device is a receiver and supports four signals. It is provided as an appliance.
        /// </summary>
        ReceiverQuadAppliance = 0x61,

        /// <summary>
        /// The device is a transmitter and supports two signals. It is provided as an appliance.
        /// </summary>
        TransmitterDualAppliance = 0x52,

        /// <summary>
        /// The device is a transmitter and supports two signals. It is provided as a board.
        /// </summary>
        TransmitterDualBoard = 0x92,

        /// <summary>
        /// The device is a transmitter and supports four signals. It is provided as an appliance.
        /// </summary>
        TransmitterQuadAppliance = 0x62,

        /// <summary>
        /// The device is a transmitter and supports four signals. It is provided as a board.
        /// </summary>
        TransmitterQuadBoard = 0xA2,
        None = Unknown,
        Undefined = Unknown,
        SmpteUnknown = Unknown,
        RX_TypeE = ReceiverRole | ApplianceFormat,
        RX_TypeS = ReceiverRole,
        Unmanaged = TransmitterRole,
        RX_Version1 = DualCapacity,
        RX_Version2 = QuadCapacity,
        TransmitterSingle = DualCapacity,
        TransmitterDual = QuadCapacity,
        Appliance = ApplianceFormat,
        Desktop = BoardFormat,
    }
}
