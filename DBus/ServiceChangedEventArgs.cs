using System;

namespace DBus
{
    public class ServiceChangedEventArgs : EventArgs
    {
        public ServiceChangedEventArgs(string state, string interfaceName)
        {
            State = state;
            InterfaceName = interfaceName;
        }

        /// <summary>
        /// ConnMan service state: idle, failure, association, configuration, ready, disconnect, online.
        /// </summary>
        public string State { get; }

        public string InterfaceName { get; }
    }
}
