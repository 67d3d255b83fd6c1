/*
 * Turns a unit snapshot's URI host, or any string, into an IPV4Address; a null snapshot, an empty
 * string or a failed parse yields null.
 */
using KVMClient;

namespace Solnerel.Device
{
    public static class IPV4AddressExtensions
    {
        public static IPV4Address GetAddress(this UnitSnapshot snapshot)
        {
            return snapshot?.Uri.Host.AsIPV4Address();
        }

        public static IPV4Address AsIPV4Address(this string address)
        {
            IPV4Address target = null;

            if (!string.IsNullOrEmpty(address))
                IPV4Address.TryParse(address, out target);

            return target;
        }
    }
}
