using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Utilities.Internal.Shared
{
   internal static class MulticastHelper
   {
      /// <summary>
      /// Create a group address for two or more peers connecting, address will be 239.ID.X.Y where ID is the device's local ID
      /// and X.Y are the last two octets of the local IPv4 address. When no local address is found, X and Y are random values.
      /// </summary>
      /// <param name="addressBytes">Array of bytes to use for return</param>
      /// <param name="addressAsString">Address as a string</param>
      /// <param name="deviceLocalID">Given ID, must not exceed 255</param>
      public static bool GenerateMultiCastAddressBytes(uint deviceLocalID, ref byte[] addressBytes, out string addressAsString)
      {
         if (addressBytes == null || addressBytes.Length < 4 || deviceLocalID > 255)
         {
            addressAsString = null;
            return false;
         }

         byte[] physAddressBytes = IPAddressHelper.LocalIP?.GetAddressBytes();

         if (physAddressBytes is null)
         {
            // The fallback octets fall in 1..253. Because of the millisecond seed, calls within
            // the same millisecond repeat the same values.
            physAddressBytes = new byte[4];
            var rand = new Random(DateTime.Now.Millisecond);
            for (var i = 2; i < 4; ++i)
               physAddressBytes[i] = (byte)rand.Next(1, 254);
         }

         addressBytes[0] = physAddressBytes[3];
         addressBytes[1] = physAddressBytes[2];
         addressBytes[2] = (byte)deviceLocalID;
         addressBytes[3] = 239;

         addressAsString = $"{addressBytes[3]}.{addressBytes[2]}.{addressBytes[1]}.{addressBytes[0]}";

         return true;
      }

      /// <summary>
      /// Overload
      /// </summary>
      public static bool GenerateMultiCastAddressBytes(uint deviceLocalID, ref byte[] addressBytes)
      {
         return GenerateMultiCastAddressBytes(deviceLocalID, ref addressBytes, out _);
      }

      /// <summary>
      /// Create an IPv6 group address for two or more peers connecting, address will be FF18::A:B:C:ID where A, B and C are taken
      /// from the local physical (MAC) address and ID is the device's local ID. When no physical address is found, random bytes are used.
      /// </summary>
      /// <param name="addressWords">Array of words (ushort) to use for return</param>
      /// <param name="addressAsString">Address as a string</param>
      /// <param name="deviceLocalID">Given ID, must not exceed 65535</param>
      public static bool GenerateMultiCastAddressWordsIPv6(uint deviceLocalID, ref ushort[] addressWords, out string addressAsString)
      {
         if (addressWords == null || addressWords.Length < 8 || deviceLocalID > 65535)
         {
            addressAsString = null;
            return false;
         }

         byte[] physAddressBytes = IPAddressHelper.LocalPhysicalAddress?.GetAddressBytes();
         if (physAddressBytes is null)
         {
            physAddressBytes = new byte[6];
            // Seeded by the millisecond, so fallback bytes repeat for calls made within the same
            // millisecond.
            var rand = new Random(DateTime.Now.Millisecond);
            rand.NextBytes(physAddressBytes);
         }
         
         addressWords[7] = 0xFF18;
         addressWords[6] = 0;
         addressWords[5] = 0;
         addressWords[4] = 0;
         addressWords[3] = (ushort)((physAddressBytes[0] << 8) | physAddressBytes[1]);
         addressWords[2] = (ushort)((physAddressBytes[2] << 8) | physAddressBytes[3]);
         addressWords[1] = (ushort)((physAddressBytes[4] << 8) | physAddressBytes[5]);
         addressWords[0] = (ushort)(deviceLocalID & 0xFFFF);

         addressAsString = $"{addressWords[7]:X}::{addressWords[3]:X}:{addressWords[2]:X}:{addressWords[1]:X}:{addressWords[0]:X}";

         return true;
      }

      /// <summary>
      /// Overload
      /// </summary>
      public static bool GenerateMultiCastAddressWordsIPv6(uint deviceLocalID, ref ushort[] addressWords)
      {
         return GenerateMultiCastAddressWordsIPv6(deviceLocalID, ref addressWords, out _);
      }
   }
}
