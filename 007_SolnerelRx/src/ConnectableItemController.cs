/*
 * Keeps one table of connectable items, keyed by id, holding both transmitters built from unit
 * snapshots and aggregations built from configuration details. The public handlers and flag
 * setters only enqueue a tagged value with a priority. ProcessConsumption then dispatches each
 * consumed entry by its runtime type to a private Process method. Those methods change the
 * dictionary and the cached operational mode, maintenance mode and network flag, then call
 * SignalBaseChanges with a ShallowClone of the changed item. Adds, removes and enqueues also
 * publish the item JSON or the queue count through WriterAccess under keys built from the
 * controller name. AddVolatileAggregation is the one public call that waits, for up to 2 seconds,
 * until its entry has been consumed.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Types;
using Nito.AsyncEx;
using ServiceStack;
using Utilities.Device;
using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
    /// <summary>
    /// The payload type is object, so every queued value, whether a snapshot wrapper, a tuple, a
    /// list or a string, is told apart only by pattern matching in ProcessConsumption.
    /// </summary>
    internal class ConnectableItemController
        : ControllerBase<ConnectableItemChangedEventArgs, ConnectableItemPriority, object>
        , IConnectableItemController
        , IConnectableItemControllerEvents
        , IConnectableItemControllerClient
    {
        /// <summary>
        /// This unit's own serial number, compared with a snapshot's connected receiver uuid and
        /// with its allowed units list.
        /// </summary>
        private readonly string serialNumber;
        /// <summary>
        /// Only the Major part is compared with a snapshot's API version in Update.
        /// </summary>
        private readonly Version apiVersion;
        /// <summary>
        /// Only the Major part is compared with a snapshot's device-to-device API version in
        /// Update.
        /// </summary>
        private readonly Version deviceTodeviceApiVersion;
        /// <summary>
        /// Cached from the latest CommonInformation and passed into every transmitter changed
        /// event; it stays at the enum default until the first change arrives.
        /// </summary>
        private OperationalMode operationalMode;
        /// <summary>
        /// Whenever this changes, the BlockedByMaintenance flag is set or cleared on all
        /// transmitters; new transmitters pick it up in ProcessAddSnapshot.
        /// </summary>
        private TemporaryOperationalMode temporaryOperationalMode;
        /// <summary>
        /// Starts false; only a change of value triggers a recompute of all transmitters.
        /// </summary>
        private bool isNetworkPresent;
        /// <summary>
        /// Transmitters (keyed by snapshot Uuid) and aggregations (keyed by aggregation Id) share
        /// one key space, so ProcessRemove with a given id deletes whichever kind holds it. The 19
        /// is only an initial capacity.
        /// </summary>
        private readonly Dictionary<string, ConnectableItem> connectableItemsById = new Dictionary<string, ConnectableItem>(19);

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Initializes a new instance of the ConnectableItemController class.
        /// </summary>
        public ConnectableItemController(IConstantCommonInformation constantCommonInformation)
            : base(new BasicItemChangeTypeImplementationQueue<ConnectableItemPriority, object>())
        {
            this.serialNumber = constantCommonInformation.SerialNumber;
            // If the string is not a valid version, the field keeps its default null.
            if (Version.TryParse(constantCommonInformation.ApiVersion, out var apiVersion))
            {
                this.apiVersion = apiVersion;
            }

            if (Version.TryParse(constantCommonInformation.DeviceToDeviceApiVersion, out var deviceTodeviceApiVersion))
            {
                this.deviceTodeviceApiVersion = deviceTodeviceApiVersion;
            }
        }

        /// <summary>
        /// Accepts two shapes of args: collection-change args carrying added or removed snapshots,
        /// or a single (item, update type) pair for an in-place update. Any other args type is
        /// ignored.
        /// </summary>
        public void TransmittersCollectionChangedHandler(object sender, EventArgs e)
        {
            if (e is NotifyCollectionChangedEventArgs eventArgs)
            {
                // Additions are enqueued before removals, so a replace action queues the new
                // snapshot before the old one.
                if (eventArgs.NewItems != null)
                {
                    foreach (SecureUnitSnapshot snapshot in eventArgs.NewItems)
                    {
                        // This transmitter is added - we compute all information available in snapshot/context to have complete new object information.
                        ItemUpdateType snapshotUpdateType = ItemUpdateType.None;
                        // A snapshot with no context is queued with None, so it is added without
                        // any computed connectable state.
                        if (snapshot.Context != null)
                        {
                            snapshotUpdateType |= ItemUpdateType.Full;
                        }

                        TxUpdateItem item = new TxUpdateItem(ItemChangeType.Added, snapshot, snapshotUpdateType);
                        EnqueueItem(item, ConnectableItemPriority.TxMonitorTransmittersCollection);
                    }
                }

                if (eventArgs.OldItems != null)
                {
                    foreach (SecureUnitSnapshot snapshot in eventArgs.OldItems)
                    {
                        // A removal needs only the snapshot's Uuid when consumed, so no update
                        // type is carried.
                        TxUpdateItem item = new TxUpdateItem(ItemChangeType.Removed, snapshot, ItemUpdateType.None);
                        EnqueueItem(item, ConnectableItemPriority.TxMonitorTransmittersCollection);
                    }
                }
            }
            else if (e is EventArgs<(IObservableItem, object)> eventArgs2)
            {
                // Item2 must be a boxed ItemUpdateType or the cast throws here on the caller's
                // thread, not on the consumer.
                TxUpdateItem item = new TxUpdateItem(ItemChangeType.Updated, eventArgs2.Value.Item1 as SecureUnitSnapshot, (ItemUpdateType)eventArgs2.Value.Item2);
                // Uses its own priority, separate from collection add and remove entries.
                EnqueueItem(item, ConnectableItemPriority.TxMonitorTransmitterUpdate);
            }
        }

        /// <summary>
        /// An empty id is read by ProcessConnectableStateUpdate as "every transmitter". The
        /// three-element tuple is matched at the ActionCode case in ProcessConsumption.
        /// </summary>
        public void SetConnectableStateFlag(ConnectableState connectableState)
        {
            EnqueueItem(
                (ActionCode.Add, string.Empty, connectableState),
                ConnectableItemPriority.ConnectableStateUpdate);
        }

        /// <summary>
        /// The id is matched against a transmitter's snapshot Uuid; an unknown id or an aggregation
        /// id changes nothing.
        /// </summary>
        public void SetConnectableStateFlag(ConnectableState connectableState, string id)
        {
            EnqueueItem(
                (ActionCode.Add, id, connectableState),
                ConnectableItemPriority.ConnectableStateUpdate);
        }

        /// <summary>
        /// Clears the flag on every transmitter; Remove becomes resetFlag true when consumed.
        /// </summary>
        public void ResetConnectableStateFlag(ConnectableState connectableState)
        {
            EnqueueItem(
                (ActionCode.Remove, string.Empty, connectableState),
                ConnectableItemPriority.ConnectableStateUpdate);
        }

        /// <summary>
        /// Clears the flag on the one transmitter whose snapshot Uuid equals id.
        /// </summary>
        public void ResetConnectableStateFlag(ConnectableState connectableState, string id)
        {
            EnqueueItem(
                (ActionCode.Remove, id, connectableState),
                ConnectableItemPriority.ConnectableStateUpdate);
        }

        /// <summary>
        /// Direct cast: args that are not EventArgs&lt;CommonInformation&gt; throw
        /// InvalidCastException in the caller.
        /// </summary>
        public void CommonInformationChangedHandler(object sender, EventArgs e)
        {
            EnqueueItem(((EventArgs<CommonInformation>)e).Value, ConnectableItemPriority.CommonInformation);
        }

        /// <summary>
        /// Only IsNetworkPresent of the interface is used when consumed.
        /// </summary>
        public void NetworkChangedHandler(object sender, EventArgs e)
        {
            EnqueueItem(((EventArgs<CompleteEthernetInterface>)e).Value, ConnectableItemPriority.Network);
        }

        /// <summary>
        /// The list is the full desired set; ProcessAggregationListUpdate diffs it against what is
        /// held.
        /// </summary>
        public void AggregationsChangedHandler(object sender, EventArgs e)
        {
            EnqueueItem(((EventArgs<List<AggregationConfigDetails>>)e).Value, ConnectableItemPriority.Aggregation);
        }

        /// <summary>
        /// Blocks the caller until the consumer has handled the entry or 2 seconds have passed,
        /// whichever comes first.
        /// </summary>
        public void AddVolatileAggregation(VolatileAggregationConfigDetails aggregationConfigDetails)
        {
            // Starts unset; ProcessConsumption sets it right after ProcessAdd, even when the id
            // already existed and nothing was added.
            AsyncManualResetEvent evt = new AsyncManualResetEvent(false);

            EnqueueItem(
                (aggregationConfigDetails, evt),
                ConnectableItemPriority.Volatile);

            using CancellationTokenSource s = new CancellationTokenSource(TimeSpan.FromMilliseconds(2000));
            // Timing out cancels the wait; the exception is swallowed so the method returns
            // normally in both cases.
            try
            {
                evt.Wait(s.Token);
            }
            catch (OperationCanceledException)
            {
            }

            // IsSet tells a timeout apart from completion. After a timeout the entry is still
            // queued and will be added later.
            if (!evt.IsSet)
            {
                // Test finished but item not yet processed by QUALETRO - some complains if not...
                ConnectableItemController.Log.Warn(
                    "Adding volatile aggregation has timed out.");
            }
        }

        /// <summary>
        /// A bare string payload is read by ProcessConsumption as an id to remove, so this removes
        /// any item with that key, transmitter or aggregation.
        /// </summary>
        public void RemoveVolatileAggregation(string aggregationId)
        {
            EnqueueItem(
                aggregationId,
                ConnectableItemPriority.Volatile);
        }

        /// <summary>
        /// Prefix written into this controller's log messages.
        /// </summary>
        protected override string ControllerTag => "[ConnectableItem]";

        /// <summary>
        /// Handles one consumed entry. Tuples are matched by element count and element types, so
        /// the 2-element volatile pair and the 3-element state update cannot be confused.
        /// </summary>
        protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
        {
            // The count is published here as well as in EnqueueItem, so the value follows both
            // enqueue and consumption.
            WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectableItemController)}.QueueCount", this.Queue.Count);

            switch (entry.Value)
            {
                case TxUpdateItem txUpdateItem:
                    // A change type other than Added, Removed or Updated falls through with no
                    // action and no log.
                    switch (txUpdateItem.ItemType)
                    {
                        case ItemChangeType.Added:
                            this.ProcessAddSnapshot(txUpdateItem.Snapshot);
                            break;
                        case ItemChangeType.Removed:
                            // Transmitter removal shares ProcessRemove with aggregations, keyed by
                            // Uuid.
                            this.ProcessRemove(txUpdateItem.Snapshot.Uuid);
                            break;
                        case ItemChangeType.Updated:
                            this.ProcessUpdateSnapshot(txUpdateItem.Snapshot, txUpdateItem.SnapshotUpdateType);
                            break;
                    }

                    break;
                case CommonInformation commonInformation:
                    this.ProcessCommonInformationUpdate(commonInformation);
                    break;
                case List<AggregationConfigDetails> aggregationsDetails:
                    this.ProcessAggregationListUpdate(aggregationsDetails);
                    break;
                case string aggregationId:
                    this.ProcessRemove(aggregationId);
                    break;
                case (VolatileAggregationConfigDetails volatileAggregationDetails, AsyncManualResetEvent evt):
                    this.ProcessAdd(volatileAggregationDetails);
                    // Releases the caller waiting in AddVolatileAggregation.
                    evt.Set();
                    break;
                case (ActionCode code, string id, ConnectableState connectableState):
                    this.ProcessConnectableStateUpdate(code, connectableState, id);
                    break;
                case CompleteEthernetInterface ethernetInterface:
                    this.ProcessNetworkChanged(ethernetInterface.IsNetworkPresent);
                    break;
                default:
                    // Any other payload type is only logged.
                    ConnectableItemController.Log.Warn($"{this.ControllerTag} Unknown action request {entry} - no processing done !");
                    break;
            }
        }

        /// <summary>
        /// Every enqueue publishes the new queue count.
        /// </summary>
        private void EnqueueItem(object o, ConnectableItemPriority priority)
        {
            this.Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectableItemController)}.QueueCount", this.Queue.Count);
        }

        /// <summary>
        /// Remove maps to resetFlag true. An event is raised only when the transmitter's Update
        /// reports a change, so setting a flag that is already set stays silent.
        /// </summary>
        private void ProcessConnectableStateUpdate(ActionCode code, ConnectableState connectableState, string id)
        {
            bool resetFlag = code == ActionCode.Remove;
            // A null or whitespace id applies the flag to every transmitter; aggregations are
            // skipped by OfType.
            if (string.IsNullOrWhiteSpace(id))
            {
                this.connectableItemsById.Values
                    .OfType<ConnectableItemTransmitter>()
                    .ForEach(i =>
                    {
                        if (i.Update(connectableState, resetFlag))
                        {
                            ConnectableItemTransmitterChangedEventArgs eventArgs =
                                        new ConnectableItemTransmitterChangedEventArgs(
                                            i.Snapshot.Uuid,
                                            i.ShallowClone(),
                                            ItemChangeType.Updated,
                                            ItemUpdateType.ConnectableState,
                                            this.operationalMode);

                            this.SignalBaseChanges(eventArgs);
                        }
                    });
            }
            else
            {
                // Found by a linear scan on Snapshot.Uuid rather than a key lookup; aggregations
                // cast to null and never match. With no match, nothing happens.
                if ((this.connectableItemsById.Values.FirstOrDefault(i => (i as ConnectableItemTransmitter)?.Snapshot.Uuid == id) is ConnectableItemTransmitter connectableItemTransmitter) &&
                    connectableItemTransmitter.Update(connectableState, resetFlag))
                {
                    ConnectableItemTransmitterChangedEventArgs eventArgs =
                                new ConnectableItemTransmitterChangedEventArgs(
                                    connectableItemTransmitter.Snapshot.Uuid,
                                    connectableItemTransmitter.ShallowClone(),
                                    ItemChangeType.Updated,
                                    ItemUpdateType.ConnectableState,
                                    this.operationalMode);

                    this.SignalBaseChanges(eventArgs);
                }
            }
        }

        private void ProcessCommonInformationUpdate(CommonInformation commonInformation)
        {
            // The maintenance flag is handled before the mode change, so transmitters re-evaluated
            // below already carry the new flag.
            if (commonInformation.TemporaryOperationalMode != this.temporaryOperationalMode)
            {
                this.temporaryOperationalMode = commonInformation.TemporaryOperationalMode;
                // Entering Maintenance adds BlockedByMaintenance to all transmitters; any other
                // value removes it. The null id selects all transmitters.
                this.ProcessConnectableStateUpdate(
                    this.temporaryOperationalMode == TemporaryOperationalMode.Maintenance ? ActionCode.Add : ActionCode.Remove,
                    ConnectableState.BlockedByMaintenance,
                    null);
            }

            // The operational mode feeds the whitelist check and the transmitter's own update, so
            // every transmitter is recomputed in full from its cached snapshot.
            if (commonInformation.OperationalMode != this.operationalMode)
            {
                this.operationalMode = commonInformation.OperationalMode;
                foreach (ConnectableItemTransmitter itemTransmitter in this.connectableItemsById.Values.OfType<ConnectableItemTransmitter>())
                {
                    if (this.Update(itemTransmitter, itemTransmitter.Snapshot, ItemUpdateType.Full))
                    {
                        this.SignalBaseChanges(new ConnectableItemTransmitterChangedEventArgs(
                            itemTransmitter.Snapshot.Uuid,
                            itemTransmitter.ShallowClone(),
                            ItemChangeType.Updated,
                            ItemUpdateType.Full,
                            this.operationalMode));
                    }
                }
            }
        }
        private void ProcessAggregationListUpdate(List<AggregationConfigDetails> aggregationsDetails)
        {
            // We have three lists of aggregations :
            // - Aggregations already known by rx.
            // - Aggregations received from new snapshot :
            //    - Aggregations that are already known by the rx.
            //    - Aggregations that are new.
            // - And we do the computation :
            //    - Aggregations to remove = aggregations already known by the rx are not in the received list
            //    - Aggregations to add = aggregations received that are not already known by the rx
            //    - Aggregations to update = aggregations received that are already known by the rx.

            IEnumerable<AggregationConfigDetails> knownAggregationsDetails = this.connectableItemsById.Values
                .OfType<ConnectableItemAggregation>()
                .Select(a => a.AggregationDetails);

            // knownAggregationsDetails is a deferred query over the dictionary, re-run on each
            // Count, foreach and Any below. Collecting the results into lists first keeps those
            // runs from happening while ProcessRemove and ProcessAdd change the dictionary.
            var debugInformation = new StringBuilder(Environment.NewLine);
            debugInformation.AppendLine($"Known aggregations count = {knownAggregationsDetails.Count()}");
            foreach (AggregationConfigDetails knowAg in knownAggregationsDetails)
            {
                debugInformation.AppendLine($"    {knowAg.Id} {knowAg.Name}");
            }

            debugInformation.AppendLine($"Received aggregations count = {aggregationsDetails.Count}");
            foreach (AggregationConfigDetails receivedAg in aggregationsDetails)
            {
                debugInformation.AppendLine($"    {receivedAg.Id} {receivedAg.Name}");
            }

            ConnectableItemController.Log.Debug(debugInformation.ToString());

            // Capacities come from the received count only as a sizing hint; the remove list can
            // grow past it.
            List<AggregationConfigDetails> aggregationsToAdd = new List<AggregationConfigDetails>(aggregationsDetails.Count);
            List<AggregationConfigDetails> aggregationsToUpdate = new List<AggregationConfigDetails>(aggregationsDetails.Count);
            List<AggregationConfigDetails> aggregationsToRemove = new List<AggregationConfigDetails>(aggregationsDetails.Count);

            // Items are matched by Id only. Example: known {A, B} and received {B, C} gives update
            // B, add C and remove A.
            foreach (AggregationConfigDetails aggregationDetails in aggregationsDetails)
            {
                if (knownAggregationsDetails.Any(knownAgg => knownAgg.Id == aggregationDetails.Id))
                {
                    aggregationsToUpdate.Add(aggregationDetails);
                }
                else
                {
                    aggregationsToAdd.Add(aggregationDetails);
                }
            }

            foreach (AggregationConfigDetails knownAggregation in knownAggregationsDetails)
            {
                if (!aggregationsDetails.Any(aggDetails => aggDetails.Id == knownAggregation.Id))
                {
                    aggregationsToRemove.Add(knownAggregation);
                }
            }

            // Removals run first, then additions, then updates. ProcessRemove deletes by key
            // whatever kind of item holds it.
            foreach (AggregationConfigDetails aggDetailsToRemove in aggregationsToRemove)
            {
                this.ProcessRemove(aggDetailsToRemove.Id);
            }

            foreach (AggregationConfigDetails aggDetailsToAdd in aggregationsToAdd)
            {
                // ProcessAdd skips an id already in the dictionary, even when a transmitter holds
                // it.
                this.ProcessAdd(aggDetailsToAdd);
            }

            foreach (AggregationConfigDetails aggDetailsToUpdate in aggregationsToUpdate)
            {
                // Raises an event only if the aggregation reports a change.
                this.Update(aggDetailsToUpdate);
            }
        }

        private void ProcessAddSnapshot(SecureUnitSnapshot snapshot)
        {
            // A duplicate Uuid is logged and ignored, with no event.
            if (this.connectableItemsById.ContainsKey(snapshot.Uuid))
            {
                ConnectableItemController.Log.Info("Item " + snapshot.Uuid + " already added.");
                return;
            }

            ConnectableItemTransmitter connectableItemTransmitter = new ConnectableItemTransmitter(snapshot);
            this.connectableItemsById[snapshot.Uuid] = connectableItemTransmitter;

            // The JSON is recorded before state is computed below, so it shows the item as first
            // created.
            WriterAccess.Instance.AddOrUpdate(
                $"Controller.{nameof(ConnectableItemController)}.{nameof(connectableItemsById)}.[{snapshot.Uuid}]",
                connectableItemTransmitter.ToJson());

            ItemUpdateType itemUpdateType = ItemUpdateType.None;
            // Without context no state is computed and the event goes out with update type None.
            if (snapshot.Context != null)
            {
                itemUpdateType = ItemUpdateType.Full;
                this.Update(connectableItemTransmitter, snapshot, itemUpdateType);
            }

            // New transmitters get the maintenance block that ProcessCommonInformationUpdate
            // already applied to existing ones.
            if (this.temporaryOperationalMode == TemporaryOperationalMode.Maintenance)
            {
                connectableItemTransmitter.Update(ConnectableState.BlockedByMaintenance, false);
            }

            // The Added event carries the update type actually applied, None or Full.
            ConnectableItemTransmitterChangedEventArgs eventArgs =
                        new ConnectableItemTransmitterChangedEventArgs(
                            snapshot.Uuid,
                            connectableItemTransmitter.ShallowClone(),
                            ItemChangeType.Added,
                            itemUpdateType,
                            this.operationalMode);

            this.SignalBaseChanges(eventArgs);

            ConnectableItemController.Log.Info("Item " + snapshot.Uuid + " added.");
        }

        /// <summary>
        /// An unknown id, or an id held by an aggregation, is logged and skipped. An event is
        /// raised only when Update reports a change.
        /// </summary>
        private void ProcessUpdateSnapshot(SecureUnitSnapshot snapshot, ItemUpdateType snapshotUpdateType)
        {
            ConnectableItemTransmitter connectableItemTransmitter = null;
            if (this.connectableItemsById.TryGetValue(snapshot.Uuid, out var item))
            {
                connectableItemTransmitter = item as ConnectableItemTransmitter;
            }

            if (connectableItemTransmitter == null)
            {
                ConnectableItemController.Log.Info("Item " + snapshot.Uuid + " not found.");
                return;
            }

            if (this.Update(connectableItemTransmitter, snapshot, snapshotUpdateType))
            {
                ConnectableItemTransmitterChangedEventArgs eventArgs =
                        new ConnectableItemTransmitterChangedEventArgs(
                            snapshot.Uuid,
                            connectableItemTransmitter.ShallowClone(),
                            ItemChangeType.Updated,
                            snapshotUpdateType,
                            this.operationalMode);

                this.SignalBaseChanges(eventArgs);
            }
        }

        private void ProcessNetworkChanged(bool isNetworkPresent)
        {
            // Nothing happens unless the flag flips.
            if (this.isNetworkPresent != isNetworkPresent)
            {
                this.isNetworkPresent = isNetworkPresent;
                // Uses the cached snapshots and the shorter transmitter Update, so API, whitelist
                // and guest checks are not recomputed here.
                this.UpdateAllTransmittersWithCachedSnapshot(ItemUpdateType.ConnectableState);
            }
        }

        /// <summary>
        /// Updates an existing aggregation. A missing id or a transmitter id is logged and skipped,
        /// and an event is raised only on a change.
        /// </summary>
        private void Update(AggregationConfigDetails aggregationDetails)
        {
            ConnectableItemAggregation connectableItemgAggregation = null;
            if (this.connectableItemsById.TryGetValue(aggregationDetails.Id, out var item))
            {
                connectableItemgAggregation = item as ConnectableItemAggregation;
            }

            if (connectableItemgAggregation == null)
            {
                ConnectableItemController.Log.Info("Item " + aggregationDetails.Id + " not found.");
                return;
            }

            if (connectableItemgAggregation.Update(aggregationDetails))
            {
                ConnectableItemChangedEventArgs eventArgs =
                        new ConnectableItemChangedEventArgs(
                            aggregationDetails.Id,
                            connectableItemgAggregation.ShallowClone(),
                            ItemChangeType.Updated);

                this.SignalBaseChanges(eventArgs);
            }
        }

        /// <summary>
        /// Derives the API, whitelist and guest conditions from the snapshot, then lets the
        /// transmitter decide whether its state changed.
        /// </summary>
        private bool Update(ConnectableItemTransmitter itemTransmitter, SecureUnitSnapshot snapshot, ItemUpdateType snapshotUpdateType)
        {
            bool updated = false;

            // A missing context or an unparsable string leaves the version null.
            Version.TryParse(snapshot.Context?.CommonInformation?.ApiVersion, out Version snapshotApiVersion);
            Version.TryParse(snapshot.Context?.CommonInformation?.DeviceToDeviceApiVersion, out Version snapshotDeviceToDeviceApiVersion);

            // Only Major versions count. Example: local 2.3 with snapshot 2.9 gives no mismatch,
            // and 3.0 gives a mismatch. A null snapshot version makes ?.Major null, which never
            // equals an int, so it also counts as a mismatch.
            bool apiMismatch = snapshotApiVersion?.Major != this.apiVersion.Major || snapshotDeviceToDeviceApiVersion?.Major != this.deviceTodeviceApiVersion.Major;
            bool noGuest = snapshot.Context?.TxSettings?.GuestConstraint != GuestConnectionConstraint.Allow ||
                           String.IsNullOrWhiteSpace(snapshot.Context?.TxInformation?.ConnectedReceiverUuid) ||
                           snapshot.Context.TxInformation.ConnectedReceiverUuid == this.serialNumber;


            // Starting from false, the |= leaves the transmitter's own result.
            updated |= itemTransmitter.Update(
                this.operationalMode,
                this.isNetworkPresent,
                snapshot,
                snapshotUpdateType,
                apiMismatch,
                this.IsWhitelistMistmatch(snapshot),
                noGuest);

            return updated;
        }

        /// <summary>
        /// Used both for list-driven and volatile aggregations. An id already present is logged and
        /// ignored, with no event.
        /// </summary>
        private void ProcessAdd(AggregationConfigDetails aggregationDetails)
        {
            if (this.connectableItemsById.ContainsKey(aggregationDetails.Id))
            {
                ConnectableItemController.Log.Info("Item " + aggregationDetails.Id + " already added.");
                return;
            }

            ConnectableItemAggregation connectableItemgAggregation = new ConnectableItemAggregation(aggregationDetails);
            this.connectableItemsById[aggregationDetails.Id] = connectableItemgAggregation;

            WriterAccess.Instance.AddOrUpdate(
                $"Controller.{nameof(ConnectableItemController)}.{nameof(connectableItemsById)}.[{aggregationDetails.Id}]",
                connectableItemgAggregation.ToJson());

            ConnectableItemController.Log.Info("Item " + aggregationDetails.Id + " is added.");

            ConnectableItemChangedEventArgs eventArgs =
                        new ConnectableItemChangedEventArgs(
                            aggregationDetails.Id,
                            connectableItemgAggregation.ShallowClone(),
                            ItemChangeType.Added);

            this.SignalBaseChanges(eventArgs);
        }

        /// <summary>
        /// Removes either kind of item by key and raises a Removed event with a null item. A blank
        /// id only logs a warning.
        /// </summary>
        private void ProcessRemove(string uuid)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                ConnectableItemController.Log.Warn("Item id is null or empty.");
                return;
            }

            if (this.connectableItemsById.ContainsKey(uuid))
            {
                this.connectableItemsById.Remove(uuid);
                WriterAccess.Instance.Remove($"Controller.{nameof(ConnectableItemController)}.{nameof(connectableItemsById)}.[{uuid}]");
                ConnectableItemController.Log.Info("Item " + uuid + " is removed.");

                ConnectableItemChangedEventArgs eventArgs = new ConnectableItemChangedEventArgs(uuid, null, ItemChangeType.Removed);
                this.SignalBaseChanges(eventArgs);
            }
            else
            {
                ConnectableItemController.Log.Info("Item " + uuid + " not found.");
            }
        }

        /// <summary>
        /// In Edification mode this is never a mismatch. Otherwise it is a mismatch only when an
        /// allowed-units list exists and lacks this serial; a missing list counts as allowed
        /// through ?? true.
        /// </summary>
        private bool IsWhitelistMistmatch(SecureUnitSnapshot snapshot)
        {
            bool whiteListMistmatch = false;

            if (this.operationalMode != OperationalMode.Edification)
            {
                whiteListMistmatch = !(snapshot.Context?.CommonSettings?.AllowedUnits?.Contains(this.serialNumber) ?? true);
            }

            return whiteListMistmatch;
        }

        /// <summary>
        /// Recomputes every transmitter from its cached snapshot and raises an event keyed by the
        /// dictionary key for each one that changed.
        /// </summary>
        private void UpdateAllTransmittersWithCachedSnapshot(ItemUpdateType itemUpdateType)
        {
            foreach (KeyValuePair<string, ConnectableItem> item in this.connectableItemsById)
            {
                if (item.Value is ConnectableItemTransmitter itemTransmitter)
                {
                    if (itemTransmitter.Update(
                        this.operationalMode,
                        this.isNetworkPresent,
                        itemTransmitter.Snapshot,
                        itemUpdateType))
                    {
                        ConnectableItemTransmitterChangedEventArgs eventArgs =
                            new ConnectableItemTransmitterChangedEventArgs(
                                item.Key,
                                itemTransmitter.ShallowClone(),
                                ItemChangeType.Updated,
                                itemUpdateType,
                                this.operationalMode);

                        this.SignalBaseChanges(eventArgs);
                    }
                }
            }
        }

        private enum ActionCode
        {
            Add,
            Remove
        }

        /// <summary>
        /// Queue payload for transmitter changes. The update type is stored boxed in
        /// SpecificReference.
        /// </summary>
        private class TxUpdateItem : IMatchProperty, IMatchIntProperty, IMatchStringProperty
        {
            public TxUpdateItem(ItemChangeType itemType, SecureUnitSnapshot snapshot, ItemUpdateType snapshotUpdateType)
            {
                this.ItemType = itemType;
                this.Snapshot = snapshot;
                this.SpecificReference = snapshotUpdateType;
            }

            public ItemChangeType ItemType { get; }
            public SecureUnitSnapshot Snapshot { get; }
            /// <summary>
            /// Unboxes SpecificReference, treating null as None.
            /// </summary>
            public ItemUpdateType SnapshotUpdateType => this.SpecificReference == null ? ItemUpdateType.None : (ItemUpdateType)this.SpecificReference;

            // Both are equivalent : Content and identifier are the same thing.
            public string StringValue => this.Snapshot.Uuid;

            /// <summary>
            /// Always reports true; assigning to it throws.
            /// </summary>
            public bool SpecificReferenceUsed { get => true; set => throw new NotImplementedException(); }
            public object SpecificReference { get; set; }

            // Not to be used.
            public int IntValue => throw new NotImplementedException();
        }
    }

}
