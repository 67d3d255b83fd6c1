using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Solnerel.Device;
using AppAndDevice;
using Solnerel.Types;
using NLog;
using System.Collections.Specialized;

namespace Solnerel.Rx
{
	/// <summary>
	/// Represents a dynamic data collection that provides more detailed notifications
	/// </summary>
	/// <typeparam name="T">The type of elements in the collection</typeparam>
	/// <remarks>This subclass is different in that it sends a separate event that also fires when an item of the collection is updated.
	/// Also, it only supports the "Add" and "Remove" actions; to avoid side effects, other actions such as "Reset" should not be used.</remarks>
	/// <remarks>Because item updates are relayed, all items need to inherit IObservableItem.</remarks>
	public class DetailedObservableCollection<T> : ObservableCollection<T> where T : IObservableItem
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		internal event EventHandler<EventArgs> CollectionChanged;

		public new void Clear()
		{
			// Removes from the last index down so each RemoveAt raises a Remove notification and
			// unhooks ItemUpdated; the base Clear would raise Reset, which OnCollectionChanged
			// rejects.
			for (int index = Count - 1; index > -1; index--)
			{
				RemoveAt(index);
			}
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Only Add and Remove carry the item lists needed to hook and unhook ItemUpdated, so
			// Reset, Move and Replace throw instead of leaving handlers attached to items that
			// left.
			if (e.Action != NotifyCollectionChangedAction.Add
				&& e.Action != NotifyCollectionChangedAction.Remove)
			{
				throw new InvalidOperationException($"This collection was not designed to support {e.Action}, side effect could occur.");
			}

			if (e.NewItems != null)
			{
				foreach (T newItem in e.NewItems)
				{
					// Subscribes every added item so its updates are relayed through the internal
					// CollectionChanged event.
					newItem.ItemUpdated += OnItemUpdated;
				}
			}
			if (e.OldItems != null)
			{
				foreach (T item in e.OldItems)
				{
					// Unsubscribes removed items so they stop raising events through this
					// collection and are not kept alive by the handler.
					item.ItemUpdated -= OnItemUpdated;
				}
			}

			base.OnCollectionChanged(e);

			// Raised after the base notification, so listeners of the internal event see the
			// collection already updated.
			this.CollectionChanged?.Invoke(this, e);
		}

		private void OnItemUpdated(object sender, EventArgs e)
		{
			// This somewhat breaks the contract seen in IObservableItem.ItemUpdated. The behavior here is that we
			// alert the observer that something in the collection is changing. The contract of ItemUpdated is giving
			// the observer the ability to either hook directly on the item itself but most of the time this event is
			// omitted in the collection, which defeats the purpose. So here, the point is to pass along the EventArgs
			// corresponding to the ItemUpdated events in order to allow the observer to get more
			// details about the cause of the change.

			var observableSender = sender as IObservableItem;

			// Does not break the contract of ItemUpdated.
			CollectionChanged?.Invoke(this, new EventArgs<(IObservableItem, object)>((observableSender, observableSender.ExtractDataFromItemUpdatedEvent(e))));
		}
	}
}
