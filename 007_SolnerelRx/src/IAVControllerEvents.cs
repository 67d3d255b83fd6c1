using System;
using Solnerel.Device;

using AppAndDevice;

namespace Solnerel.Rx
{
    /// <summary>
    /// The events are raised by the controller, and the handler methods are subscribed to other
    /// controllers' events.
    /// </summary>
    public interface IAVControllerEvents
    {
        /// <summary>
        /// visible gives OSD visibility; simulateDisconnectedGuest tells listeners to treat a shown
        /// guest as disconnected.
        /// </summary>
        event EventHandler<EventArgs<(bool visible, bool simulateDisconnectedGuest)>> OSDVisibilityChanged;

        /// <summary>
        /// This is moved here from the statistics controller. Eventually it should not exist here either
        /// but it needs to be moved from receiverUI and U-Sync which go through it
        /// </summary>
        event EventHandler<RxStatisticsCreatedEventArgs> StatisticsCreated;

        /// <summary>
        /// This is moved here from the statistics controller. Eventually it should not exist here either
        /// but it needs to be moved from receiverUI and U-Sync which go through it
        /// </summary>
        event EventHandler<EventArgs<AudioGlitchOccurrence>> AudioGlitchDetected;

        /// <summary>
        /// This is moved here from the statistics controller. Eventually it should not exist here either
        /// but it needs to be moved from receiverUI and U-Sync which go through it
        /// </summary>
        event EventHandler<EventArgs<LatencyStatistic>> LatencyStatisticsUpdated;

        /// <summary>
        /// This is moved here from the statistics controller. Eventually it should not exist here either
        /// but it needs to be moved from receiverUI and U-Sync which go through it
        /// </summary>
        event EventHandler<EventArgs<FrameSkippedOccurence>> FrameSkippedDetected;

        /// <summary>
        /// The bool carries the new power-saving state of the monitors.
        /// </summary>
        event EventHandler<EventArgs<bool>> OSDMonitorsPowerSavingChanged;

        /// <summary>
        /// Runs when receiver settings change; the new settings arrive in the event args.
        /// </summary>
        void RxSettingsChangedHandler(object sender, EventArgs<Types.RxSettings> e);

        /// <summary>
        /// Runs when a monitor is plugged in or unplugged.
        /// </summary>
        void MonitorHotPlugDetectedHandler(object sender, XMSLMonitorHotPlugDetectedEventArgs e);

        /// <summary>
        /// Runs when an analog audio-out cable is detected.
        /// </summary>
        void AnalogAoutCableDetectedHandler(object sender, XMSLAnalogAoutCableDetectedEventArgs e);

        void InputSignalChangedHandler(object sender, InputSignalChangedEventArgs e);

        /// <summary>
        /// Runs when a first frame is ready.
        /// </summary>
        void FirstFrameReadyHandler(object sender, XMSLFirstFrameReadyEventArgs e);

        void AudioGlitchDetectedHandler(object sender, XMSLAudioGlitchedEventArgs e);

        void LatencyStatisticsUpdatedHandler(object sender, XMSLLatencyStatEventArg e);

        /// <summary>
        /// Runs when a skipped frame is reported.
        /// </summary>
        void FrameSkippedHandler(object sender, XMSLSkipFrameEventArgs e);

        /// <summary>
        /// The plain EventArgs carry no data, so the handler must read the current USB information
        /// itself.
        /// </summary>
        void UsbInformationChangedHandler(object sender, EventArgs e);

        void AuthenticationChangedHandler(object s, EventArgs e);
    }
} // namespace Solnerel.Rx
