/*
 * Defines the base for items that can be connected, an aggregation item whose details can be
 * replaced in place, and the event arguments that report a change to such an item by id and change
 * type. The transmitter form of the arguments also carries the snapshot update bits and the
 * operational mode, and exposes its item as a transmitter when it is one.
 */
using System;

using AppAndDevice;

using Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal abstract class ConnectableItem
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        protected ConnectableItem()
        {
        }

        /// <summary>
        /// Copies only the fields of the runtime type. Referenced objects are shared with the
        /// original, so changing them through the clone changes both.
        /// </summary>
        public ConnectableItem ShallowClone()
        {
            return this.MemberwiseClone() as ConnectableItem;
        }
    }

    internal class ConnectableItemAggregation : ConnectableItem
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        public ConnectableItemAggregation(AggregationConfigDetails aggregationDetails)
        {
            AggregationDetails = aggregationDetails;
        }

        public AggregationConfigDetails AggregationDetails { get; private set; }

        /// <summary>
        /// Replaces the details and returns true only when the new value differs by != from the
        /// stored one. An equal value leaves the item untouched and returns false.
        /// </summary>
        internal bool Update(AggregationConfigDetails aggregationDetails)
        {
            if (aggregationDetails != AggregationDetails)
            {
                AggregationDetails = aggregationDetails;
                return true;
            }

            return false;
        }
    }

    internal class ConnectableItemChangedEventArgs : EventArgs
    {
        public ConnectableItemChangedEventArgs(string id, ConnectableItem item, ItemChangeType type)
        {
            Id = id;
            Type = type;
            Item = item;
        }

        public string Id { get; }

        public ItemChangeType Type { get; }

        public ConnectableItem Item { get; }

        /// <summary>
        /// Item is left out of the text; only the runtime type name, Id and change type appear.
        /// </summary>
        public override string ToString()
        {
            return $"{this.GetType().Name}: {nameof(Id)}={Id}, {nameof(Type)}={Type}";
        }
    }

    internal class ConnectableItemTransmitterChangedEventArgs : ConnectableItemChangedEventArgs
    {
        public ConnectableItemTransmitterChangedEventArgs(string id, ConnectableItem item, ItemChangeType type,
            ItemUpdateType snapshotUpdateType, OperationalMode operationalMode)
            : base(id, item, type)
        {
            SnapshotUpdateType = snapshotUpdateType;
            OperationalMode = operationalMode;
        }

        public ItemUpdateType SnapshotUpdateType { get; }

        public OperationalMode OperationalMode { get; }

        /// <summary>
        /// Yields null when Item is not a ConnectableItemTransmitter, so callers must check before
        /// use.
        /// </summary>
        public ConnectableItemTransmitter ItemTransmiter => Item as ConnectableItemTransmitter;
    }
}
