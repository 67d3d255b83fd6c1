namespace Solnerel.Types
{
    /// <summary>
    /// Indicates the connection state a specific device is in.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// The device is not connected to any other device, either transmitter or remote.
        /// </summary>
        Disconnected,

        /// <summary>
        /// The device is in the process of disconnecting in master mode from remote.
        /// </summary>
        Disconnecting,

        /// <summary>
        /// The device is in the process of disconnecting in guest mode from master (=Transmitter).
        /// </summary>
        DisconnectingAsGuest,

        /// <summary>
        /// The device is in the process of disconnecting USB devices from its guest.
        /// </summary>
        DisconnectingUSBFromGuest,

        /// <summary>
        /// The device is connected to remote and the connection is established.
        /// </summary>
        Connected,

        /// <summary>
        /// The device is in the process of connecting.
        /// </summary>
        Connecting,

        /// <summary>
        /// The device is connected to remote and in the process of connecting USB devices.
        /// </summary>
        ConnectingUSBFromGuest,

        /// <summary>
        /// The connection to remote has been forced by the transmitter.
        /// </summary>
        ForcedToDisconnect,
        Muted,
        Locked,
        UsbOnly,
        Tornado,
        StreamEstablished = Connected,
    }
}
