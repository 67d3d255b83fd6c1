using System;
using System.Collections.Generic;

namespace KVMClient
{
    /// <summary>
    /// Represents a range of IPV4Address objects. This exposes an enumerator which returns the ToString
    /// representation of each address in the range.
    /// </summary>
    public class IPV4AddressRange : IEnumerable<Uri>
    {
        /// <summary>
        /// Enumerator for UriRanges that can be cleanly disposed by consumers.
        /// </summary>
        private class UriRangeEnumerator : IEnumerator<Uri>
        {
            private const int BEFORE_FIRST = -1;

            /// <summary>
            /// The addresses are the signed int forms. The caller passes the first address as the
            /// lower one, because the range constructor orders them by their unsigned values.
            /// </summary>
            public UriRangeEnumerator(int firstAddress, int lastAddress, int hostMask)
            {
                this.firstAddress = firstAddress;
                this.lastAddress = lastAddress;
                this.hostMask = hostMask;
                currentAddress = BEFORE_FIRST;
                Current = null;
            }

            /// <summary>
            /// The current Uri in the range, or null if the enumerator has not started or has gone
            /// beyond the end of the range.
            /// </summary>
            public Uri Current
            {
                get;
                private set;
            }

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            /// <summary>
            /// Move the enumerator to the next address in the range.
            /// </summary>
            /// <returns><i>true</i> iff the enumerator was moved. If this function returns <i>false</i>, the enumerator is 
            /// no longer valid.</returns>
            public bool MoveNext()
            {
                int nextAddress = currentAddress;

                // See if we're at the beginning
                if (nextAddress == BEFORE_FIRST)
                {
                    // Start at the first address
                    nextAddress = firstAddress;
                }
                else
                {
                    // Any value other than the beginning is just the next address
                    nextAddress++;
                }

                // See if we've gone past the end
                if (nextAddress > lastAddress || nextAddress == int.MaxValue)
                {
                    Current = null;
                    return false;
                }

                // Make sure it's not a broadcast or network address.
                // The check for int.MaxValue is added here because, by our definition in this library, the integer representation for
                // the broadcast address of 255.255.255.255 is int.MaxValue. Since 255.255.255.255 is *never* a valid host/node address,
                // we can safely skip over it in the enumeration.
                // Network addresses are where all host mask bits are zero, including governed subnets without being RFC-compliant.
                // Broadcast addresses are where all host mask bits are set to one, including governed subnets without being RFC-compliant.
                if ((nextAddress & hostMask) == 0)
                {
                    // Example: with host mask 255, a step onto x.y.z.0 moves on to x.y.z.1.
                    nextAddress++;
                }
                else if ((nextAddress & hostMask) == hostMask)
                {
                    // Example: with host mask 255, a step onto x.y.z.255 moves past the next
                    // subnet's .0 to its .1.
                    nextAddress += 2;
                }

                // The skip may have moved the address past the end of the range, so the bounds are
                // checked again.
                if (nextAddress > lastAddress || nextAddress == int.MaxValue)
                {
                    Current = null;
                    return false;
                }

                // Update the current and return
                currentAddress = nextAddress;
                // The Uri holds only a scheme and a host, with no port or path.
                Current = new Uri("http://" + IPV4Address.ToStringAddress(currentAddress));
                return true;
            }

            /// <summary>
            /// Reset the enumerator to the beginning of the range.
            /// </summary>
            public void Reset()
            {
                currentAddress = BEFORE_FIRST;
                Current = null;
            }

            /// <summary>
            /// Dispose the object and suppress further finalization.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (isDisposed)
                {
                    return;
                }

                // There's not much cleanup we can do here because an enumerator is
                // probably going to be worked from an array or some other class.
                isDisposed = true;
            }

            private readonly int firstAddress;
            private readonly int lastAddress;
            private readonly int hostMask;

            private int currentAddress;

            /// <summary>
            /// Set by Dispose but never read anywhere else, so a disposed enumerator can still be
            /// moved and reset.
            /// </summary>
            private bool isDisposed;
        }
        /// <summary>
        /// The string representation of this object. It is pre-computed and rebuilt whenever
        /// FirstAddress or LastAddress changes.
        /// </summary>
        private string asString;

        private IPV4Address firstAddress;
        private IPV4Address lastAddress;

