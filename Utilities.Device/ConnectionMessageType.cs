namespace Utilities.Device
{
    /// <summary>
    /// Enumeration for the connection message shown to the user.
    /// </summary>
    public enum ConnectionMessageType
    {
        /// <summary>
        /// No Message to display to user.
        /// </summary>
        NoMessage = 0,

        /// <summary>
        /// Device set to PreConnect. 
        /// </summary>
        ConnectingTo = 1,

        /// <summary>
        /// Device Not present. 
        /// </summary>
        NotPresent = 2,

        /// <summary>
        /// Show message signal lost.
        /// </summary>
        SignalLost = 3
    }
}
