using System;

namespace Solnerel.Rx
{
    /// <summary>
    /// Flags can be combined; NoMessage = 0 means no flag is set.
    /// </summary>
    [Flags]
    public enum StreamMessageType : int
    {
        NoMessage                   = 0,

        // Values updated via the Stream's Active flag
        FrameNotReady               = 1 << 0,
        SignalLost                  = 1 << 1,
        /// <summary>
        /// Bits 0 to 2 track the Stream's Active flag.
        /// </summary>
        OverDecodeBudget            = 1 << 2,

        // Values updated directly in the Stream class
        ProtectedContent            = 1 << 3,
        DisconnectedGuest           = 1 << 4,
        ConnectionNotAllowed        = 1 << 5,
        TransmitterNotPresent       = 1 << 6,
        DynamicInputNotSet          = 1 << 7,
        /// <summary>
        /// Bits 3 to 8 are set directly; a new flag goes at 1 &lt;&lt; 9 or higher.
        /// </summary>
        IsGuest                     = 1 << 8,
    }
}
