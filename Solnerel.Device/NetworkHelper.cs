/*
 * Picks which wired Ethernet interface the device uses at boot and maintains the connman service
 * settings files that configure those interfaces. WaitForNetworkAddress polls
 * BuildOrderedNetworkInterfaces and GetNetworkInterfaceToUse until the selected interface has an
 * IPv4 address, calling the watchdog while it waits, then records that interface's name and sets
 * the status LED. InitializeNetworkServiceFiles fills the shared InterfacesName list and, without
 * bonding, calls CreateNetworkServiceFile for each interface, which writes a DHCP or
 * point-to-point template under ConnmanNetworkSettingDirectory. ModifyConnmanNetworkServiceFiles
 * later rewrites the IPv4 keys of matching settings files, and
 * GetEthernetInterfaceFromNetworkServiceFile reads them back into an EthernetInterface.
 * Point-to-point addresses are looked up by position in InterfacesName, which
 * InitializeNetworkServiceFiles fills before it creates the files.
 */
using NLog;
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
using OperationalStatus = System.Net.NetworkInformation.OperationalStatus;

namespace Solnerel.Device
{
    public static class NetworkHelper
    {
        /// <summary>
        /// Names of the Ethernet interfaces in sorted order, without the bonding interface.
        /// InitializeNetworkServiceFiles appends to it and GetPointToPointIPAddress maps a name to
        /// its position here; nothing in this class clears it.
        /// </summary>
        internal static readonly List<string> InterfacesName = new List<string>(2);
        /// <summary>
        /// Set by WaitForNetworkAddress to the name of the interface whose address was chosen; it
        /// stays null until that method returns.
        /// </summary>
        internal static string NetworkInterfaceNameAtBoot = null;

        /// <summary>
        /// Root of the connman service directories: each service has a subdirectory named
        /// ethernet_&lt;mac&gt;_cable holding a file named settings, as built by
        /// GetPathToServiceSettingsFile.
        /// </summary>
        internal const string ConnmanNetworkSettingDirectory = "/rw/shared/var/lib/connman/";
        /// <summary>
        /// Equals the service name GetPathToServiceSettingsFile builds from the pseudo MAC
        /// "bonding", which ModifyConnmanNetworkServiceFiles uses to find the bonding directory.
        /// </summary>
        internal const string BondingServiceName = "ethernet_bonding_cable";

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());


        /// <summary>
        /// Blocks until an interface chosen by the port-priority rules has an IPv4 address, then
        /// records its name and sets the LEDs. There is no timeout: with zero or more than two
        /// Ethernet interfaces and no bonding interface, GetNetworkInterfaceToUse keeps returning
        /// false and the loop keeps running.
        /// </summary>
        public static void WaitForNetworkAddress(WatchdogProcessInit watchdogProcessInit)
        {
            DevicePersistentInfo info = DevicePersistentInfo.Instance;
            // The LED controller's constructor flag is true only when the PCB number starts with
            // one of the two listed prefixes.
            LedController ledController = new LedController(info.PcbNumber.StartsWith("7517") || info.PcbNumber.StartsWith("7519"));
            Log.Info($"Waiting for an IP address on the ethernet interface, interface priority is {info.EthernetPortPriority}...");

            List<NetworkInterface> sortedInterfaces = null;
            int indexInterfaceToUse = -1;
            bool hasAValidNetworkInterface = false;
            do
            {
                // The interface list is rebuilt on every pass, so interfaces that appear or gain
                // an address while waiting are picked up.
                sortedInterfaces = BuildOrderedNetworkInterfaces();
                // The flag holds the negation of the selection result: it is true while the chosen
                // interface has no IPv4 address, which keeps the loop going.
                hasAValidNetworkInterface = !GetNetworkInterfaceToUse(info.EthernetPortPriority, sortedInterfaces, out indexInterfaceToUse);
                if (hasAValidNetworkInterface)
                {
                    // Each waiting pass calls StartStep with one second and then sleeps 150 ms, so
                    // StartStep is called several times per second while no address is available.
                    watchdogProcessInit.StartStep(TimeSpan.FromSeconds(1));
                    System.Threading.Thread.Sleep(150);
                }
            } while (hasAValidNetworkInterface);

            // Reached only after a true selection result, so indexInterfaceToUse was set by that
            // successful call rather than left at -1.
            NetworkInterface networkInterface = sortedInterfaces[indexInterfaceToUse];
            string ipAddress = networkInterface.GetIPv4Address();
            NetworkInterfaceNameAtBoot = networkInterface.Name;

            Log.Info("Using IP address: " + ipAddress);

            // Solid red is requested when there is only one Ethernet interface or when the
            // interface not chosen is not Up: if the chosen index is the first monitored index the
            // second one is checked, otherwise the first. The Count == 1 test short-circuits, so a
            // single interface never reaches the second index.
            bool isSolidRedLedWanted = (sortedInterfaces.Count == 1 || (indexInterfaceToUse == NetInterfaceMonitor.IndexOfFirstInterface ? sortedInterfaces[NetInterfaceMonitor.IndexOfSecondInterface].OperationalStatus != OperationalStatus.Up : sortedInterfaces[NetInterfaceMonitor.IndexOfFirstInterface].OperationalStatus != OperationalStatus.Up));
            //  Update the MagicBus's LED for network connection status.
            ledController.UpdatePowerAndStatusLeds(null, null, null, null, isSolidRedLedWanted);
        }

