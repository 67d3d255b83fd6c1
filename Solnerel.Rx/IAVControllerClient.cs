using System;
using System.Collections.Generic;

using Solnerel.Device;
using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Rx
{
    /// <summary>
    /// The message exchanges initiated on the USB by the application layer
    /// </summary>
    public interface IAVControllerClient
    {
        /// <summary>
        /// Each request is handed to the controller rather than done on the caller's path.
        /// </summary>
        void RequestConnect(CompleteConnectionParameters parameters);

        /// <summary>
        /// True: do not actually disconnect from TX if there is only one TX
        ///       this is the scenario when a transition between TX becomes visible on screen
        /// False: flip behavior itself to support squaring protocol as described
        /// </summary>
        void RequestDisconnect(bool simulateConnected);

        /// <summary>
        /// Unlike RequestDisconnect, this one waits until the disconnect has finished.
        /// </summary>
        void DisconnectAndWait();

        void RequestSetConnectionState(ConnectionState state);

        void RequestUpdate(CompleteConnectionParameters completeConnectionParameters);

        void RequestUpdateDisplayOutputIdsLinkedToTouchscreen(List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen);

        /// <summary>
        /// Keyed by net client handle; the value is the client's UUID.
        /// </summary>
        Dictionary<ulong, string> GetUuidOfNetClients();

        /// <summary>
        /// Keyed by port index; the value is the display handle.
        /// </summary>
        Dictionary<int, ulong> GetDisplayHandleValues();

        /// <summary>
        /// Holds a handle, an int and a string for the audio back channel.
        /// </summary>
        ValueTuple<ulong, int, string> GetAudioBackChannelValues();

        Dictionary<int, ulong> GetAudioPlaybackHandlesAndPortIndexes();

        // 5.679 OED 10
        RxStatistics GetAudioBackChannelStatistics(RxStatistics receiverStats);

        /// <summary>
        /// The transmitter UUID names the target; the two flags describe how USB focus is routed.
        /// </summary>
        void SetFocus(string transmitterUuid, bool isSmartAviPresent, bool isRxUsbFocusSelected);
    }
} // namespace Solnerel.Rx
