using AppAndDevice;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using NLog;

namespace Utilities.Device
{
    /// <summary>
    /// This class offers connman support, or in other words, offers a way for the app to
    /// get and set the network settings contained in the devices (Linux)
    /// </summary>
    public class DeviceNetworkSettings
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private const string ConnectionManagerCommand = "connmanctl";
        private const string ServiceCommand = "services ";

        /// <summary>
        /// Returns one entry per service whose token contains "ethernet" or "wifi", and an empty
        /// list when the listing command fails.
        /// </summary>
        public static List<DeviceNetworkInterface> GetNetworkInterfaces()
        {
            //  This retrieves the services by name, but we want to select on ethernet or wifi
            int status = DeviceHelper.ExecuteProcess(ConnectionManagerCommand, ServiceCommand, ProcessStartType.Wait, out string output, true, out string errorOutput);
            if (status != 0)
            {
                return new List<DeviceNetworkInterface>();
            }
            // Splitting on any run of whitespace turns the listing into single tokens, so the
            // service identifier is picked out from among the flags and display names on the same
            // line.
            string[] items = Regex.Split(output, @"\s+");
            List<string> services = new List<string>();
            foreach (string item in items)
            {
                // This is a substring test, so a display name such as "my-wifi" that contains one
                // of these words is queried as a service too.
                if (item.Contains("ethernet") || item.Contains("wifi"))
                {
                    services.Add(item);
                }
            }

            List<DeviceNetworkInterface> deviceNetworkInterfaces = new List<DeviceNetworkInterface>();
            foreach (string service in services)
            {
                // The trailing space in ServiceCommand keeps the service name a separate argument:
                // "services " + "ethernet_x_cable" gives "services ethernet_x_cable".
                int subStatus = DeviceHelper.ExecuteProcess(ConnectionManagerCommand, ServiceCommand + service, ProcessStartType.Wait, out string outputLocal, true, out string errorOutputLocal);
                DeviceNetworkInterface deviceNetworkInterface = null;
                // A failed detail query still adds an entry built from an empty dictionary, so the
                // list length always matches the number of matched tokens.
                if (subStatus != 0)
                {
                    deviceNetworkInterface = new DeviceNetworkInterface(new Dictionary<string, object>(), service);
                }
                else
                {
                    deviceNetworkInterface = new DeviceNetworkInterface(UniversalUnixParser.ParseProcessContent(outputLocal), service);
                }

                deviceNetworkInterfaces.Add(deviceNetworkInterface);
            }

            return deviceNetworkInterfaces;
        }

