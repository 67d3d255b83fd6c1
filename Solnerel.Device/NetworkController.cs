/*
 * Tracks the device's Ethernet ports, chooses the interface the application uses, and publishes a
 * snapshot of every port whenever the network changes. The constructor prepares network service
 * files, brings the ports up and subscribes to the interface monitor and to the API change event.
 * OnIPChange only queues events. StartConsumingIpChangeProcesssingThread may first restart
 * connman, guarded against rapid restart loops, and then starts the only consumer of that queue.
 * For each event, the consumer rebuilds the snapshot with LoadNetworkSettings under a lock and
 * then raises EthernetInterfaceChangedOptimized. The two flags and dhcpTimer are shared by the API
 * handler, the loader and the timer callback, which re-queues a Down event after a 500 ms grace
 * period.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using AppAndDevice;
using Solnerel.ServiceInterface;
using ServiceStack;
using Utilities.Device;
using EventHandler = System.EventHandler;
using IPChangedEventArgs = Utilities.Device.IPChangedEventArgs;

namespace Solnerel.Device
{
    /// <summary>
    /// Disposal stops the DHCP grace timer and the interface monitor. There is no finalizer, so
    /// cleanup happens only when Dispose is called.
    /// </summary>
    public class NetworkController : IDisposable
    {
        #region Constants

        /// <summary>
        /// The existence of this file turns on second-interface mode, and its text is read verbatim
        /// as the name of the main interface.
        /// </summary>
        private const string EnableSecondEthernetInterfacePath = "/rw/config/EnableSecondEthernetInterface";
        /// <summary>
        /// LoadNetworkSettings writes "ethernetpriority=&lt;value&gt;" here and, when
        /// second-interface mode is off, also "ispointtopointenabled=&lt;bool&gt;"; the file is
        /// deleted whenever the bonding interface is chosen.
        /// </summary>
        public const string UpnpEthernetPriorityPath = "/tmp/upnpethernetpriority";
        /// <summary>
        /// Holds the last launch time and restart counter as a JSON tuple, so that rapid successive
        /// launches can be counted across process restarts.
        /// </summary>
        private const string RestartDataPath = "/rw/config/app_restart_data";

        #endregion

        #region Class Members

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
        private readonly EthernetPortPriority ethernetPortPriority;
        private readonly bool isPointToPointEnabled;
        private readonly string mainEthernetInterfaceNameToUse = string.Empty;
        /// <summary>
        /// Built at field initialisation from Extio3Device.IsBondingEnabled, not from the
        /// constructor's isBondingEnabled argument.
        /// </summary>
        private readonly NetInterfaceMonitor netInterfaceMonitor = new NetInterfaceMonitor(Extio3Device.IsBondingEnabled);
        /// <summary>
        /// Set to 2 for appliance device types and 1 otherwise; the same-subnet check and the
        /// duplicate-file repair both need this to be 2.
        /// </summary>
        private readonly int ethernetInterfacesCount;
        private readonly bool isBondingEnabled;
        /// <summary>
        /// Serialises the rebuild of completeEthernetInterface on the consumer thread with
        /// SwitchApplicationTo's change of its current interface.
        /// </summary>
        private readonly object completeEthernetInterfaceSyncLock = new object();

        /// <summary>
        /// Last priority written to UpnpEthernetPriorityPath; the file is rewritten only when the
        /// newly derived priority differs from this value.
        /// </summary>
        private EthernetPortPriority latestEthernetPortPriority = EthernetPortPriority.Auto;
        /// <summary>
        /// Set by the API change event. While it is true, a Down event on the current interface
        /// keeps that interface and returns early; the next non-Down event for it clears the flag.
        /// </summary>
        private bool ethernetInterfaceChangedFromAPI;
        /// <summary>
        /// When true, ReportEthernetInterfaceChangedIfAllowed raises nothing. It is set by the API
        /// handler and when a DHCP grace timer is armed, and cleared in LoadNetworkSettings.
        /// </summary>
        private bool skipEthernetInterfaceChangedInvoke;
        /// <summary>
        /// One-shot timer armed when the current interface goes Down; null means no grace period is
        /// pending, and that null check decides which Down branch LoadNetworkSettings takes.
        /// </summary>
        private Timer dhcpTimer;
        private bool isDisposed;
        /// <summary>
        /// Becomes true once a duplicate-file repair completes without an exception; after that,
        /// RemovePossibleCorruptionConnmanSettingsFiles does nothing.
        /// </summary>
        private bool validationOfConnmanFileDuplicationDone;
        /// <summary>
        /// A default timestamp together with a zero counter means the restart data has not been
        /// loaded yet in this instance.
        /// </summary>
        private (DateTime timestamp, ulong restartCounter) tupleTimerStampRestartCount = (default(DateTime), 0);

        /// <summary>
        /// Latest published snapshot. It is replaced for each consumed event, and
        /// LoadNetworkSettings reads its current interface to decide how to treat the incoming
        /// event.
        /// </summary>
        private CompleteEthernetInterface completeEthernetInterface = new CompleteEthernetInterface();
        /// <summary>
        /// Filled by OnIPChange and drained only by the thread started in
        /// StartConsumingIpChangeProcesssingThread.
        /// </summary>
        private IpChangeQueue<IPChangedEventArgs> ipChangeQueue = new IpChangeQueue<IPChangedEventArgs>();

        #endregion

        #region Public Events

        /// <summary>
        /// Static, so subscribers receive snapshots from every instance; the payload is the
        /// DeepClone of the snapshot, not the stored object itself.
        /// </summary>
        public static event EventHandler<EventArgs<CompleteEthernetInterface>> EthernetInterfaceChangedOptimized;

        /// <summary>
        /// Raised synchronously inside OnIPChange on the caller's thread, before the event is
        /// queued, when the bonding interface reports Down.
        /// </summary>
        public event EventHandler<System.EventArgs> BondingInterfaceDown;

        #endregion

        #region Public Properties

        /// <summary>
        /// True only when bonding is off and the marker file exists; while true,
        /// UpdateEthernetInterfaceAvailability never runs ifconfig.
        /// </summary>
        public bool IsSecondEthernetInterfaceEnabled { get; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Every step after the field assignments sits in one try whose exceptions are swallowed. A
        /// failure therefore silently skips all later steps, including the monitor and API
        /// subscriptions.
        /// </summary>
        public NetworkController(EthernetPortPriority ethernetPortPriority,
            bool isPointToPointEnabled,
            bool isBondingEnabled,
            Solnerel.Types.DetailedDeviceType deviceType)
        {
            this.ethernetPortPriority = ethernetPortPriority;
            this.isPointToPointEnabled = isPointToPointEnabled;
            // Appliance types have two Ethernet ports; every other type is treated as having one.
            ethernetInterfacesCount = Solnerel.Types.DetailedDeviceTypeExtensions.IsAppliance(deviceType) ? 2 : 1;
            this.isBondingEnabled = isBondingEnabled;
            // Bonding takes precedence: with bonding on, the marker file is ignored.
            IsSecondEthernetInterfaceEnabled = !isBondingEnabled && File.Exists(EnableSecondEthernetInterfacePath);

            try
            {
                // The return value only decides whether the modification is logged.
                if (
                    NetworkHelper.InitializeNetworkServiceFiles(IsSecondEthernetInterfaceEnabled,
                        isBondingEnabled, this.isPointToPointEnabled, deviceType))
                {
                    Log.Debug("Network service files have been modified.");
                }

                if (IsSecondEthernetInterfaceEnabled)
                {
                    // The text is not trimmed, so it must match an interface name exactly for the
                    // comparisons in the constructor and in SelectNetworkInterface to succeed.
                    mainEthernetInterfaceNameToUse = File.ReadAllText(EnableSecondEthernetInterfacePath);
                    Log.Debug("SecondEthernetInterfaceEnabled: mainEthernetInterfaceNameToUse=" +
                              mainEthernetInterfaceNameToUse);

                    if (isPointToPointEnabled)
                    {
                        // In point-to-point mode, the first ordered interface whose Id differs
                        // from the main name gets its service file deleted and recreated with the
                        // (false, 0) arguments, which the log reports as DHCP.
                        NetworkInterface miscNetworkInterface = NetworkHelper.BuildOrderedNetworkInterfaces()
                            .FirstOrDefault(ei => ei.Id != mainEthernetInterfaceNameToUse);

                        if (miscNetworkInterface != null)
                        {
                            var physicalAddress = miscNetworkInterface.GetPhysicalAddress().ToString().ToLowerInvariant();

                            string configFilePath = NetworkHelper.GetPathToServiceSettingsFile(physicalAddress, out string configFileName, out _);
                            File.Delete(configFilePath);

                            NetworkHelper.CreateNetworkServiceFile(physicalAddress, miscNetworkInterface.Name,
                                IsSecondEthernetInterfaceEnabled, false, 0);

                            Log.Debug("Network service file for " + miscNetworkInterface.Name + " have been modified to dhcp.");
                        }
                    }
                }

                // Brings every known interface up; this does nothing in second-interface mode.
                foreach (var interfaceName in NetworkHelper.InterfacesName)
                    UpdateEthernetInterfaceAvailability(interfaceName, true);

                // The handler is attached before Start, so changes reported as soon as the monitor
                // starts still reach OnIPChange.
                netInterfaceMonitor.IPChanged += OnIPChange;
                netInterfaceMonitor.Start();
                Extio3Device.EthernetInterfaceChangedFromAPI += OnEthernetInterfaceChangedFromAPI;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Must run after construction for any queued event to be processed. The restart block runs
        /// only on the first call, because it leaves a non-default timestamp behind; each call
        /// starts another consumer thread.
        /// </summary>
        public void StartConsumingIpChangeProcesssingThread()
        {
            // Load the latest launch timestamp and restart counter
            var tupleTimerStampRestartCountLocal = tupleTimerStampRestartCount;
            if (tupleTimerStampRestartCountLocal.timestamp == default(DateTime) && tupleTimerStampRestartCountLocal.restartCounter == 0)
            {
                DateTime now = DateTime.UtcNow;
                if (File.Exists(RestartDataPath))
                {
                    tupleTimerStampRestartCount = File.ReadAllText(RestartDataPath).FromJson<Tuple<DateTime, ulong>>().ToValueTuple();
                }
                else
                {
                    tupleTimerStampRestartCount = (now, 0);
                }

                // Worked numbers: a previous launch 12 s ago raises the counter, for example from
                // 2 to 3, while one 25 s ago resets it to 0. With no file, the stored time is now,
                // the gap is 0 s, and the counter goes from 0 to 1.
                TimeSpan timeSinceLastLaunch = now - tupleTimerStampRestartCount.timestamp;
                tupleTimerStampRestartCount.timestamp = now;
                if (timeSinceLastLaunch.TotalSeconds < TimeSpan.FromSeconds(20).TotalSeconds)
                {
                    tupleTimerStampRestartCount.restartCounter++;
                }
                else
                {
                    tupleTimerStampRestartCount.restartCounter = 0;
                }

                // The counter is saved before connman is restarted, so a crash during the restart
                // still counts toward the limit.
                File.WriteAllText(RestartDataPath, tupleTimerStampRestartCount.ToTuple().ToJson());
                // connman is restarted while the counter is 0 to 3; once four quick relaunches
                // push it to 4 or more, the restart is skipped so the network setup is left
                // untouched.
                if (tupleTimerStampRestartCount.restartCounter < 4)
                {
                    Log.Debug("Restarting connman...");
                    // Synchronous call, so this method blocks until systemctl returns.
                    DeviceHelper.ExecuteProcess("systemctl", "restart connman", ProcessStartType.Synchronized);
                    Log.Debug("Connman restarted...");

                    // After connman restarts, the ports are brought up again and there is a 2 s
                    // pause before events start being consumed.
                    foreach (string interfaceName in NetworkHelper.InterfacesName)
                        UpdateEthernetInterfaceAvailability(interfaceName, true);
                    Thread.Sleep(2000);
                }
                else
                {
                    Log.Debug($"We counted {tupleTimerStampRestartCount.restartCounter} crash." +
                              "Stopping the connman restart procedure to let the device accessible from the network: if any network file corruption appeared it won't be repaired.");
                }
            }

            // Background thread, so it does not keep the process alive; it runs until Consume
            // returns false.
            new Thread(() =>
            {
                while (true)
                {
                    if (!ipChangeQueue.Consume(out var item))
                        break;

                    // The value is null for events queued by SwitchApplicationTo, which sends
                    // LoadNetworkSettings down its no-event path.
                    IPChangedEventArgs eventData = item.Value;

                    try
                    {
                        // The whole rebuild runs under the lock, so SwitchApplicationTo waits
                        // until the current load has finished.
                        lock (completeEthernetInterfaceSyncLock)
                        {
                            completeEthernetInterface = LoadNetworkSettings(ethernetPortPriority, eventData);
                        }
                        // Called outside the lock; it reads the snapshot that was just assigned.
                        ReportEthernetInterfaceChangedIfAllowed();
                    }
                    catch (Exception e)
                    {
                        // An exception is logged and the loop moves on to the next event, so one
                        // bad event does not stop processing.
                        Log.Error($"[IpChange] Exception occurred in async action processing, current action = {eventData}", e);
                    }
                }
            }) { Name = "IpChange_ProcEvent", IsBackground = true }.Start();
        }

        /// <summary>
        /// Forces the application onto a given interface. It replaces only the current interface of
        /// the live snapshot and queues a null event, so the next load keeps that interface instead
        /// of running the priority selection. Blank IDs, and the ID already in use, do nothing.
        /// </summary>
        public void SwitchApplicationTo(string interfaceID)
        {
            if (string.IsNullOrWhiteSpace(interfaceID))
            {
                return;
            }

            lock (completeEthernetInterfaceSyncLock)
            {
                if (completeEthernetInterface.CurrentEthernetInterface?.InterfaceID != interfaceID)
                {
                    completeEthernetInterface.CurrentEthernetInterface = new Solnerel.Types.EthernetInterface(interfaceID);
                    // Called inside the lock; OnIPChange only queues, and a null argument skips
                    // the bonding check.
                    OnIPChange(this, null);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// With disposing false, the instance is only marked as disposed; repeated calls return
        /// immediately.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Future callbacks are stopped before the timer is disposed, and the field is
                // cleared so LoadNetworkSettings sees that no grace period is pending.
                dhcpTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                dhcpTimer?.Dispose();
                dhcpTimer = null;
                netInterfaceMonitor.Stop();
            }

            isDisposed = true;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Single entry point into the queue, used by the interface monitor, by SwitchApplicationTo
        /// (with null data) and by DhcpTimerCallback (with a null source).
        /// </summary>
        private void OnIPChange(object source, IPChangedEventArgs ipData)
        {
            if (ipData != null &&
                ipData.Operation == OperationType.Down &&
                ipData.InterfaceName == NetInterfaceMonitor.BondingInterfaceName)
            {
                BondingInterfaceDown?.Invoke(this, System.EventArgs.Empty);
            }

            // Every event, including null ones, is queued at the same IpChanged priority.
            ipChangeQueue.EnqueueItem(ipData, IpChangePriority.IpChanged);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a new snapshot. It fills the per-port information, applies the event rules for
        /// the current interface, picks the default interface, writes the UPnP priority file, maps
        /// device settings to port slots 1 and 2, marks the ports in use, and may repair duplicate
        /// files or take the other port down. The parameter shadows the field of the same name; the
        /// caller passes the field.
        /// </summary>
        private CompleteEthernetInterface LoadNetworkSettings(EthernetPortPriority ethernetPortPriority, IPChangedEventArgs ipData = null)
        {
            using (var ___ = new IntervalWatch(nameof(LoadNetworkSettings)))
            {
                var newCompleteEthernetInterface = new CompleteEthernetInterface();
                // Device settings are sorted by interface name so that their order is stable.
                var deviceNetworkInterfaces = DeviceNetworkSettings.GetNetworkInterfaces().OrderBy(i => i.Ethernet.Interface).ToList();
                var networkInterfaces = NetworkHelper.BuildOrderedNetworkInterfaces();

                // Fills EthernetInterface1Information and EthernetInterface2Information before the
                // event rules run.
                LoadEthernetInterfaceInformation(networkInterfaces, newCompleteEthernetInterface);

                // Event rules apply only when the event names the interface that is currently in
                // use; every other event goes straight to selection.
                if (!string.IsNullOrWhiteSpace(ipData?.InterfaceName))
                {
                    if (completeEthernetInterface.CurrentEthernetInterface?.InterfaceID == ipData?.InterfaceName)
                    {
                        if (ethernetInterfaceChangedFromAPI)
                        {
                            // After an API change, a Down keeps the interface as current and
                            // returns a snapshot holding only port information. The first non-Down
                            // event clears both flags and loads normally.
                            if (ipData != null &&
                                ipData.Operation == OperationType.Down)
                            {
                                newCompleteEthernetInterface.CurrentEthernetInterface =
                                new Solnerel.Types.EthernetInterface(ipData.InterfaceName);
                                return newCompleteEthernetInterface;
                            }

                            ethernetInterfaceChangedFromAPI = skipEthernetInterfaceChangedInvoke = false;
                        }
                        else
                        {
                            // The first Down of the current interface keeps it and, unless it is
                            // the bonding interface, arms a 500 ms one-shot timer and suppresses
                            // reporting. When the timer re-queues the same Down, dhcpTimer is no
                            // longer null, so execution falls through to the reset below. A
                            // bonding Down never arms a timer and always returns early here.
                            if (dhcpTimer == null && ipData != null && ipData.Operation == OperationType.Down)
                            {
                                newCompleteEthernetInterface.CurrentEthernetInterface
                                = new Solnerel.Types.EthernetInterface(ipData.InterfaceName);
                                if (ipData.InterfaceName != NetInterfaceMonitor.BondingInterfaceName)
                                {
                                    dhcpTimer = new Timer(DhcpTimerCallback, ipData, TimeSpan.FromMilliseconds(500),
                                    Timeout.InfiniteTimeSpan);
                                    skipEthernetInterfaceChangedInvoke = true;
                                }
                                return newCompleteEthernetInterface;
                            }

                            // Reached on a repeated Down after the grace period or on any other
                            // event for the current interface; either way, any pending timer is
                            // cancelled and reporting is re-enabled.
                            skipEthernetInterfaceChangedInvoke = false;
                            dhcpTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                            dhcpTimer?.Dispose();
                            dhcpTimer = null;

                            // An Up keeps the event's interface as current; any other operation
                            // triggers the reset in the else branch.
                            if (ipData != null && ipData.Operation == OperationType.Up)
                            {
                                newCompleteEthernetInterface.CurrentEthernetInterface =
                                new Solnerel.Types.EthernetInterface(ipData.InterfaceName);
                            }
                            else
                            {
                                // Picks the first known interface that is not the current one,
                                // brings it up, and then clears the current interface in the live
                                // snapshot so the selection below runs.
                                string networkServiceFileName =
                                NetworkHelper.InterfacesName.FirstOrDefault(i =>
                                i != completeEthernetInterface.CurrentEthernetInterface?.InterfaceID);

                                if (!string.IsNullOrWhiteSpace(networkServiceFileName))
                                    UpdateEthernetInterfaceAvailability(networkServiceFileName, true);

                                completeEthernetInterface.CurrentEthernetInterface = null;
                                Log.Debug("[NetController] Reset current interface.");
                            }
                        }
                    }
                }

                DeviceNetworkInterface defaultDeviceNetworkInterface;
                // With no current interface, the port is chosen by priority; otherwise the current
                // interface is kept and matched by name.
                if (completeEthernetInterface.CurrentEthernetInterface == null)
                {
                    NetworkInterface networkInterfaceToUse = SelectNetworkInterface(ethernetPortPriority, networkInterfaces);
                    defaultDeviceNetworkInterface =
                    deviceNetworkInterfaces.FirstOrDefault(i => i.Ethernet.Interface == networkInterfaceToUse?.Name);
                }
                else
                {
                    defaultDeviceNetworkInterface = deviceNetworkInterfaces.FirstOrDefault(
                    i => i.Ethernet.Interface == completeEthernetInterface.CurrentEthernetInterface?.InterfaceID);
                }

                if (defaultDeviceNetworkInterface != null)
                {
                    Log.Debug("[NetController] Ready to use " + defaultDeviceNetworkInterface.Ethernet.Interface);

                    try
                    {
                        if (defaultDeviceNetworkInterface.Ethernet.Interface != NetInterfaceMonitor.BondingInterfaceName)
                        {
                            // The position of the interface in InterfacesName (0 or 1, or -1 if it
                            // is unknown) is cast to EthernetPortPriority.
                            var defaultNetworkInterfaceOrder = (EthernetPortPriority)NetworkHelper.InterfacesName.IndexOf(defaultDeviceNetworkInterface.Ethernet.Interface);

                            if (latestEthernetPortPriority != defaultNetworkInterfaceOrder)
                            {
                                latestEthernetPortPriority = defaultNetworkInterfaceOrder;
                                // For example, the content is "ethernetpriority=<enum text>",
                                // followed on a new line by "ispointtopointenabled=True" or
                                // "=False" when second-interface mode is off.
                                string content = $"{"ethernetPriority".ToLowerInvariant()}={defaultNetworkInterfaceOrder}";
                                if (!IsSecondEthernetInterfaceEnabled) content += $"{Environment.NewLine}{nameof(isPointToPointEnabled).ToLowerInvariant()}={isPointToPointEnabled}";
                                File.WriteAllText(UpnpEthernetPriorityPath, content);
                            }
                        }
                        else if (File.Exists(UpnpEthernetPriorityPath))
                        {
                            File.Delete(UpnpEthernetPriorityPath);
                        }
                    }
                    catch (Exception e)
                    {
                        // File errors are logged and loading continues; the UPnP file is only a
                        // side output.
                        Log.Error("[NetController] Failed updating UPnP's Ethernet port priority file '/tmp/upnpethernetpriority'", e);
                    }
                }
                else
                {
                    Log.Debug("[NetController] deviceNetworkInterface is null");
                }

                // Converts each device setting into an EthernetInterface. With bonding on, every
                // entry gets the bonding name and index 2, so neither port slot is filled here and
                // only the current interface can be set.
                foreach (DeviceNetworkInterface deviceNetworkInterface in deviceNetworkInterfaces)
                {
                    string interfaceID = isBondingEnabled ? NetInterfaceMonitor.BondingInterfaceName : deviceNetworkInterface.Ethernet.Interface;
                    var ethernetInterface = new Solnerel.Types.EthernetInterface(interfaceID)
                    {
                        Ipv4Address = deviceNetworkInterface.IPV4.Address,
                        IPv4Mode = deviceNetworkInterface.IPV4.Method == "dhcp" ? Solnerel.Types.IPv4Mode.Dhcp : Solnerel.Types.IPv4Mode.Manual,
                        Ipv4Gateway = deviceNetworkInterface.IPV4.Gateway,
                        Ipv4NetMask = deviceNetworkInterface.IPV4.Netmask,
                        DnsServers = deviceNetworkInterface.Nameserversettings.Nameservers
                    };
                    // An index of -1 (unknown name) or 2 (bonding) matches neither slot, so the
                    // entry is not stored as port 1 or 2.
                    int networkServiceFileIndex = isBondingEnabled ? 2 : NetworkHelper.InterfacesName.IndexOf(interfaceID);
                    if (networkServiceFileIndex == 0)
                    {
                        newCompleteEthernetInterface.EthernetInterface1 = ethernetInterface;
                    }
                    else if (networkServiceFileIndex == 1)
                    {
                        newCompleteEthernetInterface.EthernetInterface2 = ethernetInterface;
                    }
                    // Reference comparison with the entry chosen as the default above; only that
                    // entry becomes the current interface.
                    if (deviceNetworkInterface == defaultDeviceNetworkInterface)
                    {
                        newCompleteEthernetInterface.CurrentEthernetInterface = ethernetInterface;
                    }
                }

                // Starting from here, DeviceNetworkInterface and our EthernetInterface structure are completely dissociated:
                // DeviceNetworking is still needed in order to save a given Ethernet interface setting as a file.
                if (deviceNetworkInterfaces.Count != networkInterfaces.Count)
                {
                    // Interfaces reported by the OS but missing from the device settings get their
                    // slots filled from their service file, or, in bonding mode, as Bonding
                    // entries.
                    foreach (NetworkInterface networkInterface in networkInterfaces)
                    {
                        if (!deviceNetworkInterfaces.Any(pi => pi.Ethernet.Interface == networkInterface.Name))
                        {
                            Solnerel.Types.EthernetInterface ethernetInterface;
                            if (isBondingEnabled)
                            {
                                ethernetInterface = new Solnerel.Types.EthernetInterface(networkInterface.Name)
                                {
                                    IPv4Mode = Solnerel.Types.IPv4Mode.Bonding
                                };
                            }
                            else
                            {
                                ethernetInterface =
                                NetworkHelper.GetEthernetInterfaceFromNetworkServiceFile(networkInterface.Name,
                                networkInterface.GetPhysicalAddress().ToString());
                            }

                            // Names that are not in InterfacesName give -1 and are dropped.
                            int networkInterfaceFileIndex = NetworkHelper.InterfacesName.IndexOf(networkInterface.Name);
                            if (networkInterfaceFileIndex == 0)
                            {
                                newCompleteEthernetInterface.EthernetInterface1 = ethernetInterface;
                            }
                            else if (networkInterfaceFileIndex == 1)
                            {
                                newCompleteEthernetInterface.EthernetInterface2 = ethernetInterface;
                            }
                        }
                    }
                }

                if (newCompleteEthernetInterface.CurrentEthernetInterface != null)
                {
                    // A port counts as in use when it is the current interface or carries the
                    // slave name. Slot 1 information is read without a null check, so this path
                    // relies on LoadEthernetInterfaceInformation having filled it.
                    if (newCompleteEthernetInterface.EthernetInterface1Information.InterfaceID ==
                        newCompleteEthernetInterface.CurrentEthernetInterface.InterfaceID
                        || newCompleteEthernetInterface.EthernetInterface1Information.InterfaceID ==
                        NetInterfaceMonitor.SlaveNetworkInterfaceName)
                    {
                        newCompleteEthernetInterface.EthernetInterface1Information.InUse = true;
                    }

                    if (newCompleteEthernetInterface.EthernetInterface2Information?.InterfaceID ==
                        newCompleteEthernetInterface.CurrentEthernetInterface.InterfaceID
                        || newCompleteEthernetInterface.EthernetInterface2Information?.InterfaceID ==
                        NetInterfaceMonitor.SlaveNetworkInterfaceName)
                    {
                        newCompleteEthernetInterface.EthernetInterface2Information.InUse = true;
                    }

                    // The duplicate-file repair runs only when a current interface exists, because
                    // it needs InUse to know which port to rewrite.
                    RemovePossibleCorruptionConnmanSettingsFiles(newCompleteEthernetInterface);
                }

                // On a two-port device without bonding, if both ports are in the same subnet, the
                // port that is not current is taken down with ifconfig. This happens only when
                // second-interface mode is off, since UpdateEthernetInterfaceAvailability is
                // otherwise a no-op.
                if (newCompleteEthernetInterface.CurrentEthernetInterface != null &&
                    ethernetInterfacesCount == 2 &&
                    !isBondingEnabled &&
                    AreAddressesInSameSubnet(newCompleteEthernetInterface.EthernetInterface1,
                        newCompleteEthernetInterface.EthernetInterface2))
                {
                    var networkServiceFileName = NetworkHelper.InterfacesName.First(i =>
                    i != newCompleteEthernetInterface.CurrentEthernetInterface?.InterfaceID);
                    UpdateEthernetInterfaceAvailability(networkServiceFileName, false);
                }

                // The full ifconfig output is logged after each load for diagnostics.
                DeviceHelper.ExecuteProcess("ifconfig", string.Empty, ProcessStartType.Synchronized,
                    out var standardOutput, false, out _);
                Log.Debug(standardOutput);

                return newCompleteEthernetInterface;
            }
        }

        /// <summary>
        /// When both ports of a two-port device, with bonding and point-to-point off, carry
        /// equivalent settings, deletes and recreates the service file of the port that is not in
        /// use, then reloads that port's slot from the new file. It does nothing once a repair has
        /// completed.
        /// </summary>
        private void RemovePossibleCorruptionConnmanSettingsFiles(CompleteEthernetInterface completeEthernetInterface)
        {
            if (completeEthernetInterface == null)
            {
                return;
            }

            if (!validationOfConnmanFileDuplicationDone
                && !isBondingEnabled
                && !isPointToPointEnabled
                && ethernetInterfacesCount == 2
                && NetworkHelper.EthernetInterfacesAreEquivalent(
                    completeEthernetInterface.EthernetInterface1,
                    completeEthernetInterface.EthernetInterface2))
            {
                (string InterfaceID, string PhysicalAddress) extractedInterfaceInformation = default;
                // If neither port is in use, the tuple stays at its default of two nulls and
                // nothing is done.
                if (completeEthernetInterface.EthernetInterface1Information.InUse)
                {
                    extractedInterfaceInformation
                    = (completeEthernetInterface.EthernetInterface2Information.InterfaceID,
                    completeEthernetInterface.EthernetInterface2Information.PhysicalAddress);
                }
                else if (completeEthernetInterface.EthernetInterface2Information.InUse)
                {
                    extractedInterfaceInformation
                    = (completeEthernetInterface.EthernetInterface1Information.InterfaceID,
                    completeEthernetInterface.EthernetInterface1Information.PhysicalAddress);
                }

                if (extractedInterfaceInformation.InterfaceID != null
                    || extractedInterfaceInformation.PhysicalAddress != null)
                {
                    string networkServicePath =
                    NetworkHelper.GetPathToServiceSettingsFile(
                    extractedInterfaceInformation.PhysicalAddress, out var networkServiceName, out _);
                    // If the file does not exist, the flag stays false, so the check repeats on
                    // later loads.
                    if (File.Exists(networkServicePath))
                    {
                        try
                        {
                            File.Delete(networkServicePath);

                            if (NetworkHelper.CreateNetworkServiceFile(extractedInterfaceInformation.PhysicalAddress,
                            extractedInterfaceInformation.InterfaceID, IsSecondEthernetInterfaceEnabled, false, 0))
                            {
                                // The reloaded settings replace the slot whose InterfacesName
                                // index matches, so the returned snapshot reflects the recreated
                                // file.
                                Solnerel.Types.EthernetInterface ethernetInterface =
                                NetworkHelper.GetEthernetInterfaceFromNetworkServiceFile(
                                extractedInterfaceInformation.InterfaceID,
                                extractedInterfaceInformation.PhysicalAddress);
                                int networkInterfaceFileIndex =
                                NetworkHelper.InterfacesName.IndexOf(extractedInterfaceInformation.InterfaceID);
                                if (networkInterfaceFileIndex == 0)
                                {
                                    completeEthernetInterface.EthernetInterface1 = ethernetInterface;
                                }
                                else if (networkInterfaceFileIndex == 1)
                                {
                                    completeEthernetInterface.EthernetInterface2 = ethernetInterface;
                                }
                            }

                            // Set even when CreateNetworkServiceFile returns false; only an
                            // exception leaves the repair to be retried.
                            validationOfConnmanFileDuplicationDone = true;
                        }
                        catch (Exception e)
                        {
                            Log.Debug(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when both IPv4 addresses fall in the same subnet under the shared mask. For
        /// example, two addresses that differ only in the last byte, under a mask whose last byte
        /// is 0, give equal values in all four ANDed bytes and return true. If they differ in the
        /// third byte under a third mask byte of 255, it returns false.
        /// </summary>
        private bool AreAddressesInSameSubnet(Solnerel.Types.EthernetInterface ethernetInterface1,
            Solnerel.Types.EthernetInterface ethernetInterface2)
        {
            // The second mask is not checked for blank here; the equality test that follows
            // rejects it whenever it differs from the non-blank first mask.
            if (string.IsNullOrWhiteSpace(ethernetInterface1?.Ipv4Address)
                || string.IsNullOrWhiteSpace(ethernetInterface1?.Ipv4NetMask)
                || string.IsNullOrWhiteSpace(ethernetInterface2?.Ipv4Address))
            {
                return false;
            }

            // if the masks aren't the same there's no way they will be overlapping
            if (ethernetInterface1.Ipv4NetMask != ethernetInterface2.Ipv4NetMask)
            {
                return false;
            }

            byte[] ip1Array, ip2Array, maskBytes1, maskBytes2;
            try
            {
                // Convert.ToByte throws FormatException for empty or non-numeric parts and
                // OverflowException for values above 255; both make the result false.
                ip1Array = ethernetInterface1.Ipv4Address.Split('.').Select(s => Convert.ToByte(s)).ToArray();
                ip2Array = ethernetInterface2.Ipv4Address.Split('.').Select(s => Convert.ToByte(s)).ToArray();
                maskBytes1 = ethernetInterface1.Ipv4NetMask.Split('.').Select(s => Convert.ToByte(s)).ToArray();
                maskBytes2 = ethernetInterface2.Ipv4NetMask.Split('.').Select(s => Convert.ToByte(s)).ToArray();
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return false;
            }

            // Anything other than four dotted parts, such as a three-part string, is rejected.
            if (ip1Array.Length != 4 || maskBytes1.Length != 4 || ip2Array.Length != 4 || maskBytes2.Length != 4)
            {
                return false;
            }

            // Only the first mask is used, because the masks were already found equal as strings.
            for (int byteIndex = 0; byteIndex < ip1Array.Length; byteIndex++)
            {
                byte ip1SpecificByte = ip1Array[byteIndex];
                byte ip2SpecificByte = ip2Array[byteIndex];
                byte maskSpecificByte1 = maskBytes1[byteIndex];
                if ((ip1SpecificByte & maskSpecificByte1) != (ip2SpecificByte & maskSpecificByte1))
                {
                    // If one single byte (8 bits) pair while comparing is not the same, then addresses are not in the same subnet
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the grace period ends and re-queues the saved Down
        /// event; because dhcpTimer is still set, LoadNetworkSettings then takes the reset path.
        /// </summary>
        private void DhcpTimerCallback(object state)
        {
            using (var ___ = new IntervalWatch(nameof(DhcpTimerCallback)))
            {
                OnIPChange(null, state as IPChangedEventArgs);
            }
        }

        /// <summary>
        /// Returns the interface to use by default, or null when none qualifies. With bonding on,
        /// the bonding interface is returned. If no interface is Up, the result is null, and with
        /// more than two interfaces it is also null. With two interfaces, the main interface from
        /// the marker file is used only if it has an IPv4 address. Otherwise the preferred port is
        /// tried first and the other port second, with Auto behaving like Interface1.
        /// </summary>
        private NetworkInterface SelectNetworkInterface(EthernetPortPriority ethernetPortPriority, List<NetworkInterface> networkInterfaces)
        {
            string interfaceID = string.Empty;
            if (isBondingEnabled)
            {
                interfaceID = NetInterfaceMonitor.BondingInterfaceName;
            }
            else if (networkInterfaces.Any(ni => ni.OperationalStatus == OperationalStatus.Up))
            {
                if (networkInterfaces.Count == 1)
                {
                    interfaceID = networkInterfaces[0].Name;
                }
                else if (networkInterfaces.Count == 2)
                {
                    if (IsSecondEthernetInterfaceEnabled)
                    {
                        // Yields the main name only if it appears in InterfacesName; otherwise the
                        // result is null and no interface matches.
                        interfaceID = NetworkHelper.InterfacesName.FirstOrDefault(ei => ei == mainEthernetInterfaceNameToUse);
                        var mainNetworkInterface = networkInterfaces.FirstOrDefault(si => si.Name == interfaceID);
                        if (mainNetworkInterface == null || !mainNetworkInterface.HasIPv4Address())
                        {
                            interfaceID = string.Empty;
                        }
                    }
                    else
                    {
                        switch (ethernetPortPriority)
                        {
                            case EthernetPortPriority.Interface1:
                                if (networkInterfaces[0].HasIPv4Address())
                                    interfaceID = networkInterfaces[0].Name;
                                else if (networkInterfaces[1].HasIPv4Address())
                                    interfaceID = networkInterfaces[1].Name;
                                break;
                            case EthernetPortPriority.Auto:
                                if (networkInterfaces[0].HasIPv4Address())
                                    interfaceID = networkInterfaces[0].Name;
                                else if (networkInterfaces[1].HasIPv4Address())
                                    interfaceID = networkInterfaces[1].Name;
                                break;
                            case EthernetPortPriority.Interface2:
                                if (networkInterfaces[1].HasIPv4Address())
                                    interfaceID = networkInterfaces[1].Name;
                                else if (networkInterfaces[0].HasIPv4Address())
                                    interfaceID = networkInterfaces[0].Name;
                                break;
                            // Any other priority value picks the first interface without checking
                            // for an IPv4 address.
                            default:
                                interfaceID = networkInterfaces[0].Name;
                                break;
                        }
                    }
                }
            }

            // An empty ID matches no interface, so null is returned.
            return networkInterfaces.FirstOrDefault(si => si.Name == interfaceID);
        }

        /// <summary>
        /// Raises the change event with a DeepClone of the latest snapshot unless reporting is
        /// suppressed by an API change or a pending DHCP grace period.
        /// </summary>
        private void ReportEthernetInterfaceChangedIfAllowed()
        {
            if (!skipEthernetInterfaceChangedInvoke)
            {
                EthernetInterfaceChangedOptimized?.Invoke(this, new EventArgs<CompleteEthernetInterface>((CompleteEthernetInterface)completeEthernetInterface?.DeepClone()));
            }
        }

        /// <summary>
        /// Builds the per-port information entries. The local isBondingEnabled shadows the field
        /// and becomes true only once the bonding interface has been seen in the list, so its
        /// address is copied only onto ports listed after it. The parameter also shadows the field,
        /// so InUse is compared against the snapshot that was passed in.
        /// </summary>
        private void LoadEthernetInterfaceInformation(List<NetworkInterface> networkInterfaces, CompleteEthernetInterface completeEthernetInterface)
        {
            bool isBondingEnabled = false;
            string _bondingInterfaceAddress = string.Empty;
            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                if (networkInterface.Name == NetInterfaceMonitor.BondingInterfaceName)
                {
                    _bondingInterfaceAddress = networkInterface.GetIPv4Address();
                    isBondingEnabled = true;
                }
                else
                {
                    Solnerel.Types.OperationalStatus operationalStatus = networkInterface.OperationalStatus == OperationalStatus.Up
                    ? Solnerel.Types.OperationalStatus.Up
                    : Solnerel.Types.OperationalStatus.Down;
                    int indexOf = NetworkHelper.InterfacesName.IndexOf(networkInterface.Name);
                    Solnerel.Types.EthernetInterfaceInformation ethernetInterfaceInformation = new Solnerel.Types.EthernetInterfaceInformation(
                    networkInterface.GetPhysicalAddress().ToString(), networkInterface.NetworkInterfaceType.ToString(), operationalStatus,
                    networkInterface.GetIPv4Address(), networkInterface.Name == completeEthernetInterface.CurrentEthernetInterface?.InterfaceID,
                    (Solnerel.Types.EthernetPort)(NetworkHelper.InterfacesName.Count == 1 ? 2 : indexOf + 1))
                    {
                        InterfaceID = networkInterface.Name
                    };
                    if (isBondingEnabled)
                    {
                        ethernetInterfaceInformation.Ipv4Address = _bondingInterfaceAddress;
                    }

                    // Only indexes 0 and 1 are stored, so unknown interfaces get no slot.
                    if (indexOf == 0)
                    {
                        completeEthernetInterface.EthernetInterface1Information = ethernetInterfaceInformation;
                    }
                    else if (indexOf == 1)
                    {
                        completeEthernetInterface.EthernetInterface2Information = ethernetInterfaceInformation;
                    }
                }
            }
        }

        /// <summary>
        /// Sets both flags at once, outside the lock, so the next load keeps the current interface
        /// on a Down and reporting stays silent until a non-Down event arrives.
        /// </summary>
        private void OnEthernetInterfaceChangedFromAPI(object sender, System.EventArgs e)
        {
            ethernetInterfaceChangedFromAPI = skipEthernetInterfaceChangedInvoke = true;
        }

        /// <summary>
        /// Runs "ifconfig &lt;name&gt; up" or "ifconfig &lt;name&gt; down" synchronously and logs
        /// an exit code of 0 as success; in second-interface mode it does nothing.
        /// </summary>
        private void UpdateEthernetInterfaceAvailability(string interfaceName, bool available)
        {
            if (!IsSecondEthernetInterfaceEnabled)
            {
                string statusAvailability = available ? "up" : "down";
                var exitCode = DeviceHelper.ExecuteProcess("ifconfig", interfaceName + " " + statusAvailability, ProcessStartType.Synchronized);
                Log.Debug("Ethernet interface " + interfaceName + " set to " + statusAvailability + " " + (exitCode == 0 ? "with success" : "failed"));
            }
        }

        #endregion
    }
}
