using Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Rx
{
  /// <summary>
  /// Represents a new item to be added to the controller's queue.
  /// </summary>
  internal class ConnectableItemAddedQueueItem : IMatchStringProperty
  {
    public ConnectableItemAddedQueueItem(string id, ConnectableItem item, ItemUpdateType snapshotUpdateType, OperationalMode operationalMode)
    {
      Id = id;
      Item = item;
      SnapshotUpdateType = snapshotUpdateType;
      OperationalMode = operationalMode;
    }

    /// <summary>
    /// Gets the id of the added item.
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Gets the added item.
    /// </summary>
    public ConnectableItem Item { get; }

    /// <summary>
    /// Gets the update type.
    /// </summary>
    public ItemUpdateType SnapshotUpdateType { get; }

    /// <summary>
    /// The operational mode that applied when the item was added.
    /// </summary>
    public OperationalMode OperationalMode { get; }

    /// <summary>
    /// Return the item's id.
    /// </summary>    
    public string StringValue => Id;

    public override string ToString()
    {
      return $"{GetType().Name}: {nameof(Id)}={Id}";
    }
  }
}
