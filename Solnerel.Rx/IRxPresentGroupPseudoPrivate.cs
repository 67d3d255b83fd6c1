using Utilities.Device;
using System;
using System.Collections.Generic;
using Solnerel.Types;

namespace Solnerel.Rx {
    /// <summary>
    /// Defines the IRxPresentGroup pseudo private interface, which is implemented by the RxPresentGroup.
    /// The pseudo private interface exposes methods that will be called by the
    /// teardown & bootstrap code to wire up the components that need to interact.
    /// </summary>
    internal interface IRxPresentGroupPseudoPrivate {
        /// <summary>
        /// Initialize the display presences, this is called during bootstrap and sets
        /// the current presence state reported by VEM.
        /// </summary>
        /// <param name="presenceByPortIndex">A dictionary with portIndex, boolean presence</param>
        void InitDisplayPresences(Dictionary<int, bool> presenceByPortIndex);
        /// <summary>
        /// Updates the display presence after initialisation, the display presence for
        /// a single port that can be either connected or disconnected.
        /// </summary>
        /// <param name="portIndex">The port index that gets updated.</param>
        /// <param name="isPresent">The display presence, true is connected, false is disconnected.</param>
        void UpdateDisplayPresence(int portIndex, bool isPresent);
        /// <summary>
        /// Updates the input audio presence for a single port. The system may keep track of presence
        /// of inputs and outputs separately as is the case for an active X power port that can offer
        /// a display output and an audio input overlapping the same physical port.
        /// </summary>
        /// <param name="portIndex">The port index that gets updated.</param>
        /// <param name="isPresent">The audio input presence, true is connected, false is disconnected.</param>
        void UpdateInputAudioPresence(int portIndex, bool isPresent);
        /// <summary>
        /// Updates the output audio presence for a single port. The system may keep track of presence
        /// of inputs and outputs separately as is the case for an active X power port that can offer
        /// a display output and an audio input overlapping the same physical port.
        /// </summary>
        /// <param name="portIndex">The port index that gets updated.</param>
        /// <param name="isPresent">The audio output presence, true is connected, false is disconnected.</param>
        void UpdateOutputAudioPresence(int portIndex, bool isPresent);
        /// <summary>
        /// Allows the owner to process impatient actions. The owner is is expected to
        /// know which impatient actions it is holding in its own queue and it should
        /// pass them in the call and use the result within the
        /// lock for minimal duration.
        /// </summary>
        void ProcessImpatientAction();
        /// <summary>
        /// Allows the owner to execute periodic processing, periodicity is determined by <paramref name="periodExpired"/>.
        /// </summary>
        /// <param name="periodExpired">Value of true indicates the period expired, and may schedule deferred
        /// action if it is needed due to pending conditions.</param>
        void ExecutePeriodicProcessing(bool periodExpired);
        /// <summary>
        /// Connects the specified complete connection parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        void Connect(CompleteConnectionParameters parameters);
        /// <summary>
        /// Disconnects the specified simulate connected.
        /// </summary>
        /// <param name="simulateConnected">if set to <c>true</c> [simulate connected].</param>
        void Disconnect(bool simulateConnected);
        /// <summary>
        /// Updates the connection parameters.
        /// </summary>
        /// <param name="updatedConnectionParameters">The updated connection parameters.</param>
        void UpdateConnectionParameters(CompleteConnectionParameters updatedConnectionParameters);
        /// <summary>
        /// Handles the failure.
        /// </summary>
        /// <param name="moduleHandles">The module handles.</param>
        void HandleFailure(HashSet<ulong> moduleHandles);
        /// <summary>
        /// Sets the state of the connection.
        /// </summary>
        /// <param name="state">The state.</param>
        void SetConnectionState(ConnectionState state);
        /// <summary>
        /// Selects the output orientation.
        /// </summary>
        /// <param name="outputId">The output identifier.</param>
        /// <param name="orientation">The orientation.</param>
        void SelectOutputOrientation(RxDisplayOutputId outputId, MonitorOrientation orientation);
        /// <summary>
        /// Updates the settings.
        /// </summary>
        /// <param name="updatedSettings">The updated settings.</param>
        void UpdateSettings(RxPresentGroupSettings updatedSettings);
        /// <summary>
        /// Updates the display output ids linked to touchscreen.
        /// </summary>
        /// <param name="displayOutputIdsLinkedToTouchscreen">The display output by ids linked to touchscreen.</param>
        void UpdateDisplayOutputIdsLinkedToTouchscreen(List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen);
        /// <summary>
        /// Sets the first frame ready.
        /// </summary>
        /// <param name="moduleHandle">The module handle.</param>
        /// <param name="inputPortIndex">Index of the input port.</param>
        void SetFirstFrameReady(ulong moduleHandle, uint inputPortIndex);
    }
}
