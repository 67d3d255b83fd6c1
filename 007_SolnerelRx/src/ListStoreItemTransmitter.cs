/*
 * Represents one transmitter as a list-store item and turns its snapshots into change
 * notifications. The constructor builds the info, details, network and settings parts. If the
 * snapshot has a context it runs Update with AllButPreview; otherwise it only creates the per-port
 * video streams, the output thumbnails and, for appliances, one audio stream. Update passes each
 * snapshot to those streams, the four parts and the thumbnails, and collects what changed. It then
 * raises ItemUpdated once, carrying clones of only the changed pieces. UpdateThumbnails chooses
 * between fetching real thumbnails through the injected callback, a generic preview, and fixed
 * images for the pairing, error and lost states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Solnerel.Types;
using AppAndDevice;
using Solnerel.Device;
using KVMClient;
using NLog;

namespace Solnerel.Rx
{
    internal class ListStoreItemTransmitter : ListStoreItem
    {
        /// <summary>
        /// Keyed by transmitter UUID plus port index and filled once by InitializeAVInstances.
        /// </summary>
        public IDictionary<StreamId, StreamedInput> ItemStreamsByStreamId { get; } = new Dictionary<StreamId, StreamedInput>(5);
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Called with the transmitter UUID and primary host, and returns images keyed by input
        /// port index. When null, only the fixed pairing thumbnails are ever set.
        /// </summary>
        private readonly Func<string, string, Dictionary<int, ImageFileContent>> getTxThumbnails;

        /// <summary>
        /// Set once the containers exist, so later calls to InitializeAVInstances do nothing.
        /// </summary>
        private bool isInitialized;
        private long bootMark = -1; //-1 means the Tx has never updated anything since the bootmark has always a positive value
        /// <summary>
        /// Stays null unless the device type is an appliance. The audio stream is left out of the
        /// bulk stream update when a snapshot has no video inputs.
        /// </summary>
        private StreamId audioStreamId;
        private bool useGenericPreview;

        public ListStoreItemTransmitter(SecureUnitSnapshot transmitterSnapshot,
            ConnectableState connectableState,
            OperationalMode operationalMode,
            KeyCombination keyCombination,
            bool useGenericPreview,
            Func<string, string, Dictionary<int, ImageFileContent>> getTxThumbnails)
            : base(transmitterSnapshot.Uuid)
        {
            ItemInfo = new ListStoreItemInfoTransmitter(transmitterSnapshot, keyCombination);
            ItemDetails = new ListStoreItemDetailsTransmitter(transmitterSnapshot);
            ItemNetwork = new ListStoreItemNetworkInformationTransmitter();
            ItemSettings = new ListStoreItemSettingsTransmitter();

            this.useGenericPreview = useGenericPreview;
            this.getTxThumbnails = getTxThumbnails;

            // With a context, Update also creates the containers. Without one, only the containers
            // are built and no event is raised.
            if (transmitterSnapshot.Context != null)
            {
                Update(transmitterSnapshot, ItemUpdateType.AllButPreview, connectableState, operationalMode);
            }
            else
            {
                InitializeAVInstances(transmitterSnapshot.Uuid, transmitterSnapshot.DetailedDeviceType);
            }
        }

        public void Update(SecureUnitSnapshot transmitterSnapshot,
            ItemUpdateType snapshotUpdateType,
            ConnectableState connectableState,
            OperationalMode operationalMode)
        {
            // These update types return before any state, including the boot mark, is touched.
            if (snapshotUpdateType == ItemUpdateType.NotInterested || snapshotUpdateType == ItemUpdateType.ListStoreItemChanged)
            {
                return;
            }

            var hasRebooted = false;

            //Set up the item
            var videoInputInformation = transmitterSnapshot.Context?.CommonInformation?.InputsInformation
                                                                  ?.Where(c => c.AVSupport.HasFlag(AVCombination.VideoOnly))
                                                                  .ToArray();
            // The system could have both analogue and digital audio.
            var analogueAudioInputInformation = transmitterSnapshot.Context?.CommonInformation?.InputsInformation
                                                                          ?.Where(c => c.AVSupport == AVCombination.AudioOnly &&
                                                                                       c.Audio.AudioSignalType == AudioSignalType.Analogue)
                                                                          .ToArray();

            var streamChanges = new List<StreamId>(5);

            // A missing mark reads as -1 and, like 0, is ignored. Only a positive mark that
            // differs from the stored one counts as a reboot: stored 120 and snapshot 95 set
            // hasRebooted and store 95. Because the field starts at -1, the first positive mark
            // always counts.
            var tempBootMark = transmitterSnapshot.Context?.General?.BootMark ?? -1;
            if (tempBootMark > 0 && bootMark != tempBootMark)
            {
                hasRebooted = true;
                bootMark = tempBootMark;
            }

            // Ensures the containers exist before the lookups below; after its first successful
            // run it does nothing.
            InitializeAVInstances(transmitterSnapshot.Uuid, transmitterSnapshot.DetailedDeviceType);

            // Only streams whose port appears among the video inputs are updated; the other ports
            // keep their state.
            if (videoInputInformation != null)
            {
                foreach (var inputInformation in videoInputInformation)
                {
                    var streamId = new StreamId(transmitterSnapshot.Uuid, inputInformation.PortIndex);
                    if (ItemStreamsByStreamId.TryGetValue(streamId, out var streamContainer))
                    {
                        if (streamContainer.Update(transmitterSnapshot, snapshotUpdateType, inputInformation))
                        {
                            streamChanges.Add(streamId);
                        }
                    }
                }
            }
            else
            {
                // Without input information, every video stream is updated with a null input. The
                // keys are copied into a list so the audio key can be removed from the copy
                // without touching the dictionary.
                var streamIds = ItemStreamsByStreamId.Keys.ToList();
                if (audioStreamId != null)
                {
                    streamIds.Remove(audioStreamId); // Do not clear up the audio
                }

                foreach (var id in streamIds)
                {
                    if (ItemStreamsByStreamId.TryGetValue(id, out var streamContainer))
                    {
                        var hasStreamChanged = streamContainer.Update(transmitterSnapshot, snapshotUpdateType, null);
                        if (hasStreamChanged)
                        {
                            streamChanges.Add(id);
                        }
                    }
                }
            }

            if (audioStreamId != null)
            {
                // Only the first analogue audio-only input is passed; when none is reported, the
                // audio stream receives null.
                var analogueSignal = analogueAudioInputInformation?.FirstOrDefault();
                if (ItemStreamsByStreamId.TryGetValue(audioStreamId, out var audioStreamContainer))
                {
                    var hasStreamChanged = audioStreamContainer.Update(transmitterSnapshot, snapshotUpdateType, analogueSignal);
                    if (hasStreamChanged)
                    {
                        streamChanges.Add(audioStreamId);
                    }
                }
            }

            // Update all the item components
            var hasItemInfoChanged = (ItemInfo as ListStoreItemInfoTransmitter).Update(transmitterSnapshot, snapshotUpdateType, connectableState, operationalMode);
            var hasItemDetailsChanged = (ItemDetails as ListStoreItemDetailsTransmitter).Update(transmitterSnapshot, snapshotUpdateType);
            var hasItemNetworkChanged = (ItemNetwork as ListStoreItemNetworkInformationTransmitter).Update(transmitterSnapshot, snapshotUpdateType);
            var hasItemSettingsChanged = (ItemSettings as ListStoreItemSettingsTransmitter).Update(transmitterSnapshot, snapshotUpdateType, operationalMode);

            // Filled by UpdateThumbnails with every output whose thumbnail changed.
            var thumbnailChangedRxDisplayOutputId = new List<RxDisplayOutputId>(4);
            UpdateThumbnails(transmitterSnapshot, snapshotUpdateType, connectableState, operationalMode, hasRebooted, thumbnailChangedRxDisplayOutputId);

            // A change in details alone does not raise the event; details are attached only when
            // another change triggers it.
            if (hasItemInfoChanged | hasItemSettingsChanged | hasItemNetworkChanged || thumbnailChangedRxDisplayOutputId.Count > 0 || streamChanges.Count > 0)
            {
                var signalArgs = new ListStoreItemChangedEventArgs(Uuid, ItemChangeType.Updated);
                if (hasItemInfoChanged)
                {
                    signalArgs.Info = ItemInfo.DeepClone() as ListStoreItemInfoTransmitter;
                }

                if (hasItemSettingsChanged)
                {
                    signalArgs.Settings = ItemSettings.DeepClone() as ListStoreItemSettingsTransmitter;
                }

                if (hasItemDetailsChanged)
                {
                    signalArgs.Details = ItemDetails.DeepClone() as ListStoreItemDetailsTransmitter;
                }

                if (hasItemNetworkChanged)
                {
                    signalArgs.Network = ItemNetwork.DeepClone() as ListStoreItemNetworkInformationTransmitter;
                }

                if (thumbnailChangedRxDisplayOutputId.Count > 0)
                {
                    signalArgs.OutputPreviewByIds = new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail>(5);
                    foreach (var rxDisplayId in thumbnailChangedRxDisplayOutputId)
                    {
                        // Thumbnails are shallow-cloned while the other parts are deep-cloned; a
                        // clone that is not the transmitter thumbnail type is left out.
                        var image = DisplayOutputThumbnailByOutputId[rxDisplayId]?.ShallowClone() as ListStoreItemDisplayOutputThumbnailTransmitter;
                        if (image != null)
                        {
                            signalArgs.OutputPreviewByIds[rxDisplayId] = image;
                        }
                    }
                }

                if (streamChanges.Count > 0)
                {
                    signalArgs.Streams = new ListStoreItemStreams();
                    foreach (var streamId in streamChanges)
                    {
                        // Each cloned stream is filed under the video or audio map according to
                        // its runtime type.
                        var shallowCloned = ItemStreamsByStreamId[streamId]?.DeepClone();
                        if (shallowCloned is StreamedVideoInput videoInput)
                        {
                            signalArgs.Streams.VideoStreamedInputs[streamId] = videoInput;
                        }
                        else if (shallowCloned is StreamedAudioInput audioStreamedInput)
                        {
                            signalArgs.Streams.AudioStreamedInputs[streamId] = audioStreamedInput;
                        }
                    }
                }

                ItemUpdated?.Signal(this, signalArgs);
            }
        }

        /// <summary>
        /// Stores the new flag; UpdateThumbnails reads it on the next update that reaches the
        /// thumbnail logic.
        /// </summary>
        public bool UpdateGenericPreviewUsage(bool useGenericPreview)
        {
            // return true if value changed
            if (useGenericPreview != this.useGenericPreview)
            {
                this.useGenericPreview = useGenericPreview;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Two video ports give streams on ports 0 and 1, watched by outputs 1 and 2, because
        /// output ids are the port index plus one. An appliance also gets an audio stream on the
        /// next port index, here 2.
        /// </summary>
        private void InitializeAVInstances(string uuid, DetailedDeviceType detailedDeviceType)
        {
            var numberOfDisplayOutput = detailedDeviceType.VideoIOCount();

            // A device type with zero video ports leaves isInitialized false, so a later call can
            // still set things up.
            if (!isInitialized && numberOfDisplayOutput != 0)
            {
                for (var i = 0; i < numberOfDisplayOutput; i++)
                {
                    var streamId = new StreamId(uuid, i);
                    ItemStreamsByStreamId[streamId] = new StreamedVideoInput();
                    DisplayOutputThumbnailByOutputId[(RxDisplayOutputId)(i + 1)] = new ListStoreItemDisplayOutputThumbnailTransmitter(new List<StreamId> { streamId });
                }

                if (detailedDeviceType.IsAppliance())
                {
                    audioStreamId = new StreamId(uuid, numberOfDisplayOutput);
                    ItemStreamsByStreamId[audioStreamId] = new StreamedAudioInput();
                }

                //Only initialize once
                isInitialized = true;
            }
        }

        /// <summary>
        /// Appends every output whose thumbnail reports a change; the caller uses that list to
        /// decide whether to signal.
        /// </summary>
        private void UpdateThumbnails(SecureUnitSnapshot transmitterSnapshot,
            ItemUpdateType snapshotUpdateType,
            ConnectableState connectableState,
            OperationalMode operationalMode,
            bool hasRebooted,
            List<RxDisplayOutputId> thumbnailChangedRxDisplayOutputId)
        {
            // Force thumbnails information even when there is nothing in the thumbnail revision dictionary
            void SetFixedRevisionAndThumbnails(ulong revision, Pixbuf fixedThumbnail, bool isStreamEncrypted, List<RxDisplayOutputId> s)
            {
                // Applies one revision and image to every output and records those whose Update
                // returns true.
                foreach (var displayOutput in DisplayOutputThumbnailByOutputId)
                {
                    if (displayOutput.Value is ListStoreItemDisplayOutputThumbnailTransmitter thumbnail && thumbnail.Update(revision, fixedThumbnail, isStreamEncrypted) == true)
                    {
                        s.Add(displayOutput.Key);
                    }
                }
            }

            // A snapshot carrying none of the context, responsiveness, connectable-state or
            // operational-mode flags leaves the thumbnails untouched.
            if (!snapshotUpdateType.HasFlag(ItemUpdateType.Context) &&
                !snapshotUpdateType.HasFlag(ItemUpdateType.Responsiveness) &&
                !snapshotUpdateType.HasFlag(ItemUpdateType.ConnectableState) &&
                !snapshotUpdateType.HasFlag(ItemUpdateType.OperationalMode))
            {
                return;
            }

            // No callback, Basic mode or a missing context all give revision 0, no image and the
            // encrypted flag set.
            if (getTxThumbnails == null || operationalMode == OperationalMode.Basic || transmitterSnapshot?.Context == null) // This only happens when pairing
            {
                SetFixedRevisionAndThumbnails(0, null, true, thumbnailChangedRxDisplayOutputId);
            }
            else
            {
                //Check that the security and VideoOutputs are the connectable state before querying for previews
                var isStreamEncrypted = transmitterSnapshot.Context.TxSettings?.IsStreamEncrypted ?? true;

                //Otherwise for now don't even query for thumbnails
                if (!connectableState.HasFlag(ConnectableState.TxWasLost) && !connectableState.HasFlag(ConnectableState.Paused))
                {
                    // Error is checked only after lost and paused, so a lost transmitter that also
                    // has an error shows the lost image. A missing TxSettings counts as an
                    // encrypted stream in every branch below.
                    if (!connectableState.HasFlag(ConnectableState.Error))
                    {
                        if (!useGenericPreview)
                        {
                            // A fetch is needed after a reboot, or when any reported input
                            // revision differs from the stored revision of the output it maps to.
                            // Inputs with no matching output are ignored.
                            var aChangeWasFoundInRevision = hasRebooted ||
                                                            transmitterSnapshot.Context.TxInformation.ThumbnailRevisionByInput.Any(kp =>
                                                                DisplayOutputThumbnailByOutputId.TryGetValue(RxDisplayOutputIdHelper.FromPortIndex(kp.Key), out var singleThumbnailRevision)
                                                                && (singleThumbnailRevision as ListStoreItemDisplayOutputThumbnailTransmitter).ThumbnailRevision != kp.Value);

                            if (aChangeWasFoundInRevision)
                            {
                                var getTxThumbnailResponse = getTxThumbnails?.Invoke(transmitterSnapshot.Uuid, transmitterSnapshot.Uri.Primary.Host);
                                // A null response leaves every thumbnail as it was and reports no
                                // thumbnail change.
                                if (getTxThumbnailResponse == null)
                                {
                                    return;
                                }

                                foreach (var thumbnailStruct in getTxThumbnailResponse)
                                {
                                    // Returned images for ports with no reported revision are
                                    // skipped.
                                    if (transmitterSnapshot.Context.TxInformation.ThumbnailRevisionByInput.TryGetValue(thumbnailStruct.Key, out var newRevision))
                                    {
                                        var rxDisplayOutputId = RxDisplayOutputIdHelper.FromPortIndex(thumbnailStruct.Key);
                                        // Multi-user mode holds when a receiver is connected, at
                                        // least one guest receiver is listed and
                                        // ShowPreviewsWhenUserConnected is not true; a null
                                        // setting counts as not true.
                                        var isMultiUserMode = !string.IsNullOrEmpty(transmitterSnapshot.Context.TxInformation.ConnectedReceiverUuid) &&
                                                              transmitterSnapshot.Context.TxInformation.ConnectedGuestReceiverUuids.Any() &&
                                                              transmitterSnapshot.Context.TxSettings?.ShowPreviewsWhenUserConnected != true;

                                        // Update based on what rx display output it reference
                                        if (DisplayOutputThumbnailByOutputId.TryGetValue(rxDisplayOutputId, out var listStoreThumbnail)
                                             && (listStoreThumbnail as ListStoreItemDisplayOutputThumbnailTransmitter).Update(newRevision, thumbnailStruct.Value, isStreamEncrypted, isMultiUserMode))
                                        {
                                            thumbnailChangedRxDisplayOutputId.Add(rxDisplayOutputId);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Use generic preview
                            foreach (var inputInformation in transmitterSnapshot.Context.CommonInformation.InputsInformation)
                            {
                                // Each reported input maps to its output by port index. Connected
                                // inputs get the generic image; disconnected ones get revision 0
                                // and no image.
                                var rxDisplayOutputId = RxDisplayOutputIdHelper.FromPortIndex(inputInformation.PortIndex);

                                if (DisplayOutputThumbnailByOutputId.TryGetValue(rxDisplayOutputId, out var listStoreThumbnail))
                                {
                                    if (inputInformation.IsConnected)
                                    {
                                        if ((listStoreThumbnail as ListStoreItemDisplayOutputThumbnailTransmitter).Update(
                                                 ulong.MaxValue - 4,
                                                 ListStoreItemDisplayOutputThumbnail.GenericThumbnail,
                                                 isStreamEncrypted))
                                        {

                                            thumbnailChangedRxDisplayOutputId.Add(rxDisplayOutputId);
                                        }
                                    }
                                    else
                                    {
                                        if ((listStoreThumbnail as ListStoreItemDisplayOutputThumbnailTransmitter).Update(
                                                0,
                                                null,
                                                isStreamEncrypted))
                                        {

                                            thumbnailChangedRxDisplayOutputId.Add(rxDisplayOutputId);
                                        }
                                    }
                                }
                            }

                            return;
                        }
                    }
                    else
                    {
                        // On error every output shows the contact-admin image. Each fixed state
                        // passes its own revision value.
                        SetFixedRevisionAndThumbnails(ulong.MaxValue - 2,
                            ListStoreItemDisplayOutputThumbnail.ContactAdminThumbnail,
                            true,
                            thumbnailChangedRxDisplayOutputId);
                    }
                }
                else
                {
                    // A lost or paused transmitter shows the lost image on every output.
                    SetFixedRevisionAndThumbnails(ulong.MaxValue - 1,
                        ListStoreItemDisplayOutputThumbnail.TxLostThumbnail,
                        true,
                        thumbnailChangedRxDisplayOutputId);
                }
            }
        }
    }
}
