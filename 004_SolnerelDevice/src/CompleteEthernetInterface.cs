/*
 * Builds a snapshot of a device's Ethernet setup from ConnMan service configurations and the
 * operating system's interface list: the selected interface, plus up to two physical ports, each
 * with its own status record. PopulateEthernetInterfaces is the only method that fills these
 * values, since every setter is private. Equality, hashing, ToString and DeepClone all work over
 * the same stored interfaces and information records. When the selected interface is the bond, the
 * two physical ports are matched by name order rather than by ConnMan's interface index.
 */
using AppAndDevice;
using DBus;
using Solnerel.Types;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Utilities.Device;
using Utilities.Internal.Shared;

namespace Solnerel.Device
{
	public class CompleteEthernetInterface : IEquatable<CompleteEthernetInterface>, IDeepCloneable
	{
		private static readonly LoggerExt Log = new(NLog.LogManager.GetCurrentClassLogger());

		public CompleteEthernetInterface() { }

		/// <summary>
		/// Both derived properties follow CurrentEthernetInterface, so they stay null or false
		/// until PopulateEthernetInterfaces finds a config whose interface name matches the
		/// selected one.
		/// </summary>
		public bool IsNetworkPresent => CurrentEthernetInterface != null;

		public string InterfaceIDInUse => CurrentEthernetInterface?.InterfaceID;

		public EthernetInterface CurrentEthernetInterface { get; private set; }

		public EthernetInterface EthernetInterface1 { get; private set; }

		public EthernetInterface EthernetInterface2 { get; private set; }

		public EthernetInterfaceInformation EthernetInterface1Information { get; private set; }

		public EthernetInterfaceInformation EthernetInterface2Information { get; private set; }

		/// <summary>
		/// Reference equality comes first, so two null operands compare equal. A single null
		/// operand gives false before Equals is reached.
		/// </summary>
		public static bool operator ==(CompleteEthernetInterface left, CompleteEthernetInterface right)
		{
			if (ReferenceEquals(left, right))
			{
				return true;
			}

			if (left is null || right is null)
			{
				return false;
			}

			return left.Equals(right);
		}

		public static bool operator !=(CompleteEthernetInterface left, CompleteEthernetInterface right) => !(left == right);

		/// <summary>
		/// An argument of another type casts to null and so returns false.
		/// </summary>
		public override bool Equals(object obj) => Equals(obj as CompleteEthernetInterface);

		public bool Equals(CompleteEthernetInterface other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// The exact runtime types must match, so a derived instance never equals a base
			// instance holding the same values.
			if (GetType() != other.GetType())
			{
				return false;
			}

			return
				IsNetworkPresent == other.IsNetworkPresent &&
				InterfaceIDInUse == other.InterfaceIDInUse &&
				CurrentEthernetInterface == other.CurrentEthernetInterface &&
				EthernetInterface1 == other.EthernetInterface1 &&
				EthernetInterface2 == other.EthernetInterface2 &&
				EthernetInterface1Information == other.EthernetInterface1Information &&
				EthernetInterface2Information == other.EthernetInterface2Information
			;
		}

		public override int GetHashCode()
		{
			// Each step shifts the running value left by two, ORs in its top bits and adds the
			// next hash. Field order therefore changes the result. For example, a running value of
			// 1 becomes 4 before the next hash is added. Null members count as 0.
			var hash = (CurrentEthernetInterface?.GetHashCode() ?? 0);
			hash = ((hash << 2) | (hash >> 30)) + (EthernetInterface1?.GetHashCode() ?? 0);
			hash = ((hash << 2) | (hash >> 30)) + (EthernetInterface2?.GetHashCode() ?? 0);
			hash = ((hash << 2) | (hash >> 30)) + (EthernetInterface1Information?.GetHashCode() ?? 0);
			hash = ((hash << 2) | (hash >> 30)) + (EthernetInterface2Information?.GetHashCode() ?? 0);
			hash = ((hash << 2) | (hash >> 30)) + IsNetworkPresent.GetHashCode();
			hash = ((hash << 2) | (hash >> 30)) + (InterfaceIDInUse?.GetHashCode() ?? 0);
			return hash;
		}