        /// <summary>
        /// Create a new IPV4AddressRange.
        /// </summary>
        /// <param name="firstAddress">The first IP address in the range. This can be greater than the last address.</param>
        /// <param name="lastAddress">The last IP address in the range</param>
        /// <param name="hostMask">
        /// The host mask to use for computing usable addresses. Any value which produces a set of valid addresses
        /// from the provided first and last addresses is considered a valid argument. For standard computation, use
        /// IPV4Address.CreateHostMask.
        /// </param>
        public IPV4AddressRange(IPV4Address firstAddress, IPV4Address lastAddress, int hostMask)
        {
            if (firstAddress == null)
            {
                throw new ArgumentNullException("firstAddress");
            }

            if (lastAddress == null)
            {
                throw new ArgumentNullException("lastAddress");
            }

            if ((uint)firstAddress.IntegerValue < (uint)lastAddress.IntegerValue)
            {
                // Copies are stored so that later changes to the caller's objects cannot move the
                // range.
                this.firstAddress = new IPV4Address(firstAddress.IntegerValue);
                this.lastAddress = new IPV4Address(lastAddress.IntegerValue);
            }
            else
            {
                this.firstAddress = new IPV4Address(lastAddress.IntegerValue);
                this.lastAddress = new IPV4Address(firstAddress.IntegerValue);
            }

            HostMask = hostMask;
            // HostMask must be set before this call, because the count depends on it.
            UsableAddressCount = ComputeTotalUsableAddresses();
            // Built here and rebuilt by the FirstAddress and LastAddress setters.
            asString = BuildString();
        }

        /// <summary>
        /// Count of all additional usable addresses.
        /// </summary>
        public int UsableAddressCount
        {
            get;
            private set;
        }

