/*
 * Resolves a MAC address from an IP through the ARP-table reader, with both overloads ending
 * there, and formats a PhysicalAddress as uppercase hex pairs without separators.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace KVMClient
{
	public static class UnitPhysicalAddress
	{
		public static Task<String> GetMACAddressAsync(String ip, CancellationToken token)
		{
			return UnitPhysicalAddressLinux.GetMACAddressAsync(ip, token);
		}

		public static Task<String> GetMACAddressAsync(IPAddress ip, CancellationToken token)
		{
			return GetMACAddressAsync(ip.ToString(), token);
		}

		public static String MACAddressToFormattedString(PhysicalAddress mac)
		{
			String result = string.Empty;
			foreach (Byte mac_octet in mac.GetAddressBytes())
			{
				result += mac_octet.ToString("X2");
			}

			// An address with no bytes leaves the string empty, which falls back to the same
			// twelve-zero value the lookup returns when nothing is found.
			if (string.IsNullOrWhiteSpace(result))
				return "000000000000";

			return result;
		}
	}
}
