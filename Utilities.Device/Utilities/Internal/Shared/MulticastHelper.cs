/*
 * Fills the caller's array: byte 0 gets the host IPv4 address's fourth byte, byte 1 its third
 * byte, byte 2 the device ID and byte 3 the value 239. It returns false and writes nothing for a
 * null array, an array shorter than four bytes, or an ID above 255.
 */
using System;

namespace Utilities.Internal.Shared
{
    internal static class MulticastHelper
    {
        public static bool GenerateMultiCastAddressBytes(UInt32 deviceLocalID, ref byte[] addressBytes)
        {
            if (addressBytes == null || addressBytes.Length < 4 || deviceLocalID > 255)
            {
                return false;
            }

            var localAddressBytes = Utilities.Internal.Shared.IPAddressHelper.LocalIP?.GetAddressBytes();
            if (localAddressBytes == null)
            {
                // generate a random ip
                localAddressBytes = new byte[4];

                // When there is no local address, the two bytes that get used are random values
                // from 1 to 253.
                Random rnd = new Random(DateTime.Now.Millisecond);
                for (int i = 2; i < 4; i++)
                {
                    localAddressBytes[i] = (byte)rnd.Next(1, 254);
                }
            }

            addressBytes[0] = localAddressBytes[3];
            addressBytes[1] = localAddressBytes[2];
            addressBytes[2] = (byte)deviceLocalID;
            addressBytes[3] = 239;

            return true;
        }
    }
}
