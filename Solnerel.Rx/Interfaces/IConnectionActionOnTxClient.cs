/*
 * Sets up and tears down TX connections and the audio back channel on a TX. Every method reports
 * an AggregateResult.
 */
using System.Collections.Generic;

using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Rx.Interfaces
{
    public interface IConnectionActionOnTxClient
    {
        /// <summary>
        /// Takes addresses, ports, EDID and link options but no TX uuid; CompleteTxConnection is
        /// the method that takes the uuid.
        /// </summary>
        AggregateResult BeginTxConnection(string rxAddress, string rxFriendlyName, string txAddress,
                                          int basePortLowerBound, Dictionary<int, Solnerel.Types.EdidSettings> edidSettingsByOutputIndex,
                                          bool rs232Enabled, bool isFrameRateDecimationEnabled, bool isInternetLinkHighBandwidth,
                                          OperationalMode operationalMode, NetworkCongestionControlLevel networkCongestionControl);

        /// <summary>
        /// Both out values must be assigned by any implementation that returns normally, so callers
        /// always receive the guest flag and the net channel base port.
        /// </summary>
        AggregateResult CompleteTxConnection(string rxAddress, string rxFriendlyName, string txUuid, string txAddress, out bool isConnectedAsGuest, out int netChannelBasePort);

        AggregateResult DisestablishTxConnection(string txUuid, string txAddress);

        AggregateResult EstablishAudioBackChannelConnection(string txAddress);

        AggregateResult DisestablishAudioBackChannelConnection(string txAddress);
    }
} // namespace Solnerel.Rx.Interfaces
