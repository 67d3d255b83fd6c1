/*
 * Picks the address to use for an interface: the IPv4 address if it is not blank, else the IPv6
 * address, else an empty string, which is also the result for a null interface.
 */
using System;

namespace Utilities.Internal.Shared
{
    internal static class EthernetInterfaceExtension
    {
        public static string GetIPAddressToUse(this Solnerel.Types.EthernetInterface ethernetInterface)
        {
            return string.IsNullOrWhiteSpace(ethernetInterface?.Ipv4Address)
                ? string.IsNullOrWhiteSpace(ethernetInterface?.Ipv6Address)
                    ? String.Empty
                    : ethernetInterface.Ipv6Address
                : ethernetInterface.Ipv4Address;
        }
    }
}
