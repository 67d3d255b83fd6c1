/*
 * Keeps an observable list of authorized transmitters, built from the unit monitor's snapshots,
 * and saves a list of known transmitter units to the settings file. Snapshot notifications from
 * the monitor reach a registered delegate. That delegate takes the shared async lock and passes
 * each snapshot to UpdateList, which filters it with IsAllowed and IsIpAllowed, adds, refreshes or
 * removes entries, asks the monitor to exclude or restore uuids, and raises AllTransmittersChanged
 * when the set of monitored uuids changes. ActivateAsync must run first: it loads known units from
 * file, starts monitoring and hooks the known-unit collection, whose changes schedule a save two
 * seconds later. Whitelist and subnet updates re-run UpdateList over every unit the monitor
 * currently reports, under the same lock.
 */
using AppAndDevice;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using KVMClient;
using Nito.AsyncEx;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Device;
using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
	public class TXMonitor : IDisposable, ITXMonitor
	{
		#region properties

		/// <summary>
		/// Holds EditableTXObject entries for units that passed IsAllowed. UpdateList adds and
		/// removes them, and RefreshTxMonitorList empties the collection.
		/// </summary>
		public ObservableCollection<ITXObject> AuthorizedTransmitters
		{
			get;
			private set;
		} = new ObservableCollection<ITXObject>()
		   ;

		/// <summary>
		/// Holds every uuid the monitor reports, authorized or not. It is replaced with a new set
		/// rather than changed in place, and the new set is passed to AllTransmittersChanged.
		/// </summary>
		public HashSet<string> AllTransmitters { get; private set; } = new HashSet<string>();

		#endregion properties

		#region fields

		/// <summary>
		/// Destination for log downloads. DownloadLogsAsync deletes and recreates it whenever at
		/// least one matching present transmitter is found.
		/// </summary>
		private const string TXFlashFolderPath = "/tmp/tx_zip/logs/";

		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		private bool isPointToPointModeEnabled;

		/// <summary>
		/// Null means no whitelist, and IsUuidWhiteListed then accepts any uuid. It is left or set
		/// to null in point-to-point mode.
		/// </summary>
		private HashSet<string> transmitterWhiteList;

		/// <summary>
		/// Set only after LoadKnownUnits has merged the file contents. Until then
		/// SaveKnownUnitsAsync collects no entries.
		/// </summary>
		private bool canBuildKnownUnitsList;

		/// <summary>
		/// Nito.AsyncEx AsyncLock is not reentrant, so code running under it, such as UpdateList
		/// and RebuildListInternal, must not take it again. Synchronous public methods block on
		/// Lock(), while notification handlers await LockAsync().
		/// </summary>
		private readonly AsyncLock transmittersCollectionLock = new AsyncLock();

		private readonly ObservableCollection<KnownUnit> knownTxUnits = new ObservableCollection<KnownUnit>();

		/// <summary>
		/// Created on the first known-unit change as a one-shot timer. Each change rearms it to two
		/// seconds, so a burst of changes produces a single save.
		/// </summary>
		private Timer saveKnownTxUnitsTimer;

		/// <summary>
		/// When true, IsIpAllowed requires the peer to share a subnet with addressInUse under
		/// networkMask. The constructor copies the point-to-point flag into it, while
		/// UpdateSubnetInformation sets it on its own.
		/// </summary>
		private bool acceptDeviceOnSubnetOnly;

		/// <summary>
		/// ActivateAsync returns early while this is null.
		/// </summary>
		private IPV4Address addressInUse;

		private IPV4Address networkMask;

		/// <summary>
		/// RestartMonitor disposes this instance and reads UnitAccess.Instance again, so the field
		/// can refer to a different instance afterwards.
		/// </summary>
		private UnitAccess access = UnitAccess.Instance;

		/// <summary>
		/// Kept in a field so the same delegate is passed to RegisterDelegate and
		/// UnregisterDelegate.
		/// </summary>
		private UnitProgressSnapshotDelegate unitProgressSnapshotDelegate;

		private TxUnitSnapshot p2PSnapshotOfTXOutOfSubnet;

		/// <summary>
		/// While true, ActivateAsync does nothing. The DelayMonitorActivation setter activates the
		/// monitor when this flips from true to false.
		/// </summary>
		private bool delayMonitorActivation;

		#endregion fields

		#region ctor

		/// <summary>
		/// In point-to-point mode allowedUnits is ignored, so the whitelist stays null and every
		/// uuid counts as whitelisted. The results of parsing the address and mask are not checked
		/// here.
		/// </summary>
		public TXMonitor(bool isPointToPointModeEnabled, HashSet<string> allowedUnits, string addressInUse, string networkMask, bool delayMonitorActivation)
		{
			unitProgressSnapshotDelegate = UnitMonitorNotificationHandlerAsync;
			this.delayMonitorActivation = delayMonitorActivation;

			if (!isPointToPointModeEnabled)
			{
				transmitterWhiteList = allowedUnits;
			}
			this.isPointToPointModeEnabled = acceptDeviceOnSubnetOnly = isPointToPointModeEnabled;
			IPV4Address.TryParse(addressInUse, out this.addressInUse);
			IPV4Address.TryParse(networkMask, out this.networkMask);
		}

		#endregion ctor

		#region events

		public event EventHandler<System.EventArgs> P2PSnapshotOfTXOutOfSubnetChanged;

		/// <summary>
		/// Raised with the freshly built uuid set as its argument.
		/// </summary>
		public event EventHandler<HashSet<string>> AllTransmittersChanged;

		#endregion events

		#region properties

		public bool P2PTXFoundAtFixedAddress { get; set; }

		public TxUnitSnapshot P2PSnapshotOfTXAtFixedAddress { get; set; }

		public bool P2PTXFoundOutOfSubnet { get; set; }

		public string P2PAddressOfTXOutOfSubnet { get; set; }

		/// <summary>
		/// The setter compares only Uuid values. A newer snapshot with the same uuid is dropped and
		/// no event is raised, and null replacing null is also silent. Example: the stored uuid is
		/// A; setting a snapshot with uuid A changes nothing, while setting null stores null and
		/// raises the event.
		/// </summary>
		public TxUnitSnapshot P2PSnapshotfTXOutOfSubnet
		{
			get => p2PSnapshotOfTXOutOfSubnet;
			set
			{
				if (p2PSnapshotOfTXOutOfSubnet?.Uuid != value?.Uuid)
				{
					p2PSnapshotOfTXOutOfSubnet = value;
					P2PSnapshotOfTXOutOfSubnetChanged?.Invoke(this, System.EventArgs.Empty);
				}
			}
		}

		public bool IsActivated { get; set; }

		/// <summary>
		/// Activation runs only on the true-to-false transition, as a fire-and-forget task on the
		/// thread pool. Setting false while already false does nothing.
		/// </summary>
		public bool DelayMonitorActivation
		{
			get => delayMonitorActivation;

			set
			{
				var activationRequired = delayMonitorActivation && !value;
				delayMonitorActivation = value;

				if (activationRequired)
				{
					Log.Debug("Tx reset supposed to be finished. Activating monitor...");

					Task.Run(async () => await ActivateAsync());
				}
			}
		}

		#endregion properties

		#region methods

		/// <summary>
		/// LoadKnownUnits queues its background merge before monitoring starts. A failure to start
		/// monitoring is only logged, and IsActivated is still set at the end.
		/// </summary>
		public async Task ActivateAsync()
		{
			if (DelayMonitorActivation || IsActivated || addressInUse == null)
			{
				return;
			}

			LoadKnownUnits();

			try
			{
				await access.StartMonitoringAsync().ConfigureAwait(false);
				access.Monitor.RegisterDelegate(unitProgressSnapshotDelegate);
			}
			catch (System.Exception ex)
			{
				Log.Error("Failed to start monitoring", ex);
			}

			var uuids = new List<string>();
			// Uuids are copied under the lock, and the immediate-snapshot request is made after
			// the lock is released.
			using (await transmittersCollectionLock.LockAsync().ConfigureAwait(false))
			{
				uuids.AddRange(AuthorizedTransmitters.Select(t => t.CurrentSnapshot.Uuid).ToList());
			}
			if (uuids.Any())
			{
				// ReSharper disable once AsyncConverter.AsyncAwaitMayBeElidedHighlighting
				access.Monitor.RequestImmediateSnapshotUpdate(uuids);
			}
			Log.Debug("TXMonitor activated.");
			IsActivated = true;
		}

		/// <summary>
		/// Unregisters the snapshot delegate and unhooks KnownUnitsChanged, so further known-unit
		/// changes no longer schedule saves. A save that is already scheduled on the timer is not
		/// cancelled.
		/// </summary>
		public async Task DeactivateAsync()
		{
			if (!IsActivated)
			{
				return;
			}

			try
			{
				await access.StopMonitoringAsync().ConfigureAwait(false);
				access.Monitor.UnregisterDelegate(unitProgressSnapshotDelegate);
				knownTxUnits.CollectionChanged -= KnownUnitsChanged;
			}
			catch (System.Exception ex)
			{
				Log.Error("Failed to stop monitoring", ex);
			}
			Log.Debug("TXMonitor deactivated.");
			IsActivated = false;
		}

		public bool IsUuidWhiteListed(string uuid)
		{
			return transmitterWhiteList == null || transmitterWhiteList.Contains(uuid);
		}

		/// <summary>
		/// newUnits is computed before the whitelist is replaced, so it holds only uuids absent
		/// from the old list. Example: old {A,B} and new {B,C} give newUnits [C], and only C is
		/// restored. If the old list is null, every new uuid counts as new. If allowedUnits is
		/// null, all units are restored. The monitor calls block while the lock is held.
		/// </summary>
		public void UpdateWhiteList(bool isPointToPointModeEnabled, HashSet<string> allowedUnits)
		{
			using (transmittersCollectionLock.Lock())
			{
				this.isPointToPointModeEnabled = isPointToPointModeEnabled;
				var newUnits = allowedUnits?.Where(unit => transmitterWhiteList?.Contains(unit) != true).ToList();
				if (!this.isPointToPointModeEnabled)
				{
					transmitterWhiteList = allowedUnits;
				}
				else
				{
					transmitterWhiteList = null;
				}

				if (newUnits != null)
				{
					access.Monitor.RestoreUuidsAsync(newUnits).Wait();
				}
				else
				{
					access.Monitor.RestoreAllAsync().Wait();
				}
				RebuildListInternal();
			}
		}

		/// <summary>
		/// Re-parses the address and mask, then rebuilds the list so existing entries are checked
		/// again against the new subnet rules.
		/// </summary>
		public void UpdateSubnetInformation(bool acceptDeviceOnSubnetOnly, bool isPointToPointModeEnabled, string addressInUse, string networkMask)
		{
			using (transmittersCollectionLock.Lock())
			{
				this.isPointToPointModeEnabled = isPointToPointModeEnabled;
				this.acceptDeviceOnSubnetOnly = acceptDeviceOnSubnetOnly;
				IPV4Address.TryParse(addressInUse, out this.addressInUse);
				IPV4Address.TryParse(networkMask, out this.networkMask);
				RebuildListInternal();
			}
		}

		/// <summary>
		/// Removes entries one by one over a copy, so each removal raises its own
		/// CollectionChanged. Entries return when later snapshots pass UpdateList.
		/// </summary>
		public void RefreshTxMonitorList()
		{
			using (transmittersCollectionLock.Lock())
			{
				AuthorizedTransmitters.ToList().ForEach(tx => { AuthorizedTransmitters.Remove(tx); });
			}
		}

		/// <summary>
		/// Only authorized transmitters that are present and whose uuid is listed are contacted.
		/// The lock is held for the whole download, so snapshot updates wait until it finishes. If
		/// nothing matches, an empty aggregate is returned.
		/// </summary>
		internal async Task<AggregateResult> DownloadLogsAsync(IList<string> txUuids)
		{
			if (txUuids?.Count == 0)
			{
				return new AggregateResult(ResultValue.SOLNEREL_RES_PARAMNOTINRANGE, "No transmitter to contact.");
			}

			var res = new List<Result>();

			using (await transmittersCollectionLock.LockAsync().ConfigureAwait(false))
			{
				// The query is lazy: it is evaluated by Any() and again by Select, both times
				// under the lock.
				var txList = AuthorizedTransmitters.Where(t => t.CurrentSnapshot.IsPresent && txUuids.Contains(t.CurrentSnapshot.Uuid))
												   .Select(t => (t.CurrentSnapshot.Uuid, t.CurrentSnapshot.Uri));

				if (txList.Any())
				{
					if (Directory.Exists(TXFlashFolderPath))
					{
						Directory.Delete(TXFlashFolderPath, true);
					}
					Directory.CreateDirectory(TXFlashFolderPath);
					// One token is shared by all downloads, so after 40 seconds every download
					// still running is cancelled together.
					var cts = new CancellationTokenSource(TimeSpan.FromSeconds(40));

					var downloadTasks = txList.Select(txCoordinate => ProcessTxLogDownLoad(txCoordinate.Uuid, txCoordinate.Uri, cts));
					var pendingTasks = downloadTasks.ToList();
					// Results are appended in completion order, not request order. Reading Result
					// does not throw here, because ProcessTxLogDownLoad catches its own
					// exceptions.
					while (pendingTasks.Count > 0)
					{
						// ReSharper disable once MethodSupportsCancellation
						var completedTask = await Task.WhenAny(pendingTasks);
						pendingTasks.Remove(completedTask);

						res.Add(completedTask.Result);
					}
					try
					{
						cts?.Dispose();
					}
					catch (ObjectDisposedException)
					{
					}
					catch (NullReferenceException)
					{
					}
				}
			}
			return new AggregateResult(res);
		}

		/// <summary>
		/// Turns any exception, cancellation included, into a GENERICERROR result carrying the
		/// exception text, so the returned task does not fault.
		/// </summary>
		private async Task<AggregateResult> ProcessTxLogDownLoad(string txUuid, Uri txUri, CancellationTokenSource cts)
		{
			AggregateResult res = null;
			try
			{
				var result = await access.SV2Controller.DownloadLogFilesAsync(
					txUuid,
					txUri,
					TXFlashFolderPath,
					LogFileType.QUALETRO,
					cts.Token).ConfigureAwait(false);

				res = result;
				Log.Debug($"{nameof(ProcessTxLogDownLoad)}:TxUuid={txUuid} returned {res}");
			}
			catch (System.Exception ex)
			{
				res = new AggregateResult(ResultValue.SOLNEREL_RES_GENERICERROR, nameof(ProcessTxLogDownLoad), ex.ToString());
				Log.Warn(res);
			}

			return res;
		}

		/// <summary>
		/// Forwards the request only for uuids already in knownTxUnits. Blank or unknown uuids are
		/// ignored.
		/// </summary>
		internal void RequestImmediateSnapshot(string uuid)
		{
			if (string.IsNullOrWhiteSpace(uuid))
			{
				return;
			}

			var knownTx = knownTxUnits.FirstOrDefault(ktu => ktu.Uuid == uuid);
			if (knownTx != null)
			{
				access.Monitor.RequestImmediateSnapshotUpdate(uuid);
			}
		}

		/// <summary>
		/// Handler notified when the dedicated network client of a transmitter changes readiness.
		/// e.Value.Item1 is the known Tx Uuid
		/// </summary>
		/// <remarks>
		/// e.Value.Item2 => whether the dedicated net module of the Tx identified by Item1 is ready
		/// </remarks>
		internal void DedicatedNetClientReadyHandler(object o, EventArgs<(string, bool)> e)
		{
			if (string.IsNullOrWhiteSpace(e.Value.Item1))
			{
				return;
			}

			// Fire-and-forget: the readiness flag is applied later, once the lock is acquired.
			UpdateTxUnitSnapshotAsync(e.Value);
		}

		/// <summary>
		/// Reads the settings file on every call instead of the in-memory knownTxUnits. With a
		/// blank uuid in point-to-point mode it returns the last saved unit. Example: the file
		/// lists U1 then U2, and a blank uuid yields U2.
		/// </summary>
		internal bool TryGetKnownUnit(string uuid, out KnownUnit knownUnit)
		{
			var currentKnownTxUnits = ExtractKnownUnits();
			knownUnit = null;
			if (currentKnownTxUnits != null)
			{
				if (!string.IsNullOrWhiteSpace(uuid))
				{
					knownUnit = currentKnownTxUnits.FirstOrDefault(ku => ku.Uuid == uuid);
				}
				else if (isPointToPointModeEnabled)
				{
					knownUnit = currentKnownTxUnits.LastOrDefault();
				}
			}
			return knownUnit != null;
		}

		/// <summary>
		/// Clearing the snapshot raises P2PSnapshotOfTXOutOfSubnetChanged only if one was set
		/// before.
		/// </summary>
		public void ResetOutOfSubnetTransmitterInfo()
		{
			P2PAddressOfTXOutOfSubnet = string.Empty;
			P2PTXFoundOutOfSubnet = false;
			P2PSnapshotfTXOutOfSubnet = null;
		}

		/// <summary>
		/// Per the comment above, clients are disposed first, then the instance itself, and the
		/// field is then repointed to whatever UnitAccess.Instance returns.
		/// </summary>
		public void RestartMonitor()
		{
			//Disposing of UnitAccess instance will dispose IP2PClient instance which in turn
			//disposes P2PCounters and PerformanceCounters instances.
			access.DisposeClients();
			access.Dispose();
			access = UnitAccess.Instance;
		}

		#endregion methods

		#region private methods

		/// <summary>
		/// async void, so callers cannot await it or observe its exceptions. It only wraps the
		/// synchronous update in the lock.
		/// </summary>
		private async void UpdateTxUnitSnapshotAsync((string, bool) values)
		{
			using (await transmittersCollectionLock.LockAsync().ConfigureAwait(false))
			{
				UpdateTxUnitSnapshot(values.Item1, values.Item2);
			}
		}

		/// <summary>
		/// Only EditableTXObject entries are updated. The setter raises CurrentSnapshotUpdated only
		/// when the flag actually changes.
		/// </summary>
		private void UpdateTxUnitSnapshot(string uuid, bool isReady)
		{
			var txObject = AuthorizedTransmitters.FirstOrDefault(c => c.CurrentSnapshot.Uuid == uuid);

			var txObjectWithEvents = txObject as EditableTXObject;
			if (txObjectWithEvents != null)
			{
				txObjectWithEvents.IsDedicatedNetModuleReady = isReady;
			}
		}

		/// <summary>
		/// The caller must hold transmittersCollectionLock. UpdateList runs for each unit the
		/// monitor currently reports.
		/// </summary>
		private void RebuildListInternal()
		{
			var units = access.Monitor.Units;
			foreach (var snapshot in units)
			{
				UpdateList(snapshot);
			}
		}

		/// <summary>
		/// There are four cases: a listed unit that is now rejected is removed; a listed unit that
		/// is allowed gets a fresh snapshot; a new unit that is allowed is added; a new unit that
		/// is rejected may be excluded. IsAllowed runs first and may itself record an out-of-subnet
		/// finding. The caller must hold the lock.
		/// </summary>
		private void UpdateList(UnitSnapshot snapshot)
		{
			if (snapshot == null)
			{
				return;
			}

			var currentTXObject = AuthorizedTransmitters.FirstOrDefault(c => c.CurrentSnapshot.Uuid == snapshot.Uuid) as EditableTXObject;
			var isAllowed = IsAllowed(snapshot);
			if (currentTXObject == null)
			{
				// A new Solnerel transmitter at one of the two fixed addresses clears any
				// out-of-subnet finding and is recorded as found at a fixed address. This runs
				// whether or not the unit passes IsAllowed, so the flag is set even when the unit
				// is rejected.
				if (snapshot.Urn == UnitURN.Extio3Tx && (snapshot.Uri.Host == "10.0.0.102" || snapshot.Uri.Host == "10.0.0.100"))
				{
					P2PTXFoundOutOfSubnet = false;
					P2PAddressOfTXOutOfSubnet = string.Empty;
					P2PSnapshotfTXOutOfSubnet = null;

					P2PTXFoundAtFixedAddress = true;
					P2PSnapshotOfTXAtFixedAddress = new TxUnitSnapshot(snapshot);
				}
			}

			if (currentTXObject != null)
			{
				if (!isAllowed)
				{
					AuthorizedTransmitters.Remove(currentTXObject);
					// Units rejected only for subnet or authorization reasons stay included at the
					// monitor. Exclusion and removal from the known units happen only for uuids
					// missing from the whitelist.
					if (!IsUuidWhiteListed(currentTXObject.CurrentSnapshot.Uuid))
					{
						try
						{
							access.Monitor.ExcludeUuidAsync(currentTXObject.CurrentSnapshot.Uuid).Wait();
						}
						catch (System.Exception ex)
						{
							Log.Error("Failed to exclude " + currentTXObject.CurrentSnapshot.Uuid, ex);
						}

						var knownTxToExclude = knownTxUnits.FirstOrDefault(c => c.Uuid == currentTXObject.CurrentSnapshot.Uuid);
						if (knownTxToExclude != null)
						{
							knownTxUnits.Remove(knownTxToExclude);
						}
					}
				}
				else
				{
					currentTXObject.CurrentSnapshot = new TxUnitSnapshot(snapshot);
					try
					{
						access.Monitor.RestoreUuidAsync(currentTXObject.CurrentSnapshot.Uuid).Wait();
					}
					catch (System.Exception ex)
					{
						Log.Error("Failed to restore from exclusion " + currentTXObject.CurrentSnapshot.Uuid, ex);
					}

					var knownTxToUpdate = knownTxUnits.FirstOrDefault(c => c.Uuid == snapshot.Uuid);
					// The stored known unit is refreshed only when it no longer matches and the
					// unit is responsive, so unresponsive snapshots never overwrite saved data.
					// Remove then Add raises two changes, and both rearm the same save timer.
					if (knownTxToUpdate != null && !knownTxToUpdate.Match(snapshot) && snapshot.Responsiveness == UnitResponsiveness.Responsive)
					{
						knownTxUnits.Remove(knownTxToUpdate);
						knownTxUnits.Add(new KnownUnit(snapshot));
					}
				}
			}
			else if (isAllowed)
			{
				try
				{
					access.Monitor.RestoreUuidAsync(snapshot.Uuid).Wait();
				}
				catch (System.Exception ex)
				{
					Log.Error("Failed to restore from exclusion " + snapshot.Uuid, ex);
				}

				AuthorizedTransmitters.Add(new EditableTXObject(snapshot));

				if (snapshot.Uri.Host == "10.0.0.102" || snapshot.Uri.Host == "10.0.0.100")
				{
					ResetOutOfSubnetTransmitterInfo();
				}

				var knownTx = new KnownUnit(snapshot);
				var knownTxToUpdate = knownTxUnits.FirstOrDefault(c => c.Uuid == snapshot.Uuid);
				if (knownTxToUpdate == null)
				{
					knownTxUnits.Add(knownTx);
				}
				else if (string.IsNullOrEmpty(knownTxToUpdate.PhysicalAddress) && !string.IsNullOrEmpty(knownTx.PhysicalAddress))
				{
					knownTxUnits.Remove(knownTxToUpdate);
					knownTxUnits.Add(knownTx);
				}
			}
			else
			{
				// defensive measure to avoid having marginal responsive units excluded all the time.
				// 1/ Units are usually excluded when in network mode, and not whitelisted.
				// 2/ When changing from point-to-point to listed network, we need to restore all possible units.
				if (!isPointToPointModeEnabled)
				{
					// Whitelisted uuids are never excluded here, and in point-to-point mode
					// nothing is excluded.
					if (!string.IsNullOrWhiteSpace(snapshot?.Uuid) && !IsUuidWhiteListed(snapshot.Uuid))
					{
						try
						{
							access.Monitor.ExcludeUuidAsync(snapshot.Uuid).Wait();
						}
						catch (System.Exception ex)
						{
							Log.Error("Failed to exclude " + snapshot.Uuid, ex);
						}
					}
				}
			}

			// Units are sorted by uuid and compared element by element with the current set. On
			// any difference the set is rebuilt from the sorted sequence and the event is raised.
			var list = access.Monitor.Units.OrderBy(u => u.Uuid).Select(t => t.Uuid); ;

			if (!AllTransmitters.SequenceEqual(list))
			{
				AllTransmitters = new HashSet<string>(list);
				AllTransmittersChanged?.Invoke(this, AllTransmitters);
			}
		}

		/// <summary>
		/// Checks run in this order: null, URN, whitelist in network mode, IP, then
		/// absent-but-known, then privileges. Example: an Extio3Tx unit that passes the IP check,
		/// is present and has null UserPrivileges is allowed. An absent unit already in
		/// knownTxUnits is allowed whatever its privileges.
		/// </summary>
		private bool IsAllowed(UnitSnapshot snapshot)
		{
			if (snapshot == null)
			{
				return false;
			}

			if (snapshot.Urn != UnitURN.Extio3Tx)
			{
				Log.Debug(">>>> " + snapshot.Uuid + " with IP " + snapshot.Uri.Host + " and Urn " + snapshot.Urn + " excluded from the transmitters' list");
				return false;
			}

			if (!isPointToPointModeEnabled && !IsUuidWhiteListed(snapshot.Uuid))
			{
				Log.Debug(snapshot.Uuid + " is not present in the white list in network mode.");
				return false;
			}

			if (!IsIpAllowed(snapshot.Uri.Host))
			{
				Log.Debug(snapshot.Uuid + " with IP " + snapshot.Uri.Host + " excluded from the transmitters' list because " + string.Format("it isn't in the same subnet as IP={0} with Mask={1}", addressInUse, networkMask));

				// A responsive unit that fails the IP check with a host beginning "169." becomes
				// the recorded out-of-subnet transmitter and clears any fixed-address finding.
				if (snapshot.Uri.Host.StartsWith("169.") && snapshot.Responsiveness == UnitResponsiveness.Responsive)
				{
					P2PSnapshotOfTXAtFixedAddress = null;
					P2PTXFoundAtFixedAddress = false;

					P2PTXFoundOutOfSubnet = true;
					P2PAddressOfTXOutOfSubnet = snapshot.Uri.Host;
					P2PSnapshotfTXOutOfSubnet = new TxUnitSnapshot(snapshot);
				}

				return false;
			}

			if (!snapshot.IsPresent && knownTxUnits.FirstOrDefault(c => c.Uuid == snapshot.Uuid) != null)
			{
				Log.Debug(snapshot.Uuid + " is not present but is already known.");
				return true;
			}
			return snapshot.UserPrivileges?.IsAuthorized ?? true;
		}

		/// <summary>
		/// In point-to-point mode only the two fixed addresses pass. In subnet-only mode the
		/// address, the mask and the peer must all parse and share a subnet, and anything
		/// unparsable is rejected with a warning. Otherwise every address passes.
		/// </summary>
		private bool IsIpAllowed(string address)
		{
			if (isPointToPointModeEnabled && address != "10.0.0.102" && address != "10.0.0.100")
			{
				return false;
			}

			if (acceptDeviceOnSubnetOnly)
			{
				if (networkMask != null
					&& addressInUse != null
				   && IPV4Address.TryParse(address, out IPV4Address peerAddress))
				{
					return addressInUse.IsInSameSubnet(peerAddress, networkMask);
				}
				Log.Warn("IsIpAllowed: Cannot validate IP address " + address
						 + " with " + string.Format($"current address {addressInUse} and netmask {networkMask}"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stops the timer first so it stays idle until the next change rearms it. async void, so a
		/// failed save is not seen by any caller.
		/// </summary>
		private async void SaveKnownTxUnitsTimerElapsedHandler(object state)
		{
			saveKnownTxUnitsTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
			await SaveKnownUnitsAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Each entry is written as seven '|' fields, with the physical addresses joined by ',',
		/// matching the layout ExtractKnownUnits expects. The lock covers only building the
		/// strings, and the file is written after it is released.
		/// </summary>
		private async Task SaveKnownUnitsAsync()
		{
			// Extract known units
			var knownUnitsToSave = new List<string>();
			using (await transmittersCollectionLock.LockAsync().ConfigureAwait(false))
			{
				if (canBuildKnownUnitsList)
				{
					foreach (var knownUnit in knownTxUnits)
					{
						var physicalAddresses = string.Empty;
						if (knownUnit.PhysicalAddresses != null)
						{
							var copy = knownUnit.PhysicalAddresses.DeepClone();
							physicalAddresses = string.Join(",", copy);
						}

						knownUnitsToSave.Add(knownUnit.Uuid
											 + "|" + knownUnit.LastKnownFriendlyName
											 + "|" + knownUnit.LastKnownUri.Host
											 + String.Format("|{0}|{1}|{2}|{3}",
															 knownUnit.PhysicalAddress,
															 knownUnit.DetailedDeviceType,
															 knownUnit.ProductName,
															 physicalAddresses));
					}
				}
			}

			// Save
			SettingsFileManager.Instance.Save(knownUnitsToSave);
		}

		/// <summary>
		/// The delegate registered with the monitor. Each snapshot is processed under the lock, and
		/// as async void its exceptions are not returned to the monitor.
		/// </summary>
		private async void UnitMonitorNotificationHandlerAsync(UnitProgressSnapshot unitSnapshot)
		{
			using (await transmittersCollectionLock.LockAsync().ConfigureAwait(false))
			{
				UpdateList(unitSnapshot.Snapshot);
			}
		}

		/// <summary>
		/// Each change pushes the save two seconds further out. Example: changes at 0 s and 1.5 s
		/// give a single save at about 3.5 s.
		/// </summary>
		private void KnownUnitsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (saveKnownTxUnitsTimer == null)
			{
				saveKnownTxUnitsTimer = new Timer(SaveKnownTxUnitsTimerElapsedHandler, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
			}
			saveKnownTxUnitsTimer.Change(TimeSpan.FromSeconds(2), Timeout.InfiniteTimeSpan);
		}

		/// <summary>
		/// In point-to-point mode nothing is loaded from file. The background work sleeps 5 seconds
		/// only when file units exist, merges them before hooking CollectionChanged so the merge
		/// itself schedules no save, then enables saving and hands the whole collection to the
		/// monitor outside the lock.
		/// </summary>
		private void LoadKnownUnits()
		{
			// Extract known units
			IList<KnownUnit> knownUnits = new List<KnownUnit>();
			if (!isPointToPointModeEnabled)
			{
				knownUnits = ExtractKnownUnits();
			}

			// Inject in the known unit service
			System.Threading.ThreadPool.QueueUserWorkItem(async (obj) =>
																   {
																	   if (knownUnits.Any())
																	   {
																		   // Wait for unit access to initialize dependent services
																		   Thread.Sleep(TimeSpan.FromSeconds(5));
																	   }

																	   using (await transmittersCollectionLock.LockAsync().ConfigureAwait(false))
																	   {
																		   // The query is lazy and re-evaluated on each check,
																		   // so a uuid added earlier in this loop blocks later
																		   // duplicates from the same file.
																		   var knownTxUuids = knownTxUnits.Select(ku => ku.Uuid);
																		   foreach (var knownUnit in knownUnits)
																		   {
																			   if (!knownTxUuids.Contains(knownUnit.Uuid))
																			   {
																				   knownTxUnits.Add(knownUnit);
																				   Log.Debug("Known unit " + knownUnit.Uuid + " added from file.");
																			   }
																		   }
																		   knownTxUnits.CollectionChanged += KnownUnitsChanged;
																		   canBuildKnownUnitsList = true;
																	   }

																	   try
																	   {
																		   await access.Monitor.AddKnownUnitsAsync(knownTxUnits).ConfigureAwait(false);
																	   }
																	   catch (Exception ex)
																	   {
																		   Log.Debug(ex);
																	   }
																   });
		}

		/// <summary>
		/// Lines with fewer than seven fields are skipped. Physical addresses are parsed only when
		/// there are exactly seven fields, and an unparsable device type leaves the enum's default
		/// value. Example: "U|N|H|M|D|P|x,y" yields the address set {x,y}. An exception stops the
		/// loop but keeps the units already parsed.
		/// </summary>
		private IList<KnownUnit> ExtractKnownUnits()
		{
			var knownUnits = new List<KnownUnit>();
			try
			{
				var unitList = SettingsFileManager.Instance.Load<List<string>>();
				foreach (var unit in unitList)
				{
					var props = unit.Split(new[] { '|' });
					//uuid|lastKnownName|lastKnownAddress|physicalAddress|detailedDeviceType|productName|physicalAddresses

					if (props != null && props.Length > 6)
					{
						var uuid = props[0];
						var lastKnownName = props[1];
						// Add the "https" protocol otherwise it doesn't match when we try comparing
						var lastKnownUri = new Uri("https" + Uri.SchemeDelimiter + props[2]);
						var physicalAddress = props[3];
						Enum.TryParse(props[4], out DetailedDeviceType detailedDeviceType);
						var productName = props[5];

						HashSet<string> physicalAddresses = null;
						if (props.Length == 7 && props[6] != null)
						{
							physicalAddresses = new HashSet<string>(props[6].Split(new[] { ',' }));
						}

						knownUnits.Add(new KnownUnit(
										  UnitURN.Extio3Tx,
										  uuid,
										  lastKnownUri,
										  physicalAddress,
										  DeviceType.Tx,
										  lastKnownName,
										  detailedDeviceType,
										  productName,
										  physicalAddresses));
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Error("Failed to extract known units", ex);
			}

			return knownUnits;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool isDisposed;
		/// <summary>
		/// Guarded by isDisposed, so repeated calls do nothing. Disposal releases only the
		/// UnitAccess instance.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (isDisposed)
			{
				return;
			}

			if (disposing)
			{
				access.Dispose();
			}

			isDisposed = true;
		}

		/// <summary>
		/// Both setters raise the same CurrentSnapshotUpdated event, and only when the value
		/// changes, so subscribers see snapshot replacements and readiness changes alike. Uuid and
		/// Address are read from the current snapshot.
		/// </summary>
		private class EditableTXObject : ITXObject
		{
			public EditableTXObject(UnitSnapshot currentSnapshot)
			{
				CurrentSnapshot = new TxUnitSnapshot(currentSnapshot);
			}

			public event EventHandler CurrentSnapshotUpdated;

			public TxUnitSnapshot CurrentSnapshot
			{
				get => currentSnapshot;
				set
				{
					if (value != currentSnapshot)
					{
						currentSnapshot = value;
						CurrentSnapshotUpdated?.Invoke(this, System.EventArgs.Empty);
					}
				}
			}

			private TxUnitSnapshot currentSnapshot;

			public bool IsDedicatedNetModuleReady
			{
				get => isDedicatedNetModuleReady;
				set
				{
					if (value != isDedicatedNetModuleReady)
					{
						isDedicatedNetModuleReady = value;
						CurrentSnapshotUpdated?.Invoke(this, System.EventArgs.Empty);
					}
				}
			}

			private bool isDedicatedNetModuleReady;

			public string Uuid => CurrentSnapshot?.Uuid;

			public string Address => CurrentSnapshot?.Uri?.Host;
		}
	}

	#endregion private methods
}
