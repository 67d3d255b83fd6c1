using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Solnerel.Device
{
    /// <summary>IPv4 address of a network interface, as <see cref="NetworkHelper"/> reads it.</summary>
    public static class NetworkInterfaceExtensions
    {
        /// <summary>The interface's first unicast IPv4 address, or null when it has none.</summary>
        public static string GetIPv4Address(this NetworkInterface networkInterface)
        {
            return networkInterface.GetIPProperties().UnicastAddresses
                .FirstOrDefault(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString();
        }

        public static bool HasIPv4Address(this NetworkInterface networkInterface)
        {
            return networkInterface.GetIPv4Address() != null;
        }
    }
}
