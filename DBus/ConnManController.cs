/*
 * Wraps the ConnMan network manager on the system D-Bus as a lazily created single instance. The
 * constructor connects, caches the manager properties and wraps each ethernet or wifi service as a
 * ConnManService. It also adds wrappers for OS ethernet interfaces that ConnMan did not report,
 * then subscribes to manager signals. Service property changes and service add/remove signals are
 * funnelled into the one ServiceChanged event, while manager property changes update the inherited
 * Properties and raise PropertiesChanged. Public methods find a service by ethernet interface name
 * and delegate to it, and Dispose unhooks handlers, disposes wrappers and closes the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using AppAndDevice;
using AppAndDevice.Device.Extension;
using NLog;
using Tmds.DBus;
using Utilities.Device;

namespace DBus
{
    public class ConnManController : PropertyAdapter, IDisposable
    {
        /// <summary>
        /// ConnMan keeps one subdirectory per service here, each with a "settings" file;
        /// ModifyBondingServiceFile reads and writes these.
        /// </summary>
        internal const string ConnmanNetworkSettingDirectory = "/rw/shared/var/lib/connman/";
        /// <summary>
        /// Used both as the directory name and as the group header written into the copied settings
        /// file.
        /// </summary>
        internal const string BondingServiceName = "ethernet_bonding_cable";
        /// <summary>
        /// Only checked for existence by IsAvailable; it is never run here.
        /// </summary>
        private const string ConnectionManagerCommand = "/usr/bin/connmanctl";
        /// <summary>
        /// Proxy for the manager object at "/" on bus name "net.connman"; cleared on Dispose.
        /// </summary>
        private IConnManManager interfaceProxy;
        private Connection dbusConnection;
        private bool isDisposed = false;

        private static readonly LoggerExt Log =
            new LoggerExt(LogManager.GetCurrentClassLogger(),
                @"C:\Jenkins\jenkinssv2\workspace\QUALETRO-4.12.00\QUALETRO_Build-W_Solnerel_AppLayer\DBus.Core\Network\ConnManController.cs");

        /// <summary>
        /// Lookups by interface name use FirstOrDefault, so if two wrappers share a name the
        /// earlier one wins.
        /// </summary>
        private readonly List<ConnManService> services = new List<ConnManService>();
        private readonly List<ConnManTechnology> technologies = new List<ConnManTechnology>();
        /// <summary>
        /// Only services whose "Type" property equals one of these strings are wrapped at
        /// construction.
        /// </summary>
        private static readonly List<string> NetServiceTypes = new List<string> { "ethernet", "wifi" };
        /// <summary>
        /// Created on first read of Instance.
        /// </summary>
        private static ConnManController instance = null;

        private ConnManController()
        {
            // The blocking Wait and Result calls make construction synchronous, so a D-Bus failure
            // surfaces as an exception from the Instance getter.
            dbusConnection = new Connection(Address.System);
            dbusConnection.ConnectAsync().Wait();
            interfaceProxy = dbusConnection.CreateProxy<IConnManManager>("net.connman", "/");
            // Snapshot that OnPropertyChanged keeps current afterwards.
            Properties = interfaceProxy.GetPropertiesAsync().Result;

            // The cast lets Contains compare the object-typed "Type" value against the strings
            // with Equals.
            foreach ((ObjectPath, IDictionary<string, object>) pair in interfaceProxy.GetServicesAsync().Result.Where(p => ((IEnumerable<object>)NetServiceTypes).Contains(p.Item2["Type"])))
            {
                var service = new ConnManService(pair.Item1, pair.Item2);
                // Relays this service's changes as ServiceChanged through PropertyChangeHandler.
                service.PropertiesChanged += PropertyChangeHandler;

                services.Add(service);
            }

            // OS ethernet interfaces with no matching wrapper get one built from name and MAC
            // address; these are not hooked to PropertyChangeHandler.
            foreach (var ethInterface in NetworkInterface.GetAllNetworkInterfaces().Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet).Where(x => !services.Any(y => y.Ethernet.Interface == x.Name)))
            {
                var service = new ConnManService(ethInterface.Name, ethInterface.GetPhysicalAddress().ToString());

                services.Add(service);
            }

            // Kept only so they can be disposed; the technology signal handlers never change this
            // list.
            foreach ((ObjectPath o, IDictionary<string, object> properties) pair in interfaceProxy.GetTechnologiesAsync().Result)
            {
                technologies.Add(new ConnManTechnology(pair.o, pair.properties));
            }

            // Subscriptions are started without awaiting, and the handlers below run on D-Bus
            // callbacks.
            interfaceProxy.WatchPropertyChangedAsync(OnPropertyChanged);
            interfaceProxy.WatchServicesChangedAsync(OnServicesChanged);
            interfaceProxy.WatchTechnologyAddedAsync(OnTechnologyAdded);
            interfaceProxy.WatchTechnologyRemovedAsync(OnTechnologyRemoved);
        }

        /// <summary>
        /// Finalizer path passes false, so managed cleanup is skipped.
        /// </summary>
        ~ConnManController()
        {
            Dispose(false);
        }

        public event EventHandler<EventArgs> PropertiesChanged;
        
        public event EventHandler<ServiceChangedEventArgs> ServiceChanged;

        public static ConnManController Instance
        {
            // After Dispose the same disposed object keeps being returned, since the field is
            // never reset.
            get { return instance ??= new ConnManController(); }
        }

        /// <summary>
        /// Checks only for the connmanctl binary, so callers can test it before touching Instance
        /// and the bus.
        /// </summary>
        public static bool IsAvailable => File.Exists(ConnectionManagerCommand);

        /// <summary>
        /// Read from the cached Properties, not from the bus.
        /// </summary>
        public string State => this.TryGet<string>("State");

        public bool OfflineMode => this.TryGet<bool>("OfflineMode");

        /// <summary>
        /// Raises a first ServiceChanged for the first up service in name order. If none is up and
        /// the manager State on the bus differs from the cached one, it stores the new state,
        /// revives services now ready or online and searches again. Services with both IP families
        /// off are switched to IPv4 DHCP. If the chosen service has both families active, IPv6 is
        /// disabled everywhere.
        /// </summary>
        public void FireFirstEventToInitializeObserver()
        {
            ConnManService oneUpInterface = GetOrderedNetworkInterfaces().FirstOrDefault(x => x.IsUp);

            if (oneUpInterface == null)
            {
                // All interfaces are down and nothing happened at first point, trigger to observer by hand
                if (interfaceProxy.GetPropertiesAsync().Result.TryGetValue("State", out object newState))
                    // Value : ready/online
                    if ((string)newState != State)
                    {
                        this.AddOrUpdate<string>("State", newState);

                        foreach (var currentServicePair in interfaceProxy.GetServicesAsync().Result)
                        {
                            // Matched by substring of the object path, so the first wrapper whose
                            // ServiceName appears in the path is taken.
                            ConnManService service = services.FirstOrDefault(s => currentServicePair.Item1.ToString().Contains(s.ServiceName));

                            if (service != null && currentServicePair.Item2.TryGetValue("State", out object servState))
                            {
                                // Only a change into "ready" or "online" revives the wrapper and
                                // refreshes its properties.
                                if (service.State != (string)servState)
                                    if ((string)servState == "ready" || (string)servState == "online")
                                    {
                                        service.IsUnavailable = false;
                                        service.RefreshProperties();
                                    }
                            }
                        } // foreach service

                        oneUpInterface = GetOrderedNetworkInterfaces().FirstOrDefault(x => x.IsUp);
                    }

                // Runs whenever no interface was up at first, even if one came up after the
                // refresh above.
                foreach (var item in GetOrderedNetworkInterfaces())
                    if (item?.IsUnavailable != true && item?.IPv4.Method == "off" && item?.IPv6.Method == "off")
                    {
                        Log.Warn($"Both IP modes are off for {item.ServiceName}. Setting connman configuration to IPv4 dhcp.");
                        item.SetIPv4DHCP();
                    }
            }

            if (oneUpInterface != null)
            {
                // For example IPv4 "dhcp" with IPv6 "auto" triggers this; IPv4 "off" never does.
                if ((oneUpInterface.IPv4.Method == "dhcp" || oneUpInterface.IPv4.Method == "manual")
                    &&
                    (oneUpInterface.IPv6.Method == "auto" || oneUpInterface.IPv6.Method == "manual"))
                {
                    Log.Warn($"Both IP modes are active for {oneUpInterface.ServiceName}. Disabling IPv6.");
                    // Applied to every wrapper, not just the one found.
                    GetOrderedNetworkInterfaces().ForEach(i => i?.DisableIPv6());
                }

                ServiceChanged?.Invoke(this, new ServiceChangedEventArgs(oneUpInterface.State, oneUpInterface.Ethernet.Interface));
            }
        }

        public void ManuallyFireServiceChangedEvent(string state, string interfaceName)
        {
            if (!string.IsNullOrWhiteSpace(state) && !string.IsNullOrWhiteSpace(interfaceName))
                ServiceChanged?.Invoke(this, new ServiceChangedEventArgs(state, interfaceName));
        }

        /// <summary>
        /// Polls up to maxRetries times, 500 ms apart, for any non-bonding interface whose settings
        /// tuple has "yes" as its third item. Zero or negative maxRetries returns false at once; 10
        /// retries waits about 5 seconds at most. The list is taken once, so services added
        /// meanwhile are not checked.
        /// </summary>
        public bool WaitUntilOneBondedInterfaceBecomesUp(int maxRetries)
        {
            bool result = false;
            List<ConnManService> interfaces = GetOrderedNetworkInterfaces();

            for (int i = 0; i < maxRetries; i++)
            {
                var oneUpInterface = interfaces.FirstOrDefault(x => x.Ethernet.Interface != ConnManService.BondingInterfaceName && NetworkInterfaceHelper.GetInterfaceSettings(x.Ethernet.Interface).Item3 == "yes");
                if (oneUpInterface != null)
                {
                    result = true;
                    break;
                }
                else
                {
                    System.Threading.Thread.Sleep(500);
                }
            }

            return result;
        }

        public ConnManService GetNetworkInterface(string interfaceName)
        {
            // Returns null for an unknown name; the Set and Disable wrappers below turn that into
            // false.
            return services.FirstOrDefault(x => x.Ethernet.Interface == interfaceName);
        }

        /// <summary>
        /// Order by ethernet interface in ascending.
        /// </summary>
        public List<ConnManService> GetOrderedNetworkInterfaces()
        {
            // Uses the default string comparison, so "eth10" sorts before "eth2".
            return services.OrderBy(i => i.Ethernet.Interface).ToList();
        }

        /// <summary>
        /// Return the interface index in ordered collection
        /// </summary>
        /// <param name="interfaceName">Eth0, Eth1, Bonding etc.</param>
        /// <returns>0, 1, 2... (-1 invalid)</returns>
        public int GetNetworkInterfaceIndex(string interfaceName)
        {
            var selectedInterface = services.FirstOrDefault(x => x.Ethernet.Interface == interfaceName);
            // An unknown name gives null, which IndexOf reports as -1.
            return GetOrderedNetworkInterfaces().IndexOf(selectedInterface);
        }

        public string GetTheOtherNetworkInterfaceName(string interfaceID)
        {
            if (string.IsNullOrWhiteSpace(interfaceID)) return null;

            // Returns the first wrapper in insertion order whose interface differs; with three or
            // more services which one comes back depends on list order, and null if there is none.
            return services.FirstOrDefault(v => v.Ethernet.Interface != interfaceID)?.Ethernet?.Interface;
        }

        #region ***** Public Methods *****
        public bool SetStaticIPv4Address(string interfaceName, string staticIP, string netmask, string gateway, string dnsServers)
        {
            // False when the interface is unknown or the service call returns false.
            return GetNetworkInterface(interfaceName)?.SetStaticIPv4Address(staticIP, netmask, gateway, dnsServers) ?? false;
        }

        public bool SetStaticIPv6Address(string interfaceName, string staticIP, byte prefixLength, string gateway, string dnsServers)
        {
            return GetNetworkInterface(interfaceName)?.SetStaticIPv6Address(staticIP, prefixLength, gateway, dnsServers) ?? false;
        }

        public bool SetIPv4DHCP(string interfaceName)
        {
            return GetNetworkInterface(interfaceName)?.SetIPv4DHCP() ?? false;
        }

        public bool SetIPv6DHCP(string interfaceName)
        {
            return GetNetworkInterface(interfaceName)?.SetIPv6DHCP() ?? false;
        }

        public bool DisableIPv4(string interfaceName)
        {
            return GetNetworkInterface(interfaceName)?.DisableIPv4() ?? false;
        }

        public bool DisableIPv6(string interfaceName)
        {
            return GetNetworkInterface(interfaceName)?.DisableIPv6() ?? false;
        }

        public void UpdateNetworkInterfaceAvailability(string interfaceName, bool available)
        {
            ConnManService service = GetNetworkInterface(interfaceName);
            // true delegates to Connect, false to Disconnect on the looked-up service.
            if (available)
                service.Connect();
            else
                service.Disconnect();
        }

        /// <summary>
        /// Delete ethernet_bonding_cable file or Create ethernet_bonding_cable file under connman settings
        /// </summary>
        /// <param name="enable">true: Create settings file, false: Delete settings file</param>
        /// <param name="interfaceName">target interface</param>
        /// <returns>bool</returns>
        public bool ModifyBondingServiceFile(bool enable, string interfaceName)
        {
            // The settings file of the interface's current ConnMan service is the template for the
            // bonding service.
            var activeServiceName = GetNetworkInterface(interfaceName).ServiceName;
            var serviceDirectory = Path.Combine(ConnmanNetworkSettingDirectory, activeServiceName);
            var bondingServiceDirectory = Path.Combine(ConnmanNetworkSettingDirectory, BondingServiceName);
            var activeSettingsFile = Path.Combine(serviceDirectory, "settings");
            var bondingSettingsFile = Path.Combine(bondingServiceDirectory, "settings");

            if (enable)
            {
                if (!File.Exists(activeSettingsFile))
                    return false;

                var filelines = File.ReadAllLines(activeSettingsFile).ToList();
                // The first line starting with "[<serviceName>]" is the group header; it is
                // replaced by the bonding header and the rest is copied unchanged. A missing file
                // or header returns false without writing.
                var interfaceLineNumber = filelines.FindIndex(s => s.StartsWith($"[{activeServiceName}]"));
                var bondingServiceHeader = $"[{BondingServiceName}]";

                if (interfaceLineNumber != -1)
                    filelines[interfaceLineNumber] = bondingServiceHeader;
                else
                    return false;

                FileInfo fi = new FileInfo(bondingSettingsFile);
                // Creates the bonding directory if absent; an existing bonding settings file is
                // overwritten.
                fi.Directory.Create();
                File.WriteAllLines(bondingSettingsFile, filelines);
            }
            else if (File.Exists(bondingSettingsFile))
            {
                File.Delete(bondingSettingsFile);
            }

            return true;
        }
        #endregion

        #region Disposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated calls no-ops.
            if (isDisposed) return;

            if (disposing)
            {
                // Handlers are removed before disposal so a disposing service cannot raise into
                // this controller.
                services.ForEach(x => x.PropertiesChanged -= PropertyChangeHandler);
                services.ForEach(x => x?.Dispose());
                technologies.ForEach(x => x?.Dispose());
                services.Clear();
                technologies.Clear();

                interfaceProxy = null;
                dbusConnection?.Dispose();
                dbusConnection = null;
            }

            isDisposed = true;
        }

        #endregion

        #region WatchPropertyChangedAsync

        /// <summary>
        /// Item1 holds services added or changed with their properties, and Item2 the object paths
        /// of removed services, as in ConnMan's ServicesChanged signal.
        /// </summary>
        private void OnServicesChanged((ValueTuple<ObjectPath, IDictionary<string, object>>[], ObjectPath[]) obj)
        {
            // Matched by substring of the path, like the other path lookups here.
            var removedServices = services.Where(pair => obj.Item2 != null && obj.Item2.Any(x => x.ToString().Contains(pair.ServiceName))).ToList();
            var restoredService = services.Where(pair => !pair.IsVirtual && obj.Item1 != null && obj.Item1.Any(x => x.Item1.ToString().Contains(pair.ServiceName))).ToList();

            // A reported service counts as new only when its last path segment equals the
            // ServiceName of a virtual wrapper. Those placeholders are replaced by full wrappers
            // below, and reported services with no wrapper at all are not added.
            var newServices = obj.Item1?.Where(x => services.Where(pair => pair.IsVirtual).Select(z => z.ServiceName).Contains(x.Item1.ToString().Split('/').Last())).ToList();

            foreach (var service in removedServices)
            {
                // There is no entry, since provider has left network. There is not a possibility to get state info.
                // Triggering InterfaceObserver state change event with null
                service.IsUnavailable = true;
                // Carries the state last cached on the wrapper, since the removed service has no
                // properties left to read.
                ServiceChanged?.Invoke(this, new ServiceChangedEventArgs(service.State, service.Ethernet.Interface));
            }

            foreach (var service in restoredService)
            {
                // Only wrappers marked unavailable fire here, so ordinary updates in the changed
                // list do not re-raise the event.
                if (service.IsUnavailable) // Service is not restored yet
                {
                    service.IsUnavailable = false;
                    service.RefreshProperties();
                    // Trigger InterfaceObserver
                    ServiceChanged?.Invoke(this, new ServiceChangedEventArgs(service.State, service.Ethernet.Interface));
                }
            }

            // Iterates a copy because items are removed from services inside the loop.
            services.ToList().ForEach(x =>
            {
                if (newServices.Any(y => y.Item1.ToString().Contains(x.ServiceName)))
                {
                    x.PropertiesChanged -= PropertyChangeHandler;
                    x.Dispose();
                    services.Remove(x);
                }
            });

            foreach (var pair in newServices)
            {
                var connManService = new ConnManService(pair.Item1, pair.Item2);

                connManService.PropertiesChanged += PropertyChangeHandler;

                services.Add(connManService);

                // Each replacement wrapper is announced at once with its initial state.
                ServiceChanged?.Invoke(this, new ServiceChangedEventArgs(connManService.State, connManService.Ethernet.Interface));
            }
        }

        private void OnPropertyChanged((string, object) changes)
        {
            // The updated dictionary is written back through the Properties setter before
            // listeners are told.
            var newProperties = Properties;
            newProperties[changes.Item1] = changes.Item2;
            Properties = newProperties;

            PropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Technology signals are subscribed but ignored.
        /// </summary>
        private void OnTechnologyRemoved(ObjectPath obj)
        {
            return;
        }

        private void OnTechnologyAdded((ObjectPath, IDictionary<string, object>) obj)
        {
            return;
        }

        /// <summary>
        /// Re-raises a service's change with this controller as sender, so observers subscribe in
        /// one place.
        /// </summary>
        private void PropertyChangeHandler(object sender, ServiceChangedEventArgs args)
        {
            ServiceChanged?.Invoke(this, args);
        }
        #endregion
    }
}
