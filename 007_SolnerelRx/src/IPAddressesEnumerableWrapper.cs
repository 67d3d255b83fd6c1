/*
 * Turns separate lists of IPv4 addresses, IPv6 addresses and IPv4 ranges into one sequence of
 * UnitUri values, and counts how many addresses that sequence covers. The constructor copies the
 * inputs and drops any single IPv4 address that one of the ranges already contains. It then adds
 * up the range counts and the remaining single addresses. Each GetEnumerator call builds a fresh
 * nested enumerator over the same three lists. That enumerator yields the single IPv4 addresses
 * first, then the IPv6 ones, then every range in list order.
 */
using KVMClient;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
    public class IPAddressesEnumerableWrapper : IEnumerable<UnitUri>
    {
        List<string> ipv4Addresses;

        List<string> ipv6Addresses;

        List<IPV4AddressRange> ipv4Ranges;

        public IPAddressesEnumerableWrapper(
            IEnumerable<string> ipv4Addresses,
            IEnumerable<string> ipv6Addresses,
            IEnumerable<IPV4AddressRange> ipv4Ranges)
        {
            // Null inputs become empty lists, so from here on the enumerator never has to handle a
            // null list.
            this.ipv4Addresses = ipv4Addresses != null ? new List<string>(ipv4Addresses) : new List<string>();
            this.ipv6Addresses = ipv6Addresses != null ? new List<string>(ipv6Addresses) : new List<string>();
            this.ipv4Ranges = ipv4Ranges != null ? new List<IPV4AddressRange>(ipv4Ranges) : new List<IPV4AddressRange>();

            foreach (var iPV4Range in this.ipv4Ranges)
            {
                UsableAddressCount += iPV4Range.UsableAddressCount;
            }

            // Iterates a snapshot taken with ToList, because removing items from the list being
            // enumerated would make List's enumerator throw.
            foreach (var ip in this.ipv4Addresses.ToList())
            {
                IPV4Address.TryParse(ip, out var parsedIp);
                foreach (var iPV4Range in this.ipv4Ranges)
                {
                    if (!iPV4Range.Contains(parsedIp)) continue;

                    // Remove deletes the first matching string. The break stops checking further
                    // ranges once one of them contains the address.
                    this.ipv4Addresses.Remove(ip);
                    break;
                }
            }
            // Example: take one range whose UsableAddressCount is 10, two single addresses with
            // one inside the range and one outside it, and one IPv6 address. The count is 10 + 1 +
            // 1 = 12, and only the outside address stays in the list.
            UsableAddressCount += (this.ipv4Addresses.Count + this.ipv6Addresses.Count);
        }

        public int UsableAddressCount { get; }
        public IEnumerator<UnitUri> GetEnumerator()
        {
            // Each call gets its own enumerator state, so separate foreach loops over the same
            // wrapper do not interfere.
            return new IPAddressesEnumerableWrapperEnumerator(ipv4Addresses, ipv6Addresses, ipv4Ranges);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new IPAddressesEnumerableWrapperEnumerator(ipv4Addresses, ipv6Addresses, ipv4Ranges);
        }



        class IPAddressesEnumerableWrapperEnumerator : IEnumerator<UnitUri>
        {
            List<string> ipv4Addresses;
            List<string> ipv6Addresses;
            List<IPV4AddressRange> ipv4Ranges;


            int currentRangeIndex;
            IEnumerator<string> ipv4AddressEnumerator;
            IEnumerator<string> ipv6AddressEnumerator;
            IEnumerator<UnitUri> ipv4RangeEnumerator;


            public IPAddressesEnumerableWrapperEnumerator(
                List<string> ipv4Addresses,
                List<string> ipv6Addresses,
                List<IPV4AddressRange> ipv4Ranges)
            {
                this.ipv4Addresses = ipv4Addresses;
                this.ipv6Addresses = ipv6Addresses;
                this.ipv4Ranges = ipv4Ranges;
            }

            public UnitUri Current { get; private set; }

            object IEnumerator.Current { get { return Current; } }

            /// <summary>
            /// Works through the sources in a fixed order. Once the IPv4 list enumerator is
            /// exhausted, its MoveNext keeps returning false, so every later call falls through to
            /// the IPv6 list and then to the ranges.
            /// </summary>
            public bool MoveNext()
            {
                if (!ipv4Addresses.IsNullOrEmpty())
                {
                    if (ipv4AddressEnumerator is null)
                        ipv4AddressEnumerator = ipv4Addresses.GetEnumerator();

                    if (ipv4AddressEnumerator != null && ipv4AddressEnumerator.MoveNext())
                    {
                        Current = new UnitUri("http://" + ipv4AddressEnumerator.Current);
                        return true;
                    }
                }

                if (!ipv6Addresses.IsNullOrEmpty())
                {
                    if (ipv6AddressEnumerator is null)
                        ipv6AddressEnumerator = ipv6Addresses.GetEnumerator();

                    if (ipv6AddressEnumerator != null && ipv6AddressEnumerator.MoveNext())
                    {
                        // IPv6 literals are wrapped in brackets so their colons are not read as a
                        // port separator.
                        Current = new UnitUri("http://[" + ipv6AddressEnumerator.Current + "]");
                        return true;
                    }
                }

                if (!ipv4Ranges.IsNullOrEmpty())
                {
                    // An index past the last range means every range has been consumed.
                    if (currentRangeIndex >= ipv4Ranges.Count)
                    {
                        Current = null;
                        return false;
                    }

                    if (ipv4RangeEnumerator is null)
                    {
                        var ipv4Range = ipv4Ranges[currentRangeIndex];
                        // A null range ends the whole enumeration instead of being skipped, so
                        // ranges after it are never reached.
                        if (ipv4Range == null)
                        {
                            Current = null;
                            return false;
                        }
                        ipv4RangeEnumerator = ipv4Range.GetEnumerator();
                    }

                    // When a range is exhausted, the code moves to the next range and recurses, so
                    // the caller still gets the next value in this same call. Each consecutive
                    // empty range adds one level of recursion.
                    if (!ipv4RangeEnumerator.MoveNext())
                    {
                        currentRangeIndex++;
                        ipv4RangeEnumerator = null;
                        return MoveNext();
                    }
                    Current = ipv4RangeEnumerator.Current;
                    return true;

                }

                Current = null;
                return false;

            }

            /// <summary>
            /// Dropping the enumerators makes the next MoveNext create fresh ones at the start of
            /// each list.
            /// </summary>
            public void Reset()
            {
                ipv4AddressEnumerator = null;
                ipv6AddressEnumerator = null;

                currentRangeIndex = 0;
                ipv4RangeEnumerator = null;
                Current = null;
            }

            bool isDisposed;
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }




            protected virtual void Dispose(bool disposing)
            {
                // Repeated Dispose calls return early, and disposal only records the flag.
                if (isDisposed)
                    return;

                isDisposed = true;

            }


        }
    }
}
