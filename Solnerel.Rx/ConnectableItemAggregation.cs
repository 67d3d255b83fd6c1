/*
 * Combines several transmitters, named by a connection mapping, into one connectable item. On
 * construction and on each mapping change, InitializeMappingDependencies rebuilds the
 * per-transmitter sets of used video stream ids, the per-output thumbnail aggregations and the
 * EDID mapping. The ListStoreItemChanged and ConnectionParametersChanged handlers act only for
 * transmitter uuids in those sets. They fold each transmitter's info, details, streams and
 * previews into the aggregate, and store its connection parameters cut down to the used streams.
 * AddKnownTransmitter does the same folding without raising events, and Destroy must be called to
 * drop both event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Utilities.Device;
using AppAndDevice;
using Solnerel.Types;

namespace Solnerel.Rx
{
  internal class ConnectableItemAggregation : ConnectableItem
  {
    #region Fields

    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

    /// <summary>
    /// Kept so that Update(ConnectionMapping) rebuilds the mapping state with the same
    /// point-to-point choice the constructor got.
    /// </summary>
    private bool isPointToPointEnabled;
    /// <summary>
    /// Holds one set per transmitter uuid, sorted by uuid, with the video stream ids the mapping's
    /// output layouts take from that transmitter. Its keys are the membership test in every handler
    /// and back UsedTransmitters.
    /// </summary>
    private SortedList<string, HashSet<StreamId>> videoStreamIdsByUuid = new SortedList<string, HashSet<StreamId>>(5);
    /// <summary>
    /// UpdateConnection replaces this dictionary with a new one instead of editing it, while
    /// InitializeMappingDependencies clears the current instance in place.
    /// </summary>
    private Dictionary<string, TransmitterConnectionParameters> transmitterConnectionParameterByUuids = new Dictionary<string, TransmitterConnectionParameters>(5);

    #endregion // Fields

    #region Constructor & Destructor

    /// <summary>
    /// Leaves network and settings null. The two event subscriptions keep this instance referenced
    /// until Destroy removes them.
    /// </summary>
    public ConnectableItemAggregation (string name, ConnectionMapping mapping, KeyCombination keyCombination, bool isVolatile, bool isSeamlessSupported, string uuid, bool mappingMismatch, bool isPointToPointEnabled) : base (uuid)
    {
      Mapping = mapping;
      IsVolatile = isVolatile;
      ItemInfo = new ListStoreItemInfoAggregation (uuid, name, keyCombination, isSeamlessSupported, mappingMismatch);
      ItemDetails = new ListStoreItemDetailsAggregation (mapping);
      ItemNetwork = null;
      ItemSettings = null;

      this.isPointToPointEnabled = isPointToPointEnabled;
      // Without a mapping no transmitter is used, so the handlers ignore every update until
      // Update sets a mapping.
      if (Mapping != null) {
        InitializeMappingDependencies (isPointToPointEnabled);
      }

      ConnectionsController.ListStoreItemChanged += OnConnectableItemChanged;
      ConnectableItemTransmitter.ConnectionParametersChanged += OnConnectionParametersChanged;
    }

    #endregion // Constructor & Destructor

    #region Properties

    public bool IsVolatile { get; private set; }

    /// <summary>
    /// Returns the sorted list's key view, so it follows later mapping rebuilds rather than being a
    /// snapshot.
    /// </summary>
    public IList<string> UsedTransmitters { get { return videoStreamIdsByUuid.Keys; } }

    #endregion // Properties

    #region Public Functions

    /// <summary>
    /// Returns true only once UpdateConnection has stored parameters for the uuid. Otherwise
    /// isAppliance is false.
    /// </summary>
    public bool IsAnAppliance (string uuid, out bool isAppliance)
    {
      var hasUuid = transmitterConnectionParameterByUuids.TryGetValue (uuid, out var connectionParameters);
      isAppliance = connectionParameters?.IsAppliance ?? false;
      return hasUuid;
    }

    /// <summary>
    /// Hands out the live dictionary, not a copy.
    /// </summary>
    public override Dictionary<string, TransmitterConnectionParameters> GetTransmitterConnectionParametersByUuids ()
    {
      return transmitterConnectionParameterByUuids;
    }

    /// <summary>
    /// The aggregation's own mapping carries its audio choices; the connection holds every
    /// transmitter the mapping names.
    /// </summary>
    public override Connection CreateConnection (SortedList<int, OutputInformation> digitalOutputsByPortIndex, SortedList<int, AudioInputInformation> audioInputsByPortIndex, ReceiverConnectionSettings receiverSettings)
    {
      if (Mapping == null)
        return null;

      // receiverSettings is dereferenced here, so it must be non-null whenever a mapping is set.
      return new Connection (ItemInfo.Name, Uuid, Mapping, GetTransmitterConnectionParametersByUuids (), EdidMapping, digitalOutputsByPortIndex, audioInputsByPortIndex, receiverSettings.Rs232Settings);
    }

    public override void Destroy()
    {
      ConnectionsController.ListStoreItemChanged -= OnConnectableItemChanged;
      ConnectableItemTransmitter.ConnectionParametersChanged -= OnConnectionParametersChanged;

      base.Destroy ();
    }

    public bool Update (string name, KeyCombination keyCombination)
    {
      return (ItemInfo as ListStoreItemInfoAggregation).Update (name, keyCombination);
    }

    /// <summary>
    /// When the != operator reports a different mapping, all derived state is rebuilt. This
    /// discards stored transmitter info and connection parameters until transmitters report again
    /// or AddKnownTransmitter runs. A null mapping leaves everything empty and EdidMapping null.
    /// </summary>
    public bool Update (ConnectionMapping connectionMapping)
    {
      bool mappingWasUpdated = false;

      if (Mapping != connectionMapping) {
        Mapping = connectionMapping;

        InitializeMappingDependencies (this.isPointToPointEnabled);
        mappingWasUpdated = true;
      }

      return mappingWasUpdated;
    }

    /// <summary>
    /// Ignores transmitters the mapping does not use. Everything is deep-cloned so the aggregate
    /// shares no objects with the transmitter item.
    /// </summary>
    public void AddKnownTransmitter (ConnectableItemTransmitter transmitterItem)
    {
      if (videoStreamIdsByUuid.ContainsKey(transmitterItem.Uuid)) {

        var forceUpdateInfo = new ListStoreItemStreams ();
        foreach (var pair in transmitterItem.ItemStreamsByStreamId) {
          var idAndInput = pair.Value?.DeepClone ();
          // Anything that is not a StreamedVideoInput, including a null value, lands in the audio
          // map. There a failed cast stores null.
          if (idAndInput is StreamedVideoInput) {
            forceUpdateInfo.VideoStreamedInputs[pair.Key] = idAndInput as StreamedVideoInput;

          } else {
            forceUpdateInfo.AudioStreamedInputs[pair.Key] = idAndInput as StreamedAudioInput;
          }
        }

        var displayOutputPreviewByOutputId = new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> (4);
        foreach (var pair in transmitterItem.DisplayOutputThumbnailByOutputId) {
          // A preview of another thumbnail type becomes a null entry.
          var preview = (pair.Value)?.DeepClone () as ListStoreItemDisplayOutputThumbnailTransmitter;
          displayOutputPreviewByOutputId[pair.Key] = preview;
        }

        // The false flag suppresses ItemUpdated, and the same holds for ConnectionChanged in the
        // call below.
        Update (transmitterItem.Uuid, transmitterItem.ItemInfo?.DeepClone () as ListStoreItemInfoTransmitter,
          transmitterItem.ItemDetails?.DeepClone () as ListStoreItemDetailsTransmitter,
          transmitterItem.ItemNetwork?.DeepClone () as ListStoreItemNetworkInformationTransmitter,
          forceUpdateInfo, displayOutputPreviewByOutputId, false);

        UpdateConnection (transmitterItem.ConnectionParameters, false);
      }
    }

    /// <summary>
    /// Publishes a full snapshot of info, details and all output previews whether or not anything
    /// changed. Network and Streams stay null.
    /// </summary>
    public void ForceSignalItemUpdated ()
    {
      var itemId = new ConnectableItemChangedEventArgs (this, ConnectableItemChangeType.Updated) {
        Info = ItemInfo.DeepClone () as ListStoreItemInfoAggregation,
        Details = ItemDetails.DeepClone () as ListStoreItemDetailsAggregation,
        OutputPreviewByIds = new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> ()
      };

      foreach (var pair in DisplayOutputThumbnailByOutputId) {
        var previewByIds = (pair.Value)?.DeepClone () as ListStoreItemDisplayOutputThumbnailAggregation;
        itemId.OutputPreviewByIds[pair.Key] = previewByIds;
      }

      ItemUpdated.Signal (this, itemId);
    }

    #endregion // Public Functions

    #region Event Handling

    /// <summary>
    /// Only Added and Updated changes of transmitters in the current mapping are folded in. Other
    /// change types, such as removal, leave the aggregate as it is.
    /// </summary>
    private void OnConnectableItemChanged (object sender, ConnectableItemChangedEventArgs e)
    {
      var transmitter = e.Item as ConnectableItemTransmitter;
      if (transmitter != null) {

        if (videoStreamIdsByUuid.ContainsKey (transmitter.Uuid)) {
          if (e.Type == ConnectableItemChangeType.Updated || e.Type == ConnectableItemChangeType.Added) {
            Update (transmitter.Uuid, e.Info as ListStoreItemInfoTransmitter,
              e.Details as ListStoreItemDetailsTransmitter,
              e.Network as ListStoreItemNetworkInformationTransmitter,
              e.Streams, e.OutputPreviewByIds, true);
          }
        }
      }
    }

    private void OnConnectionParametersChanged (object sender, EventArgs<TransmitterConnectionParameters> e)
    {
      // e.Value is dereferenced, so the event must carry parameters.
      if (!videoStreamIdsByUuid.ContainsKey (e.Value.Uuid)) return;
      UpdateConnection (e.Value, true);
    }

    #endregion // Event Handling

    #region Private Functions

    /// <summary>
    /// Order matters here. Info is merged first, then details, then the details'
    /// present-and-not-affected flag feeds a second info update, then output previews. The change
    /// flags are collected so at most one ItemUpdated is raised, and only when signalUpdate is set.
    /// </summary>
    private void Update (string transmitterUuid, ListStoreItemInfoTransmitter transmitterInfo,
      ListStoreItemDetailsTransmitter transmitterDetails, ListStoreItemNetworkInformationTransmitter transmitterNetworkInfo,
      ListStoreItemStreams transmitterStreams, Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> outputPreviewByIds, bool signalUpdate)
    {
      bool hasInfoChanged = false;
      var infoAgg = ItemInfo as ListStoreItemInfoAggregation;

      if (transmitterInfo != null) {
        hasInfoChanged = infoAgg.Update (transmitterInfo);
      }

      // Extract the used input streams of the given transmitter
      var inputStreams = new Dictionary<StreamId, StreamedInput>();
      if (transmitterStreams != null) {
        // An unknown transmitter gets an empty set, so none of its video streams pass the filter
        // below.
        if (!videoStreamIdsByUuid.TryGetValue (transmitterUuid, out var usedVideoStreamIds)) {
          usedVideoStreamIds = new HashSet<StreamId> ();
        }

        foreach (var pair in transmitterStreams.VideoStreamedInputs) {
          if (usedVideoStreamIds.Contains (pair.Key)) {
            inputStreams[pair.Key] = pair.Value;
          }
        }

        // Audio inputs are not filtered by the mapping; every audio stream the transmitter reports
        // is passed on.
        foreach (var pair in transmitterStreams.AudioStreamedInputs) {
          inputStreams[pair.Key] = pair.Value;
        }
      }

      // Update current detail info
      var detailsAgg = ItemDetails as ListStoreItemDetailsAggregation;

      // Called even when transmitterStreams is null, in which case it receives an empty stream
      // dictionary.
      bool hasDetailsChanged = detailsAgg.Update (transmitterUuid, transmitterInfo, transmitterDetails,
        transmitterNetworkInfo, inputStreams);

      hasInfoChanged |= infoAgg.Update (detailsAgg.IsDynamicPresentAndNotAffected);

      // Update preview
      var outputIdsAggregated = new HashSet<RxDisplayOutputId> ();

      if (outputPreviewByIds != null) {
        // Convert the update collection to the required input parameters
        var transmitterPreviewByStreamIds = new Dictionary<StreamId, ListStoreItemDisplayOutputThumbnailTransmitter> ();
        foreach (var output in outputPreviewByIds.Values) {
          // There must be exact one stream id associated with a transmitter output preview
          if (output is ListStoreItemDisplayOutputThumbnailTransmitter outputInfo) {
            // Only the first stream id of a preview is used. Previews without ids are skipped, and
            // a later preview with the same first id overwrites an earlier one.
            var streamId = outputInfo.Ids?.ElementAtOrDefault (0);
            if (streamId != null) {
              transmitterPreviewByStreamIds[streamId] = outputInfo;
            }
          }
        }

        // Update the output preview, which is used by the current transmitter
        foreach (var output in DisplayOutputThumbnailByOutputId) {
          // Every aggregated output gets the whole dictionary. Outputs whose layout was null hold
          // no aggregation, count as unchanged and never enter outputIdsAggregated.
          if ((output.Value as ListStoreItemDisplayOutputThumbnailAggregation)?.Update (transmitterPreviewByStreamIds) ?? false)
            outputIdsAggregated.Add (output.Key);
        }
      }

      // Signal the update, if at least one value has changed
      if (signalUpdate) {
        // The event carries only the parts that changed; unchanged parts stay null for receivers.
        if (hasInfoChanged || hasDetailsChanged || outputIdsAggregated.Count > 0) {
          var itemId = new ConnectableItemChangedEventArgs (this, ConnectableItemChangeType.Updated);
          if (hasInfoChanged) {
            itemId.Info = ItemInfo.DeepClone () as ListStoreItemInfoAggregation;
          }

          if (hasDetailsChanged) {
            itemId.Details = ItemDetails.DeepClone () as ListStoreItemDetailsAggregation;
          }

          if (outputIdsAggregated.Count > 0) {
            itemId.OutputPreviewByIds = new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> ();
            foreach (var outputId in outputIdsAggregated) {
              var output = DisplayOutputThumbnailByOutputId[outputId].DeepClone () as ListStoreItemDisplayOutputThumbnailAggregation;
              itemId.OutputPreviewByIds[outputId] = output;
            }
          }

          ItemUpdated.Signal (this, itemId);
        }
      }
    }

    /// <summary>
    /// Keeps only the fixed and variable stream info of streams the mapping uses. For example, if
    /// the mapping uses streams A and C of a transmitter reporting A, B and C, the stored entry
    /// holds A and C. Without a matching set nothing is kept, except in the appliance case below.
    /// </summary>
    private void UpdateConnection (TransmitterConnectionParameters connectionParameters, bool signalUpdate)
    {
      if (connectionParameters == null)
        return;

      // Get the used video stream ids of the transmitter
      if (!videoStreamIdsByUuid.TryGetValue(connectionParameters.Uuid, out var usedVideoStreamIds)) {
        usedVideoStreamIds = new HashSet<StreamId>();
      }

      // Copy only the relevant parameters into the mixed ones
      var fixedStreamInfoByStreamId = new SortedList<StreamId, FixedStreamInfo> (5);
      var variableStreamInfoByStreamId = new SortedList<StreamId, VariableStreamInfo> (5);
      foreach (var streamId in usedVideoStreamIds) {
        if (connectionParameters.FixedStreamInfoByStreamId.TryGetValue (streamId, out var fixedStreamInfo)) {
          fixedStreamInfoByStreamId[streamId] = fixedStreamInfo;
        }
        if (connectionParameters.VariableStreamInfoByStreamId.TryGetValue (streamId, out var variableStreamInfo)) {
          variableStreamInfoByStreamId[streamId] = variableStreamInfo;
        }
      }

      // Do some specific behavior for an Extio 3.0 KVM Appliance. These devices only has 1 video input which is always associated
      // to the last output. So we just need to take the fixed and variable parameters of the last positioned input and relate
      // it to the state of the last output independently from the usage of the detected video stream ids.
      //
      // Additionally its input detection has no query support (therefore no boot mark update is required) and the delay to stream
      // presentation is perfectly stable for an empty PC (no variability to display usage) therefore no variable updates are required.
      if (connectionParameters.IsAppliance) {
        // An empty collection yields the default pair, which the Equals check skips, so nothing is
        // added.
        var lastFixedStreamInfo = connectionParameters.FixedStreamInfoByStreamId.LastOrDefault ();
        if (!lastFixedStreamInfo.Equals (new KeyValuePair<StreamId, FixedStreamInfo> ())) {
          fixedStreamInfoByStreamId[lastFixedStreamInfo.Key] = lastFixedStreamInfo.Value;
        }

        var lastVariableStreamInfo = connectionParameters.VariableStreamInfoByStreamId.LastOrDefault ();
        if (!lastVariableStreamInfo.Equals (new KeyValuePair<StreamId, VariableStreamInfo> ())) {
          variableStreamInfoByStreamId[lastVariableStreamInfo.Key] = lastVariableStreamInfo.Value;
        }
      }

      // Update the item, which holds all connection parameters of all transmitters
      var connectionParameterByUuids = new Dictionary<string, TransmitterConnectionParameters> (transmitterConnectionParameterByUuids);

      var mixedConnectionParameters = new TransmitterConnectionParameters (connectionParameters.Uuid,
        connectionParameters.IsAppliance, connectionParameters.Address, connectionParameters.IsWhiteListMismatched, connectionParameters.IsPresent,
        connectionParameters.Responsiveness, connectionParameters.BootMark, fixedStreamInfoByStreamId, variableStreamInfoByStreamId,
        connectionParameters.GuestInfo, connectionParameters.RoutingScheme, connectionParameters.EdidMark);

      connectionParameterByUuids[mixedConnectionParameters.Uuid] = mixedConnectionParameters;


      // Finish by set the new dictionary
      transmitterConnectionParameterByUuids = connectionParameterByUuids;


      // And signal update
      if (signalUpdate) {
        ConnectionChanged?.Signal (this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Clears every piece of derived state before rebuilding, so leftovers from a previous mapping
    /// never survive.
    /// </summary>
    private void InitializeMappingDependencies (bool isPointToPointEnabled)
    {
      videoStreamIdsByUuid.Clear ();

      DisplayOutputThumbnailByOutputId.Clear ();

      transmitterConnectionParameterByUuids.Clear ();

      (ItemInfo as ListStoreItemInfoAggregation).ResetTransmittersInfo ();
      (ItemDetails as ListStoreItemDetailsAggregation).TransmittersItemByUuid.Clear ();

      if (Mapping != null) {
        // Outputs with a null layout keep their key with a null thumbnail and contribute no stream
        // ids.
        foreach (var pair in Mapping.DisplayOutputLayoutById) {
          if (pair.Value != null) {
            DisplayOutputThumbnailByOutputId[pair.Key] = new ListStoreItemDisplayOutputThumbnailAggregation (pair.Value);

            foreach (var stream in pair.Value.Streams) {
              // Each stream id carries its transmitter uuid. For example, output 1 using T1:s0 and
              // T2:s0 and output 2 using T1:s1 give T1 {s0, s1} and T2 {s0}.
              if (!videoStreamIdsByUuid.TryGetValue (stream.Uuid, out var usedStreamIds)) {
                usedStreamIds = new HashSet<StreamId> ();
                videoStreamIdsByUuid[stream.Uuid] = usedStreamIds;
              }

              usedStreamIds.Add (stream);
            }

          } else {
            DisplayOutputThumbnailByOutputId[pair.Key] = null;
          }
        }


        // The mapping is passed to EdidMapping only when point-to-point is off or no output uses a
        // POINT_TO_POINT layout. Otherwise the mapping's transmitter uuids alone are passed.
        if (isPointToPointEnabled && Mapping.DisplayOutputLayoutById.Any (o => o.Value?.Layout == DisplayOutputLayoutType.POINT_TO_POINT)) {
          EdidMapping = new EdidMapping (new HashSet<string> (videoStreamIdsByUuid.Keys));
        } else {
          EdidMapping = new EdidMapping (new HashSet<string> (videoStreamIdsByUuid.Keys), Mapping);
        }

        (ItemDetails as ListStoreItemDetailsAggregation).Update (Mapping);

      } else {
        EdidMapping = null;
      }
    }

    #endregion // Private Functions
  }
}
