using System.Collections.Generic;

using Solnerel.Types;

using AppAndDevice;
using Solnerel.Device;

using Utilities.Device;

namespace Solnerel.Rx
{
#pragma warning disable 8632
    /// <summary>
    /// Processes that cannot be invoked by the UI or other disparate modules
    /// are made available only to the task queuer.
    /// </summary>
    internal interface IRxPresentGroupPseudoPrivate
    {
        /// <summary>
        /// The map takes each port index to whether a display is present on it.
        /// </summary>
        void ProcessInitDisplayPresences(Dictionary<int, bool> presenceByPortIndex);

        /// <summary>
        /// Each presence update carries one port index and whether something is now present.
        /// </summary>
        void ProcessUpdateDisplayPresence(int portIndex, bool isPresent);

        void ProcessUpdateInputAudioPresence(int portIndex, bool isPresent);

        void ProcessUpdateOutputAudioPresence(int portIndex, bool isPresent);

        /// <summary>
        /// Not exposed to callers outside the queue.
        /// </summary>
        void ProcessImpatientAction();

        /// <summary>
        /// periodExpired tells whether this run was triggered by the period ending.
        /// </summary>
        void ProcessExecutePeriodicProcessing(bool periodExpired);

        void ProcessConnect(CompleteConnectionParameters parameters);

        /// <summary>
        /// True: do not actually disconnect from TX if there is only one TX
        ///       this is the scenario when a transition between TX becomes visible on screen
        /// False: flip behavior itself to support squaring protocol as described
        /// </summary>
        void ProcessDisconnect(bool simulateConnected);

        void ProcessUpdateConnectionParameters(CompleteConnectionParameters updatedConnectionParameters);

        /// <summary>
        /// Gets the handles of the modules that failed, without duplicates.
        /// </summary>
        void ProcessHandleFailure(HashSet<ulong> moduleHandles);

        void ProcessSetConnectionState(ConnectionState state);

        /// <summary>
        /// Uses the Types-namespace output id, stated in full to avoid a name clash.
        /// </summary>
        void ProcessSelectOutputOrientation(Solnerel.Types.RxDisplayOutputId outputId, MonitorOrientation orientation);

        void ProcessUpdateSettings(RxPresentGroupSettings updatedSettings);

        /// <summary>
        /// Replaces the whole list of outputs linked to the touchscreen.
        /// </summary>
        void ProcessUpdateDisplayOutputIdsLinkedToTouchscreen(List<Solnerel.Types.RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen);

        /// <summary>
        /// Identifies the frame source by its module handle and input port.
        /// </summary>
        void ProcessSetFirstFrameReady(ulong moduleHandle, uint inputPortIndex);
    } // IRxPresentGroupPseudoPrivate
#pragma warning restore 8632
} // namespace Solnerel.Rx
