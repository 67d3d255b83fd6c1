/*
 * Builds a multicast group address for a device from a device-local ID and the host's own address.
 * The result comes back twice: as an array filled in reverse octet or word order, and as display
 * text. When no local address is available, random bytes take its place. Each method writes into
 * the caller's array and returns false, with null text, when the array is too short or the ID is
 * out of range; the two-argument overloads drop the text.
 */
namespace Utilities.Internal.Shared
{
    using System;



    internal static class MulticastHelper
    
    {
        public static bool GenerateMultiCastAddressBytes(uint deviceLocalID, ref byte[] addressBytes, out string addressAsString)
        {
            // Needs at least four slots and an ID that fits in one byte.
            if (addressBytes == null || addressBytes.Length < 4 || deviceLocalID > 255)
            {
                addressAsString = null;
                return false;
            }

            byte[] localPhysicalAddressBytes = global::Utilities.Device.Core.IPAddressHelper.LocalIP?.GetAddressBytes();

            if (localPhysicalAddressBytes == null)
            {
                localPhysicalAddressBytes = new byte[4];

                Random randomInt32 = new Random(DateTime.Now.Millisecond);
                // Only indices 2 and 3 are read below, so only those get random values, each in
                // 1..253 because the upper bound of Next is exclusive.
                for (int index = 2; index < 4; index++)
                {
                    localPhysicalAddressBytes[index] = (byte)randomInt32.Next(1, 254);
                }
            }

            addressBytes[0] = localPhysicalAddressBytes[3];
            addressBytes[1] = localPhysicalAddressBytes[2];
            addressBytes[2] = (byte)deviceLocalID;
            addressBytes[3] = 239;

            addressAsString = $"{addressBytes[3]}.{addressBytes[2]}.{addressBytes[1]}.{addressBytes[0]}";
            return true;
        }

        public static bool GenerateMultiCastAddressBytes(uint deviceLocalID, ref byte[] addressBytes) => GenerateMultiCastAddressBytes(deviceLocalID, ref addressBytes, out _);

        public static bool GenerateMultiCastAddressWordsIPv6(uint deviceLocalID, ref ushort[] addressWords, out string addressAsString)
        {
            if (addressWords == null || addressWords.Length < 8 || deviceLocalID > ushort.MaxValue)
            {
                addressAsString = null;
                return false;
            }

            byte[] localPhysicalAddressBytes = Device.Core.IPAddressHelper.LocalPhysicalAddress?.GetAddressBytes();

            if (localPhysicalAddressBytes == null)
            {
                localPhysicalAddressBytes = new byte[6];
                Random randomInt32 = new Random(DateTime.Now.Millisecond);
                randomInt32.NextBytes(localPhysicalAddressBytes);
            }

            // Words are also stored last-first. Word 7 is the leading group, whose FF marks an
            // IPv6 multicast address, and words 6 to 4 are the zero run that the text shows as ::.
            addressWords[7] = 0xFF18;
            addressWords[6] = 0;
            addressWords[5] = 0;
            addressWords[4] = 0;
            // Each word packs two address bytes, high byte first. Example: bytes 00-11-22-33-44-55
            // and ID 10 give the text FF18::11:2233:4455:A, because X prints hex without leading
            // zeros.
            addressWords[3] = (ushort)((localPhysicalAddressBytes[0] << 8) | localPhysicalAddressBytes[1]);
            addressWords[2] = (ushort)((localPhysicalAddressBytes[2] << 8) | localPhysicalAddressBytes[3]);
            addressWords[1] = (ushort)((localPhysicalAddressBytes[4] << 8) | localPhysicalAddressBytes[5]);
            addressWords[0] = (ushort)(deviceLocalID & 0xFFFF);

            addressAsString = $"{addressWords[7]:X}::{addressWords[3]:X}:{addressWords[2]:X}:{addressWords[1]:X}:{addressWords[0]:X}";
            return true;
        }

        public static bool GenerateMultiCastAddressWordsIPv6(uint deviceLocalID, ref ushort[] addressWords) => GenerateMultiCastAddressWordsIPv6(deviceLocalID, ref addressWords, out _);
    }
}
