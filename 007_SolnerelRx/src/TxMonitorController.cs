/*
 * Runs a transmitter monitor whose state changes all pass through one priority queue. Outside
 * handlers and the unit monitor's snapshot callback only enqueue items, and ProcessConsumption
 * dispatches each dequeued item by its runtime type to a Process method. Those methods keep the
 * authorized transmitter list, decide per snapshot through IsAllowed whether a unit belongs in it,
 * and tell the monitor to exclude or restore unit UUIDs. A second, lock-guarded list of known
 * units is merged from a file on first activation, refreshed as snapshots arrive, and written back
 * two seconds after its last change. Activation needs at least one address in use and no pending
 * activation delay; Dispose deactivates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using KVMClient;
using Nito.AsyncEx;
using Utilities.Device;
using Utilities.Internal.Shared;

using NLog;

using Logger = AppAndDevice.LoggerExt;

namespace Solnerel.Rx
{
    public partial class TxMonitorController : ControllerBase<EventArgs, TxMonitorPriority, object>, ITxMonitor
    {
        private static readonly Logger Log = new Logger(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Holds only the snapshots that passed IsAllowed; its add, remove and item-update
        /// notifications reach OnCollectionChanged and then the base change signal.
        /// </summary>
        private readonly DetailedObservableCollection<SecureUnitSnapshot> authorizedTransmitters = new DetailedObservableCollection<SecureUnitSnapshot>();

        /// <summary>
        /// Shared unit access object; this controller disposes it in Dispose.
        /// </summary>
        private readonly UnitAccess access = UnitAccess.Instance;
        /// <summary>
        /// Kept in a field so the same delegate instance is registered in ActivateAsync and
        /// unregistered in DeactivateAsync.
        /// </summary>
        private readonly UnitProgressSnapshotDelegate unitProgressSnapshotDelegate;
        private readonly ObservableCollection<KnownUnit> knownTxUnits = new ObservableCollection<KnownUnit>();
        /// <summary>
        /// Guards knownTxUnits, which the consumer, the save timer callback and the thread-pool
        /// loader in LoadKnownUnits all touch.
        /// </summary>
        private readonly object knownTxUnitsSyncLock = new object();

        private OperationalMode currentOperationalMode;
        /// <summary>
        /// Null means every UUID counts as whitelisted (see IsUuidWhiteListed); it is set to null
        /// whenever a whitelist arrives in Direct mode.
        /// </summary>
        private HashSet<string> transmitterWhiteList;
        /// <summary>
        /// Becomes true only once LoadKnownUnits has merged the file; until then ActivateAsync
        /// reloads and SaveKnownUnits writes an empty list.
        /// </summary>
        private bool canBuildKnownUnitsList;
        /// <summary>
        /// Created lazily on the first known-units change and re-armed on each change, so a burst
        /// of changes leads to one save.
        /// </summary>
        private Timer saveKnownTxUnitsTimer;

        private bool acceptDeviceOnSubnetOnly;
        private IPV4Address ipv4AddressInUse;
        private IPV4Address ipv4NetworkMask;
        private IPV6Address ipv6AddressInUse;
        /// <summary>
        /// A value of zero is treated by IsIpAllowed as IPv6 not configured.
        /// </summary>
        private int ipv6PrefixLength;

        /// <summary>
        /// Last point-to-point transmitter and its readiness; TxSnapshotChanged is raised only when
        /// either part differs.
        /// </summary>
        private (SecureUnitSnapshot Snapshot, bool IsReady) p2pTxSnapshot;
        /// <summary>
        /// While true, ActivateAsync returns without doing anything.
        /// </summary>
        private bool delayMonitorActivation;

        private bool isDisposed;
        private bool isActivated;

        /// <summary>
        /// Sorted UUIDs of every unit the monitor reports, kept to detect changes for
        /// AllTransmittersChanged.
        /// </summary>
        private string[] allTransmittersUuid;
        private bool isNetworkPresent;

        public event EventHandler<EventArgs<(SecureUnitSnapshot Snapshot, bool IsReady)>> TxSnapshotChanged;

        public event EventHandler<EventArgs<HashSet<string>>> AllTransmittersChanged;

        public event EventHandler<EventArgs<bool>> MonitoringActivationChanged;


        /// <summary>
        /// Only wires handlers and stores the starting mode; monitoring starts later through
        /// FireFirstEventToInitializeObserver or a delayed-activation release.
        /// </summary>
        public TxMonitorController(Solnerel.Types.OperationalMode operationalMode) : base(new TxMonitorControllerQueue())
        {
            this.authorizedTransmitters.CollectionChanged += this.OnCollectionChanged;
            this.unitProgressSnapshotDelegate = this.UnitMonitorNotificationHandler;
            this.currentOperationalMode = operationalMode;
        }


        protected override string ControllerTag => "[TxMonitor]";

        /// <summary>
        /// Blocks the calling thread on activation (unless delayed) so the monitor is running
        /// before the base class fires its first event.
        /// </summary>
        public override void FireFirstEventToInitializeObserver()
        {
            if (!this.delayMonitorActivation)
                this.ActivateAsync().Wait();
            base.FireFirstEventToInitializeObserver();
        }

        /// <summary>
        /// Each handler casts e with as; an argument of another type makes the Value access throw
        /// NullReferenceException. Only the payload is queued, never processed here.
        /// </summary>
        public void CommonInformationChangedHandler(object sender, EventArgs e)
        {
            this.EnqueueItem((e as EventArgs<CommonInformation>).Value.OperationalMode, TxMonitorPriority.CommonInfo);
        }

        public void CommonSettingsChangedHandler(object sender, EventArgs e)
        {
            // Consumed by the HashSet<string> case of ProcessConsumption.
            this.EnqueueItem((e as EventArgs<CommonSettings>).Value.AllowedUnits, TxMonitorPriority.CommonSettings);
        }

        public void NetworkChangedHandler(object sender, EventArgs e)
        {
            this.EnqueueItem((e as EventArgs<CompleteEthernetInterface>).Value, TxMonitorPriority.Network);
        }

        public void AuthenticationChangedHandler(object sender, EventArgs e)
        {
            this.EnqueueItem((e as EventArgs<CredentialsExt>).Value, TxMonitorPriority.Authentication);
        }

        public void DedicatedNetClientReadyHandler(object o, EventArgs e)
        {
            // The three-element tuple is matched by the positional pattern in ProcessConsumption;
            // the local address is ignored there.
            this.EnqueueItem((e as EventArgs<(string LocalIPAddress, string RemoteIPAddress, bool IsSecureLinkReady)>).Value, TxMonitorPriority.SecureLinkChanged);
        }

        public void RequestSetDelayMonitorActivation(bool activate)
        {
            // Paired with an ActionCode so both boolean requests share one tuple pattern yet stay
            // distinguishable.
            this.EnqueueItem((activate, ActionCode.DelayedActivation), TxMonitorPriority.ActivationDelayed);
        }

        public void RequestSetSubnetFiltering(bool acceptDeviceOnSubnetOnly)
        {
            this.EnqueueItem((acceptDeviceOnSubnetOnly, ActionCode.SubnetOnly), TxMonitorPriority.SubnetFiltering);
        }

        /// <summary>
        /// Restarts monitoring on the consumer thread and waits up to ten seconds for it. Snapshot
        /// updates are cleared and blocked first, the restart event is queued at Blocking priority
        /// and that priority is then blocked, and both are unblocked at the end. If the item can't
        /// be queued, only the snapshot-update priority is unblocked.
        /// </summary>
        public void ImmediateRestart()
        {
            using (var readyEvent = new ManualResetEvent(false))
            {
                this.Queue.ClearAndBlockPriority(TxMonitorPriority.UnitSnapshotUpdate);

                if (this.Queue.EnqueueItem(readyEvent, TxMonitorPriority.Blocking))
                {
                    this.Queue.BlockPriority(TxMonitorPriority.Blocking);
                    WriterAccess.Instance.AddOrUpdate("Controller.TxMonitorController.QueueCount", this.Queue.Count);
                    // Returns after ten seconds even if the consumer hasn't reached the event; the
                    // using block then disposes it, which ProcessConsumption tolerates.
                    readyEvent.WaitOne(TimeSpan.FromSeconds(10));
                    WriterAccess.Instance.AddOrUpdate("Controller.TxMonitorController.QueueCount", this.Queue.Count);
                    this.Queue.UnblockPriority(TxMonitorPriority.Blocking);
                }

                this.Queue.UnblockPriority(TxMonitorPriority.UnitSnapshotUpdate);
            }
        }

        /// <summary>
        /// Dispatches each dequeued item by runtime type. The two tuple cases are positional
        /// patterns over ITuple: the first needs two items of type bool and ActionCode, the second
        /// three items whose last two are string and bool. Unmatched items are logged and dropped.
        /// </summary>
        protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
        {
            WriterAccess.Instance.AddOrUpdate("Controller.TxMonitorController.QueueCount", this.Queue.Count);

            switch (entry.Value)
            {
                case HashSet<string> allowedUnits:
                    this.ProcessWhiteListUpdate(allowedUnits);
                    break;

                case CompleteEthernetInterface network:
                    this.ProcessNetworkUpdate(network);
                    break;

                case (bool value, ActionCode action):
                    switch (action)
                    {
                        case ActionCode.DelayedActivation:
                            this.ProcessDelayMonitorActivationUpdate(value);
                            break;

                        case ActionCode.SubnetOnly:
                            this.ProcessSubnetFilteringUpdate(value);
                            break;

                        default:
                            Log.Warn($"{this.ControllerTag} Unknown action request {entry} - no processing done !");
                            break;
                    }
                    break;

                case CredentialsExt credentials:
                    // A user counts as logged in when the name is not null, empty or whitespace.
                    this.ProcessAuthenticationChange(!string.IsNullOrWhiteSpace(credentials.UserName));
                    break;

                case UnitSnapshotUpdateEntry updateEntry:
                    this.ProcessListUpdate(updateEntry.Snapshot);
                    break;

                // A null remote address fails the string type pattern, so such an item falls
                // through to the default case.
                case (_, string remoteIPAddress, bool isReady):
                    this.ProcessTxUnitSnapshotUpdate(remoteIPAddress, isReady);
                    break;

                case OperationalMode operationalMode:
                    this.ProcessOperationModeUpdate(operationalMode);
                    break;

                // Setting the event after the restart releases ImmediateRestart; if that caller
                // already timed out and disposed it, the ObjectDisposedException is swallowed.
                case ManualResetEvent evt:
                    this.ProcessMonitorRestart();
                    try
                    {
                        evt?.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    break;

                default:
                    Log.Warn($"{this.ControllerTag} Unknown action request {entry} - no processing done !");
                    break;
            }
        }

        /// <summary>
        /// Repeat calls return at once. Handlers are detached before monitoring is stopped
        /// synchronously, and the shared access object is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.isDisposed)
                return;

            if (disposing)
            {
                lock (this.knownTxUnitsSyncLock)
                    this.knownTxUnits.CollectionChanged -= this.KnownUnitsChanged;
                this.authorizedTransmitters.CollectionChanged -= this.OnCollectionChanged;
                this.saveKnownTxUnitsTimer?.Dispose();
                this.DeactivateAsync().Wait();
                this.access.Dispose();
            }

            base.Dispose(disposing);
            this.isDisposed = true;
        }


        /// <summary>
        /// The enqueue result is ignored; the queue count is published after every enqueue.
        /// </summary>
        private void EnqueueItem(object o, TxMonitorPriority priority)
        {
            this.Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.TxMonitorController.QueueCount", this.Queue.Count);
        }

        private void ProcessMonitorRestart()
        {
            this.access.DisposeClients();
            this.access.RestartBackgroundMonitoring();
        }

        /// <summary>
        /// Acts only when the list differs, compared element by element in enumeration order. UUIDs
        /// in the new list that the old whitelist lacked are computed before the field is replaced;
        /// with old {A,B} and new {B,C}, only C is restored. The restore is awaited synchronously
        /// before every monitor unit is re-evaluated.
        /// </summary>
        private void ProcessWhiteListUpdate(HashSet<string> allowedUnits)
        {
            HashSet<string> currentWhiteList = this.transmitterWhiteList;
            if (currentWhiteList == null || !currentWhiteList.SequenceEqual(allowedUnits))
            {
                var unwantedUnits = allowedUnits.Where(unit => this.transmitterWhiteList?.Contains(unit) != true).ToList();
                if (this.currentOperationalMode != OperationalMode.Direct)
                    this.transmitterWhiteList = allowedUnits;
                else
                    this.transmitterWhiteList = null;

                if (unwantedUnits != null)
                    this.access.Monitor.RestoreUuidsAsync(unwantedUnits).Wait();
                else
                    this.access.Monitor.RestoreAllAsync().Wait();

                this.RebuildListInternal();
            }
        }

        /// <summary>
        /// Returns early when delayed, already active, or with neither IPv4 nor IPv6 address in
        /// use. Known units load in the background, so the list may still be filling after this
        /// returns. The delegate is registered before monitoring starts. On failure the error is
        /// logged and isActivated stays false, so a later call tries again.
        /// </summary>
        private async Task ActivateAsync()
        {
            if (this.delayMonitorActivation || this.isActivated || (this.ipv4AddressInUse == null && this.ipv6AddressInUse == null))
                return;

            if (!this.canBuildKnownUnitsList)
                this.LoadKnownUnits();

            try
            {
                this.access.Monitor.RegisterDelegate(this.unitProgressSnapshotDelegate);
                await this.access.StartMonitoringAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to start monitoring", ex);
                return;
            }

            // Asks for fresh snapshots of every transmitter already authorized; before any
            // snapshot has arrived this list is empty.
            var allUuids = this.authorizedTransmitters.Select(t => t.Uuid).ToList();
            this.access.Monitor.RequestImmediateSnapshotUpdate(allUuids);
            Log.Debug("TXMonitor activated.");

            this.isActivated = true;
            this.MonitoringActivationChanged?.Invoke(this, new EventArgs<bool>(this.isActivated));
        }

        /// <summary>
        /// Does nothing unless active. The known-units handler is detached first so no further
        /// saves are scheduled. On failure isActivated stays true and no event is raised.
        /// </summary>
        private async Task DeactivateAsync()
        {
            if (!this.isActivated)
                return;

            try
            {
                lock (this.knownTxUnitsSyncLock)
                    this.knownTxUnits.CollectionChanged -= this.KnownUnitsChanged;
                await this.access.StopMonitoringAsync().ConfigureAwait(false);
                this.access.Monitor.UnregisterDelegate(this.unitProgressSnapshotDelegate);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to stop monitoring", ex);
                return;
            }

            Log.Debug("TXMonitor deactivated.");

            this.isActivated = false;
            this.MonitoringActivationChanged?.Invoke(this, new EventArgs<bool>(this.isActivated));
        }

        /// <summary>
        /// Stores and publishes the pair only when the readiness or the snapshot differs (by !=)
        /// from the stored one.
        /// </summary>
        private void SetAndSignalP2pTxSnapshot((SecureUnitSnapshot Snapshot, bool IsReady) pair)
        {
            if (pair.IsReady != this.p2pTxSnapshot.IsReady || pair.Snapshot != this.p2pTxSnapshot.Snapshot)
            {
                this.p2pTxSnapshot = pair;
                WriterAccess.Instance.AddOrUpdate("Controller.TxMonitorController.p2pTxSnapshot", this.p2pTxSnapshot);
                this.TxSnapshotChanged?.Invoke(this, new EventArgs<(SecureUnitSnapshot, bool)>(this.p2pTxSnapshot));
            }
        }

        /// <summary>
        /// Matches by IPAddressToUse and updates only the first match.
        /// </summary>
        private void ProcessTxUnitSnapshotUpdate(string remoteIPAddress, bool isReady)
        {
            var snapshot = this.authorizedTransmitters.FirstOrDefault(c => c.IPAddressToUse == remoteIPAddress);
            // Only units already in the authorized list take secure-link state. Readiness for
            // unknown addresses is dropped.
            if (snapshot != null)
                snapshot.IsSecureLinkReady = isReady;
        }

        /// <summary>
        /// Replays every unit the monitor currently reports through ProcessListUpdate, the same
        /// path live snapshot updates take, so a rule change applies to all units at once.
        /// </summary>
        private void RebuildListInternal()
        {
            var snapshots = this.access.Monitor.Units;
            foreach (UnitSnapshot unitSnapshot in snapshots)
                this.ProcessListUpdate(unitSnapshot);
        }

        /// <summary>
        /// Reconciles one snapshot with the authorized list, the known list and the monitor.
        /// Receiver units and null snapshots are skipped. A tracked unit that is no longer allowed
        /// is removed, and if also not whitelisted it is dropped from the known list and excluded.
        /// A tracked allowed unit is updated and restored. An untracked allowed unit is added and
        /// restored. An untracked disallowed unit is excluded outside Direct mode unless its UUID
        /// is blank or whitelisted.
        /// </summary>
        private void ProcessListUpdate(UnitSnapshot snapshot)
        {
            if (snapshot == null)
                return;
            if(snapshot.Urn == KVMClient.UnitURN.Extio3Rx)
                return;

            string[] allUnitsUuid;
            try
            {
                // Recomputed for each snapshot so AllTransmittersChanged reflects the monitor's
                // full set; on failure the set becomes empty and that change is reported.
                allUnitsUuid =
                    this.access.Monitor.Units.Select(t => t.Uuid).OrderBy(u => u).ToArray();
            }
            catch (Exception e)
            {
                Log.Error($"Failed while selecting units from the UnitSnapshot array (current size is {this.access.Monitor.Units.Length}", e);
                allUnitsUuid = Array.Empty<string>();
            }

            // The first snapshot always raises the event because the stored array starts null.
            if (this.allTransmittersUuid == null || !allUnitsUuid.SequenceEqual(this.allTransmittersUuid))
            {
                this.allTransmittersUuid = allUnitsUuid;
                this.AllTransmittersChanged?.Invoke(this, new EventArgs<HashSet<string>>(new HashSet<string>(this.allTransmittersUuid)));
            }

            var txUnitSnapshot = this.authorizedTransmitters.FirstOrDefault(c => c.Uuid == snapshot.Uuid);
            // Evaluated before the NotConfigured return because IsAllowed may publish the
            // point-to-point snapshot, which still has to happen in that mode.
            var isAllowed = this.IsAllowed(snapshot);

            if (this.currentOperationalMode == OperationalMode.NotConfigured)
                return;    // No action to handle over in First Time configuration, we have in hands the entire list

            if (txUnitSnapshot != null)
            {
                if (!isAllowed)
                {
                    this.authorizedTransmitters.Remove(txUnitSnapshot);
                    // A removed unit that is still whitelisted keeps its known entry and is
                    // neither excluded nor restored.
                    if (!this.IsUuidWhiteListed(txUnitSnapshot.Uuid))
                    {
                        lock (this.knownTxUnitsSyncLock)
                        {
                            KnownUnit oldKnownTx = this.knownTxUnits.FirstOrDefault(c => c.Uuid == txUnitSnapshot.Uuid);
                            if (oldKnownTx != null)
                                this.knownTxUnits.Remove(oldKnownTx);
                        }

                        this.access.Monitor.ExcludeUuidAsync(txUnitSnapshot.Uuid).FireAndForgetSafeAsync(Log);
                        return;
                    }
                }
                else
                {
                    txUnitSnapshot.Update(snapshot);
                    lock (this.knownTxUnitsSyncLock)
                    { 
                        KnownUnit oldKnownTx = this.knownTxUnits.FirstOrDefault(c => c.Uuid == snapshot.Uuid);
                        // Only a responsive unit whose data differs replaces its known entry; the
                        // replacement raises collection changes that schedule a save.
                        if (oldKnownTx != null && !oldKnownTx.Match(snapshot) && (snapshot.Responsiveness == KVMClient.UnitResponsiveness.Responsive))
                        {
                            // We update the snapshot in the known transmitter's list only if the snapshot has changed when compared with the current known transmitter
                            this.knownTxUnits.Remove(oldKnownTx);
                            this.knownTxUnits.Add(new KnownUnit(snapshot));
                        }
                    }

                    this.access.Monitor.RestoreUuidAsync(txUnitSnapshot.Uuid).FireAndForgetSafeAsync(Log);
                    return;
                }
            }
            else
            {
                if (isAllowed)
                {
                    // Created with false, added, then updated from the same snapshot.
                    var c = new SecureUnitSnapshot(snapshot, false);
                    this.authorizedTransmitters.Add(c);

                    c.Update(snapshot);

                    var newKnownTransmitterList = new KnownUnit(snapshot);
                    lock (this.knownTxUnitsSyncLock)
                    {
                        // A file-loaded entry is replaced only when it lacked a physical address
                        // and the live unit has one; otherwise the existing entry stays.
                        KnownUnit oldKnownTx = this.knownTxUnits.FirstOrDefault(c => c.Uuid == snapshot.Uuid);
                        if (oldKnownTx == null)
                        {
                            this.knownTxUnits.Add(newKnownTransmitterList);
                        }
                        else
                        {
                            // We refresh the list if the physical don't match anymore
                            if (string.IsNullOrEmpty(oldKnownTx.PhysicalAddress) &&
                                !string.IsNullOrEmpty(newKnownTransmitterList.PhysicalAddress))
                            { 
                                this.knownTxUnits.Remove(oldKnownTx);
                                this.knownTxUnits.Add(newKnownTransmitterList);
                            }
                        }
                    }

                    this.access.Monitor.RestoreUuidAsync(snapshot.Uuid).FireAndForgetSafeAsync(Log);
                    return;
                }
                else
                {
                    // In Direct mode disallowed units are left monitored rather than excluded.
                    if (this.currentOperationalMode != OperationalMode.Direct)
                    {
                        if (!string.IsNullOrWhiteSpace(snapshot?.Uuid) && !this.IsUuidWhiteListed(snapshot.Uuid))
                        {
                            // Do not monitor this again
                            this.access.Monitor.ExcludeUuidAsync(snapshot.Uuid).FireAndForgetSafeAsync(Log);
                        }
                    }

                    return;
                }
            }
        }

        private bool IsAllowed(UnitSnapshot snapshot)
        {
            if (snapshot == null)
                return false;
            if (snapshot.Urn != UnitURN.Extio3Tx)
            {
                Log.Debug($">>>> {snapshot.Uuid} with IP {snapshot.UnitUri.Primary.Host} and Urn {snapshot.Urn} excluded from the transmitters' list");
                return false;
            }
            if ((this.currentOperationalMode is not (OperationalMode.NotConfigured or OperationalMode.Direct)) &&
                !this.IsUuidWhiteListed(snapshot.Uuid))
            {
                Log.Debug(snapshot.Uuid + " is not present in the white list in network mode.");
                return false;
            }

            if ((this.currentOperationalMode is OperationalMode.Direct or OperationalMode.NotConfigured) &&
                snapshot.Responsiveness == KVMClient.UnitResponsiveness.Responsive &&
                snapshot.UnitUri.Primary.Host.StartsWith("169."))
            {
                this.SetAndSignalP2pTxSnapshot((new SecureUnitSnapshot(snapshot, true), false));
            }
            else if ("10.0.0.102" == snapshot.UnitUri.Primary.Host ||
                "10.0.0.100" == snapshot.UnitUri.Primary.Host)
            {
                this.SetAndSignalP2pTxSnapshot((new SecureUnitSnapshot(snapshot, true), true));
            }
            else if (!this.IsIpAllowed(snapshot.UnitUri.Primary.Host))
            {
                if (IPV4Address.TryParse(snapshot.UnitUri.Primary.Host, out _))
                {
                    Log.Debug($"{snapshot.Uuid} with IP {snapshot.UnitUri.Primary.Host} excluded from the transmitters' list because " +
                        $"it isn't in the same subnet as IP={ipv4AddressInUse} with Mask={ipv4NetworkMask}");
                }
                else if (IPV6Address.TryParse(snapshot.UnitUri.Primary.Host, out _))
                {
                    Log.Debug($"{snapshot.Uuid} with IP {snapshot.UnitUri.Primary.Host} excluded from the transmitters' list because " +
                        $"it isn't in the same subnet as IP={ipv6AddressInUse} with PrefixLength={ipv6PrefixLength}");
                }
                return false; // NO SUBNET MATCH OR AUTOIP
            }

            lock (this.knownTxUnitsSyncLock)
            {
                // An absent unit already in the known list is allowed without looking at
                // privileges, so it stays in the authorized list.
                if (!snapshot.IsPresent && this.knownTxUnits.FirstOrDefault(c => c.Uuid == snapshot.Uuid) != null)
                {
                    Log.Debug(snapshot.Uuid + " is not present but is already known.");
                    return true; //Already known and not present, so no need to signal this status to the user
                }
            }
            var userPrivileges = snapshot.UserPrivileges;
            // Missing privilege data allows the unit; otherwise the privilege result decides.
            if (userPrivileges == null)
                return true;

            return userPrivileges.IsAuthorized;
        }

        private bool IsIpAllowed(string address)
        {
            if (this.currentOperationalMode == OperationalMode.Direct && ((address != "10.0.0.102") && (address != "10.0.0.100")))
                return false; // Only process devices with 10.0.0.102 or 10.0.0.100 as IP

            if (this.acceptDeviceOnSubnetOnly)
            {
                if (this.ipv4NetworkMask != null && this.ipv4AddressInUse != null)
                {
                    if (IPV4Address.TryParse(address, out var ip0))
                        return this.ipv4AddressInUse.IsInSameSubnet(ip0, this.ipv4NetworkMask);
                    else
                        Log.Warn($"Cannot validate IP address {address} with " +
                            $"current address {this.ipv4AddressInUse} and netmask {this.ipv4NetworkMask}");
                }
                else if (this.ipv6PrefixLength != 0 && this.ipv6AddressInUse != null)
                {
                    if (IPV6Address.TryParse(address, out var ip0))
                        return this.ipv6AddressInUse.IsInSameSubnet(ip0, this.ipv6PrefixLength);
                    else
                        Log.Warn($"Cannot validate IP address {address} with " +
                            $"current address {this.ipv6AddressInUse} and prefix length of {this.ipv6PrefixLength}");
                }
                else
                {
                    Log.Warn($"Cannot validate IP address {address} with current address since it isn't configured yet.");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// With no whitelist every UUID counts as whitelisted.
        /// </summary>
        private bool IsUuidWhiteListed(string uuid)
        {
            return this.transmitterWhiteList?.Contains(uuid) ?? true;
        }

        /// <summary>
        /// Called by the monitor, possibly on another thread; it only queues the snapshot so all
        /// processing stays on the consumer.
        /// </summary>
        private void UnitMonitorNotificationHandler(KVMClient.UnitProgressSnapshot unitSnapshot)
        {
            this.EnqueueItem(new UnitSnapshotUpdateEntry(unitSnapshot.Snapshot), TxMonitorPriority.UnitSnapshotUpdate);
        }

        /// <summary>
        /// Re-evaluates all units only when the setting actually changes.
        /// </summary>
        private void ProcessSubnetFilteringUpdate(bool acceptDeviceOnSubnetOnly)
        {
            if (this.acceptDeviceOnSubnetOnly != acceptDeviceOnSubnetOnly)
            {
                this.acceptDeviceOnSubnetOnly = acceptDeviceOnSubnetOnly;
                this.RebuildListInternal();
            }
        }

        /// <summary>
        /// Logging in re-evaluates every monitored unit; logging out empties the authorized list,
        /// which the next login rebuilds.
        /// </summary>
        private void ProcessAuthenticationChange(bool isUserLoggedIn)
        {
            if (isUserLoggedIn)
            {
                this.RebuildListInternal();
            }
            else
            {
                this.authorizedTransmitters.Clear();
            }
        }

        /// <summary>
        /// Only a change from delayed to not delayed starts activation, e.g. true then false
        /// activates, false then false does nothing. Activation runs fire-and-forget so the
        /// consumer isn't blocked.
        /// </summary>
        private void ProcessDelayMonitorActivationUpdate(bool activate)
        {
            var shouldReactivateMonitor = this.delayMonitorActivation && !activate;

            this.delayMonitorActivation = activate;

            if (shouldReactivateMonitor)
            {
                Log.Debug("Tx reset supposed to be finished. Activating monitor...");
                this.ActivateAsync().FireAndForgetSafeAsync(Log);
            }
        }

        /// <summary>
        /// A mode change re-evaluates every unit because IsAllowed and IsIpAllowed depend on the
        /// mode.
        /// </summary>
        private void ProcessOperationModeUpdate(OperationalMode operationalMode)
        {
            if (this.currentOperationalMode != operationalMode)
            {
                this.currentOperationalMode = operationalMode;
                this.RebuildListInternal();
            }
        }

        /// <summary>
        /// Mirrors the authorized list into WriterAccess on add and on a SecureUnitSnapshot item
        /// update, removes the entry on remove, and forwards every change, including clears, to the
        /// base change signal.
        /// </summary>
        private void OnCollectionChanged(object sender, EventArgs e)
        {
            if (e is System.Collections.Specialized.NotifyCollectionChangedEventArgs)
            {
                if ((e as System.Collections.Specialized.NotifyCollectionChangedEventArgs).Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                    WriterAccess.Instance.AddOrUpdate("Controller.TxMonitorController.authorizedTransmitters", this.authorizedTransmitters);

                if ((e as System.Collections.Specialized.NotifyCollectionChangedEventArgs).Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                    WriterAccess.Instance.Remove("Controller.TxMonitorController.authorizedTransmitters");
            }
            else if (e is EventArgs<(IObservableItem observedItem, object action)>)
            {
                if (((e as EventArgs<(IObservableItem observedItem, object action)>).Value).observedItem is SecureUnitSnapshot)
                {
                    if (((e as EventArgs<(IObservableItem observedItem, object action)>).Value).action is ItemUpdateType)
                    {
                        WriterAccess.Instance.AddOrUpdate("Controller.TxMonitorController.authorizedTransmitters", this.authorizedTransmitters);
                    }
                }
            }
            base.SignalBaseChanges(e);
        }

        /// <summary>
        /// The timer state is the known-units collection itself; it is copied under the lock and
        /// saved outside it so file writing doesn't hold the lock.
        /// </summary>
        private void SaveKnownTxUnitsTimerElapsedHandler(object state)
        {
            List<KnownUnit> localList;
            lock (this.knownTxUnitsSyncLock)
                localList = (state as ObservableCollection<KnownUnit>).ToList();
            this.SaveKnownUnits(localList);
        }

        /// <summary>
        /// Writes one line per known unit with eight '|' fields: UUID, name, host, physical
        /// address, device type, product name, comma-joined physical addresses, comma-joined URIs.
        /// ExtractKnownUnits reads the same positions. Before the file has been merged an empty
        /// list is written.
        /// </summary>
        private void SaveKnownUnits(IList<KnownUnit> knownUnits)
        {
            var knownUnitFromSettings = new List<string>();
            if (this.canBuildKnownUnitsList) //Prevent to save a list which has not been loaded yet.
            {
                foreach (KnownUnit knownUnit in knownUnits)
                {
                    string physicalAdresses = string.Empty; // Save empty column if list doesn't exist.
                    string serialNumber = string.Empty;
                    if (knownUnit.PhysicalAddresses != null)
                        physicalAdresses = string.Join(",", knownUnit.PhysicalAddresses);
                    if (knownUnit.LastKnownUnitUri != null)
                        serialNumber = string.Join(",", knownUnit.LastKnownUnitUri.Uris);
                    knownUnitFromSettings.Add($"{knownUnit.Uuid}|{knownUnit.LastKnownFriendlyName}|{knownUnit.LastKnownUri?.Host}|{knownUnit.PhysicalAddress}|{knownUnit.DetailedDeviceType}|{knownUnit.ProductName}|{physicalAdresses}|{serialNumber}");
                }
            }
            FileManager.Instance.Save(knownUnitFromSettings);
        }

        /// <summary>
        /// The first change creates the timer stopped and publishes a copy of the list; every
        /// change then re-arms it for two seconds, so the save runs two seconds after the last
        /// change.
        /// </summary>
        private void KnownUnitsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this.saveKnownTxUnitsTimer == null)
            {
                this.saveKnownTxUnitsTimer = new Timer(this.SaveKnownTxUnitsTimerElapsedHandler,
                    this.knownTxUnits, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                List<KnownUnit> localList;
                lock (this.knownTxUnitsSyncLock)
                    localList = this.knownTxUnits.ToList();
                WriterAccess.Instance.AddOrUpdate("Controller.TxMonitorController.knownTxUnits", localList);
            }

            this.saveKnownTxUnitsTimer.Change(TimeSpan.FromSeconds(2), Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Only network modes read the file; Direct and NotConfigured start empty. On a thread-pool
        /// thread it waits five seconds when the file had units, then adds file units whose UUIDs
        /// weren't already known. Those adds happen before the change handler is attached, so they
        /// don't schedule a save. It then attaches the handler, allows saving, and passes the
        /// merged list to the monitor.
        /// </summary>
        private void LoadKnownUnits()
        {
            IList<KnownUnit> knownUnits = new List<KnownUnit>();
            if (this.currentOperationalMode != OperationalMode.Direct && this.currentOperationalMode != OperationalMode.NotConfigured)
                knownUnits = this.ExtractKnownUnits();
            ThreadPool.QueueUserWorkItem(async obj =>
            {
                if (knownUnits.Any())
                    Thread.Sleep(TimeSpan.FromSeconds(5));
                List<string> knownTxUnitList;
                lock (this.knownTxUnitsSyncLock)
                    knownTxUnitList = this.knownTxUnits.Select(ku => ku.Uuid).ToList();

                foreach (KnownUnit knownUnit in knownUnits)
                {
                    if (!knownTxUnitList.Contains(knownUnit.Uuid))
                    {
                        lock (this.knownTxUnitsSyncLock)
                            this.knownTxUnits.Add(knownUnit);
                        Log.Debug("Known unit " + knownUnit.Uuid + " added from file.");
                    }
                }
                List<KnownUnit> localList;
                lock (this.knownTxUnitsSyncLock)
                {
                    knownTxUnits.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.KnownUnitsChanged);
                    localList = knownTxUnits.ToList();
                }

                this.canBuildKnownUnitsList = true;

                await this.access.Monitor.AddKnownUnitsAsync(localList).ConfigureAwait(false);
                return;

            });
        }

        /// <summary>
        /// Lines need more than six fields; shorter ones are skipped. The host is wrapped as an
        /// https URI. A missing or empty eighth field makes the host URI the unit's only URI. An
        /// unparsable device type keeps the enum default. Any exception stops parsing but keeps the
        /// units read so far.
        /// </summary>
        private IList<KnownUnit> ExtractKnownUnits()
        {
            var knownUnits = new List<KnownUnit>();
            try
            {
                List<string> units = FileManager.Instance.Load<List<string>>();
                foreach (string unit in units)
                {
                    string[] infos = unit.Split('|');
                    if (infos != null && infos.Length > 6)
                    {
                        string uuid = infos[0];
                        string name = infos[1];
                        Uri uri = null;
                        if (!string.IsNullOrEmpty(infos[2]))
                            uri = new Uri("https://" + IPAddressStringHelper.AddressAsHost(infos[2]));
                        string macAddress = infos[3];
                        Enum.TryParse<Solnerel.Types.DetailedDeviceType>(infos[4], out var ddt);
                        string hardwareName = infos[5];
                        HashSet<string> physicalAdresses = null;
                        var serialNumber = new UnitUri();
                        if (infos != null && infos.Length >= 7 && infos[6] != null)
                        {
                            var physicalAdressesSplitted = infos[6].Split(',');
                            physicalAdresses = new HashSet<string>(physicalAdressesSplitted);
                        }
                        if (infos != null && infos.Length >= 8 && !string.IsNullOrEmpty(infos[7]))
                        {
                            var serialNumberSplitted = infos[7].Split(',');
                            foreach (string sn in serialNumberSplitted)
                                serialNumber.AddUri(new Uri(sn));
                        }
                        else
                        {
                            serialNumber.AddUri(uri);
                        }
                        var knownUnit = new KnownUnit(UnitURN.Extio3Tx, uuid, uri, macAddress, Solnerel.Types.DeviceType.Tx, name, ddt, hardwareName,
                            physicalAdresses, serialNumber);
                        knownUnits.Add(knownUnit);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to extract known units", e);
            }

            return knownUnits;
        }

        /// <summary>
        /// Tells apart the two boolean requests that share the (bool, ActionCode) tuple shape.
        /// </summary>
        private enum ActionCode
        {
            DelayedActivation,
            SubnetOnly,
        }

        /// <summary>
        /// Wraps a monitor snapshot so it gets its own dispatch case; StringValue exposes the
        /// unit's UUID through IMatchStringProperty and throws if the snapshot is null.
        /// </summary>
        private sealed class UnitSnapshotUpdateEntry : IMatchStringProperty
        {
            public UnitSnapshotUpdateEntry(UnitSnapshot snapshot)
            {
                this.Snapshot = snapshot;
            }

            public UnitSnapshot Snapshot { get; private set; }

            public string StringValue { get { return this.Snapshot.Uuid; } }
        }
    }
}
