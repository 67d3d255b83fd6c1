/*
 * Wraps an IPAddress so that copies compare by value with Equals and with ==, and can serve as
 * dictionary keys. The constructor copies the bytes of another address, and Parse and TryParse
 * produce wrapped instances.
 */
using System.Net;

namespace Utilities.Device
{
    /// <summary>
    /// An <see cref="IPAddress"/> compared by value, also with <c>==</c>, so that it can key the
    /// UUID/address dictionaries and be copied with <c>new IPAddressEx(address)</c>.
    /// </summary>
    public class IPAddressEx : IPAddress
    {
        public IPAddressEx(IPAddress address)
            : base(address.GetAddressBytes())
        {
            // The scope id is copied only for IPv6, because IPAddress throws when ScopeId is set
            // on an IPv4 address.
            if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                ScopeId = address.ScopeId;
            }
        }

        public static new IPAddressEx Parse(string ipString)
        {
            return new IPAddressEx(IPAddress.Parse(ipString));
        }

        public static bool TryParse(string ipString, out IPAddressEx address)
        {
            address = IPAddress.TryParse(ipString, out IPAddress parsed) ? new IPAddressEx(parsed) : null;
            return address != null;
        }

        public static bool operator ==(IPAddressEx value1, IPAddressEx value2)
        {
            // Two nulls are equal and a null left side never equals a non-null right side;
            // otherwise the base value comparison decides.
            return value1 is null ? value2 is null : value1.Equals(value2);
        }

        public static bool operator !=(IPAddressEx value1, IPAddressEx value2)
        {
            return !(value1 == value2);
        }

        public override bool Equals(object comparand)
        {
            return base.Equals(comparand);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
