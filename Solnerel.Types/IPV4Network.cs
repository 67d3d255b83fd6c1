/*
 * Holds an IPv4 network as an address string and a prefix bit count, printed as "address/24".
 * Equality and hashing compare the raw string without parsing it, so the same address written two
 * different ways counts as two networks. DeepClone copies both values through a private
 * parameterless constructor.
 */
namespace Solnerel.Types
{
    public class IPV4Network : IDeepCloneable
    {
        public IPV4Network(string ipAddress, int netmaskBitCount)
        {
            IPAddress = ipAddress;
            NetmaskBitCount = netmaskBitCount;
        }

        /// <summary>
        /// Gives DeepClone an empty object to fill.
        /// </summary>
        private IPV4Network()
        { }

        public string IPAddress { get; set; }

        public int NetmaskBitCount { get; set; }

        public override bool Equals(object? obj)
        {
            // Null or any other type returns false. There is no exact-type check, so a derived
            // instance can compare equal from this side.
            if (!(obj is IPV4Network network))
                return false;

            return IPAddress == network.IPAddress &&
                NetmaskBitCount == network.NetmaskBitCount;
        }

        public override int GetHashCode()
        {
            int hash = (IPAddress?.GetHashCode() ?? 0);
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += NetmaskBitCount.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return IPAddress + "/" + NetmaskBitCount.ToString();
        }

        public virtual object DeepClone()
        {
            return DeepClone(new IPV4Network());
        }

        protected IPV4Network DeepClone(IPV4Network obj)
        {
            obj.IPAddress = IPAddress;
            obj.NetmaskBitCount = NetmaskBitCount;
            return obj;
        }
    }
}
