using Solnerel.Types;
using System;

namespace Solnerel.Rx {
    /// <summary>
    /// Enumeration that describes how a display output can
    /// notify the application of information it deems important
    /// </summary>
    [Flags]
    public enum DisplayOutputNotification {
        /// <summary>
        /// No notification active
        /// </summary>
        None = 0,
        /// <summary>
        /// Active when this output displays a 'disconnected' receiver that is 
        /// not yours.
        /// </summary>
        IsGuest = 1<<0,
        /// <summary>
        /// Active when this output motherboard can be used in Usb emulation mode
        /// </summary>
        CanConnectUsb = 1<<1,
        /// <summary>
        /// Active when this output is choosen as USB master output
        /// </summary>
        IsMaster = 1<<2,
        /// <summary>
        /// Active when the touch/usb focus is changed by hotkeys
        /// </summary>
        USBFocusChangingByHotkeys = 1 << 3,
        /// <summary>
        /// Mask that captures the notifications that represent state
        /// </summary>
        UpdateStateMask = CanConnectUsb | IsGuest | IsMaster | USBFocusChangingByHotkeys,
        /// <summary>
        /// Active when a frame size mismatch is determined. Frame size mismatch
        /// is considered when the connecting transmitter has a frame size that is
        /// either larger in either dimension or its height is more that 40% larger.
        /// </summary>
        UsesFrameSizeMismatch = 16,
        /// <summary>
        /// Active when a frame rate mismatch is determined.
        /// </summary>
        UsesFrameRateMismatch = 32,
        /// <summary>
        /// Mask that captures all notification types that represent notifications
        /// </summary>
        UpdateNotificationMask = 240
    }
}