		public override string ToString()
		{
			var buf = new StringBuilder();

			buf.AppendLine($"----------{nameof(IsNetworkPresent)}:{IsNetworkPresent}----------");

			buf.AppendLine($"CurrentEthernetInterface: {CurrentEthernetInterface?.ToString() ?? "none"}");
			buf.AppendLine("----------------------------------------");

			buf.AppendLine($"EthernetInterface1: {EthernetInterface1?.ToString() ?? "none"}");
			buf.AppendLine($"EthernetInterface2: {EthernetInterface2?.ToString() ?? "none"}");
			buf.AppendLine("----------------------------------------");

			buf.AppendLine($"EthernetInterface1Information: {EthernetInterface1Information?.ToString() ?? "none"}");
			buf.AppendLine($"EthernetInterface2Information: {EthernetInterface2Information?.ToString() ?? "none"}");
			buf.AppendLine("----------------------------------------");

			// The multiline pattern removes every line that is empty or holds only whitespace from
			// the assembled text.
			return Regex.Replace(buf.ToString(), @"^\s*$\n", string.Empty, RegexOptions.Multiline);
		}

		/// <summary>
		/// Passes a fresh instance to the protected overload, which fills it and returns it.
		/// </summary>
		public virtual object DeepClone() => DeepClone(new CompleteEthernetInterface());

		public void PopulateEthernetInterfaces(string selectedInterfaceName, List<ConnManService> deviceConfigNetworkInterfaces)
		{
			// Only Ethernet-type OS interfaces count, minus the bonding interface itself. They are
			// sorted by name, so the first and second ports are the alphabetically first two
			// names.
			var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
				.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet && x.Name != ConnManService.BondingInterfaceName)
				.OrderBy(x => x.Name)
				.ToList();

			var firstPort = networkInterfaces.ElementAtOrDefault(0);
			var secondPort = networkInterfaces.ElementAtOrDefault(1);

