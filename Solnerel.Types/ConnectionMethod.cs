namespace Solnerel.Types
{
    /// <summary>
    /// Indicates the method to use to lookup devices on the IP network when attempting to connect to the targeted device.
    /// </summary>
    public enum ConnectionMethod
    {
        /// <summary>
        /// Always avertise devices using UDP first, then attempt to connect using TCP directly to the devices that are correctly advertised. Wait up to 5 seconds after each connection with TCP to receive a stability advertisement.
        /// </summary>
        OptimizeLatencyStability,

        /// <summary>
        /// Try to advertise using UDP first, and then try to connect with TCP to all devices that do respond and reply with advertisements. However, if no advertisement is received after 3 seconds, try to connect to every device's supposed IP address. Wait up to 5 seconds after each TCP connection to receive a stability advertisement.
        /// </summary>
        OptimizeConnectTime,
        Client,
        Stabilize = OptimizeLatencyStability,
        IPv4HwVC = OptimizeLatencyStability,
        Unicast = OptimizeLatencyStability,
        Low_latency = OptimizeConnectTime,
    }
}
