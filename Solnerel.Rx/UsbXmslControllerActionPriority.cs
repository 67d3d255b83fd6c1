namespace Solnerel.Rx
{
    /// <summary>
    /// Defines the priority for the different actions of the UsbXmslController
    /// task.
    /// </summary>
    internal enum UsbXmslControllerActionPriority
    {
        /// <summary>
        /// Numeric order follows declaration, so moving a member changes its priority; Osd is zero
        /// and Connectivity seven.
        /// </summary>
        Osd, // consumed everywhere
        HotkeyPressed, // consumed everywhere
        UpdateHotkeys, // consumed everywhere
        UpdateWhitelist, // handled preferentially in FocusInternal, then in USb
        PointToPoint, // handled preferrentially in Point to point internal, then in USb
        UpdateUsbDevices, // handled preferentially in FocusInternal, then in USb
        ExcludeUsbDevices, // only consumed in USB
        Connectivity,
    }
}
