/*
 * Looks up the MAC address for an IPv4 or IPv6 address by reading the kernel ARP table line by
 * line, returning twelve zeros when no usable entry matches or cancellation is requested.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace KVMClient
{
	internal static class UnitPhysicalAddressLinux
	{
		private static readonly String ArpPath = "/proc/net/arp";

		public static Task<String> GetMACAddressAsync(String ip, CancellationToken token)
		{
			return GetMACAddressAsync(IPAddress.Parse(ip), token);
		}

		public static async Task<String> GetMACAddressAsync(IPAddress ip, CancellationToken token)
		{
			if (!token.IsCancellationRequested)
			{
				using (StreamReader file = new StreamReader(ArpPath))
				{
					// The first line is the column header, so it is read and discarded before any
					// entry is matched.
					await file.ReadLineAsync().ConfigureAwait(false);
					String addressIP = ip.ToString();
					String line;
					while ((line = await file.ReadLineAsync().ConfigureAwait(false)) != null && !token.IsCancellationRequested)
					{
						// Columns are space-separated with variable padding, so empty entries are
						// dropped; the address is column 0 and the hardware address column 3.
						String[] stringParts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

						if (stringParts[0] == addressIP)
						{
							if (stringParts.Length >= 4)
							{
								// An all-zero hardware address means an incomplete entry, so
								// scanning continues; a match such as aa:bb:cc:dd:ee:ff comes back
								// as AABBCCDDEEFF.
								if (stringParts[3] != "00:00:00:00:00:00")
									return stringParts[3].ToUpperInvariant().Replace(":", string.Empty);
							}
						}
					}
				}
			}

			return "000000000000";
		}
	}
}
