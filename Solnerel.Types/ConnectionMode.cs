namespace Solnerel.Types
{
    /// <summary>
    /// Indicates the connection mode for a specific device.
    /// </summary>
    public enum ConnectionMode
    {
        /// <summary>
        /// There is no ongoing connection and the device, either transmitter or receiver, is not connected in any manner.
        /// </summary>
        NoConnection,

        /// <summary>
        /// There is an ongoing connection and the current device is master of the related TCP socket.
        /// </summary>
        ConnectedAsMaster,

        /// <summary>
        /// There is an ongoing connection and the current device is guest of the related TCP socket.
        /// </summary>
        ConnectedAsGuest,
    }
}
