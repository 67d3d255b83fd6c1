using System.Collections.Generic;

using NLog;

using AppAndDevice;

namespace Utilities.Device
{
    /// <summary>
    /// Holds the network settings of one connman service on the device (Linux),
    /// as parsed from the connection manager output
    /// </summary>
    public class DeviceNetworkInterface
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        public string ServiceName { get; }

        /// <summary>The interface type; 'ethernet' or 'wifi' for example.</summary>
        public string InterfaceType { get; }

        /// <summary>The interface state; 'idle' for example.</summary>
        public string InterfaceState { get; }

        /// <summary>If 'AutoConnect' is included, denotes a 'True' or 'False' to auto connect.</summary>
        public bool InterfaceAutoConnect { get;  }

        /// <summary>If 'Name' is included, denotes the profile name.</summary>
        public string InterfaceName { get; }


        /// <summary>Contains the linked Ethernet PHY protocol connection</summary>
        public EthernetSettings Ethernet { get; }

        /// <summary>Contains the IPV4 IP and network Gateway</summary>
        public IPV4Settings IPV4 { get; }


        /// <summary>Contains the proxy info on an IP and port</summary>
        public ProxySettings Proxy { get; }

        /// <summary>Contains the IPV6 IP and network Gateway</summary>
        public IPV6Settings IPV6 { get; }

        /// <summary>Contains the Name Servers of this interface</summary>
        public NameServerSettings Nameserversettings { get; }

        /// <summary>Contains the Time Servers of this interface</summary>
        public TimeServerSettings Timeserversettings { get; }

        /// <summary>Contains the Domain settings for this interface</summary>
        public DomainSettings Domainsettings { get; }



        /// <summary>
        /// Every setting is read with a fallback, so an empty dictionary (used when the per-service
        /// query fails) still yields an object whose string members are empty and whose
        /// sub-settings are built from empty collections.
        /// </summary>
        public DeviceNetworkInterface(Dictionary<string, object> parsedSettings, string serviceName)
        {
            ServiceName = serviceName;
            InterfaceType = this.GetOrDefault("Type", parsedSettings, string.Empty);
            InterfaceState = this.GetOrDefault("State", parsedSettings, string.Empty);
            // Only the exact text "True" turns auto connect on; "true", a missing key or any other
            // value gives false.
            InterfaceAutoConnect = this.GetOrDefault("AutoConnect", parsedSettings, string.Empty).Equals("True");
            InterfaceName = this.GetOrDefault("Name", parsedSettings, string.Empty);
            // The value under each of these keys must already be a Dictionary<string, string>, or
            // the cast in GetOrDefault throws InvalidCastException.
            Ethernet = new EthernetSettings(this.GetOrDefault("Ethernet", parsedSettings, new Dictionary<string, string>()));
            IPV4 = new IPV4Settings(this.GetOrDefault("IPv4", parsedSettings, new Dictionary<string, string>()), this.GetOrDefault("IPv4.Configuration", parsedSettings, new Dictionary<string, string>()));
            Proxy = new ProxySettings(this.GetOrDefault("Proxy", parsedSettings, new Dictionary<string, string>()));
            IPV6 = new IPV6Settings(this.GetOrDefault("IPv6", parsedSettings, new Dictionary<string, string>()));

            // A key that is present but holds null passes through GetOrDefault unchanged, so the
            // null checks below are still needed even though a default list is supplied.
            List<string> nameservers = this.GetOrDefault("Nameservers", parsedSettings, new List<string>());
            if (nameservers != null)
            {
                Nameserversettings = new NameServerSettings(nameservers);
            }
            else
            {
                Nameserversettings = new NameServerSettings(new List<string>());
            }

            List<string> timeservers = this.GetOrDefault("Timeservers", parsedSettings, new List<string>());
            if (timeservers != null)
            {
                Timeserversettings = new TimeServerSettings(timeservers);
            }
            else
            { 
                Timeserversettings = new TimeServerSettings(new List<string>());
            }

            List<string> domains = this.GetOrDefault("Domains", parsedSettings, new List<string>());
            if (domains != null)
            {
                Domainsettings = new DomainSettings(domains);
            }
            else
            {
                Domainsettings = new DomainSettings(new List<string>());
            }
        }

        /// <summary>
        /// Returns the value stored under the key cast to T, or the default with a warning when the
        /// key is absent; a stored value of another type makes the cast throw.
        /// </summary>
        private T GetOrDefault<T>(string keyName, Dictionary<string, object> dictionary, T @default)
        {
            object value = @default;
            // TryGetValue overwrites the out variable with null on a miss, which is why the
            // default is assigned again inside the branch.
            if (!dictionary.TryGetValue(keyName, out value))
            {
                Log.Warn($"Key '{keyName}' not found in the dictionary");
                value = @default;
            }

            return (T)value;
        }

    }
}
