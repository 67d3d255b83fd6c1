/*
 * Works with this machine's network interfaces and with IPv4 addresses. It caches a local IPv4
 * address and a physical address found by scanning interfaces that are up and not loopback. It
 * turns IPv4 addresses into 32-bit numbers for range comparisons, derives network and broadcast
 * addresses from a mask, tests subnet membership, pings addresses and orders address lists so that
 * readable IPv6 hosts come first. Most IPv4 helpers go through IsValidIPv4Address and return
 * false, 0 or null on null or non-IPv4 input instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Utilities.Internal.Shared
{
   internal static class IPAddressHelper
   {
      /// <summary>
      /// Filled only by PopulateProperties. While a field stays null, each read of its property
      /// scans the interfaces again.
      /// </summary>
      private static IPAddress localIPv4 = null;
      private static PhysicalAddress localPhysicalAdress = null;

      /// <summary>
      /// The first read runs a scan, and that scan also sets the physical address. If no interface
      /// has a preferred IPv4 address, the value stays null and every later read scans again.
      /// </summary>
      public static IPAddress LocalIP
      {
         get
         {
            if (localIPv4 == null)
            {
               PopulateProperties();
            }

            return localIPv4;
         }
      }

      public static PhysicalAddress LocalPhysicalAddress
      {
         get
         {
            if (localPhysicalAdress == null)
            {
               PopulateProperties();
            }

            return localPhysicalAdress;
         }
      }

      /// <summary>
      /// Walks every interface that is up and not loopback, with no early exit from the outer loop.
      /// The physical address is overwritten by each such interface, and localIPv4 by each
      /// interface that has a preferred IPv4 address. The last interface of each kind wins, so the
      /// two values need not come from the same interface.
      /// </summary>
      private static void PopulateProperties()
      {
         // http://stackoverflow.com/a/18666684
         foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
         {
            if (n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up)
            {
               IPInterfaceProperties ip = n.GetIPProperties();
               localPhysicalAdress = n.GetPhysicalAddress();

               foreach (UnicastIPAddressInformation a in ip.UnicastAddresses)
               {
                  bool preferred; // Mono always returns "Invalid" for the "AddressPreferredLifetime"
                                  // property it seems, so we need a special case for that.

                  try
                  {
                     // Where reading the duplicate-address state throws one of the two listed
                     // exceptions, the address counts as preferred rather than being skipped.
                     preferred = a.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred;
                  }
                  catch (Exception ex) when (ex is NotImplementedException || ex is PlatformNotSupportedException)
                  {
                     preferred = true;
                  }

                  if (preferred && !IPAddress.IsLoopback(a.Address))
                  {
                     // The first preferred non-loopback IPv4 address of each interface is
                     // taken. IPv6 addresses are skipped.
                     if (!IsIPv4Address(a.Address))
                        continue;

                     localIPv4 = a.Address;
                     // Ends only this interface's address loop. Later interfaces can still replace
                     // localIPv4.
                     break;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Gathers the string form of each IPv4 unicast address on the interface, in the order the
      /// interface reports them. An interface with none gives an empty list.
      /// </summary>
      public static List<string> GetIPv4Addresses(this NetworkInterface networkInterface)
      {
         var addresses = new List<string>();

         networkInterface.GetIPProperties().UnicastAddresses.ForEach(ua =>
         {
            if (ua.Address.IsIPv4Address())
               addresses.Add(ua.Address.ToString());
         });

         return addresses;
      }

      public static bool IsGreaterOrEqual(this IPAddress address1, IPAddress address2)
      {
         if (!IsValidIPv4Address(address1, nameof(address1)) ||
             !IsValidIPv4Address(address2, nameof(address2)))
            return false;

         return address1.IPAddressToValue() >= address2.IPAddressToValue();
      }

      /// <summary>
      /// Mirrors IsGreaterOrEqual with &lt;=. Because invalid input also gives false, a false
      /// result does not mean the first address is the higher one.
      /// </summary>
      public static bool IsLowerOrEqual(this IPAddress address1, IPAddress address2)
      {
         if (!IsValidIPv4Address(address1, nameof(address1)) ||
             !IsValidIPv4Address(address2, nameof(address2)))
            return false;

         return address1.IPAddressToValue() <= address2.IPAddressToValue();
      }

      /// <summary>
      /// Invalid input returns 0, which is also the value of 0.0.0.0.
      /// </summary>
      public static uint IPAddressToValue(this IPAddress address)
      {
         if (!IsValidIPv4Address(address, nameof(address)))
            return 0;

         return BitConverter.ToUInt32(address.GetAddressBytes().Reverse().ToArray(), 0);
      }

      public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
      {
         if (!IsValidIPv4Address(address, nameof(address)) ||
            !IsValidIPv4Address(subnetMask, nameof(subnetMask)))
            return null;

         byte[] addressBytes = address.GetAddressBytes();
         byte[] maskBytes = subnetMask.GetAddressBytes();

         if (addressBytes.Length != maskBytes.Length)
            return null;

         byte[] broadcastBytes = new byte[addressBytes.Length];
         for (int i = 0; i < broadcastBytes.Length; i++)
         {
            broadcastBytes[i] = (byte)(addressBytes[i] | (maskBytes[i] ^ 255));
         }
         return new IPAddress(broadcastBytes);
      }

      public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
      {
         if (!IsValidIPv4Address(address, nameof(address)) ||
            !IsValidIPv4Address(subnetMask, nameof(subnetMask)))
            return null;

         byte[] addressBytes = address.GetAddressBytes();
         byte[] maskBytes = subnetMask.GetAddressBytes();

         if (addressBytes.Length != maskBytes.Length)
            return null;

         byte[] broadcastBytes = new byte[addressBytes.Length];
         for (int i = 0; i < broadcastBytes.Length; i++)
         {
            broadcastBytes[i] = (byte)(addressBytes[i] & maskBytes[i]);
         }
         return new IPAddress(broadcastBytes);
      }

      /// <summary>
      /// Uses the mask that one of this machine's interfaces has for address2. Unless address2 is a
      /// local IPv4 address the result is false; otherwise the masked octets of both addresses must
      /// match.
      /// </summary>
      public static bool IsInSameSubnet(this IPAddress address1, IPAddress address2)
      {
         if (!IsValidIPv4Address(address1, nameof(address1)) ||
             !IsValidIPv4Address(address2, nameof(address2)))
            return false;

         byte[] address1Bytes = address1.GetAddressBytes();
         byte[] address2Bytes = address2.GetAddressBytes();

         // Each of the two GetSubnetMask calls enumerates all interfaces again.
         if (GetSubnetMask(address2) != null)
         {
            byte[] maskBytes = GetSubnetMask(address2).GetAddressBytes();

            if (address1Bytes.Length != address2Bytes.Length)
               return false;

            for (int i = 0; i < address1Bytes.Length; i++)
            {
               if ((address1Bytes[i] & maskBytes[i]) != (address2Bytes[i] & maskBytes[i]))
                  return false;
            }
         }
         else
         {
            return false;
         }

         return true;
      }

      public static bool IsInSameSubnet(this IPAddress address, IPAddress localAddress, IPAddress localSubnetMask)
      {
         if (!IsValidIPv4Address(address, nameof(address)) ||
             !IsValidIPv4Address(localAddress, nameof(localAddress)) ||
             !IsValidIPv4Address(localSubnetMask, nameof(localSubnetMask)))
            return false;

         byte[] address1Bytes = address.GetAddressBytes();
         byte[] address2Bytes = localAddress.GetAddressBytes();
         byte[] mask2Bytes = localSubnetMask.GetAddressBytes();

         if (address1Bytes.Length != address2Bytes.Length)
            return false;

         for (int i = 0; i < address1Bytes.Length; i++)
         {
            if ((address1Bytes[i] & mask2Bytes[i]) != (address2Bytes[i] & mask2Bytes[i]))
               return false;
         }

         return true;
      }

      /// <summary>
      /// True only for a non-null InterNetwork address. IPv6 addresses, including IPv4-mapped ones,
      /// give false.
      /// </summary>
      public static bool IsIPv4Address(this IPAddress address)
      {
         return address != null &&
             address.AddressFamily == AddressFamily.InterNetwork;
      }

      /// <summary>
      /// Returns the IPv4 mask of the first local interface address equal to the argument, or null
      /// when this machine has no such address.
      /// </summary>
      public static IPAddress GetSubnetMask(this IPAddress localInterface)
      {
         foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
         {
            foreach (var ip in nic.GetIPProperties().UnicastAddresses)
            {
               if (ip.Address.AddressFamily == AddressFamily.InterNetwork && localInterface.Equals(ip.Address))
               {
                  return ip.IPv4Mask;
               }
            }
         }

         return null;
      }

      public static bool IsDecentIPv4Address(string address)
      {
         if (string.IsNullOrEmpty(address))
            return false;

         var is_valid = true;

         var values = address.Split('.');

         if (values.Length != 4)
         {
            is_valid = false;
         }
         else
         {
            var bytes = new int[4];

            for (int i = 0; i < 4; i++)
            {
               if (!int.TryParse(values[i], out bytes[i]))
               {
                  is_valid = false;
                  break;
               }
               else if (bytes[i] < 0 || bytes[i] > 255)
               {
                  is_valid = false;
                  break;
               }
            }

            // Reached with is_valid still true only if all four parts parsed and were in range.
            if (is_valid)
               is_valid = (bytes[0] > 0);
         }

         return is_valid;
      }

      /// <summary>
      /// Counts the address as in use only when a ping gets a Success reply within 10000 ms, and
      /// the call blocks for up to that long. Strings that fail IsDecentIPv4Address are never
      /// pinged. Any exception, timeout or other reply status gives false.
      /// </summary>
      public static bool IsIPAddressInUse(string address)
      {
         var is_in_use = false;

         if (IsDecentIPv4Address(address))
         {
            try
            {
               using (var ping = new Ping())
               {
                  var reply = ping.Send(address, 10000);

                  if (reply.Status == IPStatus.Success)
                     is_in_use = true;
               }
            }
            catch (System.Exception)
            {
               // IP is most likely invalid or something other. Just swallow.
            }
         }

         return is_in_use;
      }

      /// <summary>
      /// Same ping test for an IPAddress, without the format check first. Any exception thrown by
      /// Send gives false.
      /// </summary>
      public static bool IsIPAddressInUse(IPAddress address)
      {
         var is_in_use = false;

         try
         {
            using (var ping = new Ping())
            {
               var reply = ping.Send(address, 10000);

               if (reply.Status == IPStatus.Success)
                  is_in_use = true;
            }
         }
         catch (System.Exception)
         {
            // IP is most likely invalid or something other. Just swallow.
         }

         return is_in_use;
      }

      /// <summary>
      /// Sort hosts names so as to prefer more readable non-link-local ipv6 addresses first.
      /// </summary>
      /// <param name="addresses">Collection of host names</param>
      /// <returns>Sorted collection</returns>
      public static IEnumerable<Uri> SortAddresses(IEnumerable<Uri> addresses)
      {
         // The first link-local host is the reference for spotting autoconfiguration addresses
         // whose interface words match it. With no link-local host, no address counts as
         // autoconfiguration.
         var linkLocalAddress = addresses.FirstOrDefault(addr => IPAddressStringHelper.IsIpv6LinkLocalAddress(addr?.Host));

         // The primary key is 1 for other non-IPv4 hosts, 2 for autoconfiguration addresses, 3 for
         // link-local addresses and 4 for IPv4, so IPv4 comes last. Only group 1 is then ordered
         // by host text. The other groups get a null key and keep their input order, because
         // OrderBy and ThenBy are stable. ToList runs the sort once, right away.
         return
             addresses.OrderBy(addr =>
                 addr.HostNameType != UriHostNameType.IPv4
                     ? IPAddressStringHelper.IsIpv6LinkLocalAddress(addr?.Host)
                         ? 3
                         : IPAddressStringHelper.IsIpv6AutoconfigurationAddress(addr?.Host, linkLocalAddress?.Host) ? 2 : 1
                     : 4
                 )
                 .ThenBy(addr => IPAddressStringHelper.IsIpv6AutoconfigurationAddress(addr?.Host, linkLocalAddress?.Host) ? null : IPAddressStringHelper.IsIpv6LinkLocalAddress(addr.Host)
                     ? null : addr.HostNameType != UriHostNameType.IPv4 ? addr.Host : null
                 ).ToList();
      }

      /// <summary>
      /// Turns each string into an https Uri so the Uri overload can classify it, with
      /// AddressAsHost putting IPv6 addresses in brackets. The brackets are stripped from the
      /// sorted hosts. A string that cannot form a Uri throws UriFormatException.
      /// </summary>
      public static IEnumerable<string> SortAddresses(IEnumerable<string> addresses)
      {
         var uris = new List<Uri>();

         foreach (var address in addresses)
         {
            uris.Add(new Uri("https://" + IPAddressStringHelper.AddressAsHost(address)));
         }

         return SortAddresses(uris).Select(a => a.Host.TrimStart('[').TrimEnd(']'));
      }

      /// <summary>
      /// The guard behind the helpers above: true only for a non-null address in the InterNetwork
      /// family.
      /// </summary>
      private static bool IsValidIPv4Address(IPAddress address, string addressName)
      {
         if (address is null)
            return false;

         if (address.AddressFamily != AddressFamily.InterNetwork)
            return false;

         return true;
      }
   }
}
