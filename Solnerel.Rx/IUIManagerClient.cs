namespace Solnerel.Rx
{
    /// <summary>
    /// The app level interface into the object tying the app together.
    /// </summary>
    public interface IUIManagerClient
    {
        /// <summary>
        /// When noUI is true, the receiver starts without a UI.
        /// </summary>
        void LaunchReceiverStart(bool noUI);

        /// <summary>
        /// Stops the receiver.
        /// </summary>
        void StopReceiver();

        /// <summary>
        /// No-UI mode only (ReceiverUIManager). Allows the ReceiverUIManager to start polling the transmitters itself
        /// if this was selected without a UI. The polling is requested by the Rx UI client which owns the timer for probing.
        /// </summary>
        void StartDefaultAdminPollingTimer();
    } // IUIManagerClient
} // namespace Solnerel.Rx
