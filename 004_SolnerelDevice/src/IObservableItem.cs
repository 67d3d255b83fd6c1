/*
 * Lets a listener receive update events and pull the item's data from their arguments.
 */
using System;

namespace Solnerel.Device
{
    public interface IObservableItem
    {
        event EventHandler<EventArgs>? ItemUpdated;
        object? ExtractDataFromItemUpdatedEvent(EventArgs args);
    }
}
