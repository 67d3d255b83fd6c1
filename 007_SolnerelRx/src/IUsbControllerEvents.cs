using System;

using Solnerel.Types;

using AppAndDevice;
using Solnerel.Device;

namespace Solnerel.Rx
{
    /// <summary>
    /// Raises digitizer and mass-storage events and handles focus, window and user activity
    /// changes.
    /// </summary>
    public interface IUsbControllerEvents
    {
        /// <summary>
        /// The string carries the touched digitizer's identifier.
        /// </summary>
        event EventHandler<EventArgs<string>> UsbDigitizerTouched;

        /// <summary>
        /// Carries whether the device went to OSD, the device itself, and the reason it was forced.
        /// </summary>
        event EventHandler<EventArgs<(bool forcedToOSD, USBDeviceInfo usbDeviceInfo, ForceUsbType forceUsbType)>> MassStorageForcedToLocalReady;

        /// <summary>
        /// Event triggered when a new unidentified digitizer is detected.
        /// </summary>
        /// <remarks>This notification is used to provide data to any digitizer identifcation-dependent functionality such as hotkeys.</remarks>
        event EventHandler NewUnidentifiedDigitizerDetected;

        /// <summary>
        /// Runs when the UUID-address interdependency controller updates.
        /// </summary>
        void UuidAddressInterdependencyControllerUpdatedHandler(object sender, EventArgs e);

        /// <summary>
        /// Runs when receiver settings change.
        /// </summary>
        void RxSettingsChangedHandler(object sender, EventArgs<Types.RxSettings> e);

        /// <summary>
        /// Runs when common information changes.
        /// </summary>
        void CommonInformationChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// The tuple carries display-output display presence, as well as whether the guest being displayed, if any,
        /// was displayed as the result of a switch from local console.
        /// </summary>
        void OSDVisibilityChangedHandler(object sender, EventArgs<(bool visible, bool simulateDisconnectedGuest)> e);

        /// <summary>
        /// Runs when USB focus changes.
        /// </summary>
        void UsbFocusChangedEventHandler(object sender, XMSLSelectUsbFocusEventArgs eventArgs);

        /// <summary>
        /// To handle the event triggered when a digitizer is touched.
        /// </summary>
        void UsbDigitizerTouchedEventHandler(object sender, XMSLUsbDigitizerTouchedEventArgs eventArgs);

        /// <summary>
        /// To be handled when the Receiver's main window is shown.
        /// </summary>
        void MainWindowShownHandler(object sender, EventArgs eventArgs);

        /// <summary>
        /// To be handled when the Receiver's main window is hidden.
        /// </summary>
        void MainWindowHiddenHandler(object sender, EventArgs eventArgs);

        /// <summary>
        /// Runs when the user becomes active.
        /// </summary>
        void UserActiveEventHandler(object sender, EventArgs eventArgs);

        /// <summary>
        /// Runs when authentication changes.
        /// </summary>
        void AuthenticationChangedHandler(object sender, EventArgs eventArgs);

        /// <summary>
        /// Runs when the receiver USB focus is selected.
        /// </summary>
        void RxUsbFocusSelectedHandler(object sender, XMSLRxUsbFocusSelectedEventArgs eventArgs);

        /// <summary>
        /// This handler is triggered when the device idle status changed.
        /// </summary>
        void VirtualUsbDeviceIdleChangedHandler(object sender, XMSLVirtualUsbDeviceIdleEventArgs eventArgs);
    }
}
