/*
 * Carries an update notice for one connectable item on the internal queue. Id doubles as the
 * string match value, and for transmitter items only, SpecificReference holds the snapshot update
 * type.
 */
namespace Solnerel.Rx
{
    using System;
    using Solnerel.Device;
    using Solnerel.Types;
    
    /// <summary>
    /// An item to put on the internal queue, to inform that a connectable item has been updated.
    /// </summary>
    internal class ConnectableItemUpdatedQueueItem : IMatchProperty, IMatchIntProperty, IMatchStringProperty
    {
        public ConnectableItemUpdatedQueueItem(string id, ConnectableItem item, ItemUpdateType snapshotUpdateType, OperationalMode operationalMode)
        {
            Id = id;
            Item = item;
            OperationalMode = operationalMode;
            // For any other item kind SpecificReference stays null, so SnapshotUpdateType reports
            // None.
            SpecificReference = item is ConnectableItemTransmitter ? snapshotUpdateType : null;
        }

        public string Id { get; }

        public ConnectableItem Item { get; }

        /// <summary>
        /// The cast unboxes the stored value, so anything assigned later through the public setter
        /// must also be an ItemUpdateType.
        /// </summary>
        public ItemUpdateType SnapshotUpdateType => SpecificReference == null ? ItemUpdateType.None : (ItemUpdateType)SpecificReference;

        public OperationalMode OperationalMode { get; }

        public string StringValue => Id;

        /// <summary>
        /// Only string matching is supported: reading IntValue or setting SpecificReferenceUsed
        /// throws NotSupportedException.
        /// </summary>
        public int IntValue => throw new NotSupportedException();

        public object SpecificReference { get; set; }

        public bool SpecificReferenceUsed { get => true; set => throw new NotSupportedException(); }

        public override string ToString() => $"{GetType().Name}: {nameof(Id)}={Id}";
    }
}
