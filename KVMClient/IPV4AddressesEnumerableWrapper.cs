using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace KVMClient
{
    /// <summary>
    /// The IPv4 addresses of a network scan: single addresses first (those outside every range),
    /// then each range's usable addresses, as the Uris the unit contact clients are given.
    /// </summary>
    public class IPV4AddressesEnumerableWrapper : IEnumerable<Uri>
    {
        private readonly List<string> ipv4Addresses;

        private readonly List<IPV4AddressRange> ipv4Ranges;

        public IPV4AddressesEnumerableWrapper(IEnumerable<string> ipv4Addresses, IEnumerable<IPV4AddressRange> ipv4Ranges)
        {
            this.ipv4Ranges = ipv4Ranges?.Where(r => r != null).ToList() ?? new List<IPV4AddressRange>();
            // An address that a range already holds is scanned once, with its range.
            this.ipv4Addresses = (ipv4Addresses ?? Enumerable.Empty<string>())
                .Where(ip => !(IPV4Address.TryParse(ip, out IPV4Address parsedIp) && this.ipv4Ranges.Any(r => r.Contains(parsedIp))))
                .ToList();

            UsableAddressCount = this.ipv4Addresses.Count + this.ipv4Ranges.Sum(r => r.UsableAddressCount);
        }

        public int UsableAddressCount { get; }

        public IEnumerator<Uri> GetEnumerator()
        {
            return this.ipv4Addresses.Select(ip => new Uri("http://" + ip))
                .Concat(this.ipv4Ranges.SelectMany(r => r))
                .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
