/*
 * Holds an IPv6 address as eight 16-bit words and offers parsing, text output, a prefix mask, and
 * subnet, reserved and link-local tests over those words. TryParse fills a fresh word buffer
 * through IPAddressStringHelper, and the constructor copies it, so an instance shares no array
 * with its caller. The tests read words by fixed index, so their meaning depends on the word order
 * that parsing produces.
 */
namespace KVMClient
{
  using System;
  using System.Linq;
  using Utilities.Internal.Shared;

  public class IPV6Address
  {
    public const int DefaultPrefixLength = 64;
    private ushort[] address;

    public IPV6Address()
    {
    }

    public IPV6Address(ushort[] ushorts)
    {
      if (ushorts == null)
      {
        throw new ArgumentNullException("ushorts");
      }

      if (ushorts.Length != 8)
      {
        throw new ArgumentException("Short array must be exactly 8 short long", "shorts");
      }

      // Copying keeps later changes to the caller's array from altering this address.
      this.address = ushorts.Clone() as ushort[];
    }

    public static string ToStringAddress(ushort[] shorts)
    {
      var retVal = string.Empty;

      if (shorts == null)
      {
        throw new ArgumentNullException("shorts");
      }

      if (shorts.Length != 8)
      {
        throw new ArgumentException("Short array must be exactly 8 short long", "shorts");
      }

      // The generic Join calls ushort.ToString, so each word appears in decimal: 0xFE80 is written
      // as 65152.
      retVal = string.Join(":", shorts);

      return retVal;
   }

    public static bool TryParse(string s, out IPV6Address address)
    {
      address = null;
      ushort[] shorts = new ushort[8];

      // The helper fills shorts in place. When it reports failure, no instance is built and
      // address stays null.
      bool retVal = IPAddressStringHelper.TryGetIpv6AddressWords(s, shorts);

      if (retVal)
      {
        address = new IPV6Address(shorts);
      }

      return retVal;
    }

    /// <summary>
    /// Create a host mask with the value received as a paramter. The host mask returned is 128-bit long.
    /// </summary>
    /// <param name="subnetPrefixLength">Size of the generated host mask: between 1 through 128.</param>
    public static ushort[] CreateHostMask(int subnetPrefixLength)
    {
      if (subnetPrefixLength > 128 || subnetPrefixLength < 1)
      {
        throw new ArgumentException("The subnet prefix length must be an integer between 1 through 128.", "subnetPrefixLength");
      }

      // Example: subetPrefixLength = 65, therefore:
      // 65/16 = 4 -> word entry at index 0,1,2,3 must be initialised to 0xFFFF
      //          -> word entry at index 4 must be initialised to 0x8000
      //          -> word entry at index 5,6,7 must be initialised to 0x0000
      //          -> return hostMask: 0xFFFF 0xFFFF 0xFFFF 0xFFFF 0x8000 0x0000 0x0000 0x0000

      var hostMask = new ushort[8];

      for (int i = 0; i < 8; i++)
      {
        if ((i + 1) * 16 <= subnetPrefixLength)
        {
          hostMask[i] = 0xFFFF;
        }
        else
        {
          ushort mask = 0;

          for (int j = 0; j < 16; j++)
          {
            mask <<= 1;

            // Bits are appended from the top of the word down, so prefix bits land in the word's
            // high bits, and a word wholly past the prefix stays 0.
            if (i * 16 + j < subnetPrefixLength)
            {
              mask |= 1;
            }
          }

          hostMask[i] = mask;
        }
      }

      return hostMask;
    }

    public override int GetHashCode()
    {
      int hash = 0;

      for (int i = 0; i < address.Length; i++)
      {
        // Rotates the running hash left by 2 before adding each word, so the same words in another
        // order hash differently.
        hash = ((hash << 2) | (hash >> 30)) + address[i].GetHashCode();
      }

      return hash;
    }

    public override string ToString()
    {
      return ToStringAddress(this.address);
    }

    public bool IsInSameSubnet(IPV6Address otherAddress, int subnetPrefixLength)
    {
      if (subnetPrefixLength > 128 || subnetPrefixLength < 1)
      {
        throw new ArgumentException("The subnet prefix length must be an integer between 1 through 128.", "subnetPrefixLength");
      }

      // A null otherAddress skips the comparison and yields true.
      if (otherAddress != null)
      {
        // Inverse mask
        var mask = CreateHostMask(subnetPrefixLength).Select(group => (ushort)~group).ToArray();

        // The inverted mask keeps only the bits after the prefix: for length 64 it is 0 in words 0
        // to 3 and 0xFFFF in words 4 to 7, so only words 4 to 7 must match.
        for (int i = 0; i < 8; i++)
        {
          if ((address[i] & mask[i]) != (otherAddress.address[i] & mask[i]))
          {
            return false;
          }
        }
      }

      return true;
    }

    public bool IsAddressReserved(uint subnetPrefixLength)
    {
      bool retVal = false;

      // Matches when every word is zero.
      if (address[0] == 0x0 && address[1] == 0x0 && address[2] == 0x0 && address[3] == 0x0 &&
         address[4] == 0x0 && address[5] == 0x0 && address[6] == 0x0 && address[7] == 0x0)
      {
         retVal = true;
      }
      else if (address[0] == 0x1 && address[1] == 0x0 && address[2] == 0x0 && address[3] == 0x0 &&
         address[4] == 0x0 && address[5] == 0x0 && address[6] == 0x0 && address[7] == 0x0)
      {
         retVal = true;
      }
      else if ((address[7] & 0xFF00) == 0xFF00)
      {
         // Also reached when the high byte of word 7 is 0xFF, as in 0xFF02.
         retVal = true;
      }

      return retVal;
    }

    public bool IsLinkLocalAddress()
    {
      bool retVal = false;
      
      // Keeps word 7's top ten bits, so 0xFE80 through 0xFEBF match and 0xFEC0 does not.
      if ((address[7] & 0xFFC0) == 0xFE80)
      {
         retVal = true;
      }

      return retVal;
    }
  }
}
