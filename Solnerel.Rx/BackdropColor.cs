namespace Solnerel.Rx {
    /// <summary>
    /// Defines the different background colors
    /// </summary>
    internal enum BackdropColor {
        /// <summary>
        /// Uninitialized color
        /// </summary>
        Uninitialized,
        /// <summary>
        /// Color to indicate a connected state
        /// </summary>
        RxConnected,
        /// <summary>
        /// Color to indicate a disconnected state
        /// </summary>
        RxDisconnected,
        /// <summary>
        /// Debugging color 1
        /// </summary>
        Debug1,
        /// <summary>
        /// Debugging color 2
        /// </summary>
        Debug2,
        /// <summary>
        /// Debugging color 3
        /// </summary>
        Debug3
    }
}