        /// <summary>
        /// Sets the static IP in Unix environments with connman tool
        /// </summary>
        /// <param name="interfaceName">The name of the connman interface; i.e, 'ethernet_000C441216A7_cable'</param>
        /// <param name="staticIP">The user-given static ip address</param>
        /// <param name="netmask">The user-given netmask</param>
        /// <param name="gateway">The user-given gateway address</param>
        /// <returns>True on success, or false otherwise</returns>
        public static bool SetStaticIP(string interfaceName, string staticIP, string netmask, string gateway)
        {
            // Resolving the service runs the whole listing again, so each setter starts one query
            // process plus one per matching service before its own config call.
            string service = GetServiceNameFromInterfaceName(interfaceName);
            if (service == null)
            {
                Log.Error($"Unable to find the name of the service in charge of the '{interfaceName}' interface");
                return false;
            }

            // All three values are concatenated into one argument string, so each must be a single
            // token that cannot start an option or carry spaces or shell characters.
            if (!IsSafeArgument(staticIP) || !IsSafeArgument(netmask) || !IsSafeArgument(gateway))
            {
                Log.Error("Could not set the provided static IP address. Make sure to input a proper IP address.");
                return false;
            }

            //  "config ethernet_000C441216A7_cable --ipv4 manual 10.242.2.159 255.255.240.0 10.242.0.1"
            string arguments = "config " + service + " --ipv4 manual " + staticIP + " " + netmask + " " + gateway;

            int status =
                DeviceHelper.ExecuteProcess(ConnectionManagerCommand, arguments, ProcessStartType.Wait, out string output, true, out string errorOutput);
            if (status != 0)
            {
                Log.Error($"Could not set the provided static IP address (returned {status}. Make sure to input a proper IP address.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the DHCP configuration in Unix environments with connman tool
        /// </summary>
        /// <param name="interfaceName">The name of the connman interface; i.e, 'ethernet_000C441216A7_cable'</param>
        /// <returns>True on success, or false otherwise</returns>
        public static bool SetDHCP(string interfaceName)
        {
            string service = GetServiceNameFromInterfaceName(interfaceName);
            if (service == null)
            {
                Log.Error($"Unable to find the name of the service in charge of the '{interfaceName}' interface");
                return false;
            }

            // DHCP needs no user values, so no argument check is made here.
            string arguments = "config " + service + " --ipv4 dhcp";

            int status =
                DeviceHelper.ExecuteProcess(ConnectionManagerCommand, arguments, ProcessStartType.Wait, out string output, true, out string errorOutput);
            if (status != 0)
            {
                Log.Error($"Could not switch back to DHCP ('{ConnectionManagerCommand} {arguments}' returned {status}).");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the DNS server names in Unix environments with connman tool
        /// </summary>
        /// <param name="interfaceName">The name of the connman interface; i.e, 'ethernet_000C441216A7_cable'</param>
        /// <param name="dnsServers">The user-given dns server name(s) - use commas to delimit</param>
        /// <returns>True on success, or false otherwise</returns>
        public static bool SetDNSServerNames(string interfaceName, string dnsServers)
        {
            string service = GetServiceNameFromInterfaceName(interfaceName);
            if (service == null)
            {
                Log.Error($"Unable to find the name of the service in charge of the '{interfaceName}' interface");
                return false;
            }

            // Several servers may be given separated by commas or spaces; each entry is checked on
            // its own and the original string is passed on unchanged.
            if (!AreSafeArguments(dnsServers))
            {
                Log.Error("Could not set the server names: the provided value contains invalid characters.");
                return false;
            }

            string arguments = "config " + service + " --nameservers " + dnsServers;

            int status =
                DeviceHelper.ExecuteProcess(ConnectionManagerCommand, arguments, ProcessStartType.Wait, out string output, true, out string errorOutput);
            if (status != 0)
            {
                Log.Error($"Could not set the server names ('{ConnectionManagerCommand} {arguments}' returned {status}).");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Given the interface name, returns the ConnMan service name to use
        /// </summary>
        /// <param name="interfaceName">The interface name to parse from (ie, eth0 or ethernet_000C441216A7_cable)</param>
        /// <returns>The valid ConnMan service name, or null if failure</returns>
        private static string GetServiceNameFromInterfaceName(string interfaceName)
        {
            // Only services whose Ethernet settings report this exact interface name
            // (case-sensitive) match; the first match wins, and null means none was found.
            string service = null;
            List<DeviceNetworkInterface> deviceNetworkInterfaces = GetNetworkInterfaces();
            foreach (DeviceNetworkInterface item in deviceNetworkInterfaces)
            {
                if (item.Ethernet != null)
                {
                    if (item.Ethernet.Interface == interfaceName)
                    {
                        service = item.ServiceName;
                        break;
                    }
                }
            }

            return service;
        }

        /// <summary>
        /// Checks that a value can be passed as a single command line argument (address or host name)
        /// </summary>
        private static bool IsSafeArgument(string value)
        {
            // The leading "-" test keeps a value from being read as a command option, for example
            // "--ipv4"; the pattern permits letters, digits, '.', ':', '_' and '-', which covers
            // IPv4 and IPv6 addresses and host names.
            return !string.IsNullOrEmpty(value) && !value.StartsWith("-") && Regex.IsMatch(value, @"^[A-Za-z0-9.:_\-]+\z");
        }

        /// <summary>
        /// Checks that every space or comma separated entry of a value is a safe single argument
        /// </summary>
        private static bool AreSafeArguments(string value)
        {
            // An empty or null value is rejected before splitting, since splitting would give no
            // entries and the loop would otherwise accept it.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            foreach (string entry in value.Split(new[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (!IsSafeArgument(entry))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