			// The properties are not cleared before this loop, so values from an earlier call
			// remain unless a config overwrites them.
			foreach (var deviceConfigNetworkInterface in deviceConfigNetworkInterfaces)
			{
				var interfaceIP = deviceConfigNetworkInterface.Ethernet;
				var interfaceName = interfaceIP.Interface;
				var (speed, duplex, carrier) = NetworkInterfaceHelper.GetInterfaceSettings(interfaceName);
				var interfaceIPv4 = deviceConfigNetworkInterface.IPv4;
				var interfaceIPv6 = deviceConfigNetworkInterface.IPv6;
				// Null nameservers become an empty string. The joined list is later split into
				// IPv4 and IPv6 DNS entries by the filter helpers.
				var nameServers = string.Join(' ', deviceConfigNetworkInterface.Nameservers ?? new string[] { });

				var ipConfig = IpConfiguration.Invalid;

				if (interfaceIPv6 is IPv6CurrentPropertiesAdapter currentIPv6)
				{
					currentIPv6.InterfaceName = selectedInterfaceName;
				}

				string ipv6addr = null;

				// IPv4 wins whenever its method is set and not "off". IPv6 is only considered
				// otherwise, and with neither the configuration stays Invalid.
				if (!string.IsNullOrEmpty(interfaceIPv4?.Method) && (interfaceIPv4.Method != "off"))
				{
					ipConfig = IpConfiguration.Ipv4;
				}
				else if ((!string.IsNullOrEmpty(interfaceIPv6?.Method)) && (interfaceIPv6.Method != "off"))
				{
					ipConfig = IpConfiguration.Ipv6;

					//when in dynamic mode we want to validate ip6 addresses against the interfaces so we get a the proper local scope
					var currentNetworkInterface = networkInterfaces.Find((match) => match.Name == interfaceName);
					var ipv6Addresses = currentNetworkInterface?.GetIPProperties()
						.UnicastAddresses
						.Where(a => a.Address.AddressFamily == AddressFamily.InterNetworkV6);

					if (ipv6Addresses?.Count() > 0)
					{
						ipv6addr = IPAddressHelper.SortAddresses(
							ipv6Addresses.Select(
								(addr) =>
								{
									// Strips a scope suffix, so "fe80::1%2" becomes "fe80::1". An
									// address without "%" is kept whole.
									var strAddr = addr?.Address.ToString();
									var idx = strAddr.IndexOf("%");
									return strAddr.Substring(0, idx == -1 ? strAddr.Length : idx);
								})//if IP has %scope-number suffix cut it (this is useful for DHCP addresses)
						).First();
					}
				}

				// Ipv6Address is only non-empty when the IPv6 branch ran, so an IPv4-configured
				// interface always carries an empty IPv6 address. Any method other than "manual"
				// maps to automatic mode, and the prefix length defaults to 64.
				var ethIface = new EthernetInterface(interfaceName)
				{
					IpConfiguration = ipConfig,
					Ipv4Address = interfaceIPv4?.Address ?? string.Empty,
					IPv4Mode = interfaceIPv4?.Method == "manual" ? IPv4Mode.Manual : IPv4Mode.Automatic,
					Ipv4Gateway = interfaceIPv4?.Gateway ?? string.Empty,
					Ipv4NetMask = interfaceIPv4?.Netmask ?? string.Empty,
					DnsServers = IPAddressStringHelper.FilterIpv4DnsServers(nameServers),
					Ipv6Address = ipv6addr ?? string.Empty,
					IPv6Mode = interfaceIPv6?.Method == "manual" ? IPv6Mode.Manual : IPv6Mode.AutomaticNonTemporaryAddress,
					Ipv6PrefixLength = interfaceIPv6?.PrefixLength ?? 64,
					Ipv6Gateway = interfaceIPv6?.Gateway ?? string.Empty,
					Ipv6DnsServers = IPAddressStringHelper.FilterIpv6DnsServers(nameServers),
					LinkSpeed = speed,
					DuplexMode = duplex,
					MTU = interfaceIP.MTU,
				};


				// Only an exact name match sets the current interface. If no config matches, it
				// keeps its previous value.
				if (interfaceName == selectedInterfaceName)
				{
					CurrentEthernetInterface = ethIface;
				}

				if (selectedInterfaceName != ConnManService.BondingInterfaceName)
				{
					var info = new EthernetInterfaceInformation(interfaceIP.Address, deviceConfigNetworkInterface.Type, carrier == "yes" ? OperationalStatus.On : OperationalStatus.Off, interfaceIPv4?.Address, ipv6addr, false,
						EthernetPort.Default)
					{ InterfaceID = interfaceName };

					// The controller's index decides the slot; indexes other than 0 or 1 leave
					// both slots untouched.
					var networkInterface = ConnManController.Instance.GetNetworkInterfaceIndex(interfaceName);
					switch (networkInterface)
					{
						case 0:
							//ok, this is the 1st interface
							EthernetInterface1 = ethIface;
							EthernetInterface1Information = info;
							// With only one OS Ethernet interface, index 0 is labelled as the
							// second port.
							EthernetInterface1Information.EthernetPort = networkInterfaces.Count > 1 ? EthernetPort.First : EthernetPort.Second;
							break;
						case 1:
							//its safe to assume this is the 2nd one...
							EthernetInterface2 = ethIface;
							EthernetInterface2Information = info;
							EthernetInterface2Information.EthernetPort = EthernetPort.Second;
							break;
						default:
							break;
					}
				}
				else
				{
					//if we are using bonding, the real interface names are not listed in part of the IP config
					//therefore setting the network info setup for the 2 physical ethernet ports we got and simply assigning it to the right ethernet interface
					if (firstPort.Name == interfaceName)
					{
						EthernetInterface1 = new EthernetInterface(firstPort.Name)
						{
							IPv4Mode = IPv4Mode.Unconfigured,
							IPv6Mode = IPv6Mode.AutomaticLinkLocalAddress,
							LinkSpeed = carrier == "yes" ? speed : string.Empty,
							DuplexMode = carrier == "yes" ? duplex : string.Empty,
						};
						// The addresses come from CurrentEthernetInterface as set so far in the
						// loop. They are only filled if the bond's config appeared earlier in the
						// list than this port's config.
						EthernetInterface1Information = new EthernetInterfaceInformation(interfaceIP.Address, deviceConfigNetworkInterface.Type, carrier == "yes" ? OperationalStatus.On : OperationalStatus.Off, CurrentEthernetInterface?.Ipv4Address,
							CurrentEthernetInterface?.Ipv6Address, false, EthernetPort.First)
						{ InterfaceID = firstPort.Name };
					}
					if (secondPort?.Name == interfaceName)
					{
						EthernetInterface2 = new EthernetInterface(secondPort.Name)
						{
							IPv4Mode = IPv4Mode.Unconfigured,
							LinkSpeed = carrier == "yes" ? speed : string.Empty,
							DuplexMode = carrier == "yes" ? duplex : string.Empty,
						};
						EthernetInterface2Information = new EthernetInterfaceInformation(interfaceIP.Address, deviceConfigNetworkInterface.Type, carrier == "yes" ? OperationalStatus.On : OperationalStatus.Off, CurrentEthernetInterface?.Ipv4Address,
							CurrentEthernetInterface?.Ipv6Address, false, EthernetPort.Second)
						{ InterfaceID = secondPort.Name };
					}
				}
			}

