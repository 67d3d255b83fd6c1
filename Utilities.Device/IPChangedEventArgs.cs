using System;

namespace Utilities.Device
{
    /// <summary>
    /// The event raised when we detect IP Adress changes on ethernet interfaces
    /// </summary>
    public class IPChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The IP address is passed through as given; for non-ADD operations NetInterfaceMonitor
        /// supplies the friendly text from ToFriendlyString, so it is "None" after a delete rather
        /// than empty.
        /// </summary>
        public IPChangedEventArgs(OperationType operation, string interfaceName, string ipAddress)
        {
            Operation = operation;
            InterfaceName = interfaceName;
            IPAddress = ipAddress;
        }

        /// <summary>
        /// Type of the IP change operation: a new IP was added or the previous one was deleted
        /// </summary>
        public OperationType Operation { get; }

        /// <summary>
        /// The exact name of the NetInterface being affected
        /// </summary>
        public string InterfaceName { get; }

        /// <summary>
        /// The IP address that have been added, or none if deleted
        /// </summary>
        public string IPAddress { get; }

        /// <summary>
        /// ToString override to print out arguments in a logfriendly style.
        /// </summary>
        /// <returns>The string that should be printed in logfile for this object</returns>
        public override string ToString()
        {
            return $"{nameof(Operation)}={Operation} | {nameof(InterfaceName)}={InterfaceName} | "
                + nameof(IPAddress) + "=" + IPAddress;
        }
    }
}
