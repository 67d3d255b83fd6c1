/*
 * Holds the details of an aggregation item: its connection mapping and one entry per member
 * transmitter with that transmitter's info, details, settings, network data and streams. The
 * owning item feeds it through the two Update overloads; each returns whether anything changed, so
 * the owner can decide whether to signal. Equality and hashing cover the mapping and the member
 * entries, and DeepClone produces an independent copy for event arguments.
 */
using System;
using System.Collections.Generic;
using Solnerel.Types;
using FrameworkHelper;

namespace Solnerel.Rx
{
    internal class ListStoreItemDetailsAggregation : ListStoreItemDetails, IEquatable<ListStoreItemDetailsAggregation>
    {
        /// <summary>
        /// Keyed by transmitter UUID. The setter is private but used by DeepClone to give a copy
        /// its own dictionary.
        /// </summary>
        public Dictionary<string, ListStoreAggregationTransmitterItem> TransmittersItemByUuid
        { 
            get;  
            private set; 
        } = new Dictionary<string, ListStoreAggregationTransmitterItem>(4);


        /// <summary>
        /// Goes through Update so the mapping is stored the same way as on later changes.
        /// </summary>
        public ListStoreItemDetailsAggregation(ConnectionMapping connectionMapping)
        {
            Update(connectionMapping);
        }

        /// <summary>
        /// Used only by DeepClone, which fills in every member.
        /// </summary>
        private ListStoreItemDetailsAggregation()
        { 
        }

        public ConnectionMapping Mapping 
        {
            get;  
            private set; 
        }

        public static bool operator ==(ListStoreItemDetailsAggregation left, ListStoreItemDetailsAggregation right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            else if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(ListStoreItemDetailsAggregation left, ListStoreItemDetailsAggregation right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ListStoreItemDetailsAggregation);
        }

        public bool Equals(ListStoreItemDetailsAggregation other)
        {
            if (other == null)
            {
                return false;
            }            
            
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Members are compared entry by entry with DictionaryHelper, so two copies with equal
            // contents compare equal.
            return (Mapping == other.Mapping &&
                    DictionaryHelper.CompareDictionaries(TransmittersItemByUuid, other.TransmittersItemByUuid));
        }

        public override int GetHashCode()
        {
            // Built only from the members and the mapping; member entries are summed so the result
            // does not depend on dictionary order.
            int hash = 0;
            foreach (KeyValuePair<string, ListStoreAggregationTransmitterItem> kv in TransmittersItemByUuid)
            {
                hash += ((kv.Key?.GetHashCode() ?? 0) * 31) + (kv.Value?.GetHashCode() ?? 0);
            }
            hash = ((hash << 2) | (hash >> 30)) + (Mapping?.GetHashCode() ?? 0);

            return hash;
        }

        /// <summary>
        /// Finds or creates the entry for the UUID, so even a call with all-null arguments
        /// registers the transmitter. Each non-null part replaces the stored one and marks a
        /// change; values are not compared.
        /// </summary>
        public bool Update(string transmitterUuid, 
            ListStoreItemInfoTransmitter transmitterInfo, 
            ListStoreItemDetailsTransmitter transmitterDetails,
            ListStoreItemSettingsTransmitter transmitterSettings, 
            ListStoreItemNetworkInformationTransmitter transmitterNetworkInfo, 
            IDictionary<StreamId, StreamedInput> transmitterStreamsByStreamId)
        {
            bool isUpdated = false;

            if (!TransmittersItemByUuid.TryGetValue(transmitterUuid, out ListStoreAggregationTransmitterItem item))
            {
                item = new ListStoreAggregationTransmitterItem();
                TransmittersItemByUuid[transmitterUuid] = item;
            }

            if (transmitterInfo != null)
            {
                item.Info = transmitterInfo;
                isUpdated = true;
            }

            if (transmitterDetails != null)
            {
                item.Details = transmitterDetails;
                isUpdated = true;
            }

            if (transmitterSettings != null)
            {
                item.Settings = transmitterSettings;
                isUpdated = true;
            }

            if (transmitterNetworkInfo != null)
            {
                item.Network = transmitterNetworkInfo;
                isUpdated = true;
            }

            // Streams are merged by key: stream ids absent from the argument keep their earlier
            // value. A non-null but empty dictionary still reports a change.
            if (transmitterStreamsByStreamId != null)
            {
                foreach (KeyValuePair<StreamId, StreamedInput> kv in transmitterStreamsByStreamId)
                {
                    item.ItemStreamsByStreamId[kv.Key] = kv.Value;
                }
                isUpdated = true;
            }

            return isUpdated;
        }

        /// <summary>
        /// Reports a change only when the new mapping differs from the stored one by the !=
        /// operator. Replacing a mapping with null counts as a change.
        /// </summary>
        public bool Update(ConnectionMapping connectionMapping)
        {
            bool isUpdated = false;

            if (Mapping != connectionMapping)
            {
                Mapping = connectionMapping;
                isUpdated = true;
            }

            return isUpdated;
        }

        public override object DeepClone()
        {
            return DeepClone(new ListStoreItemDetailsAggregation());
        }

        protected virtual object DeepClone(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            // The member dictionary is new and each entry is shallow-cloned, while the mapping is
            // deep-cloned. The copy therefore shares no containers with this object.
            if (obj is ListStoreItemDetailsAggregation listStoreItem)
            {
                listStoreItem.TransmittersItemByUuid = new Dictionary<string, ListStoreAggregationTransmitterItem>(TransmittersItemByUuid.Count);
                foreach (KeyValuePair<string, ListStoreAggregationTransmitterItem> kv in TransmittersItemByUuid)
                {
                    listStoreItem.TransmittersItemByUuid[kv.Key] = kv.Value?.ShallowClone();
                }

                listStoreItem.Mapping = Mapping?.DeepClone() as ConnectionMapping;
            }

            return obj;
        }
    }
}
