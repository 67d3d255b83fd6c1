// Stand-in for Mono.Upnp (not served by NuGet): a UPnP control point that discovers devices
// with SSDP (UPnP Device Architecture 1.1, section 1): BrowseAll sends an M-SEARCH for ssdp:all
// to the SSDP group and raises DeviceAddedOrUpdated for each device announced in a search
// response or a NOTIFY ssdp:alive, from the USN, NT/ST and LOCATION headers (the device
// description is not fetched). The group address is read from MONO_UPNP_SSDP_ADDRESS, the
// protocol's 239.255.255.250 when unset.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Mono.Upnp
{
    public class DeviceType
    {
        public DeviceType(string urn)
        {
            Urn = urn;
        }

        public string Urn { get; }

        public override string ToString() => Urn;
    }

    public class Device
    {
        public Device(string udn, DeviceType type, IEnumerable<string> locations)
        {
            Udn = udn;
            Type = type;
            Locations = locations.ToList();
        }

        public string Udn { get; }

        public DeviceType Type { get; }

        public IEnumerable<string> Locations { get; }

        /// <summary>
        /// The device an SSDP message announces, or null when the message announces no device
        /// type (root device, service or plain uuid announcements, byebye messages).
        /// </summary>
        public static Device FromSsdpMessage(string message)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }

            if (headers.TryGetValue("NTS", out var nts) && nts != "ssdp:alive")
                return null;
            if (!headers.TryGetValue("USN", out var usn) || !headers.TryGetValue("LOCATION", out var location))
                return null;
            if (!headers.TryGetValue("NT", out var type) && !headers.TryGetValue("ST", out type))
                return null;

            int separator = usn.IndexOf("::", StringComparison.Ordinal);
            if (separator < 0 || !type.Contains(":device:"))
                return null;

            return new Device(usn.Substring(0, separator), new DeviceType(type), new[] { location });
        }
    }

    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(Device device)
        {
            Device = device;
        }

        public Device Device { get; }
    }

    public class Client : IDisposable
    {
        private const int SsdpPort = 1900;
        private UdpClient socket;
        private Thread receiveThread;

        public event EventHandler<DeviceEventArgs> DeviceAddedOrUpdated;

        public void BrowseAll()
        {
            if (socket != null)
                return;

            var group = IPAddress.Parse(Environment.GetEnvironmentVariable("MONO_UPNP_SSDP_ADDRESS") ?? "239.255.255.250");
            socket = new UdpClient();
            socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Client.Bind(new IPEndPoint(IPAddress.Any, SsdpPort));
            if (group.GetAddressBytes()[0] >= 224 && group.GetAddressBytes()[0] <= 239)
                socket.JoinMulticastGroup(group);

            receiveThread = new Thread(Receive) { IsBackground = true, Name = "SsdpReceive" };
            receiveThread.Start();

            var search = Encoding.ASCII.GetBytes(
                $"M-SEARCH * HTTP/1.1\r\nHOST: {group}:{SsdpPort}\r\nMAN: \"ssdp:discover\"\r\nMX: 1\r\nST: ssdp:all\r\n\r\n");
            socket.Send(search, search.Length, new IPEndPoint(group, SsdpPort));
        }

        public void Dispose()
        {
            socket?.Dispose();
            socket = null;
            receiveThread?.Join();
            receiveThread = null;
        }

        private void Receive()
        {
            var client = socket;
            try
            {
                while (true)
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    var device = Device.FromSsdpMessage(Encoding.UTF8.GetString(client.Receive(ref remote)));
                    if (device != null)
                        DeviceAddedOrUpdated?.Invoke(this, new DeviceEventArgs(device));
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
