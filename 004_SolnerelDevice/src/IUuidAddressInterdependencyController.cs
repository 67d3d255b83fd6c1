/*
 * Defines calls that add, update and remove links between a UUID and an IP address per connection
 * type, plus one that removes them all.
 */
using System;
using Solnerel.Device.Interfaces;
using Utilities.Device;

namespace Solnerel.Device
{
    public interface IUuidAddressInterdependencyController : IController, IDisposable, IDeviceEvent, IUuidAddressInterdependencyControllerEvents
    {
        /// <summary>
        /// Add, update and remove default to unicast when no connection type is given.
        /// </summary>
        void AddInterdependency(string uuid, IPAddressEx address, ConnectionType connectionType = ConnectionType.Unicast);

        void UpdateInterdependency(string uuid, IPAddressEx address, ConnectionType connectionType = ConnectionType.Unicast);

        void RemoveInterdependency(string uuid, ConnectionType connectionType = ConnectionType.Unicast);

        void RemoveAllInterdependency();
    }
}
