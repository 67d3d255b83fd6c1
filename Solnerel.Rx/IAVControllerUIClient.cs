using System;

using Solnerel.Types;

namespace Solnerel.Rx
{
    /// <summary>
    /// The message exchanges request initiated by the UI layer
    /// </summary>
    public interface IAVControllerUIClient
    {
        /// <summary>
        /// Classes that instance the controller are encouraged to invoke the volume/mute interface indirectly, using <see cref="IWindowUIClient"/>
        /// instead. The rationale is that the <see cref="IWindowUIClient"/> implementation data classes implement
        /// EventArgs which guarantees that the intermediate code won't have type mismatches.
        /// </summary>
        /// <typeparam name="T">An RxAudioSettings or RxVuMeterSettings</typeparam>
        /// <param name="audioEnumValue">Which audio or VU Meter is targeted: RxAudioSettings or RxVuMeterSettings</param>
        /// <param name="value">A value from 0 to 100. 0 indicates mute</param>
        void SetAudioLevel<T>(T audioEnumValue, int value) where T : Enum;

        /// <summary>
        /// Classes that instance the controller are encouraged to invoke the volume/mute interface indirectly, using <see cref="IWindowUIClient"/>
        /// instead. The rationale is that the <see cref="IWindowUIClient"/> implementation data classes implement
        /// EventArgs which guarantees that the intermediate code won't have type mismatches.
        /// </summary>
        /// <typeparam name="T">An RxAudioSettings or RxVolumeSettings</typeparam>
        /// <param name="audioEnumValue">Which audio settings is targeted: RxAudioSettings or RxVolumeSettings</param>
        /// <param name="mute">True to mute, false to restore level previously set before mute</param>
        void Mute<T>(T audioEnumValue, bool mute) where T : Enum;

        /// <summary>
        /// Applies the orientation to a single display output only.
        /// </summary>
        void SetOrientation(RxDisplayOutputId outputId, Utilities.Device.MonitorOrientation orientation);

        void ShowOSD();

        void HideOSD();

        void CaptureOSD();

        /// <summary>
        /// When hideVirtualScreen is true, the virtual screen is left out of the capture.
        /// </summary>
        void CaptureDisplayOutputCompositors(bool hideVirtualScreen);

        void EnterMonitorsPowerSaving();

        /// <summary>
        /// forceUpdate defaults to false; pass true to apply the change even if the state looks
        /// unchanged.
        /// </summary>
        void LeaveMonitorsPowerSaving(bool forceUpdate = false);

        /// <summary>
        /// Shows or hides the identification on every monitor.
        /// </summary>
        void SetMonitorIdentificationVisibility(bool isVisible);
    }
}
