using System;
using Solnerel.Device;
namespace Solnerel.Rx
{
    /// <summary>
    /// Every handler takes plain EventArgs, so each one must read the current state from its
    /// source.
    /// </summary>
    public interface IConnectableItemControllerEvents
    {
        /// <summary>
        /// Runs when the transmitter collection changes.
        /// </summary>
        void TransmittersCollectionChangedHandler(object sender, EventArgs e);

        void CommonInformationChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Network can be any.<br></br>
        /// 
        /// It is triggered if <see cref="NetworkController.PortalAccessible"/> or <see cref="NetworkController.AuditApiAccessible"/> change.<br></br>
        /// 
        /// It was based on RxNetworkUpdatedNotification that would otherwise be sent by the network controller
        /// to <see cref="PortalControllerRxEventHandling"/> or <see cref="AuditApiControllerRxEventHandling"/> , since it performs its own
        /// availability tracking independent from RX's, with an amount of processing due to its complexity.<br></br>
        /// 
        /// Note how the notification filter and other sadnesses from
        /// <see cref="NotificationControllerRxEventHandling.NetworkUpdatedNotificationHandler"/> are not tranposed to this handler:
        /// processing is unconditional. In other words, trying to connect to any TX with no network fails with a message.
        /// </summary>
        void NetworkChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Runs when aggregations are added, removed or changed.
        /// </summary>
        void AggregationsChangedHandler(object sender, EventArgs e);
    } // IConnectableItemControllerEvents
} // namespace Solnerel.Rx
