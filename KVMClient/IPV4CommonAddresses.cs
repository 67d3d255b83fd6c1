/*
 * Holds three IPv4 addresses, a loopback address and the minimum and maximum of a multicast range,
 * each parsed once from a literal string by the static constructor.
 */
namespace KVMClient
{
    public static class IPV4CommonAddresses
    {
        public static readonly IPV4Address Loopback;
        public static readonly IPV4Address MulticastMinimum;
        public static readonly IPV4Address MulticastMaximum;

        static IPV4CommonAddresses()
        {
            // Static readonly fields can be passed as out arguments only inside the static
            // constructor, so TryParse writes into them directly.
            IPV4Address.TryParse("127.0.0.1", out Loopback);
            IPV4Address.TryParse("224.0.1.0", out MulticastMinimum);
            IPV4Address.TryParse("239.255.255.255", out MulticastMaximum);
        }
    }
}
