/*
 * Builds IPv4 and IPv6 multicast group addresses for a device from the host's own network identity
 * and a device-local ID. The IPv4 variant fills a caller-supplied 4-byte array in reverse order as
 * 239.<device id>.<third IP octet>.<fourth IP octet>. The IPv6 variant fills 8 words in reverse
 * order as FF18::<physical address words>:<device id>. When IPAddressHelper yields no local IP or
 * physical address, random bytes are used instead. The methods only write into the given arrays
 * and never replace them. They return false with a null string, leaving the array untouched, when
 * it is too short or the ID does not fit.
 */
using System;
using ServiceStack;

namespace Utilities.Internal.Shared
{
    internal static class MulticastHelper
    {
        public static bool GenerateMultiCastAddressBytes(uint deviceLocalID, ref byte[] addressBytes, out string addressAsString)
        {
            // The device ID must fit in one byte because it becomes the second octet; only the
            // first four array elements are written.
            if (addressBytes == null || addressBytes.Length < 4 || deviceLocalID > byte.MaxValue)
            {
                addressAsString = null;
                return false;
            }

            byte[] ipAddrBytes = IPAddressHelper.LocalIP?.GetAddressBytes();
            if (ipAddrBytes == null)
            {
                ipAddrBytes = new byte[4];
                // The seed is the current millisecond (0–999); only bytes 2 and 3 are filled, and
                // bytes 0 and 1 stay zero and are never read.
                Random r = new Random(DateTime.Now.Millisecond);
                for (int i = 2; i < 4; ++i)
                    ipAddrBytes[i] = (byte)r.Next(1, 254); // [1, 253] avoids the 255 value as well as the special 0 value
            }

            addressBytes[0] = ipAddrBytes[3];
            addressBytes[1] = ipAddrBytes[2];
            addressBytes[2] = (byte) deviceLocalID;
            addressBytes[3] = 239;

            addressAsString = $"{addressBytes[3]}.{addressBytes[2]}.{addressBytes[1]}.{addressBytes[0]}";
            return true;
        }

        public static bool GenerateMultiCastAddressBytes(uint deviceLocalID, ref byte[] addressBytes)
        {
            return GenerateMultiCastAddressBytes(deviceLocalID, ref addressBytes, out _);
        }

        //format: ff18::<physical address as three words>:<device local id>
        public static bool GenerateMultiCastAddressWordsIPv6(uint deviceLocalID, ref ushort[] addressWords, out string addressAsString)
        {
            // The ID must fit in one 16-bit word, and all eight words are written.
            if (addressWords == null || addressWords.Length < 8 || deviceLocalID > ushort.MaxValue)
            {
                addressAsString = null;
                return false;
            }

            byte[] physicalAddrBytes = IPAddressHelper.LocalPhysicalAddress?.GetAddressBytes();
            if (physicalAddrBytes == null)
            {
                physicalAddrBytes = new byte[6];
                Random rand = new Random(DateTime.Now.Millisecond);
                rand.NextBytes(physicalAddrBytes);
            }

            addressWords[7] = 0xFF18; //ff18: transient multicast address, organization-local scope
            addressWords[6] = 0x0000;
            addressWords[5] = 0x0000;
            addressWords[4] = 0x0000;
            // Each word packs two physical-address bytes big-endian, so at least six bytes are
            // needed: 00-1A-2B-3C-4D-5E with ID 7 gives words 3..0 = 0x001A, 0x2B3C, 0x4D5E,
            // 0x0007 and the string "FF18::1A:2B3C:4D5E:7", since :X drops leading zeros.
            addressWords[3] = (ushort)(physicalAddrBytes[0] << 8 | physicalAddrBytes[1]);
            addressWords[2] = (ushort)(physicalAddrBytes[2] << 8 | physicalAddrBytes[3]);
            addressWords[1] = (ushort)(physicalAddrBytes[4] << 8 | physicalAddrBytes[5]);
            addressWords[0] = (ushort)(deviceLocalID & 0xFFFF);

            addressAsString = $"{addressWords[7]:X}::{addressWords[3]:X}:{addressWords[2]:X}:{addressWords[1]:X}:{addressWords[0]:X}";
            return true;
        }

        public static bool GenerateMultiCastAddressWordsIPv6(uint deviceLocalID, ref ushort[] addressWords)
        {
            return GenerateMultiCastAddressWordsIPv6(deviceLocalID, ref addressWords, out _);
        }
    }
}
