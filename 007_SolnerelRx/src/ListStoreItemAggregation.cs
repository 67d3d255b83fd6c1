/*
 * Keeps one list-store item that stands for an aggregation: the transmitters referenced by a
 * connection mapping are combined into one entry, and ItemUpdated is raised when that entry
 * changes. InitializeMappingDependencies turns the mapping into two indexes: the stream ids wanted
 * from each transmitter UUID, and one aggregate thumbnail per display output. AddKnownTransmitters
 * then seeds the item from transmitters already known, without signalling. OnItemUpdated has an
 * event-handler signature and forwards changes of referenced transmitters into the private Update,
 * which merges info, filtered streams, details and thumbnails and signals only the changed parts,
 * as clones. The public Update overloads react to a new network state or a new aggregation
 * configuration, and rebuild the indexes when the mapping changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;
using FrameworkHelper;
using Utilities.Device;

namespace Solnerel.Rx
{
    internal class ListStoreItemAggregation : ListStoreItem
    {
        /// <summary>
        /// Builds info and details from the configuration and leaves network and settings null.
        /// Only when a mapping is present does it index the mapping, pull in already-known
        /// transmitters and compute the status; with a null mapping the item starts with no
        /// members.
        /// </summary>
        public ListStoreItemAggregation(
            AggregationConfigDetails aggregationConfigDetails,
            KeyCombination keyCombination,
            Dictionary<string, ListStoreItemTransmitter> transmittersByIds,
            bool isNetworkPresent) : base(aggregationConfigDetails.Id)
        {
            ListStoreItemInfoAggregation info = new ListStoreItemInfoAggregation(
                aggregationConfigDetails.Id, aggregationConfigDetails.Name, keyCombination);
            ItemInfo = info;

            ListStoreItemDetailsAggregation details = new ListStoreItemDetailsAggregation(
                aggregationConfigDetails.ConnectionMapping);
            ItemDetails = details;
            
            ItemNetwork = null;
            ItemSettings = null;

            // Must be set before AddKnownTransmitters, because that method passes this field on to
            // every member merge.
            this.isNetworkPresent = isNetworkPresent;

            if (aggregationConfigDetails.ConnectionMapping != null)
            {
                InitializeMappingDependencies(aggregationConfigDetails.ConnectionMapping);

                AddKnownTransmitters(transmittersByIds);

                // Runs after the members are added, so the status reflects the mapping's dynamic
                // state and the network flag.
                info.Update(details.Mapping.IsDynamicPresentAndNotAffected(), isNetworkPresent);
            }
        }

        /// <summary>
        /// Stores the new network flag and lets the info recompute its status. A deep copy of the
        /// info is signalled only when that reports a change; details and thumbnails are not sent.
        /// </summary>
        public void Update(bool isNetworkPresent)
        {
            this.isNetworkPresent = isNetworkPresent;

            ListStoreItemDetailsAggregation details = (ListStoreItemDetailsAggregation)ItemDetails;

            if ((ItemInfo as ListStoreItemInfoAggregation).Update(
                details.Mapping.IsDynamicPresentAndNotAffected(), this.isNetworkPresent))
            {
                ListStoreItemChangedEventArgs args = new ListStoreItemChangedEventArgs(Uuid, ItemChangeType.Updated);
                args.Info = ItemInfo.DeepClone() as ListStoreItemInfoAggregation;  
                ItemUpdated?.Signal(this, args);
            }
        }


        public void Update(AggregationConfigDetails aggregationConfigDetails,
            Dictionary<string, ListStoreItemTransmitter> transmittersByIds)
        {
            // The name is the only info field taken from the configuration; a changed mapping is
            // detected by the details' own comparison.
            bool isInfoChanged = (ItemInfo as ListStoreItemInfoAggregation).Update(
                aggregationConfigDetails.Name);

            bool isDetailsChanged = (ItemDetails as ListStoreItemDetailsAggregation).Update(
                aggregationConfigDetails.ConnectionMapping);

            if (isInfoChanged || isDetailsChanged)
            {
                ListStoreItemChangedEventArgs args = new ListStoreItemChangedEventArgs(Uuid, ItemChangeType.Updated);
                
                if (isInfoChanged)
                { 
                    args.Info = (ListStoreItemInfo)ItemInfo.DeepClone();
                }

                if (isDetailsChanged)
                {
                    // A new mapping makes both indexes stale, so they are rebuilt and known
                    // transmitters are merged again. Those merges pass signalUpdate false, so they
                    // raise no events of their own and are folded into this one.
                    InitializeMappingDependencies(aggregationConfigDetails.ConnectionMapping);

                    AddKnownTransmitters(transmittersByIds);
                    // Cloned again after the rebuild, because resetting and re-adding members
                    // changes the info; this replaces any clone taken above for a name change.
                    args.Info = (ListStoreItemInfo)ItemInfo.DeepClone();

                    args.HasMappingChanged = true;    
                    args.Details = (ListStoreItemDetailsAggregation)ItemDetails.DeepClone();
                    
                    // The rebuild recreated every thumbnail, so all outputs are sent as shallow
                    // copies. Outputs whose layout was null stay null.
                    if (DisplayOutputThumbnailByOutputId.Count > 0)
                    {
                        args.OutputPreviewByIds = new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail>();
                    
                        foreach (KeyValuePair<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> kv in DisplayOutputThumbnailByOutputId)
                        { 
                            args.OutputPreviewByIds[kv.Key] = kv.Value?.ShallowClone() as ListStoreItemDisplayOutputThumbnailAggregation;
                        }
                    }
                }

                ItemUpdated?.Signal(this, args);
            }
        }

        /// <summary>
        /// Only Added and Updated changes of transmitters that the current mapping references are
        /// merged; other items and other change types are ignored. The event's objects are passed
        /// on without copying, and an update is signalled.
        /// </summary>
        internal void OnItemUpdated(object sender, EventArgs e)
        {
            if (e is ListStoreItemChangedEventArgs args && videoStreamIdsByUuid.ContainsKey(args.Id))
            {
                if (args.Type == ItemChangeType.Updated || args.Type == ItemChangeType.Added)
                {
                    Update(args.Id, 
                        args.Info as ListStoreItemInfoTransmitter, 
                        args.Details as ListStoreItemDetailsTransmitter,
                        args.Settings as ListStoreItemSettingsTransmitter, 
                        args.Network as ListStoreItemNetworkInformationTransmitter,
                        args.Streams,
                        args.OutputPreviewByIds,
                        true,
                        isNetworkPresent);
                }
            }
        }

        /// <summary>
        /// For every transmitter UUID in the mapping index that is also in the given dictionary,
        /// copies the transmitter's streams, thumbnails and item parts through DeepClone or
        /// ShallowClone and merges them without signalling. UUIDs not in the dictionary are skipped
        /// until OnItemUpdated delivers them.
        /// </summary>
        private void AddKnownTransmitters(Dictionary<string, ListStoreItemTransmitter> listStoreTransmitterByIds)
        {
            foreach (string uuid in videoStreamIdsByUuid.Keys)
            {
                if (listStoreTransmitterByIds.TryGetValue(uuid, out ListStoreItemTransmitter transmitter))
                {
                    ListStoreItemStreams streams = new ListStoreItemStreams();
                    foreach (KeyValuePair<StreamId, StreamedInput> kv in transmitter.ItemStreamsByStreamId)
                    {
                        object clone = kv.Value?.DeepClone();
                        // Any clone that is not a StreamedVideoInput is filed under audio.
                        if (clone is StreamedVideoInput)
                        {
                            streams.VideoStreamedInputs[kv.Key] = clone as StreamedVideoInput;
                        }
                        else
                        {
                            streams.AudioStreamedInputs[kv.Key] = clone as StreamedAudioInput;
                        }
                    }


                    Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> outputPreviewByIds = new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail>(4);
                    foreach (KeyValuePair<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> kv in transmitter.DisplayOutputThumbnailByOutputId)
                    {
                        ListStoreItemDisplayOutputThumbnailTransmitter clone = kv.Value?.ShallowClone() as ListStoreItemDisplayOutputThumbnailTransmitter;
                        outputPreviewByIds[kv.Key] = clone;
                    }

                    Update(transmitter.Uuid,
                        transmitter.ItemInfo?.DeepClone() as ListStoreItemInfoTransmitter,
                        transmitter.ItemDetails?.DeepClone() as ListStoreItemDetailsTransmitter,
                        transmitter.ItemSettings?.DeepClone() as ListStoreItemSettingsTransmitter,
                        transmitter.ItemNetwork?.DeepClone() as ListStoreItemNetworkInformationTransmitter,
                        streams,
                        outputPreviewByIds,
                        false,
                        isNetworkPresent);
                }
            }
        }

        /// <summary>
        /// Merges one member transmitter: info, then the streams filtered by the mapping, then
        /// details, then the status from the mapping and network flag, then the output thumbnails.
        /// When signalUpdate is true, it raises one event carrying copies of just the parts that
        /// changed.
        /// </summary>
        private void Update(string transmitterUuid,  
            ListStoreItemInfoTransmitter transmitterInfo, 
            ListStoreItemDetailsTransmitter transmitterDetails,
            ListStoreItemSettingsTransmitter transmitterSettings, 
            ListStoreItemNetworkInformationTransmitter transmitterNetworkInfo, 
            ListStoreItemStreams transmitterStreams,
            Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> outputPreviewByIds,
                    bool signalUpdate,
                    bool isNetworkPresent)
        {
            bool isInfoChanged = false;
            bool isDetailsChanged = false;

            ListStoreItemInfoAggregation infoAggregation = (ListStoreItemInfoAggregation)ItemInfo;
            // A null argument leaves that part untouched, so callers may pass only what changed.
            if (transmitterInfo != null)
            {
                isInfoChanged = infoAggregation.Update(transmitterInfo);
            }


            // Video streams pass only if the mapping lists them for this UUID, while all audio
            // streams pass. Example: the index holds {s1} for this UUID and the transmitter offers
            // video s1, s2 and audio a1, so s1 and a1 are kept.
            Dictionary<StreamId, StreamedInput> transmitterStreamsByStreamId = new Dictionary<StreamId, StreamedInput>();
            if (transmitterStreams != null)
            {
                // A UUID missing from the index gets an empty set: no video passes, but audio
                // still does.
                if (!videoStreamIdsByUuid.TryGetValue(transmitterUuid, out HashSet<StreamId> streamIds))
                {
                    streamIds = new HashSet<StreamId>();
                }

                foreach (KeyValuePair<StreamId, StreamedVideoInput> kv in transmitterStreams.VideoStreamedInputs)
                {
                    if (streamIds.Contains(kv.Key))
                    {
                        transmitterStreamsByStreamId[kv.Key] = kv.Value;
                    }
                }

                foreach (KeyValuePair<StreamId, StreamedAudioInput> kv in transmitterStreams.AudioStreamedInputs)
                {
                    transmitterStreamsByStreamId[kv.Key] = kv.Value;
                }
            }


            ListStoreItemDetailsAggregation detailsAggregation = (ListStoreItemDetailsAggregation)ItemDetails;

            // Creates the member entry on first sight and reports a change whenever any argument
            // is non-null.
            isDetailsChanged = detailsAggregation.Update(transmitterUuid,
                transmitterInfo, transmitterDetails, transmitterSettings, transmitterNetworkInfo, 
                transmitterStreamsByStreamId);


            // OR-ed so that a change from either the transmitter info or the recomputed status
            // counts.
            isInfoChanged |= infoAggregation.Update(detailsAggregation.Mapping.IsDynamicPresentAndNotAffected(), isNetworkPresent);


            HashSet<RxDisplayOutputId> updatedOutputIds = new HashSet<RxDisplayOutputId>();
            if (outputPreviewByIds != null)
            {
                Dictionary<StreamId, ListStoreItemDisplayOutputThumbnailTransmitter> previewByTransmitterId = new Dictionary<StreamId, ListStoreItemDisplayOutputThumbnailTransmitter>();

                foreach (ListStoreItemDisplayOutputThumbnail preview in outputPreviewByIds.Values)
                {
                    ListStoreItemDisplayOutputThumbnailTransmitter previewImpl = preview as ListStoreItemDisplayOutputThumbnailTransmitter;
                    if (previewImpl != null)
                    {
                        // Each transmitter thumbnail is keyed by the first of its ids; thumbnails
                        // with no ids are dropped.
                        StreamId streamId = previewImpl.Ids?.ElementAtOrDefault(0);
                        if (streamId != null)
                        { 
                            previewByTransmitterId[streamId] = previewImpl;
                        }
                    }
                }

                foreach (KeyValuePair<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> kv in DisplayOutputThumbnailByOutputId)
                {
                    // Outputs whose layout was null hold a null thumbnail, which counts as not
                    // updated.
                    if ((kv.Value as ListStoreItemDisplayOutputThumbnailAggregation)?.Update(previewByTransmitterId) ?? false)
                    {
                        updatedOutputIds.Add(kv.Key);
                    }
                }
            }


            // False while seeding from known transmitters, so the caller can report all changes in
            // one event.
            if (signalUpdate)
            {
                if (isInfoChanged || isDetailsChanged || updatedOutputIds.Count > 0)
                {
                    ListStoreItemChangedEventArgs args = new ListStoreItemChangedEventArgs(Uuid, ItemChangeType.Updated);

                    if (isInfoChanged)
                    {
                        args.Info = (ListStoreItemInfoAggregation)ItemInfo.DeepClone();
                    }

                    if (isDetailsChanged)
                    {
                        args.Details = (ListStoreItemDetailsAggregation)ItemDetails.DeepClone();
                    }

                    if (updatedOutputIds.Count > 0)
                    {
                        // Only the outputs that changed are sent, each as a shallow copy.
                        args.OutputPreviewByIds = new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail>();

                        foreach (RxDisplayOutputId outputId in updatedOutputIds)
                        {
                            ListStoreItemDisplayOutputThumbnailAggregation output = 
                                DisplayOutputThumbnailByOutputId[outputId].ShallowClone() as ListStoreItemDisplayOutputThumbnailAggregation;

                            args.OutputPreviewByIds[outputId] = output;         
                        }
                    }

                    ItemUpdated?.Signal(this, args);
                }
            }
        }


        /// <summary>
        /// Rebuilds both indexes from the mapping. Example: output A shows streams u1:s1 and u1:s2,
        /// and output B shows u2:s1; this gives u1 → {s1, s2} and u2 → {s1}, plus one thumbnail
        /// each for A and B.
        /// </summary>
        private void InitializeMappingDependencies(ConnectionMapping mapping)
        {
            // Everything derived from an earlier mapping is cleared first, so members and outputs
            // it referenced do not linger.
            videoStreamIdsByUuid.Clear();
            DisplayOutputThumbnailByOutputId.Clear();

            (ItemInfo as ListStoreItemInfoAggregation).ResetTransmittersInfo();
            (ItemDetails as ListStoreItemDetailsAggregation).TransmittersItemByUuid.Clear();

            if (mapping != null)
            {
                foreach (KeyValuePair<RxDisplayOutputId, DisplayOutputLayout> kv in mapping.DisplayOutputLayoutById)
                {
                    if (kv.Value != null)
                    {
                        DisplayOutputThumbnailByOutputId[kv.Key] = new ListStoreItemDisplayOutputThumbnailAggregation(kv.Value);

                        foreach (StreamId streamId in kv.Value.Streams)
                        {
                            if (!videoStreamIdsByUuid.TryGetValue(streamId.Uuid, out HashSet<StreamId> streamIds))
                            {
                                streamIds = new HashSet<StreamId>();
                                videoStreamIdsByUuid[streamId.Uuid] = streamIds;
                            }
                            streamIds.Add(streamId);
                        }
                    }
                    else
                    {
                        // The key is kept with a null thumbnail, so the output still appears in
                        // the map.
                        DisplayOutputThumbnailByOutputId[kv.Key] = null;
                    }
                }
            }
        }


        /// <summary>
        /// Transmitter UUID to the stream ids the mapping shows from it. It decides which
        /// transmitters are members and which of their video streams are kept.
        /// </summary>
        private readonly SortedList<string, HashSet<StreamId>> videoStreamIdsByUuid =
            new SortedList<string, HashSet<StreamId>>(5);

        /// <summary>
        /// Last known network state; member merges reuse it when recomputing the status.
        /// </summary>
        private bool isNetworkPresent;
    }
}
