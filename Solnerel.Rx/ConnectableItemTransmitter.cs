/*
 * Keeps one transmitter's state as a connectable item and turns each TxUnitSnapshot passed to
 * Update into per-stream connection info, input items, a display mapping, guest information and
 * list-store items. Update compares the new values with the stored ones and raises
 * ConnectionChanged, the static ConnectionParametersChanged, per-stream video events and
 * ItemUpdated, passing deep clones of whatever changed. Stream slots are created once, on the
 * first connected snapshot with input data, and CreateConnection returns null until then.
 * CreateDefaultMapping builds the display layout and also creates the output thumbnails and the
 * per-stream events that RegisterStreamedInputChanged looks up. Destroy removes every registered
 * stream handler.
 */
using AppAndDevice;
using Solnerel.Types;
using KVMClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solnerel.Rx
{
    /// <summary>
    /// The base item is keyed by the transmitter's Uuid; every StreamId this class creates pairs
    /// that Uuid with a port index.
    /// </summary>
    internal class ConnectableItemTransmitter : ConnectableItem
    {
        /// <summary>
        /// The no-signal counter must exceed this value, so the sixth consecutive qualifying Update
        /// with all inputs dark marks the appliance not connectable.
        /// </summary>
        private const int CountDelayToDisconnectP2PConnectionAllInputNoSignal = 5;
        /// <summary>
        /// Holds one StreamedVideoInput per video input and, for appliances, one
        /// StreamedAudioInput, all filled once at initialization.
        /// </summary>
        public IDictionary<StreamId, StreamedInput> ItemStreamsByStreamId { get; } = new Dictionary<StreamId, StreamedInput>(5);
        private readonly Func<string, StreamId, ImageFileContent> getTxThumbnail;
        private bool isAppliance;
        private string address;
        private string name;
        private bool isInitialized;
        /// <summary>
        /// Stays null unless the first initialization found an appliance; a non-null value turns on
        /// the audio-stream handling in Update.
        /// </summary>
        private StreamId audioStreamId;
        /// <summary>
        /// -1 means no mark is known yet. Only positive marks from a snapshot replace it, so a
        /// missing or zero mark never counts as a change.
        /// </summary>
        private long bootMark = -1;
        private long edidMark = -1;
        /// <summary>
        /// Counts consecutive point-to-point updates in which a connectable appliance reported no
        /// video signal on any input.
        /// </summary>
        private int currentP2PCountNoSignal;
        /// <summary>
        /// One event per video stream. Entries are added only in CreateDefaultMapping, alongside
        /// the thumbnail for the same output.
        /// </summary>
        private Dictionary<StreamId, CleanEvent<StreamedVideoInputChangedEventArgs>> streamedVideoInputEventByStreamId = new Dictionary<StreamId, CleanEvent<StreamedVideoInputChangedEventArgs>>(5);
        private SortedList<StreamId, FixedStreamInfo> fixedStreamInfoByStreamId = new SortedList<StreamId, FixedStreamInfo>(5);
        /// <summary>
        /// Replaced as a whole when any stream changes, instead of being edited in place, so a
        /// half-built set is never stored.
        /// </summary>
        private SortedList<StreamId, VariableStreamInfo> variableStreamInfoByStreamId = new SortedList<StreamId, VariableStreamInfo>(5);
        /// <summary>
        /// Starts empty and is replaced by the settings' set whenever the two differ, which
        /// discards the current mapping.
        /// </summary>
        private HashSet<int> allowedOutputPortIndexes = new HashSet<int>();
        /// <summary>
        /// The previous guest state, handed to each new GuestInformation before the two are
        /// compared.
        /// </summary>
        private GuestInformation guestInformation = new GuestInformation();
        /// <summary>
        /// Static, so one subscription receives parameter changes from every transmitter instance.
        /// </summary>
        public static event EventHandler<EventArgs<TransmitterConnectionParameters>> ConnectionParametersChanged;
        public TransmitterConnectionParameters ConnectionParameters { get; private set; }

        /// <summary>
        /// ItemSettings stays null until an Update runs with point-to-point enabled.
        /// </summary>
        public ConnectableItemTransmitter(TxUnitSnapshot transmitterSnapshot, KeyCombination keyCombination, HashSet<int> allowedOutputPortIndices, Func<string, StreamId, ImageFileContent> getTxThumbnail) : base(transmitterSnapshot.Uuid)
        {
            this.ItemInfo = new ListStoreItemInfoTransmitter(transmitterSnapshot, keyCombination);
            this.ItemDetails = new ListStoreItemDetailsTransmitter();
            this.ItemNetwork = new ListStoreItemNetworkInformationTransmitter();
            this.ItemSettings = null;
            this.name = transmitterSnapshot.LastKnownFriendlyName;
            this.getTxThumbnail = getTxThumbnail;
            // Transmitters without video I/O get no Mapping, no EdidMapping and no thumbnails from
            // here.
            if (transmitterSnapshot.DetailedDeviceType.VideoIOCount() != 0)
            {
                // Besides returning the layout, this call fills the thumbnail slots and stream
                // events for each video port.
                this.Mapping = this.CreateDefaultMapping(transmitterSnapshot.Uuid, transmitterSnapshot.DetailedDeviceType.VideoIOCount(), allowedOutputPortIndices);
                if (this.Mapping != null)
                {
                    this.EdidMapping = new EdidMapping(new HashSet<string> { this.Uuid }, this.Mapping);
                }
            }
        }

        /// <summary>
        /// Steps run in a fixed order: detect mark and address changes, create stream slots once,
        /// rebuild variable stream info into a copy, refresh the mapping and guest info, publish
        /// connection events, then update the list-store items and publish ItemUpdated.
        /// </summary>
        public void Update(TxUnitSnapshot transmitterSnapshot, bool isWhiteListMismatched, KeyCombination keyCombination, ConnectionSettings connectionSettings, string receiverAddress, string receiverNetworkInterfaceID, bool isPointToPointEnabled, bool validDedicatedNetChannelExists, bool useGenericPreview, string receiverFirmwareVersion)
        {
            // Both presence and responsiveness are required; this flag gates initialization and is
            // passed to every thumbnail update.
            bool isConnected = transmitterSnapshot.IsPresent && transmitterSnapshot.Responsiveness == UnitResponsiveness.Responsive;

            bool isBootMarkChanged = false;
            bool isEdidMarkChanged = false;
            // Example: with a stored mark of 100, a snapshot mark of 100 or 0 changes nothing,
            // while 101 is stored and flags a change.
            long bootMark = transmitterSnapshot.Context?.General?.BootMark ?? -1;
            long edidMark = transmitterSnapshot.Context?.General?.EdidSettingsMark ?? -1;
            if (bootMark > 0 && this.bootMark != bootMark)
            {
                this.bootMark = bootMark;
                isBootMarkChanged = true;
            }

            if (edidMark > 0 && this.edidMark != edidMark)
            {
                this.edidMark = edidMark;
                isEdidMarkChanged = true;
            }
            bool isTransmitterConnectionChanged = false;
            // The address comes from the snapshot Uri host, and any difference, including to or
            // from null, counts as a connection change.
            string newAddress = transmitterSnapshot?.Uri?.Host;
            if (this.address != newAddress)
            {
                this.address = newAddress;
                isTransmitterConnectionChanged = true;
            }

            // Computer inputs are any inputs whose AVSupport includes the video flag. Appliance
            // audio inputs are only those that are audio-only with an analog signal type.
            InputInformation[] computerInputsInformation = transmitterSnapshot.Context?.CommonInformation?.InputsInformation?.Where(c => c.AVSupport.HasFlag(AVCombination.Video)).ToArray();
            InputInformation[] applianceInputInformation = transmitterSnapshot.Context?.CommonInformation?.InputsInformation?.Where(c => c.AVSupport == AVCombination.Audio && c.Audio.AudioSignalType == AudioSignalType.Analog).ToArray();
            this.isAppliance = transmitterSnapshot.DetailedDeviceType.IsAppliance();
            // This replaces the name taken from the constructor and becomes null when the snapshot
            // has no common settings.
            this.name = transmitterSnapshot.Context?.CommonSettings?.FriendlyName;

            // Stream slots are created only once, on the first snapshot that is present, connected
            // and carries input information; inputs reported later with new port indexes get no
            // slot and are skipped below.
            if (!this.isInitialized && isConnected && computerInputsInformation != null)
            {
                // Input information is known to be present here.
                foreach (var input in computerInputsInformation)
                {
                    var streamId = new StreamId(transmitterSnapshot.Uuid, input.PortIndex);
                    this.fixedStreamInfoByStreamId[streamId] = CreateFixedStreamInfo(input.AVSupport);
                    this.variableStreamInfoByStreamId[streamId] = new VariableStreamInfo();
                    this.ItemStreamsByStreamId[streamId] = new StreamedVideoInput();
                }

                if (this.isAppliance)
                {
                    // The audio slot's port index is the number of video inputs; for example,
                    // video inputs reported at 0 and 1 put audio at index 2.
                    int audioInputPortIndex = computerInputsInformation.Length;
                    this.audioStreamId = new StreamId(transmitterSnapshot.Uuid, audioInputPortIndex);
                    
                    this.fixedStreamInfoByStreamId[this.audioStreamId] = CreateFixedStreamInfo(AVCombination.Audio);
                    this.variableStreamInfoByStreamId[this.audioStreamId] = new VariableStreamInfo();
                    this.ItemStreamsByStreamId[this.audioStreamId] = new StreamedAudioInput();
                }

                this.isInitialized = true;
            }
            // Collects the streams whose input item is to be cloned into the ItemUpdated arguments
            // and the per-stream events.
            var paramChangedPortIndex = new List<StreamId>(5);

            // The new values go into this copy while comparisons read the stored list, and the
            // copy replaces the stored list only if something changed.
            var newVariableStreamInfoByStreamId = new SortedList<StreamId, VariableStreamInfo>(this.variableStreamInfoByStreamId);

            bool isConnectionChanged = false;
            if (computerInputsInformation != null)
            {
                foreach (var inputInformation in computerInputsInformation)
                {
                    var streamId = new StreamId(transmitterSnapshot.Uuid, inputInformation.PortIndex);
                    var newStreamInfo = CreateVariableStreamInfo(transmitterSnapshot, inputInformation, this.ItemInfo.Name, connectionSettings.ConnectionMethod, receiverAddress, receiverNetworkInterfaceID, isWhiteListMismatched, validDedicatedNetChannelExists);
                    this.variableStreamInfoByStreamId.TryGetValue(streamId, out var streamInfo);
                    // Once any stream has changed, every later stream in this pass also writes its
                    // fresh info. A reported port with no stored info compares against null, so it
                    // counts as changed and gets an entry in the copy even though it has no input
                    // slot.
                    if (isConnectionChanged || newStreamInfo != streamInfo)
                    {
                        newVariableStreamInfoByStreamId[streamId] = newStreamInfo;
                        isConnectionChanged = true;
                    }

                    StreamedInput inputItem;
                    if (this.ItemStreamsByStreamId.TryGetValue(streamId, out inputItem))
                    {
                        // Every reported video input that has a slot is listed, whatever Update
                        // returns; the branch below lists a stream only when Update reports a
                        // change.
                        inputItem.Update(transmitterSnapshot, inputInformation);
                        paramChangedPortIndex.Add(streamId);
                    }
                }
            }
            else
            {
                // With no input data, every known stream except the audio one is refreshed from
                // the snapshot alone.
                var videoStreamId = this.variableStreamInfoByStreamId.Keys.ToList();
                if (this.audioStreamId != null)
                {
                    videoStreamId.Remove(this.audioStreamId);
                }

                // A null input gives no multicast address and false signal flags, so one shared
                // value serves all these streams.
                var newStreamInfo = CreateVariableStreamInfo(transmitterSnapshot, null, this.ItemInfo.Name, connectionSettings.ConnectionMethod, receiverAddress, receiverNetworkInterfaceID, isWhiteListMismatched, validDedicatedNetChannelExists);
                foreach (var streamId in videoStreamId)
                {
                    this.variableStreamInfoByStreamId.TryGetValue(streamId, out var streamInfo);
                    if (isConnectionChanged || newStreamInfo != streamInfo)
                    {
                        isConnectionChanged = true;
                        newVariableStreamInfoByStreamId[streamId] = newStreamInfo;
                    }

                    StreamedInput inputItem;
                    if (this.ItemStreamsByStreamId.TryGetValue(streamId, out inputItem) && inputItem.Update(transmitterSnapshot, null))
                    {
                        paramChangedPortIndex.Add(streamId);
                    }
                }
            }

            // The audio stream is refreshed whether or not video input data arrived, using the
            // first analog audio-only input or null.
            if (this.audioStreamId != null)
            {
                var inputInformation = applianceInputInformation?.FirstOrDefault();
                var newStreamInfo = CreateVariableStreamInfo(transmitterSnapshot, inputInformation, this.ItemInfo.Name, connectionSettings.ConnectionMethod, receiverAddress, receiverNetworkInterfaceID, isWhiteListMismatched, validDedicatedNetChannelExists);
                this.variableStreamInfoByStreamId.TryGetValue(this.audioStreamId, out var streamInfo);
                if (isConnectionChanged || newStreamInfo != streamInfo)
                {
                    newVariableStreamInfoByStreamId[this.audioStreamId] = newStreamInfo;
                    isConnectionChanged = true;
                }


                StreamedInput inputItem;
                if (this.ItemStreamsByStreamId.TryGetValue(this.audioStreamId, out inputItem))
                {
                    inputItem.Update(transmitterSnapshot, inputInformation);
                    paramChangedPortIndex.Add(this.audioStreamId);
                }
            }

            if (isConnectionChanged)
            {
                // Committing the copy counts as a transmitter connection change, so new
                // ConnectionParameters are built below.
                this.variableStreamInfoByStreamId = newVariableStreamInfoByStreamId;
                isTransmitterConnectionChanged = true;
            }
            // A null set from the settings leaves the current one in place. A different set clears
            // the Mapping so it is rebuilt right below.
            if (connectionSettings.AllowedOutputIndexes != null && !this.allowedOutputPortIndexes.SetEquals(connectionSettings.AllowedOutputIndexes))
            {
                this.allowedOutputPortIndexes = connectionSettings.AllowedOutputIndexes;
                this.Mapping = null;
            }

            bool updatedMapping = false;

            // This also runs on any update after a mapping attempt that produced null.
            if (this.Mapping == null && transmitterSnapshot.DetailedDeviceType.VideoIOCount() != 0)
            {
                this.Mapping = this.CreateDefaultMapping(transmitterSnapshot.Uuid, transmitterSnapshot.DetailedDeviceType.VideoIOCount(), this.allowedOutputPortIndexes);
                updatedMapping = this.Mapping != null;
                if (updatedMapping)
                {
                    this.EdidMapping = new EdidMapping(new HashSet<string> { this.Uuid }, this.Mapping);
                }
            }

            // The first Update always builds parameters, and later ones rebuild them whenever
            // responsiveness changes.
            if (this.ConnectionParameters == null || transmitterSnapshot.Responsiveness != this.ConnectionParameters.Responsiveness)
            {
                isTransmitterConnectionChanged = true;
            }

            var txSettings = transmitterSnapshot?.Context?.TxSettings;
            var txInformation = transmitterSnapshot?.Context?.TxInformation;
            if (txInformation != null && txSettings != null)
            {
                // The receiver is named by its friendly name, or by its Uuid if that name is
                // blank, or by an empty string if both are missing.
                var connectedReceiverName = string.IsNullOrWhiteSpace(txInformation.ConnectedReceiverFriendlyName) ? txInformation.ConnectedReceiverUuid ?? string.Empty : txInformation.ConnectedReceiverFriendlyName;
                // Guest friendly names are used when the map has any entries; otherwise the guest
                // Uuids set is used as is.
                var guestReceiverName = (txInformation.ConnectedGuestReceiverFriendlyNamesByUuid?.Count ?? 0) > 0 ? new HashSet<string>(txInformation.ConnectedGuestReceiverFriendlyNamesByUuid.Values) : txInformation.ConnectedGuestReceiverUuids;
                GuestInformation newGuestInformation = new GuestInformation(txSettings.GuestConstraint, connectedReceiverName, guestReceiverName);
                newGuestInformation.InitNewlyConnectedDisconnected(this.guestInformation);

                if (this.guestInformation != newGuestInformation)
                {
                    this.guestInformation = newGuestInformation;
                    isTransmitterConnectionChanged = true;
                }
            }

            // Any of the four changes signals ConnectionChanged, but only some of them rebuild the
            // parameters or raise the static event.
            if (isTransmitterConnectionChanged || updatedMapping || isBootMarkChanged || isEdidMarkChanged)
            {
                // A new mapping alone signals ConnectionChanged but keeps the existing parameters.
                if (isTransmitterConnectionChanged || isEdidMarkChanged || isBootMarkChanged)
                {
                    // When the snapshot has no Tx settings the routing scheme falls back to
                    // Multicast.
                    this.ConnectionParameters = new TransmitterConnectionParameters(this.Uuid, this.isAppliance, this.address, isWhiteListMismatched, transmitterSnapshot.IsPresent, transmitterSnapshot.Responsiveness, this.bootMark, this.fixedStreamInfoByStreamId, this.variableStreamInfoByStreamId, this.guestInformation, transmitterSnapshot?.Context?.TxSettings?.RoutingScheme ?? RoutingScheme.Multicast, this.edidMark);
                }
                this.ConnectionChanged?.Signal(this, EventArgs.Empty);
                if (isTransmitterConnectionChanged)
                {
                    // Changes that affect only the marks update ConnectionParameters without
                    // raising this static event.
                    ConnectionParametersChanged?.Invoke(this, new EventArgs<TransmitterConnectionParameters>(this.ConnectionParameters));
                }
            }

            // Each Update call reports whether its item changed; a details change alone does not
            // trigger ItemUpdated below, and details are only published along with another change.
            var updatedInfo = ((ListStoreItemInfoTransmitter)this.ItemInfo).Update(transmitterSnapshot, isWhiteListMismatched, keyCombination, receiverFirmwareVersion);
            var updatedDetails = ((ListStoreItemDetailsTransmitter)this.ItemDetails).Update(transmitterSnapshot);
            var updatedNetwork = ((ListStoreItemNetworkInformationTransmitter)this.ItemNetwork).Update(transmitterSnapshot);

            var outputPreviewUpdatedIds = new List<RxDisplayOutputId>(4);
            // Every transmitter thumbnail is updated and listed, so any existing thumbnail makes
            // ItemUpdated fire on every call.
            foreach (var item in this.DisplayOutputThumbnailByOutputId)
            {
                ListStoreItemDisplayOutputThumbnailTransmitter listStoreItemDisplayOutputThumbnail = item.Value as ListStoreItemDisplayOutputThumbnailTransmitter;
                if (listStoreItemDisplayOutputThumbnail != null)
                {
                    listStoreItemDisplayOutputThumbnail.Update(transmitterSnapshot, isConnected, isWhiteListMismatched, isBootMarkChanged, useGenericPreview);
                    outputPreviewUpdatedIds.Add(item.Key);
                }
            }

            var updatedSettings = false;
            if (isPointToPointEnabled)
            {
                // Settings are created on first use and kept afterwards, even when point-to-point
                // is later disabled.
                if (this.ItemSettings == null)
                {
                    this.ItemSettings = new ListStoreItemSettingsTransmitter();
                }

                updatedSettings = ((ListStoreItemSettingsTransmitter)this.ItemSettings).Update(transmitterSnapshot);

                if (this.isAppliance)
                {
                    if (((ListStoreItemInfoTransmitter)this.ItemInfo)?.IsConnectable ?? false)
                    {
                        // Null input data resets the counter instead of counting as no signal.
                        if (computerInputsInformation != null && computerInputsInformation.All(s => !s.Video.IsVideoSignalPresent))
                        {
                            this.currentP2PCountNoSignal++;
                        }
                        else
                        {
                            this.currentP2PCountNoSignal = 0;
                        }
                    }
                    else
                    {
                        this.currentP2PCountNoSignal = 0;
                    }

                    // After the appliance is marked not connectable, the next update takes the
                    // branch that resets the counter.
                    if (this.currentP2PCountNoSignal > CountDelayToDisconnectP2PConnectionAllInputNoSignal)
                    {
                        ((ListStoreItemInfoTransmitter)this.ItemInfo).IsConnectable = false;
                        updatedInfo = true;
                    }
                }
            }

            if ((updatedInfo || updatedSettings || updatedNetwork) || (outputPreviewUpdatedIds.Count > 0 || paramChangedPortIndex.Count > 0))
            {
                // Merges thumbnail and input changes for each video stream into a single event
                // argument.
                var outputPreviewUpatesByStreamId = new Dictionary<StreamId, StreamedVideoInputChangedEventArgs>(4);
                var connectableItemChangedEventArgs = new ConnectableItemChangedEventArgs(this, ConnectableItemChangeType.Updated);
                if (updatedInfo)
                {
                    // Subscribers receive deep clones, so they never hold the live list-store
                    // objects that the next Update changes.
                    connectableItemChangedEventArgs.Info = this.ItemInfo.DeepClone() as ListStoreItemInfoTransmitter;
                }

                if (updatedSettings)
                {
                    connectableItemChangedEventArgs.Settings = this.ItemSettings.DeepClone() as ListStoreItemSettingsTransmitter;
                }

                if (updatedDetails)
                {
                    connectableItemChangedEventArgs.Details = this.ItemDetails.DeepClone() as ListStoreItemDetailsTransmitter;
                }

                if (updatedNetwork)
                {
                    connectableItemChangedEventArgs.Network = this.ItemNetwork.DeepClone() as ListStoreItemNetworkInformationTransmitter;
                }

                if (outputPreviewUpdatedIds.Count > 0)
                {
                    connectableItemChangedEventArgs.OutputPreviewByIds = new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail>(5);
                    foreach (var portIndex in outputPreviewUpdatedIds)
                    {
                        var thumbnailItem = this.DisplayOutputThumbnailByOutputId[portIndex]?.DeepClone() as ListStoreItemDisplayOutputThumbnailTransmitter;
                        if (thumbnailItem != null)
                        {
                            connectableItemChangedEventArgs.OutputPreviewByIds[portIndex] = thumbnailItem;
                            StreamId streamId = thumbnailItem.Ids?.ElementAtOrDefault(0); // In Tx we only have a 1:1 mapping between stream and output
                            if (streamId != null)
                            {
                                // An entry already present for the stream keeps its other fields
                                // and only has its thumbnail replaced.
                                if (!outputPreviewUpatesByStreamId.ContainsKey(streamId))
                                {
                                    outputPreviewUpatesByStreamId[streamId] = new StreamedVideoInputChangedEventArgs { Thumbnail = thumbnailItem.Thumbnail, StreamId = streamId };
                                }
                                else
                                {
                                    outputPreviewUpatesByStreamId[streamId].Thumbnail = thumbnailItem.Thumbnail;
                                }
                            }
                        }
                    }
                }

                if (paramChangedPortIndex.Count > 0)
                {
                    connectableItemChangedEventArgs.Streams = new ListStoreItemStreams();
                    foreach (var streamId in paramChangedPortIndex)
                    {
                        // Only the clone's runtime type decides whether it goes into the video or
                        // the audio dictionary.
                        var inputItem = this.ItemStreamsByStreamId[streamId]?.DeepClone();
                        if (inputItem is StreamedVideoInput streamedVideoInput)
                        {
                            connectableItemChangedEventArgs.Streams.VideoStreamedInputs[streamId] = streamedVideoInput;
                            if (outputPreviewUpatesByStreamId.TryGetValue(streamId, out var eventArgs))
                            {
                                outputPreviewUpatesByStreamId[streamId].Input = streamedVideoInput;
                                outputPreviewUpatesByStreamId[streamId].StreamId = streamId;
                            }
                            else
                            {
                                // A stream with an input change but no thumbnail change still gets
                                // a per-stream event, without a thumbnail.
                                outputPreviewUpatesByStreamId[streamId] = new StreamedVideoInputChangedEventArgs { Input = streamedVideoInput, StreamId = streamId };
                            }
                        }
                        else if (inputItem is StreamedAudioInput streamedAudioInput)
                        {
                            connectableItemChangedEventArgs.Streams.AudioStreamedInputs[streamId] = streamedAudioInput;
                        }
                    }
                }

                // The per-stream events fire before ItemUpdated, each carrying the appliance flag.
                foreach (var eventParams in outputPreviewUpatesByStreamId)
                {
                    eventParams.Value.IsAppliance = this.isAppliance;
                    streamedVideoInputEventByStreamId[eventParams.Key].Signal(this, eventParams.Value);
                }
                // A single ItemUpdated carries every changed part. Parts left unset in the
                // arguments did not change in this call.
                this.ItemUpdated.Signal(this, connectableItemChangedEventArgs);
            }
        }

        /// <summary>
        /// Returns false for an invalid id or for a stream with no event. On success the stream's
        /// event is signalled at once with a clone of the current input and the thumbnail of the
        /// output that has the same port index.
        /// </summary>
        public bool RegisterStreamedInputChanged(StreamId id, EventHandler<StreamedVideoInputChangedEventArgs> handler)
        {
            if (id?.IsValid() != true) { return false; }
            if (streamedVideoInputEventByStreamId.TryGetValue(id, out var cleanEvent))
            {
                cleanEvent.Register(handler);
                cleanEvent.Signal(this, new StreamedVideoInputChangedEventArgs
                {
                    Input = ItemStreamsByStreamId.FirstOrDefault(pair => pair.Key == id).Value?.DeepClone() as StreamedVideoInput,
                    StreamId = id,
                    Thumbnail = DisplayOutputThumbnailByOutputId.FirstOrDefault(pair => pair.Key == id.PortIndex.ToRxDisplayOutputId()).Value?.Thumbnail
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Invalid or unknown ids are ignored without error.
        /// </summary>
        public void UnregisterStreamedInputChanged(StreamId id, EventHandler<StreamedVideoInputChangedEventArgs> handler)
        {
            if (id?.IsValid() != true) { return; }
            if (streamedVideoInputEventByStreamId.TryGetValue(id, out var cleanEvent))
            {
                cleanEvent.Unregister(handler);
            }
        }

        /// <summary>
        /// Returns null until Update has created the stream slots. Otherwise it builds a connection
        /// from this transmitter's current mapping with the receiver's audio routing applied.
        /// </summary>
        public override Connection CreateConnection(SortedList<int, OutputInformation> digitalOutputsByPortIndex, SortedList<int, AudioInputInformation> audioInputsByPortIndex, ReceiverConnectionSettings receiverSettings)
        {
            if (!this.isInitialized)
            {
                return null;
            }

            var allTransmitters = this.GetTransmitterConnectionParametersByUuids();
            // Only the back-channel, headphone and line-out sources come from the receiver
            // settings; the four remaining arguments are null.
            var updatedMapping = this.CreateNewConnectionMappingWithAudio(receiverSettings.AudioBackChannel, receiverSettings.AudioBackChannelDestination, receiverSettings.HeadphoneAudioSource, receiverSettings.LineoutAudioSource, null, null, null, null);
            return new Connection(this.name, this.Uuid, updatedMapping, allTransmitters, this.EdidMapping, digitalOutputsByPortIndex, audioInputsByPortIndex, receiverSettings.Rs232Settings);
        }

        public override Dictionary<string, TransmitterConnectionParameters> GetTransmitterConnectionParametersByUuids()
        {
            // The single entry maps this Uuid to ConnectionParameters, which is null until the
            // first Update.
            return new Dictionary<string, TransmitterConnectionParameters> { [this.Uuid] = this.ConnectionParameters };
        }

        /// <summary>
        /// Removes every handler from the per-stream events after the base cleanup.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            foreach (var streamId in this.streamedVideoInputEventByStreamId)
            {
                this.streamedVideoInputEventByStreamId[streamId.Key].UnregisterAll();
            }
        }

        private static FixedStreamInfo CreateFixedStreamInfo(AVCombination type)
        {
            return new FixedStreamInfo(type);
        }

        /// <summary>
        /// The routing address depends on the scheme: under Multicast it is the address at the
        /// input's port index, for example port 1 takes the second address; under Pigeon it is the
        /// receiver's address; under any other scheme, or without Tx settings, it is null. A null
        /// input looks up index -1 and gets null.
        /// </summary>
        private static VariableStreamInfo CreateVariableStreamInfo(TxUnitSnapshot transmitter, InputInformation inputInformation, string transmitterFriendlyName, ConnectionMethod connectionMethod, string receiverAddress, string receiverNetworkInterfaceID, bool isWhiteListMismatched, bool validDedicatedNetChannelExists)
        {
            var transmitterAddress = transmitter?.Uri.Host;
            var address = transmitterAddress;
            string transmitterRoutingAddress = null;
            if (transmitter?.Context?.TxSettings != null)
            {
                var routingScheme = transmitter.Context.TxSettings.RoutingScheme;
                if (routingScheme == RoutingScheme.Multicast)
                {
                    transmitterRoutingAddress = transmitter.Context.TxSettings.MulticastAddresses?.ElementAtOrDefault(inputInformation?.PortIndex ?? -1);
                }
                else if (routingScheme == RoutingScheme.Pigeon)
                {
                    transmitterRoutingAddress = receiverAddress;
                }
            }

            var streamInformation = transmitter?.Context?.TxInformation?.StreamsInformation?.FirstOrDefault(s => s.PortIndex == inputInformation?.PortIndex);
            var transmitterHasStream = transmitter?.IsPresent ?? false;
            // Only a non-null snapshot is required here, unlike transmitterHasStream, which also
            // needs the unit to be present.
            var isTransmitterConnected = transmitter != null;
            var isTransmitterConnectedOnVideoDNC = transmitterHasStream && validDedicatedNetChannelExists;
            var isTransmitterConnectedOnAudioDNC = transmitterHasStream && validDedicatedNetChannelExists;
            // The video and audio DNC flags both need a present transmitter, a valid dedicated
            // channel, a signal on the input and a present stream entry for the same port.
            return new VariableStreamInfo(
                isTransmitterConnected,
                transmitterHasStream,
                isTransmitterConnectedOnVideoDNC && inputInformation?.Video?.IsVideoSignalPresent == true && streamInformation != null && streamInformation.IsPresent,
                isTransmitterConnectedOnAudioDNC && inputInformation?.Audio?.IsAudioSignalPresent == true && streamInformation != null && streamInformation.IsPresent,
                isWhiteListMismatched,
                transmitterRoutingAddress,
                transmitterFriendlyName,
                address,
                inputInformation?.Video?.VideoParameters,
                connectionMethod,
                receiverNetworkInterfaceID);
        }

        /// <summary>
        /// Loops over ports 0 to inputCount-1. A port gets a BestFit layout holding only its own
        /// stream when it is in allowedOutputs and maps to an output id other than None. Example:
        /// with two ports and allowed set {1}, only port 1 is laid out, but thumbnails are created
        /// for both.
        /// </summary>
        private ConnectionMapping CreateDefaultMapping(string uuid, int inputCount, HashSet<int> allowedOutputs)
        {
            var updatedMapping = new ConnectionMapping();
            for (int i = 0; i < inputCount; i++)
            {
                var streamId = new StreamId(uuid, i);
                if (allowedOutputs.Contains(i))
                {
                    var layout = new DisplayOutputLayout { Layout = DisplayOutputLayoutType.BestFit };
                    layout.Streams.Add(streamId);
                    var rxDisplayOutputId = i.ToRxDisplayOutputId();
                    if (rxDisplayOutputId != RxDisplayOutputId.None)
                    {
                        updatedMapping.DisplayOutputLayoutById.Add(rxDisplayOutputId, layout);
                    }
                }

                // Thumbnails and stream events are created only for empty slots, so later rebuilds
                // keep existing thumbnails and registered handlers.
                if (this.DisplayOutputThumbnailByOutputId[i.ToRxDisplayOutputId()] == null)
                {
                    this.DisplayOutputThumbnailByOutputId[i.ToRxDisplayOutputId()] = new ListStoreItemDisplayOutputThumbnailTransmitter(new List<StreamId> { streamId }, this.getTxThumbnail);
                    // The event is added together with the thumbnail, so each stream id is added
                    // once as long as that thumbnail slot stays filled.
                    this.streamedVideoInputEventByStreamId.Add(streamId, new CleanEvent<StreamedVideoInputChangedEventArgs>());
                }
            }
            return updatedMapping;
        }
        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());
    }
}