        /// <summary>
        /// The first address of this range. This address is inclusive.
        /// </summary>
        public IPV4Address FirstAddress
        {
            get
            {
                return new IPV4Address(firstAddress.IntegerValue);
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("FirstAddress");
                }

                if (firstAddress.IntegerValue != value.IntegerValue)
                {
                    // Upper range == lower range is legal and we need to make sure
                    // no other state is incorrectly set/updated.
                    if ((uint)value.IntegerValue > (uint)lastAddress.IntegerValue)
                    {
                        throw new ArgumentException("Address is greater than LastAddress", "FirstAddress");
                    }

                    firstAddress = new IPV4Address(value.IntegerValue);
                    // The count and the string form are both recomputed.
                    UsableAddressCount = ComputeTotalUsableAddresses();
                    asString = BuildString();
                }
            }
        }

        /// <summary>
        /// The last addres of this range. This address is inclusive.
        /// </summary>
        public IPV4Address LastAddress
        {
            get
            {
                return new IPV4Address(lastAddress.IntegerValue);
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("LastAddress");
                }

                if (lastAddress.IntegerValue != value.IntegerValue)
                {
                    // Upper range == lower range is legal and we need to make sure
                    // no other state is incorrectly set/updated.
                    if ((uint)value.IntegerValue < (uint)firstAddress.IntegerValue)
                    {
                        throw new ArgumentException("Address is less than FirstAddress", "LastAddress");
                    }

                    lastAddress = new IPV4Address(value.IntegerValue);
                    UsableAddressCount = ComputeTotalUsableAddresses();
                    asString = BuildString();
                }
            }
        }

        /// <summary>
        /// Network mask to use to in calculating subnets.
        /// </summary>
        public int HostMask
        {
            get;
            private set;
        }

        /// <summary>
        /// Try to parse a string representation of an IPV4AddressRange.
        /// </summary>
        /// <param name="s">String representation of an IPV4AddressRange. The representation is a string in the following
        /// format: [from address]-[to adddress]/[subnet length].</param>
        /// <param name="range">Receives and IPV4AddressRange representation if the function returns <i>true</i>.</param>
        /// <returns><i>true</i> iff the conversion to the type was successful. If the function returns <i>false</i>,
        /// the value of <i>iPV4AddressRange</i> is not valid.</returns>
        public static bool TryParse(string s, out IPV4AddressRange range)
        {
            range = null;
            if (!string.IsNullOrWhiteSpace(s))
            {
                // Splitting on both separators gives exactly three parts only for the form
                // first-last/length. The index check below rejects the reversed form
                // first/last-length.
                string[] subs = s.Split(new char[] { '-', '/' });
                if (subs.Length == 3)
                {
                    int minusIndex = s.IndexOf('-');
                    int slashIndex = s.IndexOf('/');
                    if (minusIndex != -1 && slashIndex != -1 && minusIndex < slashIndex)
                    {
                        IPV4Address first;
                        IPV4Address last;
                        int subLength = 0;
                        if (IPV4Address.TryParse(subs[0], out first) && IPV4Address.TryParse(subs[1], out last) && int.TryParse(subs[2], out subLength))
                        {
                            // Any int passes the parse above; no range check is done here on the
                            // prefix length.
                            int hostMask = IPV4Address.CreateHostMask(subLength);
                            range = new IPV4AddressRange(first, last, hostMask);

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether an address resides within this range.
        /// </summary>
        /// <param name="address">Address to check for.</param>
        /// <returns><i>true</i> iff the address is in the range</returns>
        public bool Contains(IPV4Address address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            return (uint)address.IntegerValue >= (uint)FirstAddress.IntegerValue && (uint)address.IntegerValue <= (uint)LastAddress.IntegerValue;
        }

        /// <summary>
        /// Get an enumerator that iterates over all of the IP addresses in the range.
        /// </summary>
        /// <returns>An UriRangeEnumerator object that obtains all IP addresses in the range.</returns>
        public IEnumerator<Uri> GetEnumerator()
        {
            return new UriRangeEnumerator(FirstAddress.IntegerValue, LastAddress.IntegerValue, HostMask);
        }

        public override bool Equals(object obj)
        {
            IPV4AddressRange that = obj as IPV4AddressRange;
            // Uses IPV4Address ==, which may compare references rather than values, since each
            // getter returns a new copy.
            return that != null && FirstAddress == that.FirstAddress && LastAddress == that.LastAddress && HostMask == that.HostMask;
        }
        
        public override int GetHashCode()
        {
            int hash = FirstAddress?.GetHashCode() ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + LastAddress?.GetHashCode()) ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + HostMask.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return asString;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new UriRangeEnumerator(FirstAddress.IntegerValue, LastAddress.IntegerValue, HostMask);
        }

        /// <summary>
        /// The text that ToString returns: the bounds, then the prefix length, 32 minus the number of host bits.
        /// </summary>
        private string BuildString() =>
            FirstAddress.ToString() + "-" + LastAddress.ToString() + "/" + (32 - IPV4Address.GetHostMaskBitCount(HostMask)).ToString();

        /// <summary>
        /// Given a host mask, count all of the potential addresses in the range
        /// that are valid host addresses.
        /// Addresses that are usable hosts all of the host address bits are not zero
        /// and network addresses--where all of the host address bits are set to one.
        /// This would represent a mask of 198.255.255.255 subnet 198.128.0.0---
        /// 198.128.0.0 (1100 0110-1000 0000-0000 0000-0000 0000) is not a host address.
        ///
        /// This is discussed in RFC 3021. It's worth noting that even though discussed
        /// in an RFC, we're still allowed to ignore it.
        /// </summary>
        /// <returns>Count of total usable addresses in the range</returns>
        private int ComputeTotalUsableAddresses()
        {
            // Counts the addresses between first and last, minus two reserved addresses (network
            // and broadcast) for each subnet the range touches. A reserved address that lies
            // outside the range is not subtracted.
            int hostBitsCount = IPV4Address.GetHostMaskBitCount(HostMask);

            // Mask off the application address bits from the first and last addresses.
            int firstSubnetBits = firstAddress.IntegerValue & ~HostMask;
            int lastSubnetBits = lastAddress.IntegerValue & ~HostMask;

            // Get the count of host bits--which is how major subnet bits differ.
            int majorAddress = firstSubnetBits >> hostBitsCount;
            int subnetDiff = ((lastSubnetBits >> hostBitsCount) - majorAddress + 1) * 2;

            // If we're on a subnet boundary, don't count the major network or broadcast addresses.
            if (firstAddress.IntegerValue != firstSubnetBits)
            {
                subnetDiff--;
            }

            // If we're on a subnet boundary, don't count the major network or broadcast addresses.
            if (lastAddress.IntegerValue != (lastSubnetBits | HostMask))
            {
                subnetDiff--;
            }

            return lastAddress.IntegerValue - firstAddress.IntegerValue + 1 - subnetDiff;
        }
    }
}
