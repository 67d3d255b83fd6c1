/*
 * Holds a fixed snapshot of a group's activation and connection state plus two flags, and derives
 * from them the checks callers make before connecting or disconnecting. Properties have private
 * setters and are only set in the constructors, so a change means building a new instance, either
 * from scratch or by copying an existing one with selected values replaced.
 */
namespace Solnerel.Device
{
    public class AVPresentGroupState 
    {
        /// <summary>
        /// Builds a fresh state; HasStreamSwitchedAtLeastOnce is not set here, so it starts as
        /// false.
        /// </summary>
        public AVPresentGroupState(AVPresentGroupActivationState activationState, AVPresentGroupConnectionState connectionState, bool isHandlingFailure = false) 
        {
            Activation = activationState;
            Connection = connectionState;
            IsHandlingFailure = isHandlingFailure;
        }
        /// <summary>
        /// Copies stateToReuse, replacing only the values passed as non-null; stateToReuse is read
        /// for every value left null. For example, passing only connectionState: Connected keeps
        /// the old Activation, IsHandlingFailure and HasStreamSwitchedAtLeastOnce.
        /// </summary>
        public AVPresentGroupState(AVPresentGroupState stateToReuse, AVPresentGroupActivationState? activationState = null, AVPresentGroupConnectionState? connectionState = null, bool? isHandlingFailure = null, bool? hasStreamSwitchedAtLeastOnce = null) 
        {
            Activation = (activationState != null) ? (AVPresentGroupActivationState)activationState : stateToReuse.Activation;
            Connection = (connectionState != null) ? (AVPresentGroupConnectionState)connectionState : stateToReuse.Connection;
            IsHandlingFailure = (isHandlingFailure != null) ? (bool)isHandlingFailure : stateToReuse.IsHandlingFailure;
            HasStreamSwitchedAtLeastOnce = hasStreamSwitchedAtLeastOnce ?? stateToReuse.HasStreamSwitchedAtLeastOnce;
        }
        public AVPresentGroupActivationState Activation { get; private set; }
        public AVPresentGroupConnectionState Connection { get; private set; }
        public bool IsHandlingFailure { get; private set; }
        public bool HasStreamSwitchedAtLeastOnce { get; private set; }
        public bool IsActivated { get { return Activation == AVPresentGroupActivationState.Activated; } }
        public bool IsActivatingOrActivated { get { return Activation == AVPresentGroupActivationState.Activated || Activation == AVPresentGroupActivationState.Activating; } }
        public bool IsActivatedAndConnected { get { return Activation == AVPresentGroupActivationState.Activated && Connection == AVPresentGroupConnectionState.Connected; } }
        public bool IsActivatedAndUpdating { get { return Activation == AVPresentGroupActivationState.Activated && Connection == AVPresentGroupConnectionState.Updating; } }
        public bool IsActivatedAndConnecting { get { return Activation == AVPresentGroupActivationState.Activated && Connection == AVPresentGroupConnectionState.Connecting; } }
        /// <summary>
        /// True only when Activated, not handling a failure, and not already Connected, Connecting
        /// or Updating.
        /// </summary>
        public bool CanConnect { get { return Activation == AVPresentGroupActivationState.Activated && !IsHandlingFailure && (Connection != AVPresentGroupConnectionState.Connected && Connection != AVPresentGroupConnectionState.Connecting && Connection != AVPresentGroupConnectionState.Updating); } }
        /// <summary>
        /// Unlike CanConnect, this ignores IsHandlingFailure, so a group that is handling a failure
        /// can still be disconnected while Activated and not already Disconnected or Disconnecting.
        /// </summary>
        public bool CanDisconnect { get { return Activation == AVPresentGroupActivationState.Activated && (Connection != AVPresentGroupConnectionState.Disconnected && Connection != AVPresentGroupConnectionState.Disconnecting); } }
        public override string ToString()
        {
            // When no failure is being handled the third placeholder is empty, which leaves a
            // trailing space.
            return string.Format("{0} {1} {2}", Activation, Connection, IsHandlingFailure ? "(handling failure)" : string.Empty);
        }
    }
}
