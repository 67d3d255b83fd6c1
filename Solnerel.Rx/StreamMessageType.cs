using System;

namespace Solnerel.Rx
{
    /// <summary>
    /// Enumeration type indicating the different message types for playback streams.
    /// </summary>
    [System.Flags]
    public enum StreamMessageType
    {
        /// <summary>
        /// No notification needed.
        /// </summary>
        NoMessage = 0,
        /// <summary>
        /// There was no new frame available at the presentation time of the frame.
        /// </summary>
        FrameNotReady = 1,
        /// <summary>
        /// The signal was lost from the source.
        /// </summary>
        SignalLost = 2,
        /// <summary>
        /// Controller is overloaded
        /// </summary>
        OverDecodeBudget = 4,
        /// <summary>
        /// Protected content is running on this line.
        /// </summary>
        ProtectedContent = 8,
        /// <summary>
        /// Contribution being denied to this target.
        /// </summary>
        DisconnectedGuest = 0x10,
        /// <summary>
        /// Connection is not allowed.
        /// </summary>
        ConnectionNotAllowed = 0x20,
        /// <summary>
        /// Transmitter to is not present
        /// </summary>
        TransmitterNotPresent = 0x40
    }
}
