using System;
using AppAndDevice;
using Solnerel.Device.Interfaces;

namespace Solnerel.Device
{
    /// <summary>
    /// Updated is raised after transmitter states or addresses change.
    /// TransmittersCollectionChangedHandler is the entry point for changes to the transmitter
    /// collection.
    /// </summary>
    public interface IUuidAddressInterdependencyControllerEvents
    {
        // Updates other modules that the transmitter states and/or addresses have updated
        event EventHandler<EventArgs<UuidAddressInterdependencyCompleteStatus>> Updated;

        void TransmittersCollectionChangedHandler(object sender, EventArgs e);
    }
}
