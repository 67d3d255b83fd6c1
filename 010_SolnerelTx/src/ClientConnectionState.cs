/*
 * Holds one client's connection details: the serial number and DecodeDudget, both fixed at
 * construction, plus its address, ports, EDID settings per output index, feature flags,
 * operational mode and congestion control level. Apart from those two, every property is freely
 * settable and not validated.
 */
using System.Collections.Generic;

using Solnerel.Types;

namespace Solnerel.Tx
{
    public class ClientConnectionState : ConnectionState
    {
        public ClientConnectionState(string serialNumber, int decodeDudget)
            : base(serialNumber)
        {
            DecodeDudget = decodeDudget;
        }

        public int DecodeDudget { get; }

        public string Address { get; set; }

        public Dictionary<int, EdidSettings> EdidSettingsByOutputIndex { get; set; }

        public int BasePort { get; set; }

        public int NetServerPort { get; set; }

        public bool IsRs232Enabled { get; set; }

        public bool ConnectBackChannel { get; set; }

        public bool IsUsbConnected { get; set; }

        public bool ConnectionRefused { get; set; }

        public bool IsFrameRateDecimationEnabled { get; set; }

        public OperationalMode OperationalMode { get; set; }

        public NetworkCongestionControlLevel NetworkCongestionControlLevel { get; set; }

        public bool ReduceOverInternetOptimizations { get; set; }

        /// <summary>
        /// Marked internal, so only code in this assembly can record why a connection was refused.
        /// </summary>
        internal ConnectionRefusedSource ConnectionRefusedSource { get; set; }
    }
}
