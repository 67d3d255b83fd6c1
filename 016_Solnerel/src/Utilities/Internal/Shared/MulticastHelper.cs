/*
 * Builds multicast group addresses for a device. The IPv4 address is in the 239 block, made from
 * the last two bytes of the local IP and a device ID. The IPv6 address starts with ff08 and is
 * made from the six-byte hardware address and the ID. Each builder fills a caller-supplied array
 * and returns false without touching it if the array is null or too short, or if the ID is out of
 * range. If the local address is unavailable, random bytes stand in for it, so results can differ
 * between calls.
 */
using System;

namespace Utilities.Internal.Shared {
    internal static class MulticastHelper {
        // range of 239.0.0.0-239.254.254.254
        public static bool GenerateMultiCastAddressBytes (uint deviceLocalID, ref byte[] addressBytes,
            out string addressAsString) {
            // The ID must fit in one octet, so anything above 255 is rejected.
            if (addressBytes == null || addressBytes.Length < 4 || deviceLocalID > byte.MaxValue) {
                addressAsString = null;
                return false;
            }

            byte[] localBytes = IPAddressHelper.LocalIP?.GetAddressBytes ();
            if (localBytes == null) {
                // Couldn't determine our local IP address.
                localBytes = new byte[]{0, 0, 0, 0}; // Any address.

                var rnd = new Random (DateTime.Now.Millisecond);
                // Seeded from the current millisecond, the two octets get values 1 to 253, since
                // the upper bound of Next is exclusive.
                for (int i = 2; i < 4; i++) {
                    // Randomise third and forth digit values.
                    localBytes[i] = (byte) rnd.Next (1, 254);
                }
            }

            addressBytes[0] = localBytes[3];
            addressBytes[1] = localBytes[2];
            addressBytes[2] = (byte) deviceLocalID;
            addressBytes[3] = 239;
            addressAsString = $"{addressBytes[3]}.{addressBytes[2]}.{addressBytes[1]}.{addressBytes[0]}";

            return true;
        }

        public static bool GenerateMultiCastAddressBytes (uint deviceLocalID, ref byte[] addressBytes) {
            return GenerateMultiCastAddressBytes (deviceLocalID, ref addressBytes, out string _);
        }

        // ff0x::x.x.x.x
        public static bool GenerateMultiCastAddressWordsIPv6 (uint deviceLocalID, ref ushort[] addressWords,
            out string addressAsString) {
            if (addressWords == null || addressWords.Length < 8 || deviceLocalID > ushort.MaxValue) {
                addressAsString = null;
                return false;
            }

            byte[] localBytes = IPAddressHelper.LocalPhysicalAddress?.GetAddressBytes ();
            if (localBytes == null) {
                // Couldn't determine the local hardware address.
                localBytes = new byte[6];
                new Random (DateTime.Now.Millisecond).NextBytes (localBytes);
            }

            // Words are also stored in reverse, so index 7 is the first group. Words 4 to 6 are
            // zero, which the string writes as "::".
            addressWords[7] = 0xff08;
            addressWords[6] = 0;
            addressWords[5] = 0;
            addressWords[4] = 0;
            // Each word packs two hardware bytes, high byte first. For example, 0x00 and 0x1A give
            // 0x001A, printed as "1A" because X adds no padding.
            addressWords[3] = (ushort) ((localBytes[0] << 8) | localBytes[1]);
            addressWords[2] = (ushort) ((localBytes[2] << 8) | localBytes[3]);
            addressWords[1] = (ushort) ((localBytes[4] << 8) | localBytes[5]);
            addressWords[0] = (ushort) (deviceLocalID & 0xffff);

            addressAsString = $"{addressWords[7]:X}::{addressWords[3]:X}:{addressWords[2]:X}:{addressWords[1]:X}:{addressWords[0]:X}";
            return true;
        }

        public static bool GenerateMultiCastAddressWordsIPv6 (uint deviceLocalID, ref ushort[] addressWords) {
            return GenerateMultiCastAddressWordsIPv6 (deviceLocalID, ref addressWords, out string _);
        }
    }
}