        /// <summary>
        /// Returns only Ethernet-type interfaces sorted by name, so positions stay the same between
        /// calls, e.g. eth0 before eth1. Interfaces of other types are dropped, and an empty list
        /// is returned when none match.
        /// </summary>
        public static List<NetworkInterface> BuildOrderedNetworkInterfaces()
        {
            List<NetworkInterface> interfaces = new List<NetworkInterface>();
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    interfaces.Add(item);
                }
            }
            return new List<NetworkInterface>(interfaces.OrderBy(item => item.Name));
        }

        /// <summary>
        /// Chooses an index into sortedInterfaces and returns whether that interface has an IPv4
        /// address. A bonding interface, looked for only when there are at least two entries,
        /// overrides the priority: its index is returned if it has an address, otherwise -1 with
        /// false. With two interfaces the priority sets the order in which they are tried; any
        /// count other than one or two logs a warning and returns -1 with false.
        /// </summary>
        public static bool GetNetworkInterfaceToUse(EthernetPortPriority ethernetPortPriority, List<NetworkInterface> sortedInterfaces, out int interfaceToUse)
        {
            bool isFirstInterfaceWithAnIpAddress = sortedInterfaces.Count > 0 ? sortedInterfaces[0].HasIPv4Address() : false;
            bool isSecondInterfaceWithAnIpAddress = sortedInterfaces.Count > 1 ? sortedInterfaces[1].HasIPv4Address() : false;

            NetworkInterface networkBondingInterface = (sortedInterfaces.Count > 1) ? sortedInterfaces.FirstOrDefault(si => si.Name == NetInterfaceMonitor.BondingInterfaceName) : null;

            if (networkBondingInterface != null)
            {
                bool hasBondingInterfaceAnIpAddress = networkBondingInterface.HasIPv4Address();
                interfaceToUse = hasBondingInterfaceAnIpAddress ? sortedInterfaces.IndexOf(networkBondingInterface) : -1;
                return hasBondingInterfaceAnIpAddress;
            }

            if (sortedInterfaces.Count == 1)
            {
                interfaceToUse = NetInterfaceMonitor.IndexOfFirstInterface;
                return isFirstInterfaceWithAnIpAddress;
            }

            if (sortedInterfaces.Count == 2)
            {
                switch (ethernetPortPriority)
                {
                    case EthernetPortPriority.First:
                        // First: the first interface is kept when it has an address or when
                        // neither does, so the result is false only if neither has one; e.g. first
                        // without an address and second with one gives the second and true.
                        if (isFirstInterfaceWithAnIpAddress || !isSecondInterfaceWithAnIpAddress)
                        {
                            interfaceToUse = NetInterfaceMonitor.IndexOfFirstInterface;
                            return isFirstInterfaceWithAnIpAddress;
                        }
                        interfaceToUse = NetInterfaceMonitor.IndexOfSecondInterface;
                        return true;
                    // Linux: the first interface with an address wins, and the first is reported
                    // with false when neither has one; for these inputs this gives the same
                    // results as First.
                    case EthernetPortPriority.Linux:
                        if (isFirstInterfaceWithAnIpAddress)
                        {
                            interfaceToUse = NetInterfaceMonitor.IndexOfFirstInterface;
                            return true;
                        }
                        else if (isSecondInterfaceWithAnIpAddress)
                        {
                            interfaceToUse = NetInterfaceMonitor.IndexOfSecondInterface;
                            return true;
                        }
                        else
                        {
                            interfaceToUse = NetInterfaceMonitor.IndexOfFirstInterface;
                            return false;
                        }

                    // Second: the same as Linux with the order reversed; when neither has an
                    // address, the second is reported with false.
                    case EthernetPortPriority.Second:
                        if (isSecondInterfaceWithAnIpAddress)
                        {
                            interfaceToUse = NetInterfaceMonitor.IndexOfSecondInterface;
                            return true;
                        }
                        else if (isFirstInterfaceWithAnIpAddress)
                        {
                            interfaceToUse = NetInterfaceMonitor.IndexOfFirstInterface;
                            return true;
                        }
                        else
                        {
                            interfaceToUse = NetInterfaceMonitor.IndexOfSecondInterface;
                            return false;
                        }

                    // Any other priority value uses only the first interface, even if the second
                    // has an address.
                    default:
                        interfaceToUse = NetInterfaceMonitor.IndexOfFirstInterface;
                        return isFirstInterfaceWithAnIpAddress;
                }
            }
            else
            {
                // Reached for zero interfaces as well as for three or more.
                Log.Warn("GetNetworkInterfaceToUse found more that 2 network adapters.");

                interfaceToUse = -1;
                return false;
            }
        }

        /// <summary>
        /// Method which creates all connman ethernet service setting files.
        /// </summary>
        /// <param name="isSecondEthernetInterfaceEnabled">True if second ethernet interface is enabled.</param>
        /// <param name="isBondingEnabled">True if ethernet bonding is enabled.</param>
        /// <param name="isPointToPointEnabled">True is point to point is enabled with bonding disabled.</param>
        /// <param name="deviceType">Device detailed type.</param>
        /// <returns>true if a change occured</returns>
        public static bool InitializeNetworkServiceFiles(bool isSecondEthernetInterfaceEnabled, bool isBondingEnabled, bool isPointToPointEnabled, DetailedDeviceType deviceType)
        {
            // The result is the OR of CreateNetworkServiceFile results, and that method returns
            // true both for an existing well-formed file and for a newly written one, so true
            // means at least one interface has a usable settings file afterwards.
            List<NetworkInterface> sortedItf = BuildOrderedNetworkInterfaces();

            bool diskHasBeenModified = false;
            // interfacesNames is a lazy query over sortedItf and is enumerated twice, once for the
            // shared list and once for the log.
            IEnumerable<string> interfacesNames = sortedItf.Select(ni => ni.Name);
            // Names are appended to InterfacesName without clearing it first, leaving out the
            // bonding interface, so on the first call positions 0 and 1 are the first two physical
            // interfaces in name order; GetPointToPointIPAddress uses IndexOf, which finds the
            // first occurrence.
            InterfacesName.AddRange(interfacesNames.Where(n => n != NetInterfaceMonitor.BondingInterfaceName));

            Log.Debug($"Ethernet interfaces present: {string.Join(", ", interfacesNames)}");
            // With bonding enabled no per-interface files are created here;
            // ModifyConnmanNetworkServiceFiles creates the bonding service file instead.
            if (!isBondingEnabled)
            {
                // PhysicalAddress.ToString gives the hex digits without separators, lowercased
                // here, e.g. 001122AABBCC becomes 001122aabbcc, the form used in service names.
                // The |= operator evaluates every call, so each interface is processed even after
                // one returns true.
                foreach (var (name, macAddress) in sortedItf.Select(ni => (ni.Name, ni.GetPhysicalAddress().ToString().ToLowerInvariant())))
                    diskHasBeenModified |= CreateNetworkServiceFile(macAddress, name, isSecondEthernetInterfaceEnabled, isPointToPointEnabled, deviceType);
            }

            return diskHasBeenModified;
        }

        /// <summary>
        /// Update the uconnman settings https://gitweb.gentoo.org/proj/connman.git/plain/doc/vpn-config-format.txt
        /// to configure each ethernet interface IPv4 setting.
        /// </summary>
        public static void ModifyConnmanNetworkServiceFiles(bool isSecondEthernetInterfaceEnabled, bool isBondingEnabled, EthernetInterface ethernetInterface, string macAddress = null)
        {
            // Returns without changes when there is no interface data, when bonding is off and no
            // MAC is given, or whenever the second Ethernet interface is enabled.
            if (ethernetInterface == null || ((!isBondingEnabled && string.IsNullOrWhiteSpace(macAddress)) || isSecondEthernetInterfaceEnabled))
                return;

            string pathToServiceSettingsFile = string.Empty;

            DirectoryInfo networkSettingsdInfo = new DirectoryInfo(NetworkHelper.ConnmanNetworkSettingDirectory);
            // GetDirectories throws DirectoryNotFoundException if the connman directory is
            // missing; this method does not catch it.
            DirectoryInfo[] directoriesInfo = networkSettingsdInfo.GetDirectories("ethernet*");

            List<string> networkServices = new List<string>();

            IEnumerable<DirectoryInfo> filteredDirectories;
            if (isBondingEnabled)
            {
                // Passing "bonding" as the MAC makes the service ethernet_bonding_cable, matching
                // BondingServiceName. When that call reports an existing or new file, the
                // directory list is read again so a just-created directory is included.
                if (CreateNetworkServiceFile("bonding", NetInterfaceMonitor.BondingInterfaceName, isSecondEthernetInterfaceEnabled))
                    directoriesInfo = networkSettingsdInfo.GetDirectories("ethernet*");

                filteredDirectories = directoriesInfo.Where(d => d.Name.Contains(BondingServiceName));
            }
            else
            {
                // Without bonding, every ethernet* directory whose name contains the lowercased
                // MAC is selected; GetPathToServiceSettingsFile also builds names with lowercase
                // MACs.
                filteredDirectories = directoriesInfo.Where(d => d.Name.Contains(macAddress.ToLowerInvariant()));
            }

            foreach (DirectoryInfo directory in filteredDirectories)
            {
                // Each selected service has its settings file at <directory>/settings; paths are
                // gathered first and then edited one by one.
                pathToServiceSettingsFile = Path.Combine(directory.FullName, "settings");
                networkServices.Add(pathToServiceSettingsFile);
            }

            foreach (string serviceSettingsFilePath in networkServices)
            {
                if (!File.Exists(serviceSettingsFilePath))
                {
                    Log.Warn($"File doesn't exist at {serviceSettingsFilePath}");
                    continue;
                }
                List<string> text = File.ReadAllLines(serviceSettingsFilePath).ToList();
                // A file without an IPv4.method line is left untouched and only logged.
                int indexIpv4MethodLine = text.FindIndex(s => s.StartsWith("IPv4.method="));

                if (indexIpv4MethodLine == -1)
                {
                    Log.Warn($"File doesn't contains \"IPv4.method=\" line at {serviceSettingsFilePath}");
                    continue;
                }

                // The mode name is lowercased, e.g. IPv4Mode.Dhcp becomes dhcp and Manual becomes
                // manual, the values the templates write and
                // GetEthernetInterfaceFromNetworkServiceFile reads back.
                text[indexIpv4MethodLine] = "IPv4.method=" + ethernetInterface.IPv4Mode.ToString().ToLower();

                // Only manual mode touches the address keys; in any other mode existing netmask,
                // address, gateway and nameserver lines stay in the file as they were.
                if (ethernetInterface.IPv4Mode == IPv4Mode.Manual)
                {
                    int indexIpv4NetMaskLine = text.FindIndex(s => s.StartsWith("IPv4.netmask_prefixlen="));
                    int indexIpv4AddressLine = text.FindIndex(s => s.StartsWith("IPv4.local_address="));
                    int indexIpv4GatewayLine = text.FindIndex(s => s.StartsWith("IPv4.gateway="));
                    int indexIpv4DnsServersLine = text.FindIndex(s => s.StartsWith("Nameservers="));
                    if (indexIpv4NetMaskLine == -1 && indexIpv4AddressLine == -1 && indexIpv4GatewayLine == -1 && indexIpv4DnsServersLine == -1)
                    {
                        string netMaskValue = string.IsNullOrWhiteSpace(ethernetInterface.Ipv4NetMask) ? string.Empty : GetPrefixFromNetmask(ethernetInterface.Ipv4NetMask).ToString();
                        string servers = FormatDnsServers(ethernetInterface.DnsServers);
                        string[] newLines = FillTemplateManualIpv4NetworkSettings(netMaskValue, ethernetInterface.Ipv4Address,
                            ethernetInterface.Ipv4Gateway, servers);

                        text.AddRange(newLines);
                    }
                    else
                    {
                        // Otherwise each non-blank value replaces its existing line or is
                        // appended, and blank values leave the current line alone. The indices
                        // were found before any change and appends go to the end, so earlier
                        // indices stay valid.
                        string stringToWrite = string.Empty;
                        int netMaskValue;
                        string formattedDnsServers;
                        if (!string.IsNullOrWhiteSpace(ethernetInterface.Ipv4NetMask))
                        {
                            netMaskValue = GetPrefixFromNetmask(ethernetInterface.Ipv4NetMask);
                            stringToWrite = $"IPv4.netmask_prefixlen={netMaskValue}";
                            AddOrReplaceText(text, indexIpv4NetMaskLine, stringToWrite);
                        }
                        if (!string.IsNullOrWhiteSpace(ethernetInterface.Ipv4Address))
                        {
                            stringToWrite = "IPv4.local_address=" + ethernetInterface.Ipv4Address;
                            AddOrReplaceText(text, indexIpv4AddressLine, stringToWrite);
                        }
                        if (!string.IsNullOrWhiteSpace(ethernetInterface.Ipv4Gateway))
                        {
                            stringToWrite = "IPv4.gateway=" + ethernetInterface.Ipv4Gateway;
                            AddOrReplaceText(text, indexIpv4GatewayLine, stringToWrite);
                        }

                        if (!string.IsNullOrWhiteSpace(ethernetInterface.DnsServers))
                        {
                            formattedDnsServers = FormatDnsServers(ethernetInterface.DnsServers);
                            stringToWrite = "Nameservers=" + formattedDnsServers;
                            AddOrReplaceText(text, indexIpv4DnsServersLine, stringToWrite);
                        }
                    }
                }

                // The file is rewritten even when only the method line changed, and sync flushes
                // pending file system writes to disk.
                File.WriteAllLines(serviceSettingsFilePath, text);
                Syscall.sync();
            }
        }

        /// <summary>
        /// Compares only the IPv4 mode and address; gateway, netmask and DNS servers are ignored.
        /// Two null arguments count as equivalent, because both sides then read as null.
        /// </summary>
        public static bool EthernetInterfacesAreEquivalent(EthernetInterface ethernetInterface1, EthernetInterface ethernetInterface2)
        {
            if (ethernetInterface1?.IPv4Mode == ethernetInterface2?.IPv4Mode &&
                ethernetInterface1?.Ipv4Address == ethernetInterface2?.Ipv4Address)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Create the network service settings file if missing and if present check for a well formed file.
        /// A well formed file is a file with an IPv4 method line which, when point to point is required, is manual with the expected address.
        /// </summary>
        /// <param name="macAddress">MAC address of the card which, between the prefix ethernet_ and the suffix _cable, will be the network service name</param>
        /// <param name="interfaceName">The interface name i.e eth0</param>
        /// <param name="isSecondEthernetInterfaceEnabled">Is the second ethernet card used</param>
        /// <param name="isPointToPointEnabled">is Peer to Peer required, default is false</param>
        /// <param name="deviceType">Device detailed type</param>
        /// <returns>true if file exists or has been created, else false</returns>
        public static bool CreateNetworkServiceFile(string macAddress, string interfaceName, bool isSecondEthernetInterfaceEnabled, bool isPointToPointEnabled = false, DetailedDeviceType deviceType = DetailedDeviceType.SmpteUnknown)
        {
            // A blank MAC or interface name returns false without touching the disk;
            // GetPathToServiceSettingsFile returns null only for a blank MAC, so the check after
            // it guards the same case.
            if (string.IsNullOrWhiteSpace(macAddress) || string.IsNullOrWhiteSpace(interfaceName))
                return false;

            string pathToServiceSettingsFile, serviceName, pathToServiceDirectory;
            pathToServiceSettingsFile = GetPathToServiceSettingsFile(macAddress, out serviceName, out pathToServiceDirectory);

            if (string.IsNullOrWhiteSpace(pathToServiceSettingsFile))
                return false;

            // The point-to-point address depends on the device role and on the interface's
            // position in InterfacesName; it is null when the role is neither receiver nor
            // transmitter or when the name is not in that list.
            string ipAddressToUse = isPointToPointEnabled ? GetPointToPointIPAddress(deviceType, interfaceName) : string.Empty;


            try
            {
                // An existing file is kept only if it has an IPv4.method line and, in
                // point-to-point mode, is manual with the expected local address; otherwise it is
                // deleted and recreated below.
                if (File.Exists(pathToServiceSettingsFile))
                {
                    var t = File.ReadAllLines(pathToServiceSettingsFile).ToList();
                    int indexMethodLine = t.FindIndex(s => s.StartsWith("IPv4.method="));
                    int indexLocalAddressLine = t.FindIndex(s => s.StartsWith("IPv4.local_address="));
                    int indexIpv6Line = t.FindIndex(s => s.Contains("IPv6.method=auto"));

                    bool invalidDhcpConfig = false, invalidIpAddress = false;

                    if (isPointToPointEnabled)
                    {
                        // ElementAtOrDefault returns null for index -1, so a missing key reads as
                        // "none". The value is the text after the first '=', e.g. IPv4.method=dhcp
                        // gives dhcp, which fails the manual check.
                        string methode = t.ElementAtOrDefault(indexMethodLine)?.Split('=').ElementAtOrDefault(1) ?? "none";
                        string localAddress = t.ElementAtOrDefault(indexLocalAddressLine)?.Split('=').ElementAtOrDefault(1) ?? "none";
                        invalidDhcpConfig = methode != "manual";
                        invalidIpAddress = localAddress != ipAddressToUse;

                        if (invalidDhcpConfig)
                            Log.Debug($"invalidDhcpConfig: current mode in file {methode} - expected manual");

                        if (invalidIpAddress)
                            Log.Debug($"invalidIpAddress: current mode in file {localAddress} - expected {ipAddressToUse}");
                    }

                    if (indexMethodLine == -1 || invalidDhcpConfig || invalidIpAddress)
                    {
                        Log.Warn($"File doesn't contain \"IPv4.method=\" line or doesn't respect P2P configuration in {pathToServiceSettingsFile}... Clearing it and recreating it!");
                        File.Delete(pathToServiceSettingsFile);
                    }
                    else
                    {
                        // In a kept file, a line containing IPv6.method=auto is switched to
                        // IPv6.method=off to match the templates, and the file is rewritten only
                        // in that case.
                        if (indexIpv6Line != -1)
                        {
                            t[indexIpv6Line] = @"IPv6.method=off";
                            File.WriteAllLines(pathToServiceSettingsFile, t);
                        }
                        // Returns true for a kept file whether or not it was rewritten.
                        return true;
                    }
                }

                Log.Info("Creating " + serviceName + " service file.");
                // The template has {0} for the section name and {1} for the Modified time;
                // string.Format fills them with the service name and the current UTC time in ISO
                // 8601 form with six fractional digits.
                string customSetting = GetBasicTemplateConnmanNetworkSettings(isPointToPointEnabled, ipAddressToUse);
                string dateIso8601Formatted = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.ffffffZ");
                string settingResult = string.Format(customSetting, serviceName, dateIso8601Formatted);
                // CreateDirectory does nothing when the directory already exists and creates it
                // for a new service.
                Directory.CreateDirectory(pathToServiceDirectory);
                File.WriteAllText(pathToServiceSettingsFile, settingResult);
            }
            catch (Exception ex)
            {
                // Any IO or format exception is logged only at debug level and reported as false.
                Log.Debug(ex);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Parse the interface setting file to retrieve all settings related to LAN configuration.
        /// </summary>
        /// <param name="interfaceId">Interface id</param>
        /// <param name="macAddress">Interface mac address</param>
        /// <returns>An ethernetInterface object.</returns>
        public static EthernetInterface GetEthernetInterfaceFromNetworkServiceFile(string interfaceId, string macAddress)
        {
            // A blank MAC gives a null path, and File.Exists returns false for null, so that input
            // returns null just like a missing file.
            string pathToServiceSettingsFile = GetPathToServiceSettingsFile(macAddress, out _, out _);
            if (!File.Exists(pathToServiceSettingsFile))
                return null;

            string[] settings = File.ReadAllLines(pathToServiceSettingsFile);
            string ipv4Address = string.Empty;
            // UseFallback stays as the mode only when no line contains IPv4.method.
            IPv4Mode ipv4Mode = IPv4Mode.UseFallback;
            string gateway = string.Empty;
            string netmask = string.Empty;
            string dnsServers = string.Empty;

            try
            {
                foreach (string setting in settings)
                {
                    if (setting.Contains("IPv4.method"))
                    {
                        // Only the exact value dhcp maps to Dhcp; any other method, such as manual
                        // or off, is read as Manual.
                        ipv4Mode = setting.Split('=')[1] == "dhcp" ? IPv4Mode.Dhcp : IPv4Mode.Manual;
                    }
                    // Lines are read in file order, so an address line counts only if the
                    // IPv4.method line came before it: local_address in manual mode,
                    // DHCP.LastAddress in DHCP mode.
                    if (ipv4Mode == IPv4Mode.Manual && setting.Contains("IPv4.local_address"))
                    {
                        ipv4Address = setting.Split('=')[1];
                    }
                    else if (ipv4Mode == IPv4Mode.Dhcp && setting.Contains("IPv4.DHCP.LastAddress"))
                    {
                        ipv4Address = setting.Split('=')[1];
                    }
                    // Matching uses Contains, so a key anywhere in a line counts; a matching line
                    // with no '=' makes Split('=')[1] throw, which the catch turns into a null
                    // result.
                    if (setting.Contains("IPv4.gateway"))
                    {
                        gateway = setting.Split('=')[1];
                    }
                    if (setting.Contains("IPv4.netmask_prefixlen"))
                    {
                        netmask = GetNetmaskFromPrefix(setting.Split('=')[1]);
                    }
                    if (setting.Contains("Nameservers"))
                    {
                        dnsServers = setting.Split('=')[1].Replace(';', ' ');
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Failed parsing {pathToServiceSettingsFile} file for {interfaceId}", e);
                return null;
            }
            EthernetInterface ethernetInterface = new EthernetInterface(interfaceId)
            {
                Ipv4Address = ipv4Address,
                IPv4Mode = ipv4Mode,
                Ipv4Gateway = gateway,
                Ipv4NetMask = netmask,
                DnsServers = dnsServers
            };
            Log.Debug(ethernetInterface);
            return ethernetInterface;
        }

        /// <summary>
        /// Builds connman's path for a MAC-based service, e.g. MAC 001122AABBCC gives service
        /// ethernet_001122aabbcc_cable and the path ConnmanNetworkSettingDirectory +
        /// ethernet_001122aabbcc_cable/settings. A blank MAC returns null with both out values
        /// empty.
        /// </summary>
        public static string GetPathToServiceSettingsFile(string macAddress, out string serviceName, out string pathToServiceDirectory)
        {
            serviceName = string.Empty;
            pathToServiceDirectory = string.Empty;

            if (string.IsNullOrWhiteSpace(macAddress))
                return null;

            serviceName = "ethernet_" + macAddress.ToLowerInvariant() + "_cable";
            pathToServiceDirectory = System.IO.Path.Combine(ConnmanNetworkSettingDirectory, serviceName);
            return System.IO.Path.Combine(pathToServiceDirectory, "settings");
        }

        private static string GetPointToPointIPAddress(DetailedDeviceType deviceType, string interfaceName)
        {
            List<string> ipAddresses = new List<string>(2);
            if (deviceType.IsReceiver())
            {
                ipAddresses.Add("10.0.0.101"); // Eth0
                ipAddresses.Add("10.0.0.99"); // Eth1
            }
            else if (deviceType.IsTransmitter())
            {
                ipAddresses.Add("10.0.0.102"); // Eth0
                ipAddresses.Add("10.0.0.100"); // Eth1
            }

            return ipAddresses.ElementAtOrDefault(InterfacesName.IndexOf(interfaceName));
        }

        private static int GetPrefixFromNetmask(string netMask)
        {

            byte[] addressBytes = IPAddress.Parse(netMask).GetAddressBytes();
            int ipAddress = 0;
            foreach (byte b in addressBytes)
            {
                ipAddress <<= 8;
                ipAddress |= b;
            }

            int prefixLength = 0;
            // 0x80000000 is a uint literal, so the int is widened to long with its sign, and the
            // test is true exactly when bit 31 is set.
            while ((ipAddress & 0x80000000) != 0)
            {
                prefixLength++;
                ipAddress <<= 1;
            }

            return prefixLength;
        }

        private static string GetNetmaskFromPrefix(string prefix)
        {
            int size;
            // Non-numeric text or a prefix above 32 returns an empty string rather than throwing.
            if (!int.TryParse(prefix, out size) || size > 32)
            {
                return string.Empty;
            }
            int hostSize = 32 - size;
            byte[] mask = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)(uint)(((1L << size) - 1L) << hostSize)));
            return string.Join(".", mask.Select(b => $"{b}"));
        }

        private static string FormatDnsServers(string dnsServers)
        {
            string formattedDnsServers = string.Empty;
            if (!string.IsNullOrWhiteSpace(dnsServers))
            {
                string[] servers = dnsServers.Split(' ');
                formattedDnsServers = string.Join(";", servers) + ";";
            }
            return formattedDnsServers;
        }

        /// <summary>
        /// Each written key line is logged at Info level. Because missing keys go to the end of the
        /// list, indices found earlier for other keys still point at the same lines.
        /// </summary>
        private static void AddOrReplaceText(List<string> list, int index, string text)
        {
            Log.Info($"Text={text}");
            if (index == -1)
            {
                list.Add(text);
                return;
            }

            // An existing line is replaced by the new line. A missing key, index -1, is
            // appended at the end.
            list[index] = text;
        }

        private static string GetBasicTemplateConnmanNetworkSettings(bool isPointToPointEnabled, string ipAddress = null)
        {
            StringBuilder stringBuilder = new StringBuilder();

            if (isPointToPointEnabled)
            {
                stringBuilder.AppendLine(@"[{0}]");
                stringBuilder.AppendLine(@"Name=Wired");
                stringBuilder.AppendLine(@"AutoConnect=true");
                stringBuilder.AppendLine(@"Modified={1}");
                stringBuilder.AppendLine(@"IPv4.method=manual");
                stringBuilder.AppendLine(@"IPv4.local_address=" + ipAddress);
                stringBuilder.AppendLine(string.Format(@"IPv4.netmask_prefixlen={0}", GetPrefixFromNetmask("255.255.255.0")));
                stringBuilder.AppendLine(@"IPv6.method=off");
                stringBuilder.AppendLine(@"IPv6.privacy=disabled");
            }
            else
            {
                stringBuilder.AppendLine(@"[{0}]");
                stringBuilder.AppendLine(@"Name=Wired");
                stringBuilder.AppendLine(@"AutoConnect=true");
                stringBuilder.AppendLine(@"Modified={1}");
                stringBuilder.AppendLine(@"IPv4.method=dhcp");
                stringBuilder.AppendLine(@"IPv6.method=off");
                stringBuilder.AppendLine(@"IPv6.privacy=disabled");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns only the lines whose value is non-blank, in netmask, address, gateway,
        /// nameserver order, so all-blank input gives an empty array. The netmask argument is
        /// already a prefix length, not a dotted mask.
        /// </summary>
        private static string[] FillTemplateManualIpv4NetworkSettings(string netmask, string ipAddress, string gateway, string serversName)
        {
            Log.Debug("FillTemplateManualIpv4NetworkSettings");

            List<string> values = new List<string>(4);
            if (!string.IsNullOrWhiteSpace(netmask))
                values.Add("IPv4.netmask_prefixlen=" + netmask);
            if (!string.IsNullOrWhiteSpace(ipAddress))
                values.Add("IPv4.local_address=" + ipAddress);
            if (!string.IsNullOrWhiteSpace(gateway))
                values.Add("IPv4.gateway=" + gateway);
            if (!string.IsNullOrWhiteSpace(serversName))
                values.Add("Nameservers=" + serversName);

            return values.ToArray();
        }
    }
}
