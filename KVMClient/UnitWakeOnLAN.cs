/*
 * Sends Wake-on-LAN magic packets for a target MAC address over UDP from every active network
 * interface, and can also broadcast them. WakeUpAsync builds the packet once, then starts one
 * background task for each usable local IPv4 or IPv6 address and each of ports 7 and 9. Each task
 * first unicasts to the given destination when the address families match, then broadcasts if
 * asked. Socket errors are logged and swallowed per task, and the method completes once all tasks
 * have finished.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace KVMClient
{
    internal class UnitWakeOnLAN
    {
        private static readonly ILogger2 Log = LoggerManager.GetLogger2("C:\\Jenkins\\jenkinssv2\\workspace\\QUALETRO-4.12.00\\QUALETRO_Build-W_Solnerel_AppLayer\\KVMClient.Shared\\Portable\\UnitWakeOnLAN.cs");
        /// <summary>
        /// Unicast sends repeat 3 times and broadcasts 20 times, with a 100 ms pause between sends,
        /// so a broadcast phase lasts about 19 × 100 ms = 1.9 seconds.
        /// </summary>
        private static readonly int MaxNumberOfUnitcastAttempts = 3;
        private static readonly int MaxNumberOfBroadcastAttempts = 20;
        /// <summary>
        /// Used in place of a broadcast address on IPv6 interfaces, since IPv6 has no broadcast and
        /// this is the link-local all-nodes multicast group.
        /// </summary>
        private static readonly IPAddress IPv6AllNodesLinkLocalMulticastAddress = IPAddress.Parse("ff02::1");

        #region Public Static Methods

        public static async Task WakeUpAsync(PhysicalAddress macAddress, IPAddress destinationAddress, bool broadcastAlso = false)
        {
            // Only converts the address to bytes; the byte overload's checks, including the 6-byte
            // length, still apply.
            await WakeUpAsync(macAddress.GetAddressBytes(), destinationAddress, broadcastAlso).ConfigureAwait(continueOnCapturedContext: false);
        }

        public static async Task WakeUpAsync(byte[] macAddress, IPAddress destinationAddress, bool broadcastAlso = false)
        {
            // Because the method is async, these argument exceptions surface on the returned task
            // rather than being thrown at the call.
            if (macAddress == null)
            {
                throw new ArgumentNullException(nameof(macAddress), "MAC Address must be specified");
            }

            if (macAddress.Length != 6)
            {
                throw new ArgumentOutOfRangeException(nameof(macAddress), "MAC Address is always 6 bytes");
            }

            if (destinationAddress == null)
            {
                throw new ArgumentNullException(nameof(destinationAddress), "Destination IP address must be specified");
            }

            List<byte> packet = new List<byte>();

            // Builds the standard magic packet: 6 bytes of 0xFF followed by the MAC repeated 16
            // times, 6 + 16×6 = 102 bytes, which is why the MAC must be exactly 6 bytes.
            packet.AddRange(new byte[] { 255, 255, 255, 255, 255, 255 });

            for (int i = 0; i < 16; i++)
            {
                packet.AddRange(macAddress);
            }

            // Each port gets its own task for each local address, so one interface with one IPv4
            // and one IPv6 address yields 4 tasks.
            List<int> ports = new List<int>() { 7, 9 };
            List<Task> tasks = new List<Task>();

            // loop through all network interfaces
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback || ni.OperationalStatus != OperationalStatus.Up)
                {  // Want nothing to do with these
                    continue;
                }

                // loop through all available unicast addresses
                foreach (UnicastIPAddressInformation unicastAddress in ni.GetIPProperties().UnicastAddresses)
                {
                    if (unicastAddress.Address.AddressFamily != AddressFamily.InterNetwork &&
                        unicastAddress.Address.AddressFamily != AddressFamily.InterNetworkV6)
                    {
                        continue;
                    }

                    // for each port try sending the magic packet
                    foreach (int port in ports)
                    {
                        tasks.Add(Task.Run(async () =>
                        {
                            int wolPort = port;
                            // Binding to the local address with port 0 lets the OS pick an
                            // ephemeral port while forcing the packet out through this interface's
                            // address.
                            IPEndPoint localIpEndPoint = new IPEndPoint(unicastAddress.Address, 0);

                            // The braceless if guards the whole using block, so an IPv6 local
                            // address never unicasts to an IPv4 destination or the reverse, and no
                            // socket is opened in that case.
                            try
                            {
                                // connect on local end to network card, with no port
                                // packet must be udp unicast with target mac address as destination
                                if (unicastAddress.Address.AddressFamily == destinationAddress.AddressFamily)
                                using (UdpClient client = new UdpClient(localIpEndPoint))
                                {
                                    // Connect only fixes the default remote end so SendAsync needs
                                    // no address; for UDP no handshake takes place.
                                    client.EnableBroadcast = true;

                                    // connect on remote end with well-known WOL standard ports (7,9), udp
                                    client.Connect(destinationAddress, wolPort);

                                    for (int iter = 0; iter < MaxNumberOfUnitcastAttempts; iter++)
                                    {
                                        await client.SendAsync(packet.ToArray(), packet.Count).ConfigureAwait(continueOnCapturedContext: false);
                                        if (iter + 1 < MaxNumberOfUnitcastAttempts)
                                        {
                                            await Task.Delay(100).ConfigureAwait(continueOnCapturedContext: false);
                                        }
                                    }
                                }
                            }
                            catch (SocketException ex)
                            {
                                // A SocketException only skips the remaining unicast sends, and
                                // the broadcast phase below still runs. Other exception types
                                // fault this task and are rethrown by the await on Task.WhenAll.
                                Log.Warn($"{nameof(WakeUpAsync)} Socket Exception occurred." + Environment.NewLine + ex);
                            }

                            if (broadcastAlso)
                            {
                                // Broadcasting is limited to IPv4 and IPv6 link-local addresses;
                                // other IPv6 addresses, such as global ones, send nothing here.
                                if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork ||
                                    unicastAddress.Address.IsIPv6LinkLocal)
                                {
                                    try
                                    {
                                        using (UdpClient client = new UdpClient(localIpEndPoint))
                                        {
                                            client.EnableBroadcast = true;

                                            bool isIpv6 = unicastAddress.Address.AddressFamily == AddressFamily.InterNetworkV6;
                                            client.Connect(isIpv6 ? IPv6AllNodesLinkLocalMulticastAddress : IPAddress.Broadcast, wolPort);

                                            for (int iter = 0; iter < MaxNumberOfBroadcastAttempts; iter++)
                                            {
                                                await client.SendAsync(packet.ToArray(), packet.Count).ConfigureAwait(continueOnCapturedContext: false);
                                                if (iter + 1 < MaxNumberOfBroadcastAttempts)
                                                {
                                                    await Task.Delay(100).ConfigureAwait(continueOnCapturedContext: false);
                                                }
                                            }
                                        }
                                    }
                                    catch (SocketException ex)
                                    {
                                        Log.Warn($"{nameof(WakeUpAsync)} Socket Exception occurred." + Environment.NewLine + ex);
                                    }
                                }
                            }
                        }));
                    }
                }
            }

            // With no qualifying interface or address the list is empty, and the call completes at
            // once without sending anything.
            await Task.WhenAll(tasks).ConfigureAwait(continueOnCapturedContext: false);
        }

        #endregion
    }
}
