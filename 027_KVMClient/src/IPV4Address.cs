using System;

namespace KVMClient
{
	public class IPV4Address
	{
		private Int32 address;

		public IPV4Address()
		{
		}

		public IPV4Address(Int32 address)
		{
			this.address = address;
		}

		public IPV4Address(Byte[] addressBytes)
		{
			if (addressBytes == null)
			{
				throw new ArgumentNullException("addressBytes");
			}
			else if (addressBytes.Length != 4)
			{
				throw new ArgumentException("Address parameter must be 4 bytes long", "addressBytes");
			}

			// Example: {192,168,1,10} becomes 0xC0A8010A. A first octet of 128 or more sets the
			// sign bit, which makes the value negative.
			this.address = (addressBytes[0] << 24) | (addressBytes[1] << 16)	| (addressBytes[2] <<  8) | (addressBytes[3] <<  0);
		}

		public Int32 IntegerValue
		{
			get { return this.address; }
			set { this.address = value; }
		}
		
		public Byte OctetA
		{
			get { return (Byte)(this.address >> 24); }
			// Each setter clears its own eight bits and ORs in the new value, leaving the other
			// octets unchanged.
			set { this.address = (this.address & 0x00FFFFFF) | ((Int32)value << 24); }
		}

		public Byte OctetB
		{
			get { return (Byte)((this.address >> 16) & 0xFF); }
			set { this.address = (this.address & ~0x00FF0000) | ((Int32)value << 16); }
		}

		public Byte OctetC
		{
			get { return (Byte)((this.address >> 8) & 0xFF); }
			set { this.address = (this.address & ~0x0000FF00) | ((Int32)value << 8); }
		}

		public Byte OctetD
		{
			get { return (Byte)(this.address & 0xFF); }
			set { this.address = (this.address & ~0x000000FF) | ((Int32)value); }
		}

		public static Boolean operator ==(IPV4Address left, IPV4Address right)
		{
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static Boolean operator !=(IPV4Address left, IPV4Address right)
		{
			return !(left == right);
		}

		/// <summary>
		/// These are lifted nullable comparisons: if either side is null, all four operators return
		/// false.
		/// </summary>
		public static Boolean operator <(IPV4Address left, IPV4Address right)
		{
			return left?.address < right?.address;
		}

		public static Boolean operator <=(IPV4Address left, IPV4Address right)
		{
			return left?.address <= right?.address;
		}

		public static Boolean operator >(IPV4Address left, IPV4Address right)
		{
			return left?.address > right?.address;
		}

		public static Boolean operator >=(IPV4Address left, IPV4Address right)
		{
			return left?.address >= right?.address;
		}

		public static String ToStringAddress(Int32 address)
		{
			String addressAsString = String.Empty;

			for (Int32 offset = 3; offset >= 0; --offset)
			{
				addressAsString
					+= ((address >> (offset * 8) & 0xFF).ToString()) 
					+ ((offset != 0) ? "." : String.Empty);
			}

			return addressAsString;
		}

		public static Boolean TryParse(String s, out Int32 address)
		{
			address = 0;
            Boolean success = true;
            String[] octetsAsStrings = s?.Split('.');

            if (octetsAsStrings != null && octetsAsStrings.Length == 4)
            {
                for (Int32 a = 0; success && (a < 4); ++a)
                {
                    if (!octetsAsStrings[a].Contains(" ") && Byte.TryParse(octetsAsStrings[a], out Byte octet))
                    {
                        address = (address << 8) + octet;
                    }
                    else
                    {
                        success = false;
                    }
                }
            }
            else
            {
                success = false;
            }

			// Any failure, including one partway through the parts, leaves address at 0.
			if (!success)
            {
				address = 0;
            }

			return success;
		}

		public static Boolean TryParse(String s, out IPV4Address address)
		{
			// address stays null when parsing fails.
			address = null;
			Int32 integerAddress = 0;
			Boolean success = TryParse(s, out integerAddress);

			if (success)
			{
				address = new IPV4Address(integerAddress);
			}

			return success;
		}

		/// <summary>
		/// Sets the lowest maskBitCount bits: 8 gives 0xFF, 24 gives 0x00FFFFFF, 32 or more gives
		/// all ones (-1), and 0 or a negative count gives 0.
		/// </summary>
		public static Int32 CreateHostMask(Int32 maskBitCount)
		{
			Int32 mask = 0;

			for (Int32 bit = 0; bit < Math.Min(maskBitCount, 32); ++bit)
			{
				mask = ((mask << 1) | 1);
			}

			return mask;
		}

		/// <summary>
		/// Counts consecutive one bits from the lowest bit and stops at the first zero: 0xFF gives
		/// 8, -1 gives 32, and 0xFFFFFF00 gives 0.
		/// </summary>
		public static Int32 GetHostMaskBitCount(Int32 hostMask)
		{
			Int32 count = 0;

			for (Int32 offset = 0; offset < 32; ++offset)
			{
				if ((hostMask & 0x01) != 1)
				{
					break;
				}

				++count;
				hostMask >>= 1;
			}

			return count;
		}

		/// <summary>
		/// The caller supplies a four-byte array, which is filled with the most significant octet
		/// first.
		/// </summary>
		public void ToByteArray(ref Byte[] addressBytes)
		{
			if (addressBytes == null)
			{
				throw new ArgumentNullException("addressBytes");
			}
			else if (addressBytes.Length != 4)
			{
				throw new ArgumentException("Address parameter must be 4 bytes long", "addressBytes");
			}

			addressBytes[0] = (Byte)(this.address >> 24);
			addressBytes[1] = (Byte)((this.address >> 16) & 0xFF);
			addressBytes[2] = (Byte)((this.address >> 8) & 0xFF);
			addressBytes[3] = (Byte)((this.address >> 0) & 0xFF);
		}

		public override Boolean Equals(object obj)
		{
			IPV4Address address = obj as IPV4Address;
			return this.Equals(address);
		}

		public Boolean Equals(IPV4Address other)
		{
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Requires identical runtime types, so a derived instance never equals a base instance
            // with the same value.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return this.address == other.address;
		}

		public override Int32 GetHashCode()
		{
			return this.address.GetHashCode();
		}

		public override String ToString()
		{
			return ToStringAddress(this.address);
		}

		/// <summary>
		/// This overload reads otherAddress.IntegerValue directly, while the next overload returns
		/// false when otherAddress or hostMask is null.
		/// </summary>
		public Boolean IsInSameSubnet(IPV4Address otherAddress, Int32 hostMask)
		{
			return ((this.address & hostMask) == (otherAddress.IntegerValue & hostMask));
		}

		public Boolean IsInSameSubnet(IPV4Address otherAddress, IPV4Address hostMask)
		{
			return ((otherAddress != null) && (hostMask != null) && ((this.address & hostMask.IntegerValue) == (otherAddress.IntegerValue & hostMask.IntegerValue)));
		}
	}
}
