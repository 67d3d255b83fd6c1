namespace Solnerel.Rx {
    /// <summary>
    /// Enumeration that describes all different types of messages shown
    /// on display outputs
    /// </summary>
    public enum DisplayOutputMessageType {
        /// <summary>
        /// Indicates no message is to be shown
        /// </summary>
        NoMessage,
        /// <summary>
        /// Indicates that the Receiver is in a state that
        /// it can restore a connection
        /// </summary>
        RestoreConnection,
        /// <summary>
        /// Indicates that the Receiver does not see the network
        /// before it is able to determine what is wrong (NIC, LAN).
        /// </summary>
        UnavailableNetwork,
    }
}
