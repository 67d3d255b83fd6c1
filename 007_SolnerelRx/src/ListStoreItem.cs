using System.Collections.Generic;
using Solnerel.Types;
using AppAndDevice;
using Solnerel.KeepAlive;

namespace Solnerel.Rx
{
	/// <summary>
	/// Base of receiver and transmitter list component.
	/// </summary>
	internal abstract class ListStoreItem
	{
		/// <summary>
		/// Fires when an update was applied on this item.
		/// </summary>
		public CleanEvent<ListStoreItemChangedEventArgs> ItemUpdated { get; private set; } = new CleanEvent<ListStoreItemChangedEventArgs>();

		/// <summary>
		/// Need to initialize the UUID.
		/// </summary>
		protected ListStoreItem(string uuid)
		{
			// The UUID is fixed at construction and has no setter, so it stays a stable key for
			// the item's whole lifetime.
			Uuid = uuid;
		}

		/// <summary>
		/// The UUID composing the list item.
		/// </summary>
		public string Uuid { get; }

		/// <summary>
		/// The information describing the item.
		/// </summary>
		public ListStoreItemInfo ItemInfo { get; protected set; }

		/// <summary>
		/// The details about the configuration and the name of the item.
		/// </summary>
		public ListStoreItemDetails ItemDetails { get; protected set; }

		/// <summary>
		/// The network settings for the item.
		/// </summary>
		public ListStoreItemNetworkInformation ItemNetwork { get; protected set; }

		/// <summary>
		/// The descriptive connection settings of the item.
		/// </summary>
		public ListStoreItemSettings ItemSettings { get; protected set; }

		/// <summary>
		/// Get-only and created with room for 4 entries; callers add and remove thumbnails but
		/// never replace the dictionary.
		/// </summary>
		public IDictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> DisplayOutputThumbnailByOutputId { get; } = new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail>(4);

		/// <summary>
		/// Cleans up the internal.
		/// </summary>
		public virtual void Destroy()
		{
			// Drops every subscriber so a destroyed item no longer calls back into observers;
			// subclasses that override this should still call the base.
			ItemUpdated.UnregisterAll();
		}
	}
}
