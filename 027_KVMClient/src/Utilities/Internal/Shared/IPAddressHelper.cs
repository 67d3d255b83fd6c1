using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Linq;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// Helper class to handle IP address for LAN or local subnet.
    /// </summary>
    internal static class IPAddressHelper
    {
        /// <summary>
        /// Cached after the first non-null lookup, and never refreshed after that.
        /// </summary>
        static IPAddress localIP;

        /// <summary>
        /// Gets the local IP (not the Loop-Back or Auto-IP address found in 169.x.x.x).
        /// </summary>
        public static IPAddress LocalIP
        {
            get
            {
                if (localIP == null)
                {
                    foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (ni.OperationalStatus == OperationalStatus.Up)
                        {
                            foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                            {
                                bool preferred;
                                try
                                {
                                    // Some platforms do not implement DAD state. When it is
                                    // unavailable, the address is treated as preferred.
                                    preferred = ip.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred;
                                }
                                catch (Exception ex) when (ex is NotImplementedException || ex is PlatformNotSupportedException)
                                {
                                    preferred = true;
                                }

                                if (preferred && IsIPv4Address(ip.Address))
                                {
                                    // Returns the first matching address found. If none matches,
                                    // returns null, and a later call scans the interfaces again.
                                    if (!IPAddress.IsLoopback(ip.Address))
                                    {
                                        localIP = ip.Address;
                                        return localIP;
                                    }
                                }
                            }
                        }
                    }
                }

                return localIP;
            }
        }

        /// <summary>
        /// Determines whether 'address1' supplied is greater or equal 'address2'.
        /// </summary>
        /// <param name="address1">The address1 to verify if is greater or equal to address2.</param>
        /// <param name="address2">The address2 to verify if is greater or equal to Address1.</param>
        public static bool IsGreaterOrEqual(this IPAddress address1, IPAddress address2)
        {
            if (!IsValidIPv4Address(address1, nameof(address1)) || !IsValidIPv4Address(address2, nameof(address2)))
            {
                return false;
            }

            return IPAddressToValue(address1) >= IPAddressToValue(address2);
        }

        /// <summary>
        /// Determines whether 'address1' supplied is lower or equal 'address2'.
        /// </summary>
        /// <param name="address1">The address1 to verify if is lower or equal to address2.</param>
        /// <param name="address2">The address2 to verify if is lower or equal to Address1.</param>
        public static bool IsLowerOrEqual(this IPAddress address1, IPAddress address2)
        {
            if (!IsValidIPv4Address(address1, nameof(address1)) || !IsValidIPv4Address(address2, nameof(address2)))
            {
                return false;
            }

            return IPAddressToValue(address1) <= IPAddressToValue(address2);
        }

        /// <summary>
        /// Converts an IP address into an identification value that can then be compared to another value and see if the value is greater or lower.
        /// This method is useful when looking through IP addresses to see if one is contained within another one.
        /// </summary>
        /// <param name="address">The IP address to turn into a value.</param>
        public static uint IPAddressToValue(this IPAddress address)
        {
            if (!IsValidIPv4Address(address, nameof(address)))
            {
                return 0;
            }

            var addressBytes = address.GetAddressBytes().Reverse().ToArray();
            return BitConverter.ToUInt32(addressBytes, 0);
        }

        /// <summary>
        /// Gets the broadcast IP for a subnet using the subnet mask.
        /// </summary>
        /// <param name="address">The network IP address from which to generate the Broadcast IP address.</param>
        /// <param name="subnetMask">The subnet mask from which to generate the broudcast IP address.</param>
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            if (!IsValidIPv4Address(address, nameof(address)) || !IsValidIPv4Address(subnetMask, nameof(subnetMask)))
            {
                return null;
            }

            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                return null;

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }

            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Gets the network address from an IPAddress and its subnet mask.
        /// </summary>
        /// <param name="address">The network IP address from which to generate the Broadcast IP address.</param>
        /// <param name="subnetMask">The subnet mask from which to generate the broudcast IP address.</param>
        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            if (!IsValidIPv4Address(address, nameof(address)) || !IsValidIPv4Address(subnetMask, nameof(subnetMask)))
            {
                return null;
            }

            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                return null;

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & subnetMaskBytes[i]);
            }

            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Determines whether the IP Address in question is in the same subnet as our Local IP Address.
        /// </summary>
        /// <param name="address1">The address1 to verify if is in the same subnet as address2.</param>
        /// <param name="address2">The address2 to verify if is in the same subnet as address1.</param>
        public static bool IsInSameSubnet(this IPAddress address1, IPAddress address2)
        {
            if (!IsValidIPv4Address(address1, nameof(address1)) || !IsValidIPv4Address(address2, nameof(address2)))
            {
                return false;
            }

            // The local names are swapped. address2Bytes holds address1, and the mask comes from
            // address2, which must be an address on a local interface. If no interface has
            // address2, the method returns false.
            var address2Bytes = address1.GetAddressBytes();
            var localAddressBytes = address2.GetAddressBytes();

            var localSubnetMask = address2.GetSubnetMask();

            if (localSubnetMask != null)
            {
                var subnetMaskBytes = localSubnetMask.GetAddressBytes();

                if (address2Bytes.Length != localAddressBytes.Length)
                    return false;

                for (var i = 0; i < address2Bytes.Length; i++)
                {
                    if ((address2Bytes[i] & subnetMaskBytes[i]) != (localAddressBytes[i] & subnetMaskBytes[i]))
                        return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the IP Address in question is in the same subnet as our Local IP Address.
        /// </summary>
        /// <param name="address">The address to verify if is in the same subnet.</param>
        /// <param name="localAddress">The local IP address.</param>
        /// <param name="localSubnetMask">The local subnet mask.</param>
        public static bool IsInSameSubnet(this IPAddress address, IPAddress localAddress, IPAddress localSubnetMask)
        {
            if (!IsValidIPv4Address(address, nameof(address)) || !IsValidIPv4Address(localAddress, nameof(localAddress)) ||
                !IsValidIPv4Address(localSubnetMask, nameof(localSubnetMask)))
            {
                return false;
            }

            var addressBytes = address.GetAddressBytes();
            var localAddressBytes = localAddress.GetAddressBytes();

            var subnetMaskBytes = localSubnetMask.GetAddressBytes();

            if (addressBytes.Length != localAddressBytes.Length)
                return false;

            for (var i = 0; i < addressBytes.Length; i++)
            {
                if ((addressBytes[i] & subnetMaskBytes[i]) != (localAddressBytes[i] & subnetMaskBytes[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified address is an IPv4 address.
        /// </summary>
        /// <param name="address">The address to validate if it is an IPv4 address.</param>
        public static bool IsIPv4Address(this IPAddress address) => address != null && address.AddressFamily == AddressFamily.InterNetwork;

        /// <summary>
        /// Returns the IP address Subnet mask.
        /// </summary>
        /// <param name="localInterface">The local interface IP to get the subnet mask from.</param>
        public static IPAddress GetSubnetMask(this IPAddress localInterface)
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (var ip in nic.GetIPProperties().UnicastAddresses)
                {
                    // Needs an exact address match on a local interface. Throws on null
                    // localInterface.
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork && localInterface.Equals(ip.Address))
                    {
                        return ip.IPv4Mask;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the specified address is a valid IPv4 address.
        /// </summary>
        /// <param name="address">The IP address.</param>
        private static bool IsValidIPv4Address(IPAddress address, string addressName)
        {
            if (address == null)
            {
                return false;
            }

            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified address is a valid IPv4 decent address.
        /// </summary>
        /// <param name="address">The IP address.</param>
        public static bool IsDecentIPv4Address(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            var isIPv4OK = true;

            var addressParts = address.Split('.');
            if (addressParts.Length != 4)
            {
                isIPv4OK = false;
            }
            else
            {
                var addressNumericParts = new int[4];

                for (var i = 0; i < 4; i++)
                {
                    if (!int.TryParse(addressParts[i], out addressNumericParts[i]))
                    {
                        isIPv4OK = false;
                        break;
                    }

                    if (addressNumericParts[i] < 0 || addressNumericParts[i] > 255)
                    {
                        isIPv4OK = false;
                        break;
                    }
                }

                if (isIPv4OK)
                {
                    isIPv4OK = (addressNumericParts[0] > 0); // The first byte is invalid
                }
            }

            return isIPv4OK;
        }

        /// <summary>
        /// Determines whether the specified IP address is in use.
        /// </summary>
        /// <param name="address">The IP address to validate.</param>
        public static bool IsIPAddressInUse(string address)
        {
            var isInUse = false;

            if (IsDecentIPv4Address(address))
            {
                try
                {
                    using (var ping = new Ping())
                    {
                        // Blocks for up to 10 seconds. Any ping error or missing reply counts as
                        // not in use.
                        if (ping.Send(address, 10000).Status == IPStatus.Success)
                        {
                            isInUse = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return isInUse;
        }

        /// <summary>
        /// Determines whether the specified IP address is in use.
        /// </summary>
        /// <param name="address">The IP address to validate.</param>
        public static bool IsIPAddressInUse(IPAddress address)
        {
            var isInUse = false;

            try
            {
                using (var ping = new Ping())
                {
                    // Unlike the string overload, this does no validation first. A null address
                    // ends up in the catch block and gives false.
                    if (ping.Send(address, 10000).Status == IPStatus.Success)
                    {
                        isInUse = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return isInUse;
        }
    }
}
