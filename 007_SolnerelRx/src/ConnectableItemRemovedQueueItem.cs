using Solnerel.Device;
using Solnerel.Types;
using System.Linq;

namespace Solnerel.Rx
{
  /// <summary>
  /// Represents a item to be removed from the controller's queue.
  /// </summary>
  internal class ConnectableItemRemovedQueueItem : IMatchStringProperty
  {
    public ConnectableItemRemovedQueueItem(string id)
    {
      Id = id;
    }

    /// <summary>
    /// Gets the id of the removed item.
    /// </summary>
    public string Id { get; }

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
