/*
 * Aggregates, for one list-store item, a connection mapping and one
 * ListStoreAggregationTransmitterItem per transmitter uuid. The constructor stores the mapping
 * through Update. Callers then merge per-transmitter parts with the five-argument Update, and each
 * Update reports whether anything was stored. Equality and hashing cover the mapping and the
 * transmitter dictionary. DeepClone gives the copy new dictionaries, while the per-transmitter
 * parts stay shared.
 */
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;
using FrameworkHelper;

namespace Solnerel.Rx
{
    internal class ListStoreItemDetailsAggregation : ListStoreItemDetails, System.IEquatable<ListStoreItemDetailsAggregation>
    {
        /// <summary>
        /// Keyed by transmitter uuid; entries are added by Update and never removed in this class.
        /// </summary>
        public Dictionary<string, ListStoreAggregationTransmitterItem> TransmittersItemByUuid { get; private set; } = new Dictionary<string, ListStoreAggregationTransmitterItem>(4);
        public ListStoreItemDetailsAggregation(ConnectionMapping connectionMapping)
        {
            Update(connectionMapping);
        }

        // For deep cloning
        private ListStoreItemDetailsAggregation()
        {
        }

        public ConnectionMapping Mapping { get; private set; }

        /// <summary>
        /// Reads Mapping without a null check, so Mapping must be set first. True when any non-null
        /// output uses the full-screen dynamic layout and its full-screen stream is not valid.
        /// </summary>
        public bool IsDynamicPresentAndNotAffected => Mapping.DisplayOutputLayoutById.Values.Any(o => o != null && o.Layout == DisplayOutputLayoutType.FullScreenDynamic && !o.GetFullScreenStream().IsValid());

        #region IEquatable<> implementation

        public static bool operator ==(ListStoreItemDetailsAggregation left, ListStoreItemDetailsAggregation right)
        {
            if (ReferenceEquals(left, right)) return true;
            if ((object)left == null || (object)right == null) return false;
            return left.Equals(right);
        }

        public static bool operator !=(ListStoreItemDetailsAggregation left, ListStoreItemDetailsAggregation right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ListStoreItemDetailsAggregation);
        }

        public bool Equals(ListStoreItemDetailsAggregation other)
        {
            if ((object)other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (this.GetType() != other.GetType()) return false;

            return Mapping == other.Mapping &&
                DictionaryHelper.CompareDictionaries(TransmittersItemByUuid, other.TransmittersItemByUuid);
        }

        public override int GetHashCode()
        {
            // Seeds with a constant, so equal instances hash alike.
            int hash = 0;
            unchecked
            {
                foreach (var kv in TransmittersItemByUuid)
                {
                    // Each entry's hash is added, so the result does not depend on the
                    // enumeration order. A null key or value counts as 0.
                    hash += (kv.Key?.GetHashCode() ?? 0) * 31 + (kv.Value?.GetHashCode() ?? 0);
                }
                // Shifts the summed entry hashes left by two, ORs in their top bits, then adds the
                // mapping's hash (0 when null).
                hash = (hash << 2 | hash >> 30) + (Mapping?.GetHashCode() ?? 0);
            }
            return hash;
        }
        #endregion

        /// <summary>
        /// Creates an empty item for an unknown uuid even when every other argument is null. Each
        /// non-null argument is stored and marks a change without comparing to the old value, so
        /// passing an equal object still returns true.
        /// </summary>
        public bool Update(string transmitterUuid, ListStoreItemInfoTransmitter transmitterInfo, ListStoreItemDetailsTransmitter transmitterDetails, ListStoreItemNetworkInformationTransmitter transmitterNetworkInfo, IDictionary<StreamId, StreamedInput> transmitterStreamsByStreamId)
        {
            bool hasChanged = false;
            if (!TransmittersItemByUuid.TryGetValue(transmitterUuid, out var item))
            {
                item = new ListStoreAggregationTransmitterItem();
                TransmittersItemByUuid[transmitterUuid] = item;
            }
            if (transmitterInfo != null)
            {
                item.Info = transmitterInfo;
                hasChanged = true;
            }
            if (transmitterDetails != null)
            {
                item.Details = transmitterDetails;
                hasChanged = true;
            }
            if (transmitterNetworkInfo != null)
            {
                item.Network = transmitterNetworkInfo;
                hasChanged = true;
            }
            if (transmitterStreamsByStreamId != null)
            {
                // Merges rather than replaces: with streams A and B stored and an incoming new B
                // and C, the item ends with A, the new B and C.
                foreach (var kv in transmitterStreamsByStreamId) item.ItemStreamsByStreamId[kv.Key] = kv.Value;
                hasChanged = true;
            }
            return hasChanged;
        }

        public bool Update(ConnectionMapping connectionMapping)
        {
            bool hasChanged = false;
            // Compares with ConnectionMapping's != and stores the new reference only when that
            // reports a difference, returning true in that case.
            if (Mapping != connectionMapping)
            {
                Mapping = connectionMapping;
                hasChanged = true;
            }
            return hasChanged;
        }

        #region Deep cloning implementation

        public override object DeepClone()
        {
            return this.DeepClone(new ListStoreItemDetailsAggregation());
        }

        protected ListStoreItemDetailsAggregation DeepClone(ListStoreItemDetailsAggregation obj)
        {
            if (obj == null) return null;

            // Clone all items from the collection
            obj.TransmittersItemByUuid = new Dictionary<string, ListStoreAggregationTransmitterItem>(TransmittersItemByUuid.Count);
            // Deep cloning is not required due to upper level
            foreach (var kv in TransmittersItemByUuid) obj.TransmittersItemByUuid[kv.Key] = kv.Value?.ShallowClone();
            // Clone mapping
            obj.Mapping = Mapping?.DeepClone() as ConnectionMapping;
            return obj;
        }

        #endregion
    }
}
