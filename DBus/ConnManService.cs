/*
 * Wraps one ConnMan network service on the system D-Bus, or stands in for an ethernet adapter
 * ConnMan does not list, and exposes its property dictionary through typed views. A bus-backed
 * instance creates a proxy and starts a property-change watch without waiting for it. Properties
 * is then kept current by change signals, or replaced whole by RefreshProperties. Every
 * configuration write goes through SetConfiguration, which blocks on the D-Bus call and logs any
 * failure and returns false. Virtual and disposed instances have no proxy, so their writes return
 * false and Connect and Disconnect do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppAndDevice;
using AppAndDevice.Device.Extension;
using NLog;
using Tmds.DBus;

namespace DBus
{
    /// <summary>
    /// One ConnMan service (a network interface's configuration) on the system bus, or a virtual
    /// entry for an OS ethernet adapter that ConnMan does not list.
    /// </summary>
    public class ConnManService : PropertyAdapter, IDisposable
    {
        /// <summary>
        /// Compared with Ethernet.Interface; only a service on this interface reports an active
        /// slave.
        /// </summary>
        public const string BondingInterfaceName = "bond0";
        /// <summary>
        /// Read only when the service's interface is bond0 and the file exists; its trimmed text is
        /// the slave name.
        /// </summary>
        private const string BondingActiveSlaveFile = "/sys/class/net/bond0/bonding/active_slave";

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Null for virtual entries and after Dispose; every bus operation checks it first, so
        /// those operations become no-ops.
        /// </summary>
        private IConnManService proxy;
        /// <summary>
        /// Stays null until the watch subscription completes, and stays null if the subscription
        /// failed.
        /// </summary>
        private IDisposable propertyWatch;

        public ConnManService(ObjectPath path, IDictionary<string, object> properties)
        {
            // The service name is the last path segment; for example, a path "/a/b/c" gives "c".
            ServiceName = path.ToString().Split('/').Last();
            Properties = properties;
            proxy = Connection.System.CreateProxy<IConnManService>(DBusObjects.ConnMan, path);
            // The watch is not awaited. The continuation stores the handle only on success, so a
            // failed subscription leaves no watch and no change events arrive.
            proxy.WatchPropertyChangedAsync(OnPropertyChanged).ContinueWith(t => propertyWatch = t.IsCompletedSuccessfully ? t.Result : null);
        }

        /// <summary>
        /// Virtual entry, named as ConnMan names an ethernet service: ethernet_{mac}_cable.
        /// </summary>
        public ConnManService(string interfaceName, string macAddress)
        {
            IsVirtual = true;
            // The MAC is lowercased into the name; for example, "0011AABB" gives
            // "ethernet_0011aabb_cable".
            ServiceName = $"ethernet_{macAddress.ToLowerInvariant()}_cable";
            // Only Type and Ethernet are seeded, so State stays null and IsUp is false for a
            // virtual entry.
            Properties = new Dictionary<string, object>
            {
                ["Type"] = "ethernet",
                ["Ethernet"] = new Dictionary<string, object> { ["Interface"] = interfaceName, ["Address"] = macAddress },
            };
        }

        /// <summary>
        /// Raised only for changes to the State property, never for other properties.
        /// </summary>
        public event EventHandler<ServiceChangedEventArgs> PropertiesChanged;

        public string ServiceName { get; }

        public bool IsVirtual { get; }

        /// <summary>
        /// When true, IsUp is false whatever State says.
        /// </summary>
        public bool IsUnavailable { get; set; }

        /// <summary>
        /// Read from the current Properties on each access, so it follows change signals and
        /// refreshes.
        /// </summary>
        public string State => this.TryGet<string>("State");

        public string Type => this.TryGet<string>("Type");

        /// <summary>
        /// Up means state "ready" or "online" and not flagged unavailable; for example, state
        /// "association" gives false.
        /// </summary>
        public bool IsUp => !IsUnavailable && (State == "ready" || State == "online");

        public string[] Nameservers => this.TryGet<string[]>("Nameservers");

        /// <summary>
        /// Each access builds a new adapter from the current nested dictionary; a null dictionary
        /// yields all-null fields.
        /// </summary>
        public EthernetProperties Ethernet => new EthernetProperties(this.TryGet<IDictionary<string, object>>("Ethernet"));

        public IPv4PropertiesAdapter IPv4 => new IPv4PropertiesAdapter(this.TryGet<IDictionary<string, object>>("IPv4"));

        public IPv6CurrentPropertiesAdapter IPv6 => new IPv6CurrentPropertiesAdapter(this.TryGet<IDictionary<string, object>>("IPv6"));

        /// <summary>
        /// The bond's active slave, as the bonding driver reports it; empty for other services.
        /// </summary>
        public string SlaveNetworkInterfaceName =>
            Ethernet.Interface == BondingInterfaceName && File.Exists(BondingActiveSlaveFile) ? File.ReadAllText(BondingActiveSlaveFile).Trim() : string.Empty;

        /// <summary>
        /// Replaces the whole dictionary with a fresh read and blocks until it arrives; virtual or
        /// disposed instances keep their current Properties.
        /// </summary>
        public void RefreshProperties()
        {
            if (proxy != null)
                Properties = proxy.GetPropertiesAsync().Result;
        }

        /// <summary>
        /// Each of these four writes only the Method key, so other configuration fields are left
        /// out of the dictionary sent.
        /// </summary>
        public bool SetIPv4DHCP() => SetConfiguration("IPv4.Configuration", new Dictionary<string, object> { ["Method"] = "dhcp" });

        public bool SetIPv6DHCP() => SetConfiguration("IPv6.Configuration", new Dictionary<string, object> { ["Method"] = "auto" });

        public bool DisableIPv4() => SetConfiguration("IPv4.Configuration", new Dictionary<string, object> { ["Method"] = "off" });

        public bool DisableIPv6() => SetConfiguration("IPv6.Configuration", new Dictionary<string, object> { ["Method"] = "off" });

        public bool SetStaticIPv4Address(string staticIP, string netmask, string gateway, string dnsServers)
        {
            // The address is written first, and nameservers are written only if that succeeded. A
            // false result can therefore mean the address changed but DNS did not. A null gateway
            // is sent as an empty string.
            return SetConfiguration("IPv4.Configuration", new Dictionary<string, object> { ["Method"] = "manual", ["Address"] = staticIP, ["Netmask"] = netmask, ["Gateway"] = gateway ?? string.Empty })
                && SetNameservers(dnsServers);
        }

        public bool SetStaticIPv6Address(string staticIP, byte prefixLength, string gateway, string dnsServers)
        {
            // The prefix length is sent as a byte. Apart from that, the order and the false cases
            // match the IPv4 version.
            return SetConfiguration("IPv6.Configuration", new Dictionary<string, object> { ["Method"] = "manual", ["Address"] = staticIP, ["PrefixLength"] = prefixLength, ["Gateway"] = gateway ?? string.Empty })
                && SetNameservers(dnsServers);
        }

        /// <summary>
        /// Blocks until the call completes; a failure of the call surfaces through Wait as an
        /// AggregateException.
        /// </summary>
        public void Connect() => proxy?.ConnectAsync().Wait();

        public void Disconnect() => proxy?.DisconnectAsync().Wait();

        /// <summary>
        /// Ends the watch and drops the proxy; Properties is kept, but later bus calls are skipped
        /// and setters return false.
        /// </summary>
        public void Dispose()
        {
            propertyWatch?.Dispose();
            propertyWatch = null;
            proxy = null;
        }

        private bool SetNameservers(string dnsServers)
        {
            var servers = (dnsServers ?? string.Empty).Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            return SetConfiguration("Nameservers.Configuration", servers);
        }

        private bool SetConfiguration(string name, object value)
        {
            if (proxy == null)
                return false;

            try
            {
                // Wait rethrows a failed call as an AggregateException, which the catch below logs
                // and turns into false.
                proxy.SetPropertyAsync(name, value).Wait();
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Setting {name} of {ServiceName} failed.", e);
                return false;
            }
        }

        private void OnPropertyChanged((string name, object value) change)
        {
            // The cached entry is overwritten before the event fires, so handlers reading State
            // see the new value.
            Properties[change.name] = change.value;
            if (change.name == "State")
                PropertiesChanged?.Invoke(this, new ServiceChangedEventArgs(State, Ethernet.Interface));
        }
    }

    public class EthernetProperties
    {
        /// <summary>
        /// Copies the fields once. A value of the wrong type becomes null through "as". MTU instead
        /// goes through Convert.ToInt32, which accepts any numeric D-Bus integer type.
        /// </summary>
        public EthernetProperties(IDictionary<string, object> properties)
        {
            properties ??= new Dictionary<string, object>();
            Method = properties.TryGetValue("Method", out var method) ? method as string : null;
            Interface = properties.TryGetValue("Interface", out var name) ? name as string : null;
            Address = properties.TryGetValue("Address", out var address) ? address as string : null;
            MTU = properties.TryGetValue("MTU", out var mtu) ? Convert.ToInt32(mtu) : null;
        }

        public string Method { get; }

        public string Interface { get; }

        public string Address { get; }

        public int? MTU { get; }
    }

    public class IPv4PropertiesAdapter
    {
        public IPv4PropertiesAdapter(IDictionary<string, object> properties)
        {
            // A missing IPv4 dictionary yields an adapter whose fields are all null.
            properties ??= new Dictionary<string, object>();
            Method = properties.TryGetValue("Method", out var method) ? method as string : null;
            Address = properties.TryGetValue("Address", out var address) ? address as string : null;
            Netmask = properties.TryGetValue("Netmask", out var netmask) ? netmask as string : null;
            Gateway = properties.TryGetValue("Gateway", out var gateway) ? gateway as string : null;
        }

        public string Method { get; }

        public string Address { get; }

        public string Netmask { get; }

        public string Gateway { get; }
    }

    public class IPv6CurrentPropertiesAdapter
    {
        public IPv6CurrentPropertiesAdapter(IDictionary<string, object> properties)
        {
            properties ??= new Dictionary<string, object>();
            Method = properties.TryGetValue("Method", out var method) ? method as string : null;
            Address = properties.TryGetValue("Address", out var address) ? address as string : null;
            // Convert.ToByte accepts any numeric type; for example, a uint 64 becomes 64.
            PrefixLength = properties.TryGetValue("PrefixLength", out var prefixLength) ? Convert.ToByte(prefixLength) : null;
            Gateway = properties.TryGetValue("Gateway", out var gateway) ? gateway as string : null;
        }

        /// <summary>
        /// The interface the addresses are read for (set by the caller).
        /// </summary>
        public string InterfaceName { get; set; }

        public string Method { get; }

        public string Address { get; }

        public byte? PrefixLength { get; }

        public string Gateway { get; }
    }
}