			// Marks a port as in use when its ID equals the current interface's ID or the bond's
			// slave interface name. Nothing is marked when no current interface was found.
			if (CurrentEthernetInterface != null)
			{
				if (EthernetInterface1Information != null && (EthernetInterface1Information.InterfaceID == CurrentEthernetInterface.InterfaceID ||
					EthernetInterface1Information.InterfaceID == ConnManController.Instance.GetNetworkInterface(ConnManService.BondingInterfaceName)?.SlaveNetworkInterfaceName))
				{
					EthernetInterface1Information.InUse = true;
				}
				if (EthernetInterface2Information != null)
				{
					if (EthernetInterface2Information.InterfaceID == CurrentEthernetInterface.InterfaceID ||
						EthernetInterface2Information.InterfaceID == ConnManController.Instance.GetNetworkInterface(ConnManService.BondingInterfaceName)?.SlaveNetworkInterfaceName)
					{
						EthernetInterface2Information.InUse = true;
					}
				}
			}
		}

		/// <summary>
		/// Writes deep copies of the five stored members into the given object. IsNetworkPresent
		/// and InterfaceIDInUse follow automatically from the copied current interface. An object
		/// of another type is returned unchanged.
		/// </summary>
		protected virtual object DeepClone(object obj)
		{
			if (obj is null)
			{
				return obj;
			}

			if (obj is CompleteEthernetInterface castObject)
			{
				castObject.CurrentEthernetInterface = CurrentEthernetInterface?.DeepClone() as EthernetInterface;
				castObject.EthernetInterface1 = EthernetInterface1?.DeepClone() as EthernetInterface;
				castObject.EthernetInterface2 = EthernetInterface2?.DeepClone() as EthernetInterface;
				castObject.EthernetInterface1Information = EthernetInterface1Information?.DeepClone() as EthernetInterfaceInformation;
				castObject.EthernetInterface2Information = EthernetInterface2Information?.DeepClone() as EthernetInterfaceInformation;
			}

			return obj;
		}
	}
}
