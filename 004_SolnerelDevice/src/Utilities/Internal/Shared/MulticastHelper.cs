/*
 * Builds a multicast group address from the local host's address and a device ID, in IPv4 bytes or
 * IPv6 16-bit words, filling a caller's array and giving a text form. The arrays are filled back
 * to front: element 0 is the last part printed. When no local address is available, random bytes
 * are used instead, so the result can differ between calls. The overloads without the string
 * output discard it.
 */
using System;
using System.Diagnostics.Contracts;

namespace Utilities.Internal.Shared
{
  internal static class MulticastHelper
  {
    public static bool GenerateMultiCastAddressBytes(
      uint deviceLocalID,
      ref byte[] addressBytes,
      out string addressAsString)
    {
      // The ID must fit in one byte because it fills a single address byte; only the first four
      // array elements are written.
      if (addressBytes == null || addressBytes.Length < 4 || deviceLocalID > (uint)byte.MaxValue)
      {
        addressAsString = (string) null;
        return false;
      }
      byte[] localIpAddressBytes = IPAddressHelper.LocalIP?.GetAddressBytes();
      if (localIpAddressBytes == null)
      {
        localIpAddressBytes = new byte[4];
        Random random = new Random(DateTime.Now.Millisecond);
        // Only bytes 2 and 3 are filled, since only they are copied below; Next(1, 254) yields 1
        // to 253.
        for (int index = 2; index < 4; ++index)
          localIpAddressBytes[index] = (byte) random.Next(1, 254);
      }
      addressBytes[0] = localIpAddressBytes[3];
      addressBytes[1] = localIpAddressBytes[2];
      addressBytes[2] = (byte) deviceLocalID;
      addressBytes[3] = (byte) 239;
      addressAsString = string.Format("{0}.{1}.{2}.{3}", (object) addressBytes[3], (object) addressBytes[2], (object) addressBytes[1], (object) addressBytes[0]);
      return true;
    }

    public static bool GenerateMultiCastAddressBytes(uint deviceLocalID, ref byte[] addressBytes) => MulticastHelper.GenerateMultiCastAddressBytes(deviceLocalID, ref addressBytes, out string _);

    public static bool GenerateMultiCastAddressWordsIPv6(
      uint deviceLocalID,
      ref ushort[] addressWords,
      out string addressAsString)
    {
      // The ID must fit in one 16-bit word; at least eight words are needed because indexes 0 to 7
      // are written.
      if (addressWords == null || addressWords.Length < 8 || deviceLocalID > (uint)ushort.MaxValue)
      {
        addressAsString = (string) null;
        return false;
      }
      byte[] physicalAddressBytes = IPAddressHelper.LocalPhysicalAddress?.GetAddressBytes();
      if (physicalAddressBytes == null)
      {
        physicalAddressBytes = new byte[6];
        new Random(DateTime.Now.Millisecond).NextBytes(physicalAddressBytes);
      }
      addressWords[7] = (ushort) 65304;
      addressWords[6] = (ushort) 0;
      addressWords[5] = (ushort) 0;
      addressWords[4] = (ushort) 0;
      // The six physical-address bytes are packed big-endian in pairs into words 3, 2 and 1.
      // Example: 00-1A-2B-3C-4D-5E with ID 7 gives the string "FF18::1A:2B3C:4D5E:7", with the
      // zero words 4 to 6 collapsed into "::".
      addressWords[3] = (ushort) ((uint) physicalAddressBytes[0] << 8 | (uint) physicalAddressBytes[1]);
      addressWords[2] = (ushort) ((uint) physicalAddressBytes[2] << 8 | (uint) physicalAddressBytes[3]);
      addressWords[1] = (ushort) ((uint) physicalAddressBytes[4] << 8 | (uint) physicalAddressBytes[5]);
      addressWords[0] = (ushort) (deviceLocalID & (uint) ushort.MaxValue);
      addressAsString = string.Format("{0:X}::{1:X}:{2:X}:{3:X}:{4:X}", (object) addressWords[7], (object) addressWords[3], (object) addressWords[2], (object) addressWords[1], (object) addressWords[0]);
      return true;
    }

    public static bool GenerateMultiCastAddressWordsIPv6(
      uint deviceLocalID,
      ref ushort[] addressWords)
    {
      return MulticastHelper.GenerateMultiCastAddressWordsIPv6(deviceLocalID, ref addressWords, out string _);
    }
  }
}
