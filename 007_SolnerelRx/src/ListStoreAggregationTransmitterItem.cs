using System.Collections.Generic;
using Solnerel.KeepAlive;
using Solnerel.Types;

namespace Solnerel.Rx
{
	/// <summary>
	/// Represents an aggregation of all the <see cref="ListStoreItemTransmitter"/> (or the separate components) that make up a transmitter.
	/// </summary>
	/// <remarks>Careful when referencing those instances. Since they hold local data, as opposed to a full Model-View-Controller design pattern, if a component were to
	/// lose its data source upon a controlled disconnect, you may end up feeding the UI the wrong data. This is why the system ensures that any "presentation view model" is
	/// notified of a component loss of data. This way, even if your local lost it, the system can still be controlled, while leaving your instance available for being selected again.</remarks>
	internal class ListStoreAggregationTransmitterItem
	{
		public ListStoreItemInfoTransmitter Info { get; set; }
		public ListStoreItemDetailsTransmitter Details { get; set; }
		public ListStoreItemSettingsTransmitter Settings { get; set; }
		public ListStoreItemNetworkInformationTransmitter Network { get; set; }

		/// <summary>
		/// Copies the references, not the components: the clone and the source share the same Info,
		/// Details, Settings, Network and StreamedInput objects, but each owns its own dictionary.
		/// </summary>
		public ListStoreAggregationTransmitterItem ShallowClone()
		{
			var instance = new ListStoreAggregationTransmitterItem
			{
				Info = Info,
				Details = Details,
				Settings = Settings,
				Network = Network,
			};

			// The dictionary is get-only, so the clone gets its own dictionary filled entry by
			// entry; adding to or removing from one item's streams leaves the other untouched.
			foreach (var input in ItemStreamsByStreamId)
			{
				instance.ItemStreamsByStreamId[input.Key] = input.Value;
			}

			return instance;
		}

		/// <summary>
		/// Gets the stream objects shared by the control system.
		/// </summary>
		public Dictionary<StreamId, StreamedInput> ItemStreamsByStreamId { get; } = new Dictionary<StreamId, StreamedInput>(5);
	}
}
