using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Utilities.Internal.Shared
{
    internal static class DnsHostLookupHelper
    {
        /// <summary>
        /// At least one dot is needed and the last label must be 2 to 63 letters; labels may not
        /// start or end with '-' or '_'. A single-label name such as "localhost" and a bare IP
        /// address do not match.
        /// </summary>
        private static Regex regex = new Regex("^((?!-)(?!_)[-_a-zA-Z0-9]*(?<!-)(?<!_)\\.)+([a-zA-Z]{2,63})$", RegexOptions.Compiled);

        /// <summary>
        /// Validates that the host name is a valid host name as specified in RFC 952, 1912
        /// </summary>
        /// <param name="host">The host name to validate</param>
        /// <returns>True if the host name is valid</returns>
        public static bool IsHostValid(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return false;
            }

            return regex.IsMatch(host);
        }

        public static bool TryGetHostAddressesIPv4(string host, out string[] addresses)
        {
            return TryGetHostAddresses(host, out addresses, AddressFamily.InterNetwork);
        }

        public static bool TryGetHostAddressesIPv6(string host, out string[] addresses)
        {
            return TryGetHostAddresses(host, out addresses, AddressFamily.InterNetworkV6);
        }

        private static bool TryGetHostAddresses(string host, out string[] addresses, AddressFamily family = AddressFamily.Unspecified)
        {
            var found = false;

            if (IsHostValid(host))
            {
                string[] tempAddresses = null;

                // We need to enable dual mode (IPv4 thru IPv6 socket) before perform name resolution
                // otherwise DNS lookup may fail and return no data if host system doesn't have any global scoped IPv6 address assigned.
                typeof(Socket).GetField("s_SupportsIPv6", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, true);

                IPAddress[] ipAddresses = null;

                // Dns.GetHostAddresses method blocks for 1 or 2 seconds or longer if host doesn't exist, to prevent SM from being blocked on this call use
                // user level Task/thread to perform the host lookup with an arbitrary timeout, after which assume that name resolution request failed
                var namesResolution = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        return Dns.GetHostAddresses(host);
                    }
                    catch (SocketException)
                    {
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                    }

                    return null;
                }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);

                // After 500 ms the lookup counts as failed; the task keeps running and its result
                // is discarded.
                if (namesResolution.Wait(500))
                {
                    ipAddresses = namesResolution.Result;
                }

                if (ipAddresses != null)
                {
                    // Unspecified keeps both IPv4 and IPv6 and drops other address families.
                    if (family != AddressFamily.Unspecified)
                    {
                        tempAddresses = ipAddresses.Where(ip => ip.AddressFamily == family).Select(ip => ip.ToString()).ToArray();
                    }
                    else
                    {
                        tempAddresses = ipAddresses.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork || ip.AddressFamily == AddressFamily.InterNetworkV6).Select(ip => ip.ToString())
                            .ToArray();
                    }

                    // Addresses stay null if the lookup failed or timed out, but become an empty
                    // array when it succeeded and no address matched the family.
                    found = tempAddresses.Any();
                }

                addresses = tempAddresses;
            }
            else
            {
                addresses = null;
            }

            return found;
        }
    }
}
