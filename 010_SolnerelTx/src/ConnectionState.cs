/*
 * Base connection record keyed by a serial number that cannot change after construction, with a
 * name, user, master flag and connected flag that can be changed.
 */
using Solnerel.Types;

namespace Solnerel.Tx
{
    public class ConnectionState : IDeepCloneable
    {
        public ConnectionState(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public string SerialNumber { get; }

        public string FriendlyName { get; set; }

        public string UserName { get; set; }

        public bool IsMaster { get; set; }

        public bool IsConnected { get; set; }

        /// <summary>
        /// Returns a new ConnectionState that copies all five properties; the strings are shared,
        /// which is harmless because strings are immutable.
        /// </summary>
        public object DeepClone()
        {
            return new ConnectionState(SerialNumber)
            {
                FriendlyName = FriendlyName,
                IsMaster = IsMaster,
                UserName = UserName,
                IsConnected = IsConnected,
            };
        }
    }
}
