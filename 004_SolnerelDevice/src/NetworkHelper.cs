using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using Solnerel.Types;
using Mono.Unix.Native;
using Utilities.Device;

namespace Solnerel.Device
{
    /// <summary>
    /// Static class with network helper functions.
    /// </summary>
    public static class NetworkHelper
    {
        #region Properties - Constants - Fields - Delegate - Events
        /// <summary>
        /// The base directory to Connman network setting file.
        /// </summary>
        internal const string ConnmanNetworkSettingDirectory = "/rw/shared/var/lib/connman/";

        /// <summary>
        /// The service name of the ethernet interface.
        /// </summary>
        internal const string BondingServiceName = "ethernet_bonding_cable";

        /// <summary>
        /// Property to get the number of network interface available
        /// This property will be initialized after computing the <see cref="InitializeNetworkServiceFiles(bool, bool, DetailedDeviceType)"/> method.
        /// </summary>
        internal static int NetworkInterfaceCount => InterfacesName?.Count ?? -1;

        /// <summary>
        /// Property to get the network interface name at the boot.
        /// </summary>
        internal static string NetworkInterfaceNameAtBoot { get; set; } = null;

        /// <summary>
        /// The logger to the Solnerel.Device.Core/Network/NetworkHelper.cs file.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// The list of eth interfaces names with the eth interface name in first and the mac address in.
        /// </summary>
        private static List<(string interfacesName, string macAddress)> InterfacesName { get; } = new List<(string interfacesName, string macAddress)>(2);
        #endregion Properties - Constants - Fields - Delegate - Events

