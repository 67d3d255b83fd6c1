namespace KVMClient
{
  using System;

  public class IPV4Address
  {
    private int address;

    public IPV4Address()
    {
    }

    public IPV4Address(int address)
    {
      this.address = address;
    }

    public IPV4Address(byte[] addressBytes)
    {
      if (addressBytes == null)
      {
        throw new ArgumentNullException("addressBytes");
      }

      if (addressBytes.Length != 4)
      {
        throw new ArgumentException("Address parameter must be 4 bytes long", "addressBytes");
      }

      // Each byte is widened to int before shifting, so a first byte of 192 sets the sign bit and
      // the stored value is negative.
      this.address = addressBytes[0] << 24 | addressBytes[1] << 16 | addressBytes[2] << 8 | addressBytes[3];
    }

    public int IntegerValue
    {
      get
      {
        return address;
      }

      set
      {
        address = value;
      }
    }

    public byte OctetA
    {
      get
      {
        return (byte)(address >> 24);
      }
      set
      {
        // Keeps the lower three bytes and replaces only the top one.
        address = (address & 0x00FFFFFF) | (value << 24);
      }
    }

    public byte OctetB
    {
      get
      {
        return (byte)((address >> 16) & 0xFF);
      }
      set
      {
        // The mask literal exceeds int.MaxValue, so unchecked is needed to reinterpret it as an
        // int.
        address = (address & unchecked((int)0xFF00FFFF)) | (value << 16);
      }
    }

    public byte OctetC
    {
      get
      {
        return (byte)((address >> 8) & 0xFF);
      }
      set
      {
        address = (address & unchecked((int)0xFFFF00FF)) | (value << 8);
      }
    }

    public byte OctetD
    {
      get
      {
        return (byte)(address & 0xFF);
      }
      set
      {
        address = (address & unchecked((int)0xFFFFFF00)) | value;
      }
    }

    public static bool operator ==(IPV4Address left, IPV4Address right)
    {
      // Two nulls count as equal here; the object casts below stop the null checks from calling
      // this operator again.
      if (object.ReferenceEquals(left, right))
      {
        return true;
      }

      if ((object)left == null || (object)right == null)
      {
        return false;
      }

      return left.Equals(right);
    }

    public static bool operator !=(IPV4Address left, IPV4Address right)
    {
      return !(left == right);
    }

    public static bool operator <(IPV4Address left, IPV4Address right)
{
    // Lifted nullable comparison, so if either side is null the result is false.
    return left?.address < right?.address;
}

    public static bool operator <=(IPV4Address left, IPV4Address right)
{
    return left?.address <= right?.address;
}

    public static bool operator >(IPV4Address left, IPV4Address right)
{
    return left?.address > right?.address;
}

    public static bool operator >=(IPV4Address left, IPV4Address right)
{
    return left?.address >= right?.address;
}

    public static string ToStringAddress(int address)
    {
      string result = string.Empty;
   
      for (int bitPosition = 24; bitPosition >= 0; bitPosition -= 8)
      {
        // Shifts of 24, 16, 8 and 0 pick each octet in turn, with a dot after all but the last:
        // 0x0A000001 gives 10.0.0.1.
        result += ((address >> bitPosition) & 0xFF).ToString() + ((bitPosition != 0) ? "." : string.Empty);
      }

      return result;
    }


    public static bool TryParse(string s, out int address)
    {
      address = 0;
   
      bool retVal = true;
   
      string[] octStr = s?.Split(new[] { '.' });
   
      if (octStr != null && (octStr.Length == 4))
      {
        for (int i = 0; retVal && (i < 4); i++)
        {
          // The space check rejects parts such as " 1" that byte.TryParse would accept; empty
          // parts and out-of-range parts such as 256 fail the parse.
          if (!octStr[i].Contains(" ") && byte.TryParse(octStr[i], out byte oct))
          {
            address = (address << 8) + oct;
          }
          else
          {
            retVal = false;
          }
        }
      }
      else
      {
        retVal = false;
      }
   
      if (!retVal)
      {
        // Makes the out value zero on every failure rather than a partly built address.
        address = 0;
      }
   
      return retVal;
    }


    public static bool TryParse(string s, out IPV4Address address)
    {
      address = null;
      int integerAddress = 0;

       if (!TryParse(s, out integerAddress))
       {
          return false;
       }

       address = new IPV4Address(integerAddress);

       return true;
    }

    public static int CreateHostMask(int maskBitCount)
    {
      int mask = 0;

      // Sets the lowest maskBitCount bits: 24 gives 0x00FFFFFF, 32 or more gives -1, and zero or
      // negative counts give 0.
      for (int i = 0; i < Math.Min(maskBitCount, 32); i++)
      {
        mask = (mask << 1) | 1;
      }

      return mask;
   }

    public static int GetHostMaskBitCount(int hostMask)
    {
      int count = 0;

      // Counts one bits from the least significant end up to the first zero: 0x00FFFFFF gives 24.
      // The 32-step bound also ends the loop for -1, which the signed shift would keep at -1.
      for (int i = 0; i < 32; i++)
      {
        if ((hostMask & 1) != 1)
        {
          break;
        }

        ++count;

        hostMask >>= 1;
      }

      return count;
    }

    public void ToByteArray(ref byte[] addressBytes)
    {
      if (addressBytes == null)
      {
        throw new ArgumentNullException("addressBytes");
      }

      if (addressBytes.Length != 4)
      {
        throw new ArgumentException("Address parameter must be 4 bytes long", "addressBytes");
      }

      // Uses the byte order of the byte-array constructor, so the two round-trip.
      addressBytes[0] = (byte)(address >> 24);
      addressBytes[1] = (byte)((address >> 16) & 0xFF);
      addressBytes[2] = (byte)((address >> 8) & 0xFF);
      addressBytes[3] = (byte)(address & 0xFF);
   }

    public override bool Equals(object obj)
    {
      return Equals(obj as IPV4Address);
    }

    public bool Equals(IPV4Address other)
    {
      if ((object)other == null)
      {
        return false;
      }

      if (object.ReferenceEquals(this, other))
      {
        return true;
      }

      // An instance of a derived type never equals a base instance, even with the same address.
      if (this.GetType() != other.GetType())
      {
        return false;
      }

      return address == other.address;
    }

    public override int GetHashCode()
    {
      return address.GetHashCode();
    }

    public override string ToString()
    {
      return ToStringAddress(this.address);
    }

    public bool IsInSameSubnet(IPV4Address otherAddress, int hostMask)
    {
      // otherAddress must not be null, since it is read without a check.
      return (this.address & hostMask) == (otherAddress.IntegerValue & hostMask);
   }

    public bool IsInSameSubnet(IPV4Address otherAddress, IPV4Address hostMask)
    {
      bool retVal = false;

      // A null address or mask gives false instead of throwing.
      if (otherAddress != null && hostMask != null)
      {
        retVal = (this.address & hostMask.IntegerValue) == (otherAddress.IntegerValue & hostMask.IntegerValue);
      }

      return retVal;
    }
  }
}
