/*
 * Turns connman service-change notifications into prioritized queue entries and decides, on the
 * consuming side, which Ethernet interface the device uses. OnServiceChange and
 * VpnConnectionChangedHandler enqueue work, and ProcessConsumption handles it one entry at a time.
 * A VPN entry reconnects the interfaces. An IpData entry runs LoadNetworkSettings, which refreshes
 * the interfaces and picks one with SelectNetworkInterface. It may then disable a second interface
 * on the same subnet, write the UPnP priority file and restart UPnP.
 * FireFirstEventToInitializeObserver must run at startup: it counts quick restarts in a file and
 * starts connman's first event only while that count stays below four.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Solnerel.Device.Interfaces;
using NLog;
using ServiceStack;
using AppAndDevice;
using DBus;
using Solnerel.Types;
using Utilities.Device;
using static Utilities.Internal.Shared.EthernetInterfaceExtension;

namespace Solnerel.Device
{
    /// <summary>
    /// Keeps the latest CompleteEthernetInterface as BaseObject and hands observers deep clones of
    /// it. The queue payload is IpData or the VpnEntry sentinel, both typed as object.
    /// </summary>
    public class NetworkController
        : ControllerBase<CompleteEthernetInterface, NetworkPriority, object>, INetworkController
    {
        private static readonly LoggerExt Log = new (LogManager.GetCurrentClassLogger());
        /// <summary>
        /// Holds a JSON tuple of the last start time and the quick-restart count.
        /// FireFirstEventToInitializeObserver reads and rewrites it.
        /// </summary>
        private const string RestartDataPath = "/rw/config/app_restart_data";
        /// <summary>
        /// Written by WriteUpnpPriorityFile with an ethernetpriority line and sometimes a
        /// point-to-point line. It is removed through FileManager when the bonding interface is
        /// selected.
        /// </summary>
        private const string UpnpPriorityFilePath = "/tmp/upnpethernetpriority";
        /// <summary>
        /// When the second interface is enabled, the whole contents of this file are taken verbatim
        /// as the main interface name.
        /// </summary>
        private const string EnableSecondEthernetPath = "/rw/config/EnableSecondEthernetInterface";

        /// <summary>
        /// Used only in SelectNetworkInterface's final switch, when neither gateway rule has
        /// decided.
        /// </summary>
        private readonly EthernetPortPriority _ethernetPortPriorityFromPersistentInfo;
        private readonly bool _isPointToPointEnabled;
        private readonly bool _isBondingEnabled;

        private bool _isDisposed;

        private string _mainEthernetInterfaceNameToUse = string.Empty;

        /// <summary>
        /// Last priority written to the UPnP file, so the file is rewritten only when the value
        /// changes. Because it starts at AutoSelect, a computed priority equal to AutoSelect is not
        /// written until some other value has been written first.
        /// </summary>
        private EthernetPortPriority _latestEthernetPortPrioritySetInUpnpFile = EthernetPortPriority.AutoSelect;

        /// <summary>
        /// Updated only by UpdateAndLogNetworkStoryEvent. Names it has not seen yet count as the
        /// default status.
        /// </summary>
        private Dictionary<string, OperationalStatus> _latestOperationalStatusByInterfaceName
            = new (); // To log story events over time.

        /// <summary>
        /// The value (default, default) means startup bookkeeping has not run yet.
        /// FireFirstEventToInitializeObserver fills it once.
        /// </summary>
        private (DateTime timestamp, ulong restartCount) _tupleTimerStampRestartCount;

        /// <summary>
        /// Set by CommonInformationChangedHandler. Slave adds an "ip addr" dump in
        /// LoadNetworkSettings. Master makes CheckEnableSecondEthernetInterface switch the other
        /// interface to DHCP.
        /// </summary>
        private OperationalMode _latestOperationalMode;

        /// <summary>
        /// Queue payload carrying one connman service's up/down state. StringValue exposes the
        /// interface name for IMatchStringProperty.
        /// </summary>
        private class IpData : IMatchStringProperty
        {
            public IpData(OperationalStatus state, string interfaceName)
            {
                State = state;
                InterfaceName = interfaceName;
            }

            public OperationalStatus State { get; }

            public string InterfaceName { get; }

            public string StringValue => InterfaceName;

            public override string ToString()
            {
                return $"{nameof(State)}={State} | {nameof(InterfaceName)}={InterfaceName}";
            }
        }

        /// <summary>
        /// Sentinel entry. ProcessConsumption compares it by reference, so only this instance
        /// triggers the reconnect path, and its State carries no meaning.
        /// </summary>
        private static readonly NetworkController.IpData VpnEntry = new (default(OperationalStatus), "VPN");

        /// <summary>
        /// The bonding flag is read once here. The ServiceChanged subscription starts immediately
        /// and is removed in Dispose.
        /// </summary>
        public NetworkController(EthernetPortPriority ethernetPortPriority)
            : base(new NetworkQueue())
        {
            _ethernetPortPriorityFromPersistentInfo = ethernetPortPriority;
            _isBondingEnabled = Extio3Device.IsBondingEnabled;
            ConnManController.Instance.ServiceChanged += OnServiceChange;
        }

        #region INetworkController Implementation

        public event EventHandler<EventArgs> BondingInterfaceDown;

        protected override string ControllerTag => "[Network]";

        /// <summary>
        /// Expects e to be EventArgs&lt;CommonInformation&gt;. Only the operational mode is kept.
        /// </summary>
        public void CommonInformationChangedHandler(object sender, EventArgs e)
        {
            var commonInfo = (e as EventArgs<CommonInformation>).Value;
            _latestOperationalMode = commonInfo.OperationalMode;
        }

        /// <summary>
        /// Only a null or empty VPN value enqueues the reconnect; any non-empty value is ignored.
        /// </summary>
        public void VpnConnectionChangedHandler(object sender, EventArgs<string> e)
        {
            if (string.IsNullOrEmpty(e.Value))
            {
                EnqueueItem(NetworkController.VpnEntry, NetworkPriority.VpnStatus);
            }
        }

        public override void FireFirstEventToInitializeObserver()
        {
            // Runs once per instance, because after the first pass the tuple holds a real
            // timestamp.
            if (this._tupleTimerStampRestartCount == (default, default))
            {
                DateTime timerStamp = DateTime.UtcNow;
                if (File.Exists(RestartDataPath))
                {
                    // The file stores a reference Tuple, which is converted to the value tuple
                    // used here.
                    this._tupleTimerStampRestartCount = File.ReadAllText(RestartDataPath).FromJson<Tuple<DateTime, ulong>>().ToValueTuple();
                }
                else
                {
                    this._tupleTimerStampRestartCount = (timerStamp, 0);
                }

                // Example: a start 12 s after the stored one increments the count, while one 25 s
                // later resets it to 0. With no file the difference is 0, so the very first start
                // counts as 1.
                var difference = timerStamp - this._tupleTimerStampRestartCount.timestamp;
                this._tupleTimerStampRestartCount.timestamp = timerStamp;
                if (difference.TotalSeconds < TimeSpan.FromSeconds(20).TotalSeconds)
                {
                    this._tupleTimerStampRestartCount.restartCount++;
                }
                else
                {
                    this._tupleTimerStampRestartCount.restartCount = 0;
                }

                // The file is persisted before the decision below, so the next start measures
                // against this timestamp even when connman is not started.
                File.WriteAllText(RestartDataPath, this._tupleTimerStampRestartCount.ToTuple().ToJson());
                WriterAccess.Instance.AddOrUpdate("Controller.NetworkController.tupleTimerStampRestartCount", (object)this._tupleTimerStampRestartCount, (object)null);
                // Counts 0 to 3 proceed. Starting with no file, three more starts each within 20 s
                // of the previous one reach 4, and connman initialization is skipped.
                if (this._tupleTimerStampRestartCount.restartCount < 4)
                {
                    CheckEnableSecondEthernetInterface();
                    DBus.ConnManController.Instance.FireFirstEventToInitializeObserver();
                    // Blocks the calling thread for two seconds before the base class fires its
                    // first event.
                    Thread.Sleep(2000);
                }
                else
                {
                    Log.Debug($"{this.ControllerTag} We counted {this._tupleTimerStampRestartCount.restartCount} crash." +
                              "Stopping the connman restart procedure to let the device accessible from the network: if any network file corruption appeared it won't be repaired.");
                    LedController.ReportApplicationCrash();
                }
            }

            // Called on every invocation, whether the restart bookkeeping ran, was skipped, or had
            // already been done.
            base.FireFirstEventToInitializeObserver();
        }

        #endregion

        #region Controller Implementation

        /// <summary>
        /// Besides unsubscribing, this disposes the shared ConnManController instance. A second
        /// call returns early.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this._isDisposed)
            {
                return;
            }

            if (disposing)
            {
                ConnManController.Instance.ServiceChanged -= OnServiceChange;
                ConnManController.Instance.Dispose();
            }

            this._isDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Dispatches by payload: the VpnEntry sentinel first, then IpData. Anything else is logged
        /// and dropped.
        /// </summary>
        protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
        {
            WriterAccess.Instance.AddOrUpdate("Controller.NetworkController.QueueCount", (object)this.Queue.Count, (object)null);

            if (entry.Value == NetworkController.VpnEntry)
            {
                // Each interface in connman's order is disconnected and then reconnected, one
                // after the other.
                ConnManController.Instance.GetOrderedNetworkInterfaces().ForEach(ni =>
                {
                    ni.Disconnect();
                    ni.Connect();
                });
                Log.Info($"{this.ControllerTag} Network interfaces disconnected and then reconnected.");
                return;
            }

            var item = entry.Value as NetworkController.IpData;
            if (item != null)
            {
                // BaseObject is replaced with a freshly built object. Observers receive a deep
                // clone, so their changes do not reach the stored state.
                this.BaseObject = LoadNetworkSettings(item);
                SignalBaseChanges(this.BaseObject.DeepClone() as CompleteEthernetInterface);
                WriterAccess.Instance.AddOrUpdate("Controller.NetworkController.Complete Ehternet Interface", (object)this.BaseObject, (object)null);
                return;
            }

            Log.Warn($"{this.ControllerTag} Unknown action request {entry} - no processing done !");
        }

        #endregion

        #region Operation Methods

        /// <summary>
        /// Runs on connman's event path and only classifies and enqueues; the heavy work happens
        /// later in ProcessConsumption. Only "ready" and "online" map to Up, and every other state
        /// string maps to Down.
        /// </summary>
        private void OnServiceChange(object source, ServiceChangedEventArgs args)
        {
            Log.Debug($"{this.ControllerTag} {args.InterfaceName} changed: {args}");
            var state = args.State == "ready" || args.State == "online"
                        ? OperationalStatus.Up
                        : OperationalStatus.Down;

            // Raised synchronously, before the change is queued, whenever the bonding interface
            // reports Down.
            if (state == OperationalStatus.Down && args.InterfaceName == ConnManService.BondingInterfaceName)
            {
                this.BondingInterfaceDown?.Invoke(this, EventArgs.Empty);
            }

            // The story log records transitions in arrival order, before the queue reorders
            // entries by priority.
            UpdateAndLogNetworkStoryEvent(args.InterfaceName, state);
            var item = new NetworkController.IpData(state, args.InterfaceName);

            EnqueueItem(item, NetworkPriority.NetworkChange);
            WriterAccess.Instance.AddOrUpdate("Controller.NetworkController.QueueCount", (object)this.Queue.Count, (object)null);
        }

        /// <summary>
        /// Builds a new CompleteEthernetInterface from current connman data. It compares the result
        /// against the previous BaseObject to decide whether the other interface must be disabled
        /// and whether UPnP must restart. It then dumps ifconfig output, which also happens when no
        /// interface is selected.
        /// </summary>
        private CompleteEthernetInterface LoadNetworkSettings(NetworkController.IpData ipData)
        {
            using (new IntervalWatch())
            {
                Log.Debug($"{this.ControllerTag} processing operation event {ipData.State} from {ipData.InterfaceName}");
                var newEthInterface = new CompleteEthernetInterface();

                var orderedNetworkInterfaces = ConnManController.Instance.GetOrderedNetworkInterfaces();
                // Properties are refreshed first so that IsUp, addresses and gateways seen by
                // SelectNetworkInterface are current.
                orderedNetworkInterfaces.ForEach(ni => ni.RefreshProperties());

                // Null on the first run, before any BaseObject exists.
                var interfaceInUseBefore = this.BaseObject?.InterfaceIDInUse;
                string otherInterfaceBefore = ConnManController.Instance.GetTheOtherNetworkInterfaceName(interfaceInUseBefore);
                if (ipData.State == OperationalStatus.Down)
                {
                    bool interfaceIsInUseDown = interfaceInUseBefore == ipData.InterfaceName;
                    if (interfaceIsInUseDown)
                    {
                        Log.Debug($"{this.ControllerTag} Ethernet interface in use {interfaceInUseBefore} is down.");
                    }
                    else
                    {
                        Log.Debug($"{this.ControllerTag} Other ethernet interface {otherInterfaceBefore} is down.");
                    }

                    // Without bonding, losing the in-use interface re-enables the other one, so it
                    // can be chosen below.
                    if (!_isBondingEnabled && interfaceIsInUseDown
                        && !string.IsNullOrWhiteSpace(otherInterfaceBefore))
                    {
                        ConnManController.Instance.UpdateNetworkInterfaceAvailability(otherInterfaceBefore, true);
                    }
                }

                var interfaceNameToUse = SelectNetworkInterface(orderedNetworkInterfaces);
                if (!string.IsNullOrWhiteSpace(interfaceNameToUse))
                {
                    // The same-subnet shutdown applies only with exactly two interfaces and no
                    // bonding.
                    if (orderedNetworkInterfaces.Count == 2 && !_isBondingEnabled)
                    {
                        var interfacetoUse = orderedNetworkInterfaces
                            .FirstOrDefault(x => x.Ethernet.Interface == interfaceNameToUse);
                        var otherInterface = orderedNetworkInterfaces
                            .FirstOrDefault(x => x.Ethernet.Interface == otherInterfaceBefore);

                        // Example: eth0 was in use and eth1 was the other; if eth1 is now chosen
                        // both references match and nothing is shut down. If eth0 stays chosen,
                        // eth1 is checked for a shared subnet.
                        if (interfacetoUse != otherInterface)
                        {
                            ShutDownOtherInterfaceIfNeeded(interfacetoUse, otherInterface);
                        }
                    }

                    // When no name was selected, newEthInterface stays default-constructed and the
                    // UPnP file and service are left untouched.
                    newEthInterface.PopulateEthernetInterfaces(interfaceNameToUse, orderedNetworkInterfaces);
                    WriteUpnpPriorityFile(interfaceNameToUse);

                    // On the first run BaseObject is null, so the names differ and UPnP always
                    // restarts once an interface is chosen.
                    bool changeOfInterfaceInUse = this.BaseObject?.InterfaceIDInUse != interfaceNameToUse;
                    var  changeOfIpToUse        = this.BaseObject?.CurrentEthernetInterface?.GetIPAddressToUse()
                                                 != newEthInterface.CurrentEthernetInterface.GetIPAddressToUse();
                    if (changeOfInterfaceInUse || changeOfIpToUse)
                    {
                        RestartUpnpService();
                    }
                }

                // Output is logged and published for diagnostics regardless of the selection
                // outcome.
                DeviceHelper.ExecuteProcess("ifconfig", string.Empty, ProcessStartType.Synchronous, out var results1, false, out _);
                Log.Debug($"{this.ControllerTag} {Environment.NewLine}{results1}");
                WriterAccess.Instance.AddOrUpdate("Controller.NetworkController.If Config", results1, (string)null);

                if (this._latestOperationalMode == OperationalMode.Slave)
                {
                    DeviceHelper.ExecuteProcess("ip", "addr", ProcessStartType.Synchronous, out var results2, false, out _);
                    Log.Debug($"{this.ControllerTag} {Environment.NewLine}{results2}");
                    WriterAccess.Instance.AddOrUpdate("Controller.NetworkController.If Config.Additional Info", results2, (string)null);
                }

                return newEthInterface;
            }
        }

        private bool AreAddressesInSameSubnet(ConnManService firstInterface, ConnManService secondInterface)
        {
            if (string.IsNullOrWhiteSpace(firstInterface?.IPv4.Address) ||
                string.IsNullOrWhiteSpace(firstInterface?.IPv4.Netmask) ||
                string.IsNullOrWhiteSpace(secondInterface?.IPv4.Address))
            {
                return false;
            }

            // This is a plain string comparison, so netmasks that are not textually equal count as
            // different subnets.
            if (firstInterface?.IPv4.Netmask != secondInterface?.IPv4.Netmask)
            {
                return false;
            }

            byte[] firstAddressBytes;
            byte[] secondAddressBytes;
            byte[] firstNetmaskBytes;
            byte[] secondNetmaskBytes;

            try
            {
                // An octet like "300" throws OverflowException and a non-numeric part throws
                // FormatException; both end in false below.
                firstAddressBytes = firstInterface?.IPv4.Address.Split('.').Select(s => Convert.ToByte(s)).ToArray();
                secondAddressBytes = secondInterface?.IPv4.Address.Split('.').Select(s => Convert.ToByte(s)).ToArray();
                firstNetmaskBytes = firstInterface?.IPv4.Netmask.Split('.').Select(s => Convert.ToByte(s)).ToArray();
                secondNetmaskBytes = secondInterface?.IPv4.Netmask.Split('.').Select(s => Convert.ToByte(s)).ToArray();
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return false;
            }

            if (!(firstAddressBytes?.Length == 4 && firstNetmaskBytes?.Length == 4 &&
                  secondAddressBytes?.Length == 4 && secondNetmaskBytes?.Length == 4))
            {
                return false;
            }

            // Only the first interface's netmask is applied; the string check above has already
            // made both netmasks equal.
            for (int i = 0; i < firstAddressBytes.Length; ++i)
            {
                byte firstAddressByte = firstAddressBytes[i];
                byte secondAddressByte = secondAddressBytes[i];
                byte netmaskByte = firstNetmaskBytes[i];

                if ((firstAddressByte & netmaskByte) != (secondAddressByte & netmaskByte))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when nothing is usable. The order is: a single interface, then
        /// the bonding interface, then the configured main interface when the second interface is
        /// enabled. After that come the gateway rules on the first two entries, and finally the
        /// persisted port priority.
        /// </summary>
        private string SelectNetworkInterface(List<ConnManService> networkInterfaces)
        {
            string networkInterfaceNameToUse = string.Empty;

            if (networkInterfaces.Any(ni => ni.IsUp))
            {
                if (networkInterfaces.Count == 1)
                {
                    networkInterfaceNameToUse = networkInterfaces[0].Ethernet.Interface;
                }
                else if (networkInterfaces.Count > 1)
                {
                    if (networkInterfaces.Any(i => i.Ethernet.Interface == ConnManService.BondingInterfaceName))
                    {
                        networkInterfaceNameToUse = ConnManService.BondingInterfaceName;
                    }
                    else
                    {
                        if (Extio3Device.IsSecondEthernetInterfaceEnabled)
                        {
                            // The main name comes from the EnableSecondEthernetInterface file. If
                            // no entry matches that name or the match is down, the result is
                            // empty.
                            if (networkInterfaces.FirstOrDefault(i => i.Ethernet.Interface == _mainEthernetInterfaceNameToUse)?.IsUp ?? false)
                            {
                                networkInterfaceNameToUse = _mainEthernetInterfaceNameToUse;
                            }
                            else
                            {
                                networkInterfaceNameToUse = string.Empty;  // To signal that there is no ethernet.
                            }
                        }
                        else // Custom functionality: select the interface with the gateway in the unlikely scenario that both ethernet interfaces are on.
                        {
                            // Example: entry 0 is up with no IPv4 or IPv6 gateway and entry 1 is
                            // up with an IPv4 gateway. Entry 1 is chosen and entry 0 is marked
                            // unavailable; the next branch is the mirror case.
                            if (networkInterfaces[0].IsUp && string.IsNullOrWhiteSpace(networkInterfaces[0].IPv4?.Gateway) && string.IsNullOrWhiteSpace(networkInterfaces[0].IPv6?.Gateway) &&
                                networkInterfaces[1].IsUp && (!string.IsNullOrWhiteSpace(networkInterfaces[1].IPv4?.Gateway) || !string.IsNullOrWhiteSpace(networkInterfaces[1].IPv6?.Gateway)))
                            {
                                networkInterfaceNameToUse = networkInterfaces[1].Ethernet.Interface;
                                ConnManController.Instance.UpdateNetworkInterfaceAvailability(networkInterfaces[0].Ethernet.Interface, false);
                            }
                            else if (networkInterfaces[1].IsUp && string.IsNullOrWhiteSpace(networkInterfaces[1].IPv4?.Gateway) && string.IsNullOrWhiteSpace(networkInterfaces[1].IPv6?.Gateway) &&
                                    networkInterfaces[0].IsUp && (!string.IsNullOrWhiteSpace(networkInterfaces[0].IPv4?.Gateway) || !string.IsNullOrWhiteSpace(networkInterfaces[0].IPv6?.Gateway)))
                            {
                                networkInterfaceNameToUse = networkInterfaces[0].Ethernet.Interface;
                                ConnManController.Instance.UpdateNetworkInterfaceAvailability(networkInterfaces[1].Ethernet.Interface, false);
                            }
                            else
                            {
                                // Looks only at the first two entries. Ethernet1 takes entry 1
                                // even when it is down. AutoSelect prefers entry 0 and Ethernet10
                                // prefers entry 1, each falling back to the other if up. Any other
                                // value takes entry 0.
                                switch (_ethernetPortPriorityFromPersistentInfo)
                                {
                                    case EthernetPortPriority.Ethernet1:
                                        networkInterfaceNameToUse = networkInterfaces[1].Ethernet.Interface;
                                        break;

                                    case EthernetPortPriority.AutoSelect:
                                        if (networkInterfaces[0].IsUp)
                                        {
                                            networkInterfaceNameToUse = networkInterfaces[0].Ethernet.Interface;
                                        }
                                        else if (networkInterfaces[1].IsUp)
                                        {
                                            networkInterfaceNameToUse = networkInterfaces[1].Ethernet.Interface;
                                        }

                                        break;

                                    case EthernetPortPriority.Ethernet10:
                                        if (networkInterfaces[1].IsUp)
                                        {
                                            networkInterfaceNameToUse = networkInterfaces[1].Ethernet.Interface;
                                        }
                                        else if (networkInterfaces[0].IsUp)
                                        {
                                            networkInterfaceNameToUse = networkInterfaces[0].Ethernet.Interface;
                                        }

                                        break;

                                    default:
                                        networkInterfaceNameToUse = networkInterfaces[0].Ethernet.Interface;
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            return networkInterfaceNameToUse;
        }

        /// <summary>
        /// Maps the interface's connman index to EthernetPortPriority and writes it as
        /// "ethernetpriority=&lt;value&gt;". Choosing the bonding interface removes the file
        /// instead. Exceptions are logged, not rethrown, so a failed write never stops
        /// LoadNetworkSettings.
        /// </summary>
        private void WriteUpnpPriorityFile(string interfaceName)
        {
            if (!string.IsNullOrWhiteSpace(interfaceName))
            {
                Log.Debug($"{this.ControllerTag} Ready to use {interfaceName}");
                try
                {
                    if (interfaceName != ConnManService.BondingInterfaceName)
                    {
                        var newPriority = (EthernetPortPriority)DBus.ConnManController.Instance.GetNetworkInterfaceIndex(interfaceName);
                        if (this._latestEthernetPortPrioritySetInUpnpFile != newPriority)
                        {
                            this._latestEthernetPortPrioritySetInUpnpFile = newPriority;
                            var toBeWritten = $"ethernetpriority={newPriority}";

                            // The point-to-point line is added only when the second interface is
                            // not enabled.
                            if (!Extio3Device.IsSecondEthernetInterfaceEnabled)
                            {
                                toBeWritten += $"{Environment.NewLine}ispointtopointenabled={_isPointToPointEnabled}";
                            }

                            File.WriteAllText(UpnpPriorityFilePath, toBeWritten);
                            WriterAccess.Instance.AddOrUpdate("Controller.NetworkController.Upnp Priority", toBeWritten, (string)null);
                        }
                    }
                    else
                    {
                        FileManager.Instance.RemoveUpnpFile();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"{this.ControllerTag} Failed updating UPnP's Ethernet port priority file", ex);
                }
            }
            else
            {
                Log.Debug($"{this.ControllerTag} deviceNetworkInterface is null");
            }
        }

        /// <summary>
        /// The other interface is disabled only when both share a subnet; otherwise both stay
        /// available.
        /// </summary>
        private void ShutDownOtherInterfaceIfNeeded(ConnManService interfacetoUse, ConnManService otherInterface)
        {
            bool sameSubnet = AreAddressesInSameSubnet(interfacetoUse, otherInterface);
            if (sameSubnet)
            {
                // The queueing of executions made by the ConnManController (in OnServiceChange) protects
                // us from an extremely unlikely, but pathological case where the other interface had been
                // shut down by another thread before this statement, which could therefore enable two
                // ethernet interfaces with the same IP.
                DBus.ConnManController.Instance.UpdateNetworkInterfaceAvailability(otherInterface.Ethernet.Interface, false);

                WriterAccess.Instance.AddOrUpdate("Controller.NetworkController.Shut Down Ethernet Interface", otherInterface.Ethernet.Interface, (string)null);
            }
        }

        /// <summary>
        /// Synchronous, so the queue consumer waits until systemctl returns.
        /// </summary>
        private void RestartUpnpService()
        {
            DeviceHelper.ExecuteProcess("systemctl", "restart upnp", ProcessStartType.Synchronous);
        }

        // Custom functionality: connman always enables the first interface and leave the second one disabled.
        private void CheckEnableSecondEthernetInterface()
        {
            // Runs at startup from FireFirstEventToInitializeObserver. It takes the main interface
            // name from the file and, in Master mode, switches the other interface to DHCP.
            if (Extio3Device.IsSecondEthernetInterfaceEnabled)
            {
                this._mainEthernetInterfaceNameToUse = File.ReadAllText(EnableSecondEthernetPath);
                if (_latestOperationalMode == OperationalMode.Master)
                {
                    string otherInterfaceName = DBus.ConnManController.Instance.GetTheOtherNetworkInterfaceName(this._mainEthernetInterfaceNameToUse);
                    if (!string.IsNullOrWhiteSpace(otherInterfaceName)
                        && DBus.ConnManController.Instance.SetIPv4DHCP(otherInterfaceName))
                    {
                        Log.Debug($"{this.ControllerTag} Interface {otherInterfaceName} have been modified to dhcp.");
                    }
                }
            }
        }

        #endregion

        #region Utilities Methods

        /// <summary>
        /// Only transitions are logged. A first report equal to the default status is treated as no
        /// change and is not logged.
        /// </summary>
        private void UpdateAndLogNetworkStoryEvent(string networkInterfaceName, OperationalStatus state)
        {
            if (!this._latestOperationalStatusByInterfaceName.TryGetValue(networkInterfaceName, out var currentState))
            {
                currentState = default(OperationalStatus);
            }

            if (state != currentState)
            {
                Log.Info($"[STORY] Network interface {networkInterfaceName} is {state}");
                this._latestOperationalStatusByInterfaceName[networkInterfaceName] = state;
            }
        }

        /// <summary>
        /// Every enqueue publishes the new queue length for diagnostics.
        /// </summary>
        private void EnqueueItem(object o, NetworkPriority priority)
        {
            this.Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.NetworkController.QueueCount", (object)this.Queue.Count, (object)null);
        }

        #endregion
    }
}
