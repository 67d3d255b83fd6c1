/*
 * Picks one address string from an interface record, preferring IPv4 over IPv6.
 * EthernetInterfaceInformation and EthernetInterface get the same logic.
 */
using Solnerel.Types;

namespace Utilities.Internal.Shared
{
   internal static class EthernetInterfaceInformationExtension
   {
      public static string GetIPAddressToUse(this EthernetInterfaceInformation ethernetInterface)
      {
         // A null interface, or an IPv4 address that is blank or only whitespace, falls through to
         // the IPv6 check. If that is blank too, the empty string is returned, so the result is
         // never null.
         if (string.IsNullOrWhiteSpace(ethernetInterface?.Ipv4Address))
         {
            if (string.IsNullOrWhiteSpace(ethernetInterface?.Ipv6Address))
               return string.Empty;

            return ethernetInterface.Ipv6Address;
         }

         return ethernetInterface.Ipv4Address;
      }
   }

   internal static class EthernetInterfaceExtension
   {
      public static string GetIPAddressToUse(this EthernetInterface ethernetInterface)
      {
         if (string.IsNullOrWhiteSpace(ethernetInterface?.Ipv4Address))
         {
            if (string.IsNullOrWhiteSpace(ethernetInterface?.Ipv6Address))
               return string.Empty;

            return ethernetInterface.Ipv6Address;
         }

         return ethernetInterface.Ipv4Address;
      }
   }
}
