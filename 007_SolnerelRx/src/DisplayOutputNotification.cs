using System;
using System.Linq;

namespace Solnerel.Rx
{
    /// <summary>
    /// Bits 0 to 3 hold state bits and bits 4 to 7 hold bits read from a message byte, so the two
    /// masks never overlap.
    /// </summary>
    [Flags]
    public enum DisplayOutputNotification : int
    {
        None = 0,

        // Values not extracted from message byte
        IsGuest = 1 << 0,
        CanConnectUsb = 1 << 1,
        IsMaster = 1 << 2,
        USBFocusChangingByHotkeys = 1 << 3,
        /// <summary>
        /// 0x0F equals IsGuest | CanConnectUsb | IsMaster | USBFocusChangingByHotkeys; a new state
        /// bit must stay below 1 &lt;&lt; 4.
        /// </summary>
        UpdateStateMask = 0x0F,

        // Bits extracted from message byte
        UsesFrameSizeMismatch = 1 << 4,
        UsesFrameRateMismatch = 1 << 5,

        /// <summary>
        /// 0xF0 keeps only the message-byte bits; bits 6 and 7 are inside it but have no named
        /// member.
        /// </summary>
        UpdateNotificationMask = 0xF0,
    }
} // namespace Solnerel.Rx
