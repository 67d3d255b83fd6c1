/*
 * Internal handlers for events from the information controller, covering scan progress,
 * transmitters, connection, USB devices, aggregations, authentication and list store items.
 */
using System;
using System.Collections.Generic;
using KVMClient;

namespace Solnerel.Rx
{
    /// <summary>
    /// The events from the _informationController handled by MyKvmRx
    /// </summary>
    internal interface IRxInformationControllerEvents
    {
        /// <summary>
        /// The argument type matches INetworkScannerEvents.NetworkScanProgressChanged, so this
        /// method can subscribe to that event directly.
        /// </summary>
        void NetworkScanProgressChangedHandler(object s, AppAndDevice.EventArgs<UnitIPProgressInfo> e);
        /// <summary>
        /// The HashSet&lt;string&gt; payload matches ITxMonitorEvents.AllTransmittersChanged.
        /// </summary>
        void TransmittersDetectedHandler(object s, AppAndDevice.EventArgs<HashSet<string>> e);
        void TransmittersCollectionChangedHandler(object s, EventArgs e);
        void ConnectionChangedHandler(object s, EventArgs e);
        void UsbDeviceInfoChangedHandler(object s, EventArgs e);
        void AggregationsChangedHandler(object s, EventArgs e);
        void AuthenticationChangedHandler(object s, EventArgs e);
        void ListStoreItemChangedHandler(object s, EventArgs e);
    }
}
