#if NETFX_CORE
#else
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;


namespace KVMClient
{
    public static class UnitPhysicalAddress
    {
        #region Public Static Methods

        public static Task<string> GetMACAddressAsync(string ip, CancellationToken token)
        {
            return UnitPhysicalAddressLinux.GetMACAddressAsync(ip, token);
        }

        public static Task<string> GetMACAddressAsync(IPAddress ip, CancellationToken token)
        {
            return GetMACAddressAsync(ip.ToString(), token);
        }
        public static string MACAddressToFormattedString(PhysicalAddress mac)
        {
            string mac_address = string.Empty;
            foreach (byte b in mac.GetAddressBytes())
            {
                mac_address += b.ToString("X2");
            }

            return (string.IsNullOrWhiteSpace(mac_address)) ? "000000000000" : mac_address;
        }

        #endregion
    }
}
#endif
