#if NETFX_CORE
#else
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace KVMClient
{
    internal static class UnitPhysicalAddressLinux
    {
        private static readonly string ArpPath = "/proc/net/arp";

        #region Public Static Methods

        public static Task<string> GetMACAddressAsync(string ip, CancellationToken token)
        {
            return GetMACAddressAsync(IPAddress.Parse(ip), token);
        }

        public static async Task<string> GetMACAddressAsync(IPAddress ip, CancellationToken token)
        {
            if (!token.IsCancellationRequested && File.Exists(UnitPhysicalAddressLinux.ArpPath))
            {
                try
                {
                    using (StreamReader file = new StreamReader(UnitPhysicalAddressLinux.ArpPath))
                    {
                        string line;
                        // skip the header line
                        await file.ReadLineAsync().ConfigureAwait(false);
                        string addressIP = ip.ToString();
                        while ((line = await file.ReadLineAsync().ConfigureAwait(false)) != null && !token.IsCancellationRequested)
                        {
                            string[] parts = line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                            if (parts[0] == addressIP && parts.Length >= 4 && parts[3] != "00:00:00:00:00:00")
                            {
                                return parts[3].ToUpperInvariant().Replace(":", string.Empty);
                            }
                        }
                    }
                }
                catch (System.Exception ex) when (ex is System.IO.IOException || ex is System.Security.SecurityException) { }
            }

            return "000000000000";
        }

        #endregion
    }
}
#endif
