using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace KVMClient
{
    /// <summary>
    /// The addresses a unit is reached at; the first is the primary one.
    /// </summary>
    public class UnitUri
    {
        private readonly List<Uri> uris = new List<Uri>();

        public UnitUri()
        {
        }

        public UnitUri(Uri uri)
        {
            if (uri != null)
                uris.Add(uri);
        }

        public UnitUri(string uri) : this(new Uri(uri))
        {
        }

        public Uri Primary => uris.FirstOrDefault();

        public IEnumerable<Uri> Uris => uris;

        /// <summary>
        /// The host of the primary address.
        /// </summary>
        public string Host => Primary?.Host;

        // The unit monitors keep plain Uris: a Uri stands for a UnitUri with that one
        // address, and a UnitUri for its primary address.
        public static implicit operator UnitUri(Uri uri) => uri == null ? null : new UnitUri(uri);

        public static implicit operator Uri(UnitUri uri) => uri?.Primary;

        /// <summary>
        /// The first address whose host is an IPv6 address, or null.
        /// </summary>
        public Uri TryResolveIPv6()
        {
            return uris.FirstOrDefault(u => IPAddress.TryParse(u.Host.Trim('[', ']'), out var address) && address.AddressFamily == AddressFamily.InterNetworkV6);
        }

        public override string ToString() => Primary?.ToString() ?? string.Empty;
    }
}
