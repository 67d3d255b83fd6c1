namespace Solnerel.Rx {
    /// <summary>
    /// This enum describes the tri-state connection states
    /// </summary>
    public enum ConnectionState {
        /// <summary>
        /// This identifies an uninitialized connection state
        /// </summary>
        Uninitialized,
        /// <summary>
        /// This value indicates that the connection can be made
        /// </summary>
        CanConnect,
        /// <summary>
        /// This value indicates that the connection is suspended
        /// and can be made again when resumed
        /// </summary>
        SuspendedConnection,
        /// <summary>
        /// This value indicates that the connection is suspended
        /// and cannot automatically be made again when the network becomes available again
        /// </summary>
        SuspendedUnavailableNetwork,
        /// <summary>
        /// This value indicates that the connection cannot be made because the secure session failed
        /// </summary>
        CanNotConnectDueToSecureSessionFailure,
        /// <summary>
        /// This value indicates that the connection cannot be made because the network session failed
        /// </summary>
        CanNotConnectDueToNetworkSessionFailure
    }
}
