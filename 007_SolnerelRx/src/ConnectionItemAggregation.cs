/*
 * Tracks one receiver connection defined by a connection mapping, and keeps per-transmitter
 * connection parameters cut down to the video streams that mapping uses. The mapping's display
 * output layouts are scanned into a table of stream ids per transmitter uuid, and that table then
 * filters each incoming TransmitterConnectionParameters into a reduced copy stored by uuid.
 * Construction and Update with a new mapping rebuild the table first and the parameters second,
 * and the order matters because parameters are only kept for uuids already in the table. Later
 * parameter change events refresh one transmitter's entry and raise ConnectionChanged.
 */
using AppAndDevice;
using Solnerel.Types;
using NLog;
using System.Collections.Generic;
using System.Linq;
using Utilities.Device;

namespace Solnerel.Rx
{
    internal class ConnectionItemAggregation : ConnectionItem
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger(), "C:\\Jenkins\\jenkinssv2\\workspace\\QUALETRO-4.12.00\\QUALETRO_Build-W_Solnerel_AppLayer\\Solnerel.Rx.Core\\Model\\ConnectionItemAggregation.cs");

        private ConnectionMapping mapping;

        /// <summary>
        /// Maps each transmitter uuid to the stream ids the mapping's layouts reference. An empty
        /// table means no transmitter's parameters are stored.
        /// </summary>
        private SortedList<string, HashSet<StreamId>> videoStreamIdsByUuid = new SortedList<string, HashSet<StreamId>>(5);

        /// <summary>
        /// Holds only transmitters present in videoStreamIdsByUuid. UpdateConnectionParameters
        /// replaces this reference with a fresh copy, but InitializeMappingDependencies clears the
        /// current instance in place.
        /// </summary>
        private Dictionary<string, TransmitterConnectionParameters> transmitterConnectionParameterByUuids = new Dictionary<string, TransmitterConnectionParameters>(5);

        /// <summary>
        /// With a null mapping the stream table stays empty, so InitializeConnectionParameters logs
        /// a warning and stores nothing.
        /// </summary>
        public ConnectionItemAggregation(string uuid, string name, ConnectionMapping mapping, IEnumerable<TransmitterConnectionParameters> transmitterConnectionParameters) : base(uuid)
        {
            this.mapping = mapping;
            Name = name;
            if (this.mapping != null)
            {
                InitializeMappingDependencies();
            }
            InitializeConnectionParameters(transmitterConnectionParameters);
        }

        public override bool IsConnectable(out List<string> messages)
        {
            // A connection the base rules reject still counts as connectable when the mapping's
            // dynamic check holds; a null mapping adds nothing.
            return base.IsConnectable(out messages) || mapping?.IsDynamicPresentAndNotAffected() == true;
        }

        /// <summary>
        /// Applies the same mapping override as IsConnectable to the variant that ignores stream
        /// presence.
        /// </summary>
        public override bool IsConnectableButStreamPresenceIgnored(out List<string> messages)
        {
            return base.IsConnectableButStreamPresenceIgnored(out messages) || mapping?.IsDynamicPresentAndNotAffected() == true;
        }

        /// <summary>
        /// Returns true when the name or the mapping changed. ConnectionChanged is signalled only
        /// for a mapping change, never for a change of name alone.
        /// </summary>
        public bool Update(string name, ConnectionMapping connectionMapping, IEnumerable<TransmitterConnectionParameters> transmitterConnectionParameters, OperationalMode operationalMode)
        {
            var result = false;
            if (name != Name)
            {
                Name = name;
                result = true;
            }
            // The mapping is compared with != and, if it differs, rebuilt even when the new value
            // is null. An unchanged mapping leaves the stored parameters untouched, and the
            // supplied parameters are ignored.
            if (mapping != connectionMapping)
            {
                mapping = connectionMapping;
                InitializeMappingDependencies();
                result = true;
                InitializeConnectionParameters(transmitterConnectionParameters);
                ConnectionChanged?.Signal(this, new EventArgs<OperationalMode>(operationalMode));
            }
            return result;
        }

        /// <summary>
        /// Returns the live field. A later parameter update swaps in a new dictionary, so a
        /// caller's reference does not see it.
        /// </summary>
        public override Dictionary<string, TransmitterConnectionParameters> GetTransmitterConnectionParametersByUuids()
        {
            return transmitterConnectionParameterByUuids;
        }

        public void OnConnectionParametersChanged(object sender, EventArgs<(TransmitterConnectionParameters, OperationalMode)> e)
        {
            // Ignores transmitters whose uuid the current mapping does not reference, and in that
            // case no event is raised.
            if (!videoStreamIdsByUuid.ContainsKey(e.Value.Item1.Uuid))
            {
                return;
            }
            UpdateConnectionParameters(e.Value.Item1);
            ConnectionChanged?.Signal(this, new EventArgs<OperationalMode>(e.Value.Item2));
        }

        /// <summary>
        /// Adds a null layout for each port's display output id that the mapping lacks. For ports 0
        /// and 1 with only port 0's id present, port 1's id is added with null. Ids of kNone and
        /// existing entries are left alone.
        /// </summary>
        private void EnsureAllOutputsPresentInMapping(SortedList<int, OutputInformation> digitalOutputsByPortIndex, ConnectionMapping newConnectionMapping)
        {
            foreach (var portIndex in digitalOutputsByPortIndex.Keys)
            {
                var displayOutputId = RxDisplayOutputIdHelper.FromPortIndex(portIndex);
                if (displayOutputId == RxDisplayOutputId.kNone ||
                    newConnectionMapping.DisplayOutputLayoutById.ContainsKey(displayOutputId))
                {
                    continue;
                }
                newConnectionMapping.DisplayOutputLayoutById.Add(displayOutputId, null);
            }
        }

        /// <summary>
        /// Must run after InitializeMappingDependencies, since it filters by the stream table. Null
        /// items and unreferenced uuids are skipped.
        /// </summary>
        private void InitializeConnectionParameters(IEnumerable<TransmitterConnectionParameters> transmitterConnectionParameters)
        {
            if (!videoStreamIdsByUuid.Any())
            {
                Log.Warn("List of streams if empty, mapping is most likely null");
                return;
            }
            foreach (var item in transmitterConnectionParameters)
            {
                if (item == null || !videoStreamIdsByUuid.ContainsKey(item.Uuid))
                {
                    continue;
                }
                UpdateConnectionParameters(item);
            }
        }

        /// <summary>
        /// Builds a reduced copy of the parameters that keeps only the stream infos whose ids the
        /// mapping lists for this uuid. All other fields are passed through unchanged.
        /// </summary>
        private void UpdateConnectionParameters(TransmitterConnectionParameters connectionParameters)
        {
            if (connectionParameters == null)
            {
                return;
            }
            // A uuid missing from the table yields an empty set, so no mapped streams are copied;
            // appliances can still gain an entry below.
            if (!videoStreamIdsByUuid.TryGetValue(connectionParameters.Uuid, out var videoStreamIds))
            {
                videoStreamIds = new HashSet<StreamId>();
            }
            var fixedStreamInfoByStreamId = new SortedList<StreamId, FixedStreamInfo>(5);
            var variableStreamInfoByStreamId = new SortedList<StreamId, VariableStreamInfo>(5);
            foreach (var streamId in videoStreamIds)
            {
                if (connectionParameters.FixedStreamInfoByStreamId.TryGetValue(streamId, out var value))
                {
                    fixedStreamInfoByStreamId[streamId] = value;
                }
                if (connectionParameters.VariableStreamInfoByStreamId.TryGetValue(streamId, out var value2))
                {
                    variableStreamInfoByStreamId[streamId] = value2;
                }
            }
            // Appliances also get the last entry of each source list, even when the mapping does
            // not list that stream. An empty source yields the default pair, which the checks
            // below skip.
            if (connectionParameters.IsAppliance)
            {
                var keyValuePair = connectionParameters.FixedStreamInfoByStreamId.LastOrDefault();
                if (!keyValuePair.Equals(default(KeyValuePair<StreamId, FixedStreamInfo>)))
                {
                    fixedStreamInfoByStreamId[keyValuePair.Key] = keyValuePair.Value;
                }
                var keyValuePair2 = connectionParameters.VariableStreamInfoByStreamId.LastOrDefault();
                if (!keyValuePair2.Equals(default(KeyValuePair<StreamId, VariableStreamInfo>)))
                {
                    variableStreamInfoByStreamId[keyValuePair2.Key] = keyValuePair2.Value;
                }
            }
            // Copies, replaces the one entry, then swaps the reference, so entries for other
            // transmitters carry over.
            var transmitterConnectionParametersByUuid = new Dictionary<string, TransmitterConnectionParameters>(transmitterConnectionParameterByUuids);
            var value3 = new TransmitterConnectionParameters(connectionParameters.Uuid, connectionParameters.IsAppliance, connectionParameters.Address, connectionParameters.ConnectableState, connectionParameters.IsHdcpEnabled, connectionParameters.BootMark, fixedStreamInfoByStreamId, variableStreamInfoByStreamId, connectionParameters.GuestInfo, connectionParameters.RoutingScheme, connectionParameters.EdidMark);
            transmitterConnectionParametersByUuid[value3.Uuid] = value3;
            transmitterConnectionParameterByUuids = transmitterConnectionParametersByUuid;
        }

        /// <summary>
        /// Rebuilds the stream table from the current mapping and drops all stored parameters.
        /// Callers then run InitializeConnectionParameters to refill them.
        /// </summary>
        private void InitializeMappingDependencies()
        {
            videoStreamIdsByUuid.Clear();
            transmitterConnectionParameterByUuids.Clear();
            if (mapping != null)
            {
                foreach (var item in mapping.DisplayOutputLayoutById)
                {
                    // Layouts set to null, such as those added by
                    // EnsureAllOutputsPresentInMapping, contribute no streams.
                    if (item.Value == null)
                    {
                        continue;
                    }
                    foreach (var stream in item.Value.Streams)
                    {
                        if (!videoStreamIdsByUuid.TryGetValue(stream.Uuid, out var value))
                        {
                            value = new HashSet<StreamId>();
                            videoStreamIdsByUuid[stream.Uuid] = value;
                        }
                        value.Add(stream);
                    }
                }
            }
        }
    }
}
