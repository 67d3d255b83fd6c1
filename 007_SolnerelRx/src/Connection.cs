/*
 * Holds the description of one receiver connection: its name and id, mapping, transmitter
 * parameters keyed by UUID, EDID mapping, output and audio input lists, RS-232 settings and HDCP
 * usability. LightweightEquals compares two such descriptions field by field and stops at the
 * first mismatch.
 */
using System.Collections.Generic;
using System.Linq;

using AppAndDevice;

using Solnerel.Types;

namespace Solnerel.Rx
{
    public class Connection
    {
        public Connection(string connectionName, string connectionId, ConnectionMapping connectionMapping,
            Dictionary<string, TransmitterConnectionParameters> transmittersByUuid, EdidMapping edidMapping,
            SortedList<int, OutputInformation> digitalOutputsByPortIndex,
            SortedList<int, AudioInputInformation> audioInputsByPortIndex,
            Rs232Settings rs232Settings, bool? isHdcpUsable)
        {
            ConnectionName = connectionName;
            ConnectionId = connectionId;
            Mapping = connectionMapping;
            TransmittersByUuid = transmittersByUuid;
            EdidsMapping = edidMapping;
            DigitalOutputsByPortIndex = digitalOutputsByPortIndex;
            AudioInputsByPortIndex = audioInputsByPortIndex;
            Rs232Settings = rs232Settings;
            IsHdcpUsable = isHdcpUsable;
        }

        public string ConnectionName { get; }

        public string ConnectionId { get; }

        public ConnectionMapping Mapping { get; }

        public Dictionary<string, TransmitterConnectionParameters> TransmittersByUuid { get; }

        public EdidMapping EdidsMapping { get; }

        public SortedList<int, OutputInformation> DigitalOutputsByPortIndex { get; private set; }

        public SortedList<int, AudioInputInformation> AudioInputsByPortIndex { get; }

        public Rs232Settings Rs232Settings { get; }

        public bool? IsHdcpUsable { get; }

        /// <summary>
        /// True when more than one transmitter is listed, or when a listed transmitter's key
        /// differs from ConnectionId. For example, one entry keyed by ConnectionId gives false, and
        /// one entry keyed by another UUID gives true. A null dictionary gives false because both
        /// lifted comparisons evaluate to false.
        /// </summary>
        public bool IsAggregatedConnection
        {
            get
            {
                return this.TransmittersByUuid?.Count > 1
                    || this.TransmittersByUuid?.Any(i => i.Key != this.ConnectionId) == true;
            }
        }

        /// <summary>
        /// Returns false for null. Otherwise the names and ids must match; then the output and
        /// audio lists, the mapping and the EDID mapping are compared with ==, and the transmitter
        /// dictionaries entry by entry. SortedList has no == of its own, so the lists match only
        /// when both connections hold the same instances.
        /// </summary>
        public bool LightweightEquals(Connection other)
        {
            if (other == null)
            {
                return false;
            }

            bool comparisonResult = this.ConnectionName == other.ConnectionName
                && this.ConnectionId == other.ConnectionId;

            if (comparisonResult)
            {
                comparisonResult = this.DigitalOutputsByPortIndex == other.DigitalOutputsByPortIndex;
            }

            if (comparisonResult)
            {
                comparisonResult = this.AudioInputsByPortIndex == other.AudioInputsByPortIndex;
            }

            if (comparisonResult)
            {
                comparisonResult = this.Mapping == other.Mapping;
            }

            // Skipped when both sides refer to the same dictionary or are both null.
            if (comparisonResult && this.TransmittersByUuid != other.TransmittersByUuid)
            {
                if (this.TransmittersByUuid == null || other.TransmittersByUuid == null)
                {
                    comparisonResult = false;
                }
                else if (this.TransmittersByUuid.Count != other.TransmittersByUuid.Count)
                {
                    comparisonResult = false;
                }
                else if (!this.TransmittersByUuid.Keys.OrderBy(t => t).SequenceEqual(other.TransmittersByUuid.Keys.OrderBy(t => t)))
                {
                    comparisonResult = false;
                }
                else
                {
                    foreach (var tKvp in this.TransmittersByUuid)
                    {
                        // Values are compared with !=, which compares references unless
                        // TransmitterConnectionParameters defines its own operator.
                        if (this.TransmittersByUuid[tKvp.Key] != other.TransmittersByUuid[tKvp.Key])
                        {
                            comparisonResult = false;
                            break;
                        }
                    }
                }
            }

            if (comparisonResult)
            {
                comparisonResult = this.EdidsMapping == other.EdidsMapping;
            }

            return comparisonResult;
        }
    }
}
