/*
 * Immutable event data that identifies a streaming client by its target IP address, base port and
 * net channel port, all set once in the constructor.
 */
using System;

namespace Solnerel.Device
{
    public class ServerAutomaticallyDestroyedEventArgs : EventArgs
    {
        public ServerAutomaticallyDestroyedEventArgs(string targetIPAddress, int basePort, int netChannelPort)
        {
            TargetIPAddress = targetIPAddress;
            BasePort = basePort;
            NetChannelPort = netChannelPort;
        }

        public string TargetIPAddress { get; }
        public int BasePort { get; }
        public int NetChannelPort { get; }
    }
}
