/*
 * Maintains the receiver's list of connectable items (transmitters and aggregations) and reports
 * their additions, updates and removals to subscribers. Event handlers called from other
 * components only enqueue work with a priority; ProcessConsumption later takes each entry off the
 * queue and dispatches on its runtime type to one Process method. Those methods alone change
 * listStoreItemsById and publish each item as JSON through WriterAccess. Settings, network state
 * and credentials received earlier are kept in fields and applied to items created later. Each
 * item's own ItemUpdated signal is forwarded to the controller's subscribers through
 * OnItemUpdated.
 */
using AppAndDevice;

using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.Rx;
using Solnerel.Types;
using Solnerel.WebServiceModel;

using KVMClient;

using Nito.AsyncEx.Synchronous;

using ServiceStack;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Utilities.Device;
using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
  /// <summary>
  /// Runs the enqueue/consume pipeline on the base ControllerBase, whose queue orders entries by
  /// ListStoreItemPriority.
  /// </summary>
  internal class ListStoreItemController : ControllerBase<ListStoreItemChangedEventArgs, ListStoreItemPriority, Object>, IListStoreItemController
  {
    /// <summary>
    /// Calls the static InitLayouts on ListStoreItemDisplayOutputThumbnailAggregation, so each
    /// construction replaces the layout regions that type holds for all its users.
    /// </summary>
    public ListStoreItemController(Dictionary<Int32, DisplayOutputLayoutRegions> layoutRegionByLayoutId)
      : base(new BasicItemChangeTypeImplementationQueue<ListStoreItemPriority, Object>())
    {
      ListStoreItemDisplayOutputThumbnailAggregation.InitLayouts(layoutRegionByLayoutId);
    }

    /// <summary>
    /// Prefix used in this controller's log messages, for example "[ListStoreItem]".
    /// </summary>
    protected override String ControllerTag
    {
      get { return $"[{nameof(ListStoreItem)}]"; }
    }

    #region Client API

    /// <summary>
    /// Keeps the credentials that GetThumbnailsFromTX later sends to transmitters; it assumes the
    /// argument carries EventArgs&lt;CredentialsExt&gt;.
    /// </summary>
    public void AuthenticationChangedHandler(Object s, EventArgs e)
    {
      loggedInUserCredentials = (e as EventArgs<CredentialsExt>).Value;
    }

    public void RxSettingsChangedHandler(Object sender, EventArgs<RxSettings> e)
    {
      EnqueueItem(e.Value, ListStoreItemPriority.RxSettings);
    }

    /// <summary>
    /// Goes to Queue.EnqueueItem directly, so the queue-count value is not published at enqueue
    /// time here; ProcessConsumption publishes it when the entry is taken.
    /// </summary>
    public void NetworkChangedHandler(Object sender, EventArgs e)
    {
      Queue.EnqueueItem((e as EventArgs<CompleteEthernetInterface>).Value, ListStoreItemPriority.Network);
    }

    /// <summary>
    /// Turns a change notice into a queue item: Added and Removed use the collection-changed
    /// priority, Updated uses the item-update priority, and None, the combined Removed|Added value
    /// and any other value are dropped. Arguments of another type are ignored.
    /// </summary>
    public void ConnectableItemChangedHandler(Object sender, EventArgs e)
    {
      ConnectableItemChangedEventArgs eventArgs = e as ConnectableItemChangedEventArgs;
      if (eventArgs != null)
      {
        switch (eventArgs.Type)
        {
          case ItemChangeType.None:
            // Do nothing
            break;
          case ItemChangeType.Added:
            ConnectableItemTransmitterChangedEventArgs transmitterChangedArgs = eventArgs as ConnectableItemTransmitterChangedEventArgs;
            ConnectableItemAddedQueueItem addedItem;
            // Transmitter notices also carry the snapshot update type and operational mode; other
            // items use the shorter constructor.
            if (transmitterChangedArgs != null)
            {
              addedItem = new ConnectableItemAddedQueueItem(eventArgs.Id, eventArgs.Item, transmitterChangedArgs.SnapshotUpdateType, transmitterChangedArgs.OperationalMode);
            }
            else
            {
              addedItem = new ConnectableItemAddedQueueItem(eventArgs.Id, eventArgs.Item);
            }

            EnqueueItem(addedItem, ListStoreItemPriority.ConnectableItemCollectionChanged);
            break;
          case ItemChangeType.Removed | ItemChangeType.Added:
            // Do nothing
            break;
          case ItemChangeType.Removed:
            EnqueueItem(new ConnectableItemRemovedQueueItem(eventArgs.Id), ListStoreItemPriority.ConnectableItemCollectionChanged);
            break;
          case ItemChangeType.Updated:
            ConnectableItemUpdatedQueueItem updatedItem;
            ConnectableItemTransmitterChangedEventArgs transmitterUpdatedChangedArgs = eventArgs as ConnectableItemTransmitterChangedEventArgs;
            if (transmitterUpdatedChangedArgs != null)
            {
              updatedItem = new ConnectableItemUpdatedQueueItem(eventArgs.Id, eventArgs.Item, transmitterUpdatedChangedArgs.SnapshotUpdateType, transmitterUpdatedChangedArgs.OperationalMode);
            }
            else
            {
              updatedItem = new ConnectableItemUpdatedQueueItem(eventArgs.Id, eventArgs.Item);
            }

            EnqueueItem(updatedItem, ListStoreItemPriority.ConnectableItemUpdate);
            break;
          default:
            // Do nothing
            break;
        }
      }
    }

    /// <summary>
    /// Asks a transmitter for its current thumbnails, keyed by port index, over HTTPS with the
    /// logged-in credentials and a two-second timeout. A blank address or any failure gives null.
    /// WebException and WebServiceException are not logged; other exceptions are logged as
    /// warnings. Each new ListStoreItemTransmitter is given this method as a delegate.
    /// </summary>
    public Dictionary<Int32, ImageFileContent> GetThumbnailsFromTX(String transmitterUuid, String transmitterAddress)
    {
      if (String.IsNullOrWhiteSpace(transmitterAddress))
        return null;
      try
      {
        // The TX doesn't compute new thumbnails.
        RetrieveAllThumbnailsRequest thumbnailsRequest = new RetrieveAllThumbnailsRequest()
        {
          MinimizeData = true
        };
        var response = UnitAccess.Instance.SV2Controller.SendRequest<RetrieveAllThumbnailsResponse>(thumbnailsRequest, "GET", new UnitUri("https://" + transmitterAddress.AddressAsHost()), loggedInUserCredentials, TimeSpan.FromSeconds(2));
        return response.ThumbnailsByPortIndex;
      }
      catch (Exception e)
      {
        if (!(e is WebException) && !(e is WebServiceException))
          Log.Warn($"Failed to retrieve TX thumbnail {transmitterUuid} @ {transmitterAddress}", e);
        return null;
      }
    }

    #endregion //Client API

    #region ThreadedLooper

    /// <summary>
    /// Publishes the queue count again after dequeuing, so the written value follows consumption as
    /// well as enqueuing.
    /// </summary>
    protected override void ProcessConsumption(ReactiveQueueEntry<Object> entry)
    {
      WriterAccess.Instance.AddOrUpdate("Controller.ListStoreItemController.QueueCount", Queue.Count);
      switch (entry.Value)
      {
        case ConnectableItemAddedQueueItem addedItem:
          ProcessAddItem(addedItem.Id, addedItem.Item, addedItem.OperationalMode);
          break;
        case ConnectableItemRemovedQueueItem removedUuid:
          ProcessRemoveItem(removedUuid.Id);
          break;
        case ConnectableItemUpdatedQueueItem updatedItem:
          ProcessUpdateItem(updatedItem.Id, updatedItem.Item, updatedItem.SnapshotUpdateType, updatedItem.OperationalMode);
          break;
        case RxSettings rxSettings:
          ProcessRxSettingsChanged(rxSettings);
          break;
        case CompleteEthernetInterface ethernet:
          ProcessNetworkChanged(ethernet.IsNetworkPresent);
          break;
        default:
          Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !");
          // Do nothing
          break;
      }
    }

    /// <summary>
    /// Acts only when presence actually flips, and then pushes the new value to every aggregation
    /// item; transmitters are left unchanged.
    /// </summary>
    private void ProcessNetworkChanged(Boolean isNetworkPresent)
    {
      if (this.isNetworkPresent != isNetworkPresent)
      {
        this.isNetworkPresent = isNetworkPresent;
        foreach (var item in listStoreItemsById.Values)
          (item as ListStoreItemAggregation)?.Update(this.isNetworkPresent);
      }
    }

    private void EnqueueItem(Object o, ListStoreItemPriority priority)
    {
      Queue.EnqueueItem(o, priority);
      WriterAccess.Instance.AddOrUpdate("Controller.ListStoreItemController.QueueCount", Queue.Count);
    }

    /// <summary>
    /// Replaces the hotkey map and preview flag used for later additions, then applies them to
    /// every stored item. For each item the JSON is written before the update. An Updated event is
    /// raised only when ItemInfo.Update reports a change. An id with no hotkey passes the default
    /// value to Update.
    /// </summary>
    private void ProcessRxSettingsChanged(RxSettings rxSettings)
    {
      invokesByUuid = rxSettings.HotKeys.TransmitterInvokesByUuid;
      useGenericPreview = rxSettings.UseGenericPreview;
      // Update hotkeys everywhere
      foreach (KeyValuePair<String, ListStoreItem> listItem in listStoreItemsById)
      {
        WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ListStoreItemController)}.{nameof(listStoreItemsById)}.[{listItem.Key}]", listItem.Value.ToJson());
        invokesByUuid.TryGetValue(listItem.Key, out var invoke);
        (listItem.Value as ListStoreItemTransmitter)?.UpdateGenericPreviewUsage(rxSettings.UseGenericPreview);
        var updated = listItem.Value.ItemInfo.Update(invoke);
        if (updated)
        {
          var eventArgs = new ListStoreItemChangedEventArgs(listItem.Key, ItemChangeType.Updated) { Info = listItem.Value.ItemInfo.DeepClone() as ListStoreItemInfo };
          listItem.Value.ItemUpdated?.Signal(listItem.Value, eventArgs);
        }
      }
    }

    /// <summary>
    /// Builds a list item from a connectable item and announces it as Added. A known id is logged
    /// and skipped; any type other than transmitter or aggregation is dropped before it is stored.
    /// </summary>
    private void ProcessAddItem(String id, ConnectableItem connectableItem, OperationalMode operationalMode)
    {
      if (listStoreItemsById.ContainsKey(id))
      {
        Log.Warn(($"Trying to add a known item {id}"));
        return;
      }
      ListStoreItem listStoreItem = null;
      invokesByUuid.TryGetValue(id, out var invoke);
      if (connectableItem is ConnectableItemTransmitter transmitter)
      {
        listStoreItem = new ListStoreItemTransmitter(transmitter.Snapshot, transmitter.ConnectableState, operationalMode, invoke, useGenericPreview, GetThumbnailsFromTX);
      }
      else if (connectableItem is ConnectableItemAggregation aggregation)
      {
        // An aggregation receives the transmitters stored at this moment, keyed by Uuid, and
        // subscribes to Changed so it also hears about later changes.
        var transmitterItemsByUuid = listStoreItemsById.Values.OfType<ListStoreItemTransmitter>().ToDictionary(k => k.Uuid);
        var listStoreItemAggregation = new ListStoreItemAggregation(aggregation.AggregationDetails, invoke, transmitterItemsByUuid, isNetworkPresent);
        Changed += listStoreItemAggregation.OnItemUpdated;
        listStoreItem = listStoreItemAggregation;
      }
      else
      {
        return;
      }

      // Added
      listStoreItemsById.Add(id, listStoreItem);
      WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ListStoreItemController)}.{nameof(listStoreItemsById)}.[{id}]", listStoreItem.ToJson());
      // Registering here forwards later per-item changes through OnItemUpdated.
      listStoreItem.ItemUpdated.Register(OnItemUpdated);
      // The Added event holds DeepClone results of the item's parts; Network and Settings stay
      // null when the item has none.
      var eventArgs = new ListStoreItemChangedEventArgs(id, ItemChangeType.Added)
      {
        Info = listStoreItem.ItemInfo.DeepClone() as ListStoreItemInfo,
        Details = listStoreItem.ItemDetails.DeepClone() as ListStoreItemDetails,
        OutputPreviewByIds = new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail>(4),
        Network = listStoreItem.ItemNetwork?.DeepClone() as ListStoreItemNetworkInformation,
        Settings = listStoreItem.ItemSettings?.DeepClone() as ListStoreItemSettings,
        Streams = new ListStoreItemStreams(),
      };
      foreach (var preview in listStoreItem.DisplayOutputThumbnailByOutputId)
        eventArgs.OutputPreviewByIds[preview.Key] = preview.Value?.ShallowClone();
      if (listStoreItem is ListStoreItemTransmitter transmitterItem)
      {
        // Only transmitters have streams. Each stream is sorted by runtime type into the video or
        // audio map; null and other kinds are left out.
        foreach (KeyValuePair<StreamId, StreamedInput> desc in transmitterItem.ItemStreamsByStreamId)
        {
          Object source = desc.Value?.DeepClone();
          if (source is StreamedVideoInput vsi)
          {
            eventArgs.Streams.VideoStreamedInputs[desc.Key] = vsi;
          }
          else if (source is StreamedAudioInput asi)
          {
            eventArgs.Streams.AudioStreamedInputs[desc.Key] = asi;
          }
        }
      }

      SignalBaseChanges(eventArgs);
      Log.Info(($"Item {id} added."));
    }

    /// <summary>
    /// Ids not yet stored are ignored. Aggregations get a freshly built Uuid map of the current
    /// transmitters on each update, so transmitters added since creation are included.
    /// </summary>
    private void ProcessUpdateItem(String id, ConnectableItem item, ItemUpdateType snapshotUpdateType, OperationalMode operationalMode)
    {
      if (listStoreItemsById.TryGetValue(id, out var currentItem))
      {
        if (item is ConnectableItemTransmitter transmitter)
        {
          (currentItem as ListStoreItemTransmitter).Update(transmitter.Snapshot, snapshotUpdateType, transmitter.ConnectableState, operationalMode);
        }
        else if (item is ConnectableItemAggregation aggregation)
        {
          var transmitterItemsByUuid = listStoreItemsById.Values.OfType<ListStoreItemTransmitter>().ToDictionary(k => k.Uuid);
          (currentItem as ListStoreItemAggregation).Update(aggregation.AggregationDetails, transmitterItemsByUuid);
        }
      }
    }

    /// <summary>
    /// Unsubscribes an aggregation from Changed and announces Removed before calling Destroy, so
    /// subscribers hear of the removal while the item still exists. An unknown id does nothing.
    /// </summary>
    private void ProcessRemoveItem(String id)
    {
      if (listStoreItemsById.TryGetValue(id, out var item))
      {
        if (listStoreItemsById.Remove(id))
        {
          WriterAccess.Instance.Remove($"Controller.{nameof(ListStoreItemController)}.{nameof(listStoreItemsById)}.[{id}]");
          if (item is ListStoreItemAggregation agg)
            Changed -= agg.OnItemUpdated;
          SignalBaseChanges(new ListStoreItemChangedEventArgs(id, ItemChangeType.Removed));
        }
        item.Destroy();
        Log.Info(($"Item {id} removed."));
      }
    }

    private void OnItemUpdated(Object sender, ListStoreItemChangedEventArgs e)
    {
      SignalBaseChanges(e);
    }

    #endregion //ThreadedLooper

    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

    /// <summary>
    /// Keyed by the id from the change notices; ProcessRxSettingsChanged looks up hotkeys in
    /// invokesByUuid with these same keys.
    /// </summary>
    private readonly Dictionary<String, ListStoreItem> listStoreItemsById = new Dictionary<String, ListStoreItem>(19);
    private Credentials loggedInUserCredentials = new Credentials();
    private Dictionary<String, KeyCombination> invokesByUuid = new Dictionary<String, KeyCombination>(19);
    private Boolean useGenericPreview;
    /// <summary>
    /// Starts as false; only ProcessNetworkChanged changes it, and new aggregations are given its
    /// current value.
    /// </summary>
    private Boolean isNetworkPresent;
  }
}
