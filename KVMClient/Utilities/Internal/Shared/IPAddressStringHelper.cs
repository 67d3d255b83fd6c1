using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Utilities.Internal.Shared
{
   internal static class IPAddressStringHelper
   {
      private static Regex ipRegex = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");

      public static string ExtractIpAddress(this string str)
      {
         if (!string.IsNullOrWhiteSpace(str))
         {
            var match = ipRegex.Match(str);

            if (match.Success)
               return match.Value;
         }

         return null;
      }

      /// <summary>
      /// Construct host name from address, wrapping ipv6 addresses in square brackets.
      /// </summary>
      /// <param name="ipAddress">Non-zoned ipv4 or ipv6 address</param>
      /// <returns>Appropriately formated host name: bare addres for ipv4 and [bracketed] address for ipv6 address</returns>
      public static string AddressAsHost(string ipAddress)
      {
         // Input that is already bracketed is re-wrapped once, never doubled.
         return !IsIpv6UnicastAddress(ipAddress) && !IsIpv6MulticastAddress(ipAddress) 
            ? ipAddress 
            : $"[{ipAddress.TrimStart('[').TrimEnd(']')}]";
      }

      public static bool TryGetIpv4AddressBytes(string address, byte[] bytes)
      {
         if (bytes == null)
            throw new ArgumentNullException("bytes");

         if (bytes.Length != 4)
            throw new ArgumentException("Byte array must be exactly 4 bytes long", "bytes");

         if (string.IsNullOrWhiteSpace(address))
            return false;

         var value_strings = address.Split('.');

         if (value_strings.Length != 4)
            return false;

         for (var i = 0; i < 4; i++)
         {
            if (!byte.TryParse(value_strings[i], out bytes[3 - i]))
               return false;
         }

         return true;
      }

      /// <summary>
      /// Also reversed, so words[7] is the first group. For fe80::1 there are 2 colons, '::'
      /// becomes 7 colons, and the 8 groups read fe80,0,0,0,0,0,0,1.
      /// </summary>
      public static bool TryGetIpv6AddressWords(string address, ushort[] words)
      {
         if (words == null)
            throw new ArgumentNullException("words");

         if (words.Length != 8)
            throw new ArgumentException("Words array must be exactly 8 unsigned short long", "words");

         if (string.IsNullOrWhiteSpace(address))
            return false;

         address = address.TrimStart('[').TrimEnd(']');
         var colon_count = address.Where(x => x == ':').Count();
         var dcolon_count = 0;

         for (int i = 0; i < address.Length - 1; i++)
         {
            if (address[i] == ':' && address[i + 1] == ':')
               dcolon_count += 1;
         }
         
         // There must be no more than 7 single colons and only a single double-colon
         if (dcolon_count > 1 || colon_count > 7)
            return false;

         if(colon_count < 7)
         {
            int zero_word_count = 7 - colon_count;
            var dcolon = "::";
            var zero_words = new string(':', zero_word_count + 2);

            address = address.Replace(dcolon, zero_words);
         }

         var value_strings = address.Split(':');

         if (value_strings.Length != 8)
            return false;

         for (var i = 0; i < 8; i++)
         {
            if (string.IsNullOrEmpty(value_strings[i]))
               value_strings[i] = "0";

            if (!ushort.TryParse(value_strings[i], NumberStyles.AllowHexSpecifier, null, out words[7 - i]))
               return false;
         }
         return true;
      }

      public static bool IsUnicastIPAddress(string address)
      {
         return IsIpv4UnicastAddress(address) || IsIpv6UnicastAddress(address);
      }

      /// <summary>
      /// All the octet checks below read bytes[3], which holds the first octet because of the
      /// reversed layout.
      /// </summary>
      public static bool IsIpv4UnicastAddress(string address)
      {
         var bytes = new byte[4];

         if (TryGetIpv4AddressBytes(address, bytes))
         {
            // The first octet must not be 0
            if (bytes[3] == 0)
               return false;

            // The limited broadcast address is not a unicast address.
            if (bytes[0] == byte.MaxValue && bytes[1] == byte.MaxValue && bytes[2] == byte.MaxValue && bytes[3] == byte.MaxValue)
               return false;

            // The multicast range (224.0.0.0/4) is not a unicast range.
            if ((bytes[3] & 0xF0) == 0xE0)
               return false;

            // This range (240.0.0.0/4) is reserved for future use.
            if ((bytes[3] & 240) == 240)
               return false;

            // If we've gotten this far, it must be a proper unicast address and
            // we pass the test.
            return true;
         }

         return false;
      }

      /// <summary>
      /// Rejects the all-zero address and the ff00::/8 range. words[7] is the first group.
      /// </summary>
      public static bool IsIpv6UnicastAddress(string address)
      {
         var words = new ushort[8];

         if (TryGetIpv6AddressWords(address, words))
         {
            if (words[0] == 0 || address[0] == 1)
            {
               // Per RFC 2553, the ip address ::0 is "unspecified"
               // and cannot be used as a host address.
               if (words[1] == 0 && words[2] == 0 &&
                   words[3] == 0 && words[4] == 0 &&
                   words[5] == 0 && words[6] == 0 &&
                   words[7] == 0)
                  return false;
            }

            // The first word must not be in the range FF00-FFFF
            if ((words[7] & 0xFF00) == 0xFF00)
               return false;

            return true;
         }

         return false;
      }

      /// <summary>
      /// Shortcut class to get the correct validation function based on address type
      /// </summary>
      /// <param name="address">Address as a string</param>
      /// <param name="isIPv6"><c>true</c> if the address is an ipv6 address</param>
      public static bool IsMulticastIPAddress(string address, bool isIPv6)
      {
         // The isIPv6 flag picks the parser, so an IPv6 string with isIPv6 false is simply not
         // multicast.
         var bytes = new byte[4];
         var words = new ushort[8];

         if (!isIPv6 && TryGetIpv4AddressBytes(address, bytes))
            return IsIpv4MulticastAddress(bytes);
         else if (isIPv6 && TryGetIpv6AddressWords(address, words))
            return IsIpv6MulticastAddress(words);
         else
            return false;
      }

      public static bool IsIpv4MulticastAddress(byte[] address)
      {
         if (address == null)
            throw new ArgumentNullException("address");

         if (address.Length != 4)
            throw new ArgumentException("Byte array must be exactly 4 bytes long", "address");

         // All multicast addresses must be in the range 224.0.0.0 - 239.255.255.255 (E0-EF)
         return address[3] >= 224 && address[3] <= 239;
      }

      public static bool IsIpv6MulticastAddress(ushort[] address)
      {
         if (address == null)
            throw new ArgumentNullException("address");

         if (address.Length != 8)
            throw new ArgumentException("Short array must be exactly 8 short long", "address");

         // All multicast addresses must start with the byte FF
         return (address[7] >> 8) == 0xFF;
      }

      public static bool IsIpv4MulticastAddress(string address)
      {
         var bytes = new byte[4];

         return TryGetIpv4AddressBytes(address, bytes) && IsIpv4MulticastAddress(bytes);
      }

      public static bool IsIpv6MulticastAddress(string address)
      {
         var words = new ushort[8];

         return TryGetIpv6AddressWords(address, words) && IsIpv6MulticastAddress(words);
      }

      /// <summary>
      /// Recognises fe80::/10 by its first three hex digits, in lowercase only. Once brackets are
      /// removed the string needs at least three characters.
      /// </summary>
      public static bool IsIpv6LinkLocalAddress(string address)
      {
         var start = address.TrimStart('[').TrimEnd(']').Substring(0, 3);
         return (start == "fe8" || start == "fe9" || start == "fea" || start == "feb");
      }

      /// <summary>
      /// True when both addresses parse and their four lowest stored words, which form the last 64
      /// bits, match. Identical strings and an empty reference give false.
      /// </summary>
      public static bool IsIpv6AutoconfigurationAddress(string address, string lladdress)
      {
         if (string.IsNullOrEmpty(lladdress) || address == lladdress)
            return false;

         var words = new ushort[8];
         var llwords = new ushort[8];

         if (TryGetIpv6AddressWords(address, words) && TryGetIpv6AddressWords(lladdress, llwords))
         {
            // See if interface part of link-local address equals that of the other address 
            for (var i = 0; i < 4; i++)
            {
               if (words[i] != llwords[i])
                  return false;
            }
            return true;
         }

         return false;
      }

      /// <summary>
      /// Takes a space-separated list and keeps only IPv4 unicast entries, in their original order.
      /// A null input throws.
      /// </summary>
      public static string FilterIpv4DnsServers(string nameServers)
      {
         var servers = nameServers.Split(' ');
         return string.Join(" ", servers.Where(s => IsIpv4UnicastAddress(s)));
      }

      /// <summary>
      /// Same rule as the IPv4 filter, keeping IPv6 unicast entries.
      /// </summary>
      public static string FilterIpv6DnsServers(string nameServers)
      {
         var servers = nameServers.Split(' ');
         return string.Join(" ", servers.Where(s => IsIpv6UnicastAddress(s)));
      }
   }
}
