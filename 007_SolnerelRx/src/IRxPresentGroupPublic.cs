/*
 * Extends the read-only handle and statistics getters of IRxPresentGroupPublicImmutable with
 * events and commands. The events report display presence, OSD visibility and new statistics. The
 * commands drive the virtual screen, compositor capture, audio level and mute, monitor power
 * saving, monitor identification and focus.
 */
using System;

using Solnerel.Types;

using AppAndDevice;
using Solnerel.Device;

namespace Solnerel.Rx
{
    internal interface IRxPresentGroupPublic : IRxPresentGroupPublicImmutable
    {
        /// <summary>
        /// The tuple gives the port index, whether a display is now present there, and its video
        /// parameters.
        /// </summary>
        event EventHandler<EventArgs<(int portIndex, bool isPresent, VideoParameters videoParams)>> DisplayExistenceChanged;

        event EventHandler<EventArgs<(bool visible, bool simulateDisconnectedGuest)>> OSDVisibilityChanged;

        event EventHandler<RxStatisticsCreatedEventArgs> StatisticsCreated;

        /// <summary>
        /// True if 1 or more outputs are signal present
        /// </summary>
        bool IsAtLeastOneDisplayPresent { get; }

        void ShowVirtualScreen();
        void HideVirtualScreen();

        void CaptureVirtualScreen();

        void SetUsbFocusBorderAreaOnVirtualScreen(bool showFullscreen);

        void CaptureDisplayOutputCompositors(bool hideVirtualScreen);

        /// <summary>
        /// T is constrained to enum types, so the enum type passed picks which audio setting is
        /// targeted.
        /// </summary>
        void SetAudioLevel<T>(T audioEnumValue, int value) where T : Enum;

        void Mute<T>(T audioEnumValue, bool mute) where T : Enum;

        void SetAllMonitorsPowerSavingState(bool isActive);

        void SetMonitorIdentificationVisibility(bool isVisible);

        void SetFocus(string transmitterUuid, bool isSmartAviPresent, bool isRxUsbFocusSelected);

    } // IRxPresentGroupPublic
} // namespace Solnerel.Rx
