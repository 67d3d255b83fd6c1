/*
 * Declares the AV controller's event surface: five events it raises (stream information, audio
 * glitches, I/O statistics, thumbnails and automatically destroyed servers) and handler methods it
 * exposes for device, settings and network-client notifications.
 */
using System;

using AppAndDevice;

using Solnerel.Device;
using Solnerel.KeepAlive;
using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Tx
{
    internal interface IAVControllerEvents
    {
        event EventHandler<EventArgs<StreamInformation>> StreamInformationChanged;
        event EventHandler<EventArgs<AudioGlitchOccurrence>> AudioGlitchDetected;
        event EventHandler<IOStatisticsCreatedEventArgs> StatisticsCreated;
        event EventHandler<ThumbnailChangedEventArgs> ThumbnailChanged;
        event EventHandler<ServerAutomaticallyDestroyedEventArgs> ServerAutomaticallyDestroyed;

        /// <summary>
        /// Each handler has the (object sender, TEventArgs e) shape of EventHandler, so it can be
        /// subscribed as a method group to an event that raises the same argument type.
        /// </summary>
        void VinCableDetectedHandler(object sender, XMSLVinCableDetectedEventArgs e);
        void AnalogAoutCableDetectedHandler(object sender, XMSLAnalogAoutCableDetectedEventArgs e);
        void InputSignalChangedHandler(object sender, InputSignalChangedEventArgs e);
        void NetServerIsReadyHandler(object sender, XMSLNetServerEventArgs e);
        void AudioGlitchDetectedHandler(object sender, XMSLAudioGlitchedEventArgs e);
        void MonitorHotPlugDetectedHandler(object sender, XMSLMonitorHotPlugDetectedEventArgs e);

        void TxSettingsChangedHandler(object sender, EventArgs<TxSettings> e);
        void CriticalModuleChangedHandler(object sender, System.EventArgs e);

        void NetClientConnectionChangedHandler(object sender, XMSLNetClientConnectionEventArgs e);
    }
}
