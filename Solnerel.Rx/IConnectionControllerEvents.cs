using System;

using Solnerel.Types;

using AppAndDevice;

namespace Solnerel.Rx
{
    /// <summary>
    /// Also raises AutoDisconnectionDone.
    /// </summary>
    public interface IConnectionControllerEvents
    {
        /// <summary>
        /// Carries the disconnected transmitter's UUID and the receiver's friendly name.
        /// </summary>
        event EventHandler<EventArgs<(string transmitterUuid, string rxFriendlyName)>> AutoDisconnectionDone;

        /// <summary>
        /// VPN controller triggered. Currently it can be Connected or AlignedConnected
        /// </summary>
        void VpnConnectionChangedHandler(object sender, EventArgs<string> e);

        /// <summary>
        /// Runs when USB information changes.
        /// </summary>
        void UsbInformationChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// The common information that is involved is currently about friendly name and authentication only.
        /// </summary>
        void CommonInformationChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Network monitor controller triggered. Currently it can be Connected or Disconnected.
        /// </summary>
        void NetworkChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Common settings controller triggered. Covers AESKeyVaultUpdateStatus, AESKeyVaultRemainingDays,
        /// SignalExpectedTolZeroNum and SignalExpectedTolWaitNum only
        /// </summary>
        void CommonSettingsChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Settings controller triggered, relevant closed captioning settings changed in any way.
        /// </summary>
        void RxSettingsChangedHandler(object sender, EventArgs<RxSettings> e);

        /// <summary>
        /// Connectable item controller event handler. Covers BackchannelRequestedWhileConnecting only.
        /// </summary>
        void ConnectableItemChangedHandler(object sender, EventArgs arg);

        /// <summary>
        /// The parameter is named s here, unlike the sender parameter in the other handlers.
        /// </summary>
        void AuthenticationChangedHandler(object s, EventArgs e);
    }
} // namespace Solnerel.Rx
