/*
 * Holds one transmitter's info, details and network objects plus its streams keyed by stream id;
 * an aggregation keeps one such item per transmitter uuid.
 */
using System.Collections.Generic;
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal class ListStoreAggregationTransmitterItem
    {
        // [NOTE] The logic breaks if `ListStoreItemInfoTransmitter` family is not re-instantiated upon addition.
        public ListStoreItemInfoTransmitter Info { get; set; }
        public ListStoreItemDetailsTransmitter Details { get; set; }
        public ListStoreItemNetworkInformationTransmitter Network { get; set; }
        public Dictionary<StreamId, StreamedInput> ItemStreamsByStreamId { get; } = new Dictionary<StreamId, StreamedInput>(5);

        public ListStoreAggregationTransmitterItem ShallowClone()
        {
            var clone = new ListStoreAggregationTransmitterItem { Info = Info, Details = Details, Network = Network };
            // The clone gets its own dictionary, so later stream merges into either copy leave the
            // other unchanged.
            foreach (var kv in ItemStreamsByStreamId) clone.ItemStreamsByStreamId[kv.Key] = kv.Value;
            return clone;
        }
    }
}
