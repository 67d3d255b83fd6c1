using System;
using System.Collections.Generic;

using Solnerel.Device;
using Solnerel.Types;

using AppAndDevice;

namespace Solnerel.Rx
{
    /// <summary>
    /// The bool in TxSnapshotChanged comes with the snapshot it is paired with.
    /// </summary>
    public interface ITxMonitorEvents
    {
        event EventHandler<EventArgs<(SecureUnitSnapshot, bool)>> TxSnapshotChanged;

        /// <summary>
        /// Carries the full current set of transmitter identifiers.
        /// </summary>
        event EventHandler<EventArgs<HashSet<string>>> AllTransmittersChanged;

        /// <summary>
        /// The bool gives the new monitoring activation state.
        /// </summary>
        event EventHandler<EventArgs<bool>> MonitoringActivationChanged;

        /// <summary>
        /// Runs when common information changes.
        /// </summary>
        void CommonInformationChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Runs when common settings change.
        /// </summary>
        void CommonSettingsChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// TX measures the network on for activating monitoring capability.
        /// It measures it off for revoking this capability.
        /// In the case TX monitor activation, it had better do so as soon as UI or USB
        /// connectivity is available, so there are two events even if it doesn't really look necessary
        /// </summary>
        void NetworkChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Runs when authentication changes.
        /// </summary>
        void AuthenticationChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// A dedicated H2H client will be ready after triggering this event.
        /// </summary>
        void DedicatedNetClientReadyHandler(object o, EventArgs e);
    }
}
