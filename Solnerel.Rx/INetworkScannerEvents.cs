/*
 * The network scanner raises scan progress and reacts to RX settings and monitoring activation
 * changes.
 */
using System;
using KVMClient;

using AppAndDevice;

namespace Solnerel.Rx
{
    public interface INetworkScannerEvents
    {
        event EventHandler<EventArgs<UnitIPProgressInfo>> NetworkScanProgressChanged;

        void RxSettingsChangedHandler(object sender, EventArgs<Types.RxSettings> e);

        /// <summary>
        /// Its EventArgs&lt;bool&gt; signature matches
        /// ITxMonitorEvents.MonitoringActivationChanged.
        /// </summary>
        void MonitoringActivationChangedHandler(object sender, EventArgs<bool> e);
    }
}
