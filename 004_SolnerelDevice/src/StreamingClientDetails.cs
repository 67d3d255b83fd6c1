/*
 * Immutable record of one streaming client: its target IP address, the lower bound of its base
 * port and its net channel base port, set only through the constructor.
 */
namespace Solnerel.Device
{
    public class StreamingClientDetails
    {
        public StreamingClientDetails(string targetIpAddress, int basePortLowerBound, int netChannelBasePort)
        {
            TargetIpAddress = targetIpAddress;
            BasePortLowerBound = basePortLowerBound;
            NetChannelBasePort = netChannelBasePort;
        }
        public string TargetIpAddress { get; }
        public int BasePortLowerBound { get; }
        public int NetChannelBasePort { get; }
    }
}
