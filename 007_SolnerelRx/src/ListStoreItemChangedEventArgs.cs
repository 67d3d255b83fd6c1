/*
 * Event data for a change to one list-store item, identified by Id and a change type; the
 * sections, thumbnails and mapping flag are optional and set by whoever raises the event.
 */
namespace Solnerel.Rx {
	using System;
	using System.Collections.Generic;
	using Solnerel.Device;
	using Solnerel.Types;

	internal class ListStoreItemChangedEventArgs : EventArgs, IMatchStringProperty {
		public ListStoreItemChangedEventArgs(string id, ItemChangeType type) {
			this.Id = id;
			this.Type = type;
        }

		public string Id { get; }
		public ItemChangeType Type { get; }
		public ListStoreItemInfo Info { get; set; }
		public ListStoreItemDetails Details { get; set; }
		public ListStoreItemNetworkInformation Network { get; set; }
		public ListStoreItemSettings Settings { get; set; }
		public ListStoreItemStreams Streams { get; set; }
		public Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> OutputPreviewByIds { get; set; }
		public bool HasMappingChanged { get; set; }
		/// <summary>
		/// Id doubles as the value matched through IMatchStringProperty.
		/// </summary>
		public string StringValue => this.Id;
	}
}