        #region Methods
        #region Public
        /// <summary>
        /// Computes the <see cref="NetworkInterfaceType.Ethernet"/> network interface list.
        /// </summary>
        /// <returns></returns>
        public static List<NetworkInterface> BuildOrderedNetworkInterfaces()
        {
            // retrieve NetworkInterface list from .NET
            List<NetworkInterface> sortedInterfaces = new List<NetworkInterface>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    sortedInterfaces.Add(ni);
                }
            }
            // Sorting by name gives a fixed order, so index 0 is eth0 and index 1 is eth1 whenever
            // both are present.
            return new List<NetworkInterface>(sortedInterfaces.OrderBy(item => item.Name));
        }

        /// <summary>
        /// Determines if the network interface in the priority should be used or the one that has an IP address.
        /// </summary>
        /// <param name="ethernetPortPriority"> Should the eth0_E1 or the eth1_E2 be used if both port have an IP. </param>
        /// <param name="sortedInterfaces"> The ordered list of network interface in alphabetical order. </param>
        /// <param name="interfaceToUse"> The index of the network interface to use. -1 if it has been failed to be found. </param>
        public static bool GetNetworkInterfaceToUse(EthernetPortPriority ethernetPortPriority, List<NetworkInterface> sortedInterfaces, out int interfaceToUse)
        {
            var eth0HasIP = sortedInterfaces.Count > 0 && sortedInterfaces[0].HasIPv4Address();
            var eth1HasIP = sortedInterfaces.Count > 1 && sortedInterfaces[1].HasIPv4Address();
            // The bonding interface is only looked for when at least two interfaces are present.
            // When it exists, it decides the result and the port priority is ignored.
            var bondInterface = sortedInterfaces.Count > 1
                    ? sortedInterfaces.FirstOrDefault(si => si.Name == NetInterfaceMonitor.BondingInterfaceName) : default;

            if (bondInterface != default)
            {
                var bondExists = bondInterface.HasIPv4Address();
                interfaceToUse = bondExists ? sortedInterfaces.IndexOf(bondInterface) : -1;
                return bondExists;
            }

            // With one port the index is always 0, and the return value says whether that port has
            // an IPv4 address.
            if (sortedInterfaces.Count == 1)
            {
                interfaceToUse = 0;
                return eth0HasIP;
            }

            if (sortedInterfaces.Count == 2)
            {
                switch (ethernetPortPriority)
                {
                    case EthernetPortPriority.ETH1:
                        {
                            interfaceToUse = 1;
                            return eth1HasIP;
                        }
                    case EthernetPortPriority.ETH0_ETH1:
                        {
                            if (eth0HasIP)
                            {
                                interfaceToUse = 0;
                                return true;
                            }
                            else if (eth1HasIP)
                            {
                                interfaceToUse = 1;
                                return true;
                            }
                            else
                            {
                                // When neither port has an address, the index still points at the
                                // preferred port but false is returned.
                                interfaceToUse = 0;
                                return false;
                            }
                        }
                    case EthernetPortPriority.ETH1_ETH0:
                        {
                            if (eth1HasIP)
                            {
                                interfaceToUse = 1;
                                return true;
                            }
                            else if (eth0HasIP)
                            {
                                interfaceToUse = 0;
                                return true;
                            }
                            else
                            {
                                interfaceToUse = 1;
                                return false;
                            }
                        }
                    // EthernetPortPriority.ETH0 or default
                    case EthernetPortPriority.ETH0:
                    default:
                        {
                            interfaceToUse = 0;
                            return eth0HasIP;
                        }
                }
            }

            // Zero interfaces also reach this point, and the index is set to -1.
            Log.Warn("GetNetworkInterfaceToUse found more that 2 network adapters.");
            interfaceToUse = -1;
            return false;
        }

        /// <summary>
        /// Initialize the network files only if needed by creating service setting file by physical address in the Connman" network setting directory.
        /// </summary>
        /// <param name="isBondingEnabled"> Boolean to determine whether network bonding is enabled or disabled. </param>
        /// <param name="isPointToPointEnabled"> Boolean to determine whether point to point  is enabled or disabled. Only available with one eth interface. </param>
        /// <param name="deviceType"> The device type. Mainly used for point to point configuration. </param>
        public static void InitializeNetworkServiceFiles(bool isBondingEnabled, bool isPointToPointEnabled, DetailedDeviceType deviceType)
        {
            // Get all eth interface names.
            var sortedInterfaces = BuildOrderedNetworkInterfaces();

            //Get only the names of the network interface.
            var interfaces = from ni in sortedInterfaces
                             where ni.Name != NetInterfaceMonitor.BondingInterfaceName select (ni.Name, ni.GetPhysicalAddress().ToString());
            // The bonding interface is left out, so the indexes here match physical port
            // positions. Each call appends again without clearing, so calling this twice adds
            // duplicate entries.
            InterfacesName.AddRange(interfaces);

            // With bonding enabled, no per-port service files are created here. The bonding
            // service is set up when the settings are modified.
            if (!isBondingEnabled)
            {
                var interfacesWithMac = from ni in sortedInterfaces
                                   select (ni.Name, ni.GetPhysicalAddress().ToString().ToLowerInvariant());

                foreach (var (name, macAddress) in interfacesWithMac)
                {
                    var networkFileUpdated = CreateNetworkServiceFile(macAddress, name, isPointToPointEnabled, deviceType);
                    Log.Debug($"Interface {nameof(name)}: {name}, {nameof(macAddress)}: {macAddress} => {nameof(networkFileUpdated)}: {networkFileUpdated}");
                }
            }
        }

        /// <summary>
        /// Writes in the service setting files the modified service settings.
        /// </summary>
        /// <param name="isBondingEnabled"> Boolean to determine whether network bonding is enabled or disabled. </param>
        /// <param name="ethernetInterface"> The eth interface serial port or the bonding interface to update in the<see cref="ConnmanNetworkSettingDirectory"/> </param>
        /// <param name="macAddress"> The mac address of the specified service. </param>
        public static void ModifyConnmanNetworkServiceFiles(bool isBondingEnabled, EthernetInterface ethernetInterface, string macAddress = null)
        {
            // Nothing is written when the second ethernet interface is enabled, or when bonding is
            // off and no MAC address is given, because the service folder is matched by MAC.
            if (ethernetInterface is null || (!isBondingEnabled && string.IsNullOrWhiteSpace(macAddress) || NetworkController.IsSecondEthernetInterfaceEnabled))
            {
                return;
            }
            var networkServicePath = string.Empty;

            var networkServiceBasePath = new DirectoryInfo(ConnmanNetworkSettingDirectory);
            DirectoryInfo[] ethDirectories = networkServiceBasePath.GetDirectories("ethernet*");
            List<string> networkFilesPath = new List<string>();

            // Get all ethernet service.
            IEnumerable<DirectoryInfo> networkServices;
            if (isBondingEnabled)
            {
                // Only the bonding service file is created here, using the literal "bonding" in
                // place of a MAC. When a new file is made, the directory list taken earlier is out
                // of date and is read again.
                if (CreateNetworkServiceFile("bonding", NetInterfaceMonitor.BondingInterfaceName))
                {
                    ethDirectories = networkServiceBasePath.GetDirectories("ethernet*");
                }
                networkServices = ethDirectories.Where(d => d.Name.Contains(BondingServiceName));
            }
            else
            {
                // Service folder names hold the MAC in lower case, so the search key is lowered
                // too.
                networkServices = ethDirectories.Where(d => d.Name.Contains(macAddress.ToLowerInvariant()));
            }

            foreach (var networkService in networkServices)
            {
                networkServicePath = Path.Combine(networkService.FullName, "settings");
                networkFilesPath.Add(networkServicePath);
            }

            //Update the IPV4 mode in the file.
            foreach (var networkFilePath in networkFilesPath)
            {
                if (!File.Exists(networkFilePath))
                {
                    Log.Warn($"File doesn't exist at {networkFilePath}");
                    continue;
                }

                var fileContent = File.ReadAllLines(networkFilePath).ToList();

                //Update IPv4 mode.
                var searchIndexIPv4 = fileContent.FindIndex(s => s.StartsWith("IPv4.method="));
                if (searchIndexIPv4 == -1)
                {
                    Log.Warn($"File doesn't contains \"IPv4.method=\" line at {networkFilePath}");
                    continue;
                }
                // Connman expects the method in lower case and names the static mode "manual", so
                // STATIC is written as manual and other enum names are lowered before they are written.
                fileContent[searchIndexIPv4] = "IPv4.method=" + (ethernetInterface.IPv4Mode == IPv4Mode.STATIC ? "manual" : ethernetInterface.IPv4Mode.ToString().ToLower());

                //Update other parameters in static mode.
                if (ethernetInterface.IPv4Mode == IPv4Mode.STATIC)
                {
                    var searchIndexAddress = fileContent.FindIndex(s => s.StartsWith("IPv4.local_address="));
                    var searchIndexNetmask = fileContent.FindIndex(s => s.StartsWith("IPv4.netmask_prefixlen="));
                    var searchIndexGateway = fileContent.FindIndex(s => s.StartsWith("IPv4.gateway="));
                    var searchIndexNameserver = fileContent.FindIndex(s => s.StartsWith("Nameservers="));
                    // Only when none of the four static keys is present are they all appended
                    // together. Otherwise each one is replaced or added on its own, and blank
                    // values leave the existing line as it is.
                    if (searchIndexNetmask == -1 && searchIndexAddress == -1 && searchIndexGateway == -1 && searchIndexNameserver == -1)
                    {
                        // add all parameters.
                        var prefixLen = (int)GetPrefixFromNetmask(ethernetInterface.Ipv4NetMask);
                        var formatedDnsServers = FormatDnsServers(ethernetInterface.DnsServers);
                        var templateNetworkStaticSettings = FillTemplateManualIpv4NetworkSettings(prefixLen.ToString(), ethernetInterface.Ipv4Address, ethernetInterface.Ipv4Gateway, formatedDnsServers);

                        fileContent.AddRange(templateNetworkStaticSettings);
                    }
                    else
                    {
                        var text = string.Empty;
                        if (!string.IsNullOrWhiteSpace(ethernetInterface.Ipv4NetMask))
                        {
                            var prefixLen = (int)GetPrefixFromNetmask(ethernetInterface.Ipv4NetMask);
                            text = $"IPv4.netmask_prefixlen={prefixLen}";
                            AddOrReplaceText(fileContent, searchIndexNetmask, text, prefixLen.ToString());

                        }
                        if (!string.IsNullOrWhiteSpace(ethernetInterface.Ipv4Address))
                        {
                            text = "IPv4.local_address=" + ethernetInterface.Ipv4Address;
                            AddOrReplaceText(fileContent, searchIndexAddress, text, ethernetInterface.Ipv4Address);
                        }
                        if (!string.IsNullOrWhiteSpace(ethernetInterface.Ipv4Gateway))
                        {
                            text = "IPv4.gateway=" + ethernetInterface.Ipv4Gateway;
                            AddOrReplaceText(fileContent, searchIndexGateway, text, ethernetInterface.Ipv4Gateway);
                        }
                        if (!string.IsNullOrWhiteSpace(ethernetInterface.DnsServers))
                        {
                            var formattedDnsServers = FormatDnsServers(ethernetInterface.DnsServers);
                            text = "Nameservers=" + formattedDnsServers;
                            AddOrReplaceText(fileContent, searchIndexNameserver, text, formattedDnsServers);
                        }
                    }
                }

                //Write changes
                File.WriteAllLines(networkFilePath, fileContent);

                // Flushes the file system buffers so the new settings survive a sudden power loss.
                Syscall.sync();
            }
        }

        /// <summary>
        /// Create the network service file in the <see cref="ConnmanNetworkSettingDirectory"/>.
        /// If it already exists but hasn't been build by this method, remove it to build the the ipv4 mode.
        /// </summary>
        /// <param name="macAddress"> The mac address. </param>
        /// <param name="interfaceName"> The interface name. </param>
        /// <param name="isPointToPointEnabled"> Boolean to determine whether point to point  is enabled or disabled. Only available with one eth interface. </param>
        /// <param name="deviceType"> The device type. Mainly used for point to point configuration. </param>
        public static bool CreateNetworkServiceFile(string macAddress, string interfaceName, bool isPointToPointEnabled = false, DetailedDeviceType deviceType = 0)
        {
            if (string.IsNullOrWhiteSpace(macAddress) || string.IsNullOrWhiteSpace(interfaceName))
            {
                return false;
            }
            //The basic ipv4 mode at first boot is dhcp.
            var pathToFileWithoutName = GetPathToServiceSettingsFile(macAddress, out string serviceName, out string pathToNetworkFileSettings);
            if (string.IsNullOrWhiteSpace(pathToFileWithoutName))
            {
                return false;
            }

            // The expected point to point address is worked out before the existing file is
            // checked, because the check compares against it.
            var pointToPointIPAddress = isPointToPointEnabled ? GetPointToPointIPAddress(deviceType, interfaceName)
                                                              : string.Empty;
            //Verify then file already exists and modify it.
            if (File.Exists(pathToFileWithoutName))
            {
                var fileContent = File.ReadAllLines(pathToFileWithoutName).ToList();
                var searchIndexIPv4 = fileContent.FindIndex(s => s.StartsWith("IPv4.method="));
                var searchIndexIp = fileContent.FindIndex(s => s.StartsWith("IPv4.local_address="));
                var searchIndexIPv6 = fileContent.FindIndex(s => s.Contains("IPv6.method=auto"));
                // The existing file is kept when it has an IPv4 method line and either point to
                // point is off, the second interface is enabled, or its local address already
                // equals the expected point to point address. Anything else is deleted and rebuilt
                // from the template.
                if (searchIndexIPv4 != -1
                 && (!isPointToPointEnabled
                     || NetworkController.IsSecondEthernetInterfaceEnabled
                     || (searchIndexIp != -1 && fileContent.ElementAt(searchIndexIp).Split('=').ElementAtOrDefault(1) == pointToPointIPAddress)))
                {
                    // Returns true only when the file was rewritten to turn IPv6 off. This lets
                    // the bonding caller know it must list the directories again.
                    if (searchIndexIPv6 != -1)
                    {
                        fileContent[searchIndexIPv6] = "IPv6.method=off";
                        File.WriteAllLines(pathToFileWithoutName, fileContent);
                        return true;
                    }
                    return false;
                }
                else
                {
                    Log.Warn($"File doesn't contain \"IPv4.method=\" line or isn't the expected IP address in {pathToFileWithoutName}... Clearing it and recreating it!");
                    File.Delete(pathToFileWithoutName);
                }
            }

            //Create the file.
            Log.Info($"Creating {serviceName} service file.");
            var template = GetBasicTemplateConnmanNetworkSettings(isPointToPointEnabled, pointToPointIPAddress);
            var dateTime = System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.ffffffZ");
            // Slot {0} of the template takes the section name and {1} takes the UTC modification
            // time.
            var fileContentBytes = string.Format(template, serviceName, dateTime);
            // Creates the service directory first, since WriteAllText fails when the folder does
            // not exist.
            Directory.CreateDirectory(pathToNetworkFileSettings);
            File.WriteAllText(pathToFileWithoutName, fileContentBytes);
            return true;
        }

        /// <summary>
        /// Get the corresponding <see cref="EthernetInterface"/> by the physicalAddress.
        /// </summary>
        /// <param name="interfaceId"></param>
        /// <param name="macAddress"> The interface physical address. </param>
        /// <returns> The <see cref="EthernetInterface"/>. </returns>
        public static EthernetInterface GetEthernetInterfaceFromNetworkServiceFile(string interfaceId, string macAddress)
        {
            var pathToFileWithoutName = GetPathToServiceSettingsFile(macAddress, out string serviceName, out string pathToNetworkFileSettings);
            if (!File.Exists(pathToFileWithoutName))
            {
                return null;
            }

            string[] fileContent = File.ReadAllLines(pathToFileWithoutName);
            string lineIpAddress;
            string lineNetmask;
            string lineGateway;
            string lineNameserver;
            string lineIPv4;
            string ipv4Address = string.Empty;
            var currentMode = IPv4Mode.UNKNOWN;
            var gateway = string.Empty;
            var netmask = string.Empty;
            var nameserver = string.Empty;

            try
            {
                // A key line without '=' makes Split(...)[1] throw. The catch below then returns
                // null instead of a partial interface.
                for (var line = 0; line < fileContent.Length; line++)
                {
                    lineIPv4 = fileContent[line];

                    if (lineIPv4.Contains("IPv4.method"))
                    {
                        // Any method other than "dhcp", including manual, is read as STATIC. Lines
                        // are scanned in order, so the address line only counts when it comes
                        // after the method line.
                        currentMode = lineIPv4.Split('=')[1] == "dhcp" ? IPv4Mode.DHCP : IPv4Mode.STATIC;
                    }

                    if (currentMode == IPv4Mode.STATIC && lineIPv4.Contains("IPv4.local_address"))
                    {
                        lineIpAddress = lineIPv4;
                        ipv4Address = lineIpAddress.Split('=')[1];
                    }
                    else if (currentMode == IPv4Mode.DHCP && lineIPv4.Contains("IPv4.DHCP.LastAddress"))
                    {
                        lineIpAddress = lineIPv4;
                        ipv4Address = lineIpAddress.Split('=')[1];
                    }

                    if (lineIPv4.Contains("IPv4.gateway"))
                    {
                        lineGateway = lineIPv4;
                        gateway = lineGateway.Split('=')[1];
                    }

                    if (lineIPv4.Contains("IPv4.netmask_prefixlen"))
                    {
                        lineNetmask = lineIPv4;
                        netmask = GetNetmaskFromPrefix(lineNetmask.Split('=')[1]);
                    }

                    if (lineIPv4.Contains("Nameservers"))
                    {
                        lineNameserver = lineIPv4;
                        nameserver = lineNameserver.Split('=')[1].Replace(';', ' ');
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error($"Failed parsing {pathToFileWithoutName} file for {interfaceId}", exception);
                return null;
            }

            var interfaceAtBoot = new EthernetInterface(interfaceId)
            {
                Ipv4Address = ipv4Address,
                IPv4Mode = currentMode,
                Ipv4Gateway = gateway,
                Ipv4NetMask = netmask,
                DnsServers = nameserver
            };
            Log.Debug(interfaceAtBoot);
            return interfaceAtBoot;
        }

        /// <summary>
        /// Get the PathTo And Name Of the Service Settings File corresponding to the Network interface's MAC Address.
        /// </summary>
        /// <param name="macAddress"> The MAC address of the interface, can be null/empty only in the case of the bonding network interface </param>
        /// <param name="serviceName"> The name of the service file for the corresponding MAC address. Empty if the macAddress is null or empty</param>
        /// <param name="pathToServiceDirectory"> The path to the service file directory. Empty if the macAddress is null or empty </param>
        /// <returns> The Path To the Settings file, null if the macAddress is null or empty </returns>
        public static string GetPathToServiceSettingsFile(string macAddress, out string serviceName, out string pathToServiceDirectory)
        {
            serviceName = string.Empty;
            pathToServiceDirectory = string.Empty;
            if (string.IsNullOrWhiteSpace(macAddress))
            {
                return null;
            }
            // Connman names wired services ethernet_<lowercase mac>_cable, and the settings file
            // sits inside that folder.
            serviceName = $"ethernet_{macAddress.ToLowerInvariant()}_cable";
            pathToServiceDirectory = Path.Combine(ConnmanNetworkSettingDirectory, serviceName);
            return Path.Combine(pathToServiceDirectory, "settings");
        }

        /// <summary>
        /// Gets the interface name on the board.
        /// </summary>
        internal static IEnumerable<string> GetInterfacesName()
        {
            return InterfacesName.Select(i => i.interfacesName).ToList();
        }

        /// <summary>
        /// Gets the index of the given network interface in the <see cref="InterfacesName"/>.
        /// </summary>
        /// <param name="interfaceName"> The network interface name. </param>
        internal static int GetInterfaceIndexFromInterfaceName(string interfaceName)
        {
            var foundInterface = InterfacesName.FirstOrDefault(v => v.interfacesName == interfaceName);
            // Returns -1 when the name is absent, because the default tuple is not in the list.
            return InterfacesName.IndexOf(foundInterface);
        }

        /// <summary>
        /// Get physical address from eth interface id. Get eth0 if interface id is E1, eth1 if E2.
        /// </summary>
        internal static string GetPhysicalAddressFromInterfaceID(string interfaceID)
        {
            // Returns null when no interface has this name.
            return InterfacesName.FirstOrDefault(v => v.interfacesName == interfaceID).macAddress;
        }

        /// <summary>
        /// Get the ether interface name from the interface id given. Get eth0 if interface id is E1, eth1 if E2.
        /// </summary>
        internal static (string interfacesName, string macAddress) GetTheOtherNetworkInterfaceName(string interfaceID)
        {
            // Returns the first interface whose name differs from the one given, which is only the
            // other port when exactly two are listed.
            return InterfacesName.FirstOrDefault(v => v.interfacesName != interfaceID);
        }
        #endregion Public

        #region Private
        /// <summary>
        /// Calculates the client side IP address for a point to point connection.
        /// </summary>
        /// <param name="deviceType"> The device type. </param>
        /// <param name="interfaceName"> The network interface name. </param>
        /// <returns> The corresponding IP address. </returns>
        private static string GetPointToPointIPAddress(DetailedDeviceType deviceType, string interfaceName)
        {
            var pointToPointIPAddresses = new List<string>(2);
            if (deviceType.IsReceiver())
            {
                pointToPointIPAddresses.Add("10.0.0.101");
                pointToPointIPAddresses.Add("10.0.0.99");
            }
            else if (deviceType.IsTransmitter())
            {
                pointToPointIPAddresses.Add("10.0.0.102");
                pointToPointIPAddresses.Add("10.0.0.100");
            }

            // Picks the address by the interface's position in InterfacesName, so that list must
            // be filled before this runs. An unknown interface gives index -1, and a device that
            // is neither receiver nor transmitter leaves the list empty, so the result is null in
            // both cases.
            return pointToPointIPAddresses.ElementAtOrDefault(GetInterfaceIndexFromInterfaceName(interfaceName));
        }

        /// <summary>
        /// Calculate the prefix length of an IPv4 subnet mask.
        /// </summary>
        /// <param name="netMask"> The subnet mask. </param>
        /// <returns> Returns the prefix length. </returns>
        private static int GetPrefixFromNetmask(string netMask)
        {
            // Throws on a null or unparsable netmask, and nothing in this class catches it, so
            // callers must pass a valid dotted mask.
            var subnetMaskBytes = IPAddress.Parse(netMask).GetAddressBytes();

            // Get the subnetMask's prefix from the array of bytes
            var mask = 0;
            foreach (var subnetMaskByte in subnetMaskBytes)
            {
                mask <<= 8;
                mask |= subnetMaskByte;
            }

            // Calculate the prefix length
            int prefixLength = 0;
            while ((mask & 0x80000000) != 0)
            {
                prefixLength++;
                mask <<= 0x01;
            }

            return prefixLength;
        }

        /// <summary>
        /// Get the subnet mask from its prefix.
        /// </summary>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static string GetNetmaskFromPrefix(string prefix)
        {
            var isPrefixParsed = int.TryParse(prefix, out int intPrefix);
            var intervalle = 32 - intPrefix;

            // Rejects text that isn't a number and prefixes above 32, returning an empty mask. The
            // subtraction above runs before this check, so its result is only used once the prefix
            // has passed.
            if (!isPrefixParsed || intPrefix > 32)
            {
                return string.Empty;
            }

            // Builds a mask of intPrefix ones shifted up to the top of 32 bits, then swaps to
            // network order so the bytes come out most significant first. Example: prefix 29 gives
            // (1<<29)-1 shifted left by 3, which prints as 255.255.255.248. The 64-bit shift keeps
            // prefix 32 from wrapping to zero before the cast.
            var subnetmaskBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(((int)((1L << intPrefix) - 1L << intervalle))));
            return string.Join(".", subnetmaskBytes.Select(b => (int)b)).ToString();
        }

        /// <summary>
        /// Format the DNS servers.
        /// </summary>
        /// <param name="dnsServers"> The DNS servers. </param>
        /// <returns> The formatted string. </returns>
        private static string FormatDnsServers(string dnsServers)
        {
            var formattedServerName = string.Empty;
            if (!string.IsNullOrWhiteSpace(dnsServers))
            {
                var dnsServerSplitted = dnsServers.Split(' ');
                formattedServerName = string.Join(";", dnsServerSplitted) + ";";
            }

            return formattedServerName;
        }

        /// <summary>
        /// Add text to existing text.
        /// </summary>
        /// <param name="list"> The list in which to add text. </param>
        /// <param name="index"> The index at which the line is. </param>
        /// <param name="text"> The text to replace or add. </param>
        /// <param name="valueToCompare"> The value to compare if text exists and if it doesn't equals. </param>
        private static void AddOrReplaceText(List<string> list, int index, string text, string valueToCompare)
        {
            Log.Info($"Text={text}");
            if (index == -1)
            {
                list.Add(text);
                return;
            }
            if (list[index].Split('=').ElementAtOrDefault(1) != valueToCompare)
            {
                list[index] = text;
            }
        }

        /// <summary>
        /// Gets the basic template of the service setting file for Connman DHCP/IPv4 or static ipv4 with the public key in it.
        /// </summary>
        /// <param name="isPointToPointEnabled"> Boolean to determine whether point to point  is enabled or disabled. Only available with one eth interface. </param>
        /// <param name="ipAddress"></param>
        /// <returns> The template string to format. </returns>
        private static string GetBasicTemplateConnmanNetworkSettings(bool isPointToPointEnabled, string ipAddress = null)
        {
            var template = new StringBuilder();
            if (isPointToPointEnabled)
            {
                template.AppendLine("[{0}]");
                template.AppendLine("Name=Wired");
                template.AppendLine("AutoConnect=true");
                template.AppendLine("Modified={1}");
                template.AppendLine("IPv4.method=manual");
                template.AppendLine("IPv4.local_address=" + ipAddress);
                template.AppendLine($"IPv4.netmask_prefixlen={GetPrefixFromNetmask("255.255.255.248")}");
                template.AppendLine("IPv6.method=off");
                template.AppendLine($"IPv6.privacy=disabled");
            }
            else
            {
                template.AppendLine("[{0}]");
                template.AppendLine("Name=Wired");
                template.AppendLine("AutoConnect=true");
                template.AppendLine("Modified={1}");
                template.AppendLine("IPv4.method=dhcp");
                template.AppendLine("IPv6.method=off");
                template.AppendLine($"IPv6.privacy=disabled");
            }

            return template.ToString();
        }

        /// <summary>
        /// Fills the basic setting file <see cref="GetBasicTemplateConnmanNetworkSettings(bool, string)"/> with manual ip v4 settings.
        /// </summary>
        /// <param name="netmask"> The network mask. </param>
        /// <param name="ipAddress"> The IP address. </param>
        /// <param name="gateway"> The gateway. </param>
        /// <param name="serversName"> The name servers. </param>
        /// <returns> The string array. </returns>
        private static string[] FillTemplateManualIpv4NetworkSettings(string netmask, string ipAddress, string gateway, string serversName)
        {
            Log.Debug("FillTemplateManualIpv4NetworkSettings");
            var templateSettigns = new List<string>(4);
            if (!string.IsNullOrWhiteSpace(netmask))
            {
                templateSettigns.Add("IPv4.netmask_prefixlen=" + netmask);
            }
            if (!string.IsNullOrWhiteSpace(ipAddress))
            {
                templateSettigns.Add("IPv4.local_address=" + ipAddress);
            }
            if (!string.IsNullOrWhiteSpace(gateway))
            {
                templateSettigns.Add("IPv4.gateway=" + gateway);
            }
            if (!string.IsNullOrWhiteSpace(serversName))
            {
                templateSettigns.Add("Nameservers=" + serversName);
            }
            return templateSettigns.ToArray();
        }
        #endregion Private
        #endregion Methods
    }
}
