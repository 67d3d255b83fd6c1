using System;
using AppAndDevice;
using static Solnerel.Device.NativeMethods;
using Solnerel.Types;

namespace Solnerel.Rx {
    /// <summary>
    /// Defines the public part of the IRxPresentGroup inteface
    /// </summary>
    internal interface IRxPresentGroupPublic: IRxPresentGroupPublicImmutable {
        /// <summary>
        /// Occurs when display existence has changed
        /// </summary>
        event EventHandler<DisplayExistenceEventArgs> DisplayExistenceChanged;
        /// <summary>
        /// Occurs when OSD visibility has changed
        /// </summary>
        event EventHandler<EventArgs<bool>> OSDVisibilityChanged;
        /// <summary>
        /// Gets a value indicating whether there is at least one display present
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is at least one display present; otherwise, <c>false</c>.
        /// </value>
        bool IsAtLeastOneDisplayPresent { get; }
        /// <summary>
        /// Shows the virtual screen
        /// </summary>
        void ShowVirtualScreen();
        /// <summary>
        /// Hides the virtual screen
        /// </summary>
        void HideVirtualScreen();
        /// <summary>
        /// Captures the virtual screen
        /// </summary>
        void CaptureVirtualScreen();
        /// <summary>
        /// Captures all display outputs
        /// </summary>
        void CaptureDisplayOutputCompositors(bool hideVirtualScreen);
        /// <summary>
        /// Sets the audio level for audio enumeration value <paramref name="audioEnumValue"/> with value <paramref name="value"/>
        /// </summary>
        /// <param name="audioEnumValue">The audio enum value.</param>
        /// <param name="value">The value.</param>
        void SetAudioLevel<T>(T audioEnumValue, int value) where T : Enum;
        /// <summary>
        /// Mutes the specified audio enumeration value <paramref name="audioEnumValue"/>
        /// </summary>
        /// <param name="audioEnumValue">The audio enum value.</param>
        /// <param name="mute">if set to <c>true</c> [mute].</param>
        void Mute<T>(T audioEnumValue, bool mute) where T : Enum;
        /// <summary>
        /// Sets all monitors power saving state.
        /// </summary>
        /// <param name="isActive">if set to <c>true</c> [is active].</param>
        void SetAllMonitorsPowerSavingState(bool isActive);
        /// <summary>
        /// Sets the identification visibility of all monitors
        /// </summary>
        /// <param name="isVisible">Indicates if the visibility attribute is set.</param>
        void SetMonitorIdentificationVisibility(bool isVisible);
        /// <summary>
        /// Sets the focus to the specified partner uuid.
        /// </summary>
        /// <param name="transmitterUuid">The transmitter uuid</param>
        void SetFocus(string transmitterUuid);
    }
}
