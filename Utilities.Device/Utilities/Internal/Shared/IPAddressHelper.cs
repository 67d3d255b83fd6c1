/*
 * IPv4 helpers built on System.Net. They find and cache this host's own address, compare addresses
 * as numbers, and work out network and broadcast addresses from a mask. They also test subnet
 * membership, loosely validate address strings and check reachability by ping. Most methods first
 * pass their inputs through IsValidIPv4Address and return false, 0 or null for a null or non-IPv4
 * address instead of throwing. GetSubnetMask and the two-argument IsInSameSubnet read the live
 * interface table on every call, while LocalIP is looked up once and then cached.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Utilities.Internal.Shared
{
    internal static class IPAddressHelper
    {
        /// <summary>
        /// Cache behind LocalIP; it stays null until a suitable address is found.
        /// </summary>
        private static IPAddress localIP;

        public static IPAddress LocalIP
        {
            get
            {
                // If no interface gives a suitable address, the cache stays null and the full scan
                // runs again on the next access.
                if (localIP == null)
                {
                    foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (ni.OperationalStatus == OperationalStatus.Up)
                        {
                            foreach (var ip in ni.GetIPProperties().UnicastAddresses)
                            {
                                bool isPrefered = false;
                                // Platforms without duplicate address detection throw here. The
                                // address is then treated as preferred so it can still be chosen.
                                try
                                {
                                    isPrefered = ip.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred;
                                }
                                catch (Exception ex) when (ex is NotImplementedException || ex is System.PlatformNotSupportedException)
                                {
                                    isPrefered = true;
                                }

                                // The first up interface with a preferred, non-loopback IPv4
                                // address wins, in the order GetAllNetworkInterfaces returns them.
                                if (isPrefered && IsIPv4Address(ip.Address) && !IPAddress.IsLoopback(ip.Address))
                                {
                                    localIP = ip.Address;
                                    return localIP;
                                }
                            }
                        }
                    }
                }

                return localIP;
            }
        }

        public static bool IsGreaterOrEqual(this IPAddress address1, IPAddress address2)
        {
            if (!IsValidIPv4Address(address1, nameof(address1)) || !IsValidIPv4Address(address2, nameof(address2)))
            {
                return false;
            }

            return address1.IPAddressToValue() >= address2.IPAddressToValue();
        }

        public static bool IsLowerOrEqual(this IPAddress address1, IPAddress address2)
        {
            if (!IsValidIPv4Address(address1, nameof(address1)) || !IsValidIPv4Address(address2, nameof(address2)))
            {
                return false;
            }

            return address1.IPAddressToValue() <= address2.IPAddressToValue();
        }

        public static UInt32 IPAddressToValue(this IPAddress address)
        {
            if (!IsValidIPv4Address(address, nameof(address)))
            {
                return 0;
            }

            return BitConverter.ToUInt32(address.GetAddressBytes().Reverse().ToArray(), 0);
        }

        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            if (!IsValidIPv4Address(address, nameof(address)) || !IsValidIPv4Address(subnetMask, nameof(subnetMask)))
            {
                return null;
            }

            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                return null;
            }

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }

            return new IPAddress(broadcastAddress);
        }

        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            if (!IsValidIPv4Address(address, nameof(address)) || !IsValidIPv4Address(subnetMask, nameof(subnetMask)))
            {
                return null;
            }

            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                return null;
            }

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }

            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Check that the address is in the same subnet than this local interface.
        /// </summary>
        /// <param name="address1">The ip address to check</param>
        /// <param name="address2">The address of the local interface</param>
        /// <returns>True if the address is in the subnet else false.</returns>
        public static bool IsInSameSubnet(this IPAddress address1, IPAddress address2)
        {
            if (!IsValidIPv4Address(address1, nameof(address1)) || !IsValidIPv4Address(address2, nameof(address2)))
            {
                return false;
            }

            var ip1Bytes = address1.GetAddressBytes();
            var ip2Bytes = address2.GetAddressBytes();

            // The mask comes from the local interface that owns address2. If address2 is not one
            // of this host's IPv4 addresses, no mask is found and the result is false.
            if (IPAddressHelper.GetSubnetMask(address2) != null)
            {
                var subMask2Bytes = IPAddressHelper.GetSubnetMask(address2).GetAddressBytes();

                if (ip1Bytes.Length != ip2Bytes.Length)
                {
                    return false;
                }

                for (int i = 0; i < ip1Bytes.Length; i++)
                {
                    if ((ip1Bytes[i] & subMask2Bytes[i]) != (ip2Bytes[i] & subMask2Bytes[i]))
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The same test with a mask supplied by the caller, so it works for any addresses and does
        /// not read the interface table.
        /// </summary>
        public static bool IsInSameSubnet(this IPAddress address, IPAddress localAddress, IPAddress localSubnetMask)
        {
            if (!IsValidIPv4Address(address, nameof(address)) || !IsValidIPv4Address(localAddress, nameof(localAddress)) || !IsValidIPv4Address(localSubnetMask, nameof(localSubnetMask)))
            {
                return false;
            }

            var ipBytes = address.GetAddressBytes();
            var localIPBytes = localAddress.GetAddressBytes();
            var localSubMaskBytes = localSubnetMask.GetAddressBytes();

            if (ipBytes.Length != localIPBytes.Length)
            {
                return false;
            }

            for (int i = 0; i < ipBytes.Length; i++)
            {
                if ((ipBytes[i] & localSubMaskBytes[i]) != (localIPBytes[i] & localSubMaskBytes[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsIPv4Address(this IPAddress address)
        {
            return address != null && address.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// Scans every interface, whether up or not, for an IPv4 unicast entry equal to the given
        /// address and returns its mask. Returns null when the address is not local.
        /// </summary>
        public static IPAddress GetSubnetMask(this IPAddress localInterface)
        {
            foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (var uni in ni.GetIPProperties().UnicastAddresses)
                {
                    if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (localInterface.Equals(uni.Address))
                        {
                            return uni.IPv4Mask;
                        }
                    }
                }
            }

            return null;
        }

        public static bool IsDecentIPv4Address(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            var ok = true;

            var split = address.Split('.');
            if (split.Length != 4)
            {
                ok = false;
            }
            else
            {
                var ipParts = new int[4];
                for (var i = 0; i < 4; i++)
                {
                    if (!int.TryParse(split[i], out ipParts[i]))
                    {
                        ok = false;
                        break;
                    }
                    else
                    {
                        if (ipParts[i] < 0 || ipParts[i] > 255)
                        {
                            ok = false;
                            break;
                        }
                    }
                }

                if (ok)
                {
                    ok = ipParts[0] > 0;
                }
            }

            return ok;
        }

        /// <summary>
        /// True only when a ping returns Success. Each call can block for up to 10 seconds. Text
        /// that fails IsDecentIPv4Address is refused without sending a ping.
        /// </summary>
        public static bool IsIPAddressInUse(string address)
        {
            var inUse = false;

            if (IsDecentIPv4Address(address))
            {
                try
                {
                    using (var ping = new Ping())
                    {
                        if (ping.Send(address, 10000).Status == IPStatus.Success)
                        {
                            inUse = true;
                        }
                    }
                }
                catch (Exception)
                {
                    // a valid management ip must have been specified to this neighbour in order to succeed, thus an exception here should be handled as "can not be accessed"
                }
            }

            return inUse;
        }

        /// <summary>
        /// The same ping test, without the text validation.
        /// </summary>
        public static bool IsIPAddressInUse(IPAddress address)
        {
            var inUse = false;

            try
            {
                using (var ping = new Ping())
                {
                    if (ping.Send(address, 10000).Status == IPStatus.Success)
                    {
                        inUse = true;
                    }
                }
            }
            catch (Exception)
            {
                // a valid management ip must have been specified to this neighbour in order to succeed, thus an exception here should be handled as "can not be accessed"
            }

            return inUse;
        }

        /// <summary>
        /// Shared guard: true only for a non-null address of the InterNetwork family.
        /// </summary>
        static bool IsValidIPv4Address(IPAddress address, string addressName)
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
    }
}
