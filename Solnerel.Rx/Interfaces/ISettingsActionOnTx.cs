/*
 * Pushes individual settings to a TX identified by uuid and address, and calls a keep-alive
 * server.
 */
using System.Collections.Generic;

using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Rx.Interfaces
{
    public interface ISettingsActionOnTx
    {
        AggregateResult UpdateNetworkCongestionControl(string txUuid, string txAddress, NetworkCongestionControlLevel networkCongestionControl);

        /// <summary>
        /// Returns void, so the caller gets no result for the RS232 update; CallKeepAliveServer is
        /// the same.
        /// </summary>
        void UpdateWithRS232Settings(string txUuid, string txAddress, bool isRS232Enabled);

        AggregateResult UpdateDecimation(string txUuid, string txAddress, bool decimationEnabled);

        /// <summary>
        /// Returns a single Result, where its sibling methods return an AggregateResult.
        /// </summary>
        Result UpdateKnownBandwidthCapacity(string txUuid, string txAddress, bool highBandwidthEnabled);

        AggregateResult UpdateEdid(string txUuid, string txAddress, Dictionary<int, Solnerel.Types.EdidSettings> edidSettingsByOutputIndex);

        void CallKeepAliveServer(Solnerel.Device.KeepAliveInfo keepAliveInfo);
    }
}
