/*
 * Base for items that link this receiver to a source. It holds the item's identifier, its current
 * ConnectionMapping, per-output thumbnails, the info, details, network and settings snapshots, and
 * two events. Subclasses fill the protected setters and implement CreateConnection and
 * GetTransmitterConnectionParametersByUuids. CreateNewConnectionMappingWithAudio lets them derive
 * a fresh mapping from the current one with new audio and RS-232 routing. Destroy detaches every
 * event handler when the item is dropped.
 */
using System;
using System.Collections.Generic;
using AppAndDevice;
using Solnerel.Types;

namespace Solnerel.Rx
{
    /// <summary>
    /// List store item that represents a connectable item in OSD.
    /// </summary>
    /// <seealso cref="IConnectableItem" />
    internal abstract class ConnectableItem : IConnectableItem
    {
        protected ConnectableItem(string uuid)
        {
            Uuid = uuid;

            // Each of the four output ids is seeded with null, so readers can index the dictionary
            // by any of them without a missing-key exception. A thumbnail is stored later by
            // replacing the null value.
            DisplayOutputThumbnailByOutputId.Add(RxDisplayOutputId.DisplayOutput1, null);
            DisplayOutputThumbnailByOutputId.Add(RxDisplayOutputId.DisplayOutput2, null);
            DisplayOutputThumbnailByOutputId.Add(RxDisplayOutputId.DisplayOutput3, null);
            DisplayOutputThumbnailByOutputId.Add(RxDisplayOutputId.DisplayOutput4, null);
        }

        public string Uuid { get; private set; }

        /// <summary>
        /// True only when the runtime type is ConnectableItemAggregation or derives from it.
        /// </summary>
        public bool IsAggregation => this is ConnectableItemAggregation;

        public ConnectionMapping Mapping { get; protected set; }

        public CleanEvent<EventArgs> ConnectionChanged { get; private set; } = new CleanEvent<EventArgs>();

        public CleanEvent<ConnectableItemChangedEventArgs> ItemUpdated { get; private set; } =
            new CleanEvent<ConnectableItemChangedEventArgs>();

        /// <summary>
        /// The capacity of 4 matches the four display outputs seeded in the constructor.
        /// </summary>
        public IDictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> DisplayOutputThumbnailByOutputId { get; } =
            new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail>(4);

        public ListStoreItemInfo ItemInfo { get; protected set; }

        public ListStoreItemDetails ItemDetails { get; protected set; }

        public ListStoreItemNetworkInformation ItemNetwork { get; protected set; }

        public ListStoreItemSettings ItemSettings { get; protected set; }

        protected EdidMapping EdidMapping { get; set; }

        /// <summary>
        /// Removes all handlers from events.
        /// </summary>
        public virtual void Destroy()
        {
            // The method is virtual so subclasses can release their own resources. An override
            // should still call this so both events lose their handlers.
            ItemUpdated.UnregisterAll();
            ConnectionChanged.UnregisterAll();
        }

        /// <summary>
        /// This constructs the mapping required for an video and audio mapping to the receiver
        /// </summary>
        protected ConnectionMapping CreateNewConnectionMappingWithAudio(RxBackChannelAudioSource audioBackChannel,
            RxBackChannelAudioDestination audioBackChannelDestination, AudioOutputSource headphoneAudioSource,
            AudioOutputSource lineoutAudioSource, RxRegionSelection audioBackChannelDestinationStreamId,
            RxRegionAudioPlaybackSelection headphoneAudioSourceStreamId, RxRegionAudioPlaybackSelection lineoutAudioSourceStreamId,
            RxRegionSelection rs232DestinationRegion)
        {
            // Mapping must already be set before this is called, since its layouts are read below.
            ConnectionMapping newMapping = new ConnectionMapping();
            ConnectionMapping originalMapping = Mapping;
            foreach (KeyValuePair<RxDisplayOutputId, DisplayOutputLayout> pair in originalMapping.DisplayOutputLayoutById)
            {
                // Each layout is deep-cloned, so edits to the new mapping cannot change the
                // mapping still held in Mapping. A null layout stays null under its key.
                newMapping.DisplayOutputLayoutById[pair.Key] = pair.Value?.DeepClone() as DisplayOutputLayout;
            }

            newMapping.AudioBackChannelSource = audioBackChannel;
            newMapping.AudioBackChannelDestination = audioBackChannelDestination;
            newMapping.HeadphoneAudioSource = headphoneAudioSource;
            newMapping.LineoutAudioSource = lineoutAudioSource;

            // The back-channel region is copied only when the destination is HDMI CEC. For any
            // other destination the new mapping keeps ConnectionMapping's default region.
            if (audioBackChannelDestination == RxBackChannelAudioDestination.Hdmi_Cec)
            {
                newMapping.AudioBackChannelDestinationRegion = audioBackChannelDestinationStreamId;
            }

            // Only display outputs 1 and 2 carry a region choice for headphones. Any other
            // headphone source leaves HeadphoneSourceRegion at its default; line out below follows
            // the same rule.
            if (headphoneAudioSource == AudioOutputSource.Display_Output_1 ||
                headphoneAudioSource == AudioOutputSource.Display_Output_2)
            {
                newMapping.HeadphoneSourceRegion = headphoneAudioSourceStreamId;
            }

            if (lineoutAudioSource == AudioOutputSource.Display_Output_1 ||
                lineoutAudioSource == AudioOutputSource.Display_Output_2)
            {
                newMapping.LineoutSourceRegion = lineoutAudioSourceStreamId;
            }

            // Unlike the audio regions, the RS-232 region is set unconditionally.
            newMapping.Rs232DestinationRegion = rs232DestinationRegion;

            return newMapping;
        }

        /// <summary>
        /// Subclasses turn this item into a Connection from the receiver's digital outputs and
        /// audio inputs, both keyed by port index, plus the receiver settings.
        /// </summary>
        public abstract Connection CreateConnection(
            SortedList<int, OutputInformation> digitalOutputsByPortIndex,
            SortedList<int, AudioInputInformation> audioInputsByPortIndex,
            ReceiverConnectionSettings receiverSettings);

        public abstract Dictionary<string, TransmitterConnectionParameters> GetTransmitterConnectionParametersByUuids();
    }
}
