/*
 * Handlers an information controller exposes for stream, EDID, connection, settings, network,
 * thumbnail and USB-count changes. Several take plain EventArgs and so receive no data beyond the
 * sender.
 */
using AppAndDevice;

using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Tx
{
    public interface ITxInformationControllerEvents
    {
        void StreamInformationChangedHandler(object s, EventArgs<StreamInformation> e);
        void TransmitterEDIDSettingsChangedHandler(object s, System.EventArgs e);
        void ConnectionChangedHandler(object s, System.EventArgs e);
        void TxSettingsChangedHandler(object sender, AppAndDevice.EventArgs<TxSettings> e);
        void NetworkChangedHandler(object sender, System.EventArgs e);
        void OnThumbnailChanged(object sender, ThumbnailChangedEventArgs e);
        void TooManyUsbDevicesConnectedHandler(object s, System.EventArgs e);
    }
}
