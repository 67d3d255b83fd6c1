/*
 * Defines the action objects that AVController's public methods and event handlers place in its
 * priority queue through AddAction, each built with an AvpgPriority that AddAction passes as its
 * queue priority. ProcessConsumption later switches on each action's type and passes its fields to
 * the matching Process method of the present group. Some actions carry an EventWaitHandle that the
 * consumer sets once processing ends, so a caller can block for a bounded time. Several actions
 * also expose an integer or string match value built from their own fields.
 */
using System;
using System.Collections.Generic;
using Solnerel.Device;
using Solnerel.Types;
using KVMClient;
using Utilities.Device;

namespace Solnerel.Rx
{
	internal partial class AVController
	{
		#region Private event actions
		/// <summary>
		/// Carries no data. One shared static instance is queued after direct present-group calls,
		/// and consuming it runs ProcessImpatientAction followed by a non-periodic processing pass.
		/// </summary>
		private class NoOpAction : BaseAction<AvpgPriority>
		{
			public NoOpAction() : base(AvpgPriority.NoInterest)
			{
			}
		}

		/// <summary>
		/// When the consumed entry is packed, the handles of every other packed
		/// HandleFailureEventAction are unioned into this one, so a single ProcessHandleFailure
		/// call covers them all.
		/// </summary>
		private class HandleFailureEventAction : BaseAction<AvpgPriority>, ICombinableEntry
		{
			public HandleFailureEventAction(ulong moduleHandle) : base(AvpgPriority.Failure)
			{
				this.Handles.Add(moduleHandle);
			}

			/// <summary>
			/// A set, so a handle reported twice is passed on only once after folding.
			/// </summary>
			public HashSet<ulong> Handles { get; } = new HashSet<ulong>();
		}

		private class ConnectionStateAction : BaseAction<AvpgPriority>, IMatchProperty
		{
			public ConnectionStateAction(ConnectionState state) : base(AvpgPriority.ConnectionState)
			{
				this.State = state;
			}

			/// <summary>
			/// DestroyAll passes an AutoResetEvent here and waits up to 20 seconds for the consumer
			/// to set it.
			/// </summary>
			public ConnectionStateAction(ConnectionState state, System.Threading.EventWaitHandle? completed) : this(state)
			{
				this.Completed = completed;
			}

			public System.Threading.EventWaitHandle? Completed { get; }

			public ConnectionState State { get; }
			public string StringValue => "KeepMe";

			public int IntValue => throw new NotSupportedException();

			public bool SpecificReferenceUsed { get => true; set => throw new NotSupportedException(); }

			/// <summary>
			/// Reading returns the completion handle, which may be null; assigning sets any wait
			/// handle given and stores nothing.
			/// </summary>
			public object SpecificReference { get => this.Completed; set => (value as System.Threading.EventWaitHandle)?.Set(); }
		}

		/// <summary>
		/// DestroyClients waits up to 10 seconds on Completed. The consumer sends Handles through
		/// ProcessHandleFailure, then sets Completed and ignores ObjectDisposedException, which
		/// occurs if the waiter has already timed out and disposed the handle.
		/// </summary>
		private class SelectiveSuspendConnectionAction : BaseAction<AvpgPriority>
		{
			public SelectiveSuspendConnectionAction(System.Threading.EventWaitHandle completed, HashSet<ulong> handles) : base(AvpgPriority.PartialSuspendConnect)
			{
				this.Completed = completed;
				this.Handles = handles;
			}

			public System.Threading.EventWaitHandle Completed { get; }
			public HashSet<ulong> Handles { get; }
		}

		private class UpdateOutputPresenceAction : BaseAction<AvpgPriority>, IMatchIntProperty
		{
			public UpdateOutputPresenceAction(int portIndex, bool isDisplayPresent) : base(AvpgPriority.DisplayOutputs)
			{
				this.PortIndex = portIndex;
				this.IsDisplayPresent = isDisplayPresent;
			}

			public int PortIndex { get; }
			public bool IsDisplayPresent { get; }

			/// <summary>
			/// The match value is the port index plus MatchOffsetForUpdatePresence, e.g. port 2
			/// gives 3, so it stays apart from the raw port indexes used by the audio presence
			/// actions.
			/// </summary>
			public int IntValue => this.PortIndex + AVController.MatchOffsetForUpdatePresence;
		}

		/// <summary>
		/// Filled from the hot-plug monitor table. All values are false when HDCP is enabled and no
		/// plugged monitor supports it.
		/// </summary>
		private class UpdateDisplayOutputPresencesAction : BaseAction<AvpgPriority>
		{
			public UpdateDisplayOutputPresencesAction(Dictionary<int, bool> presenceByPortIndex) : base(AvpgPriority.DisplayOutputs)
			{
				this.PresenceByPortIndex = presenceByPortIndex;
			}
			public Dictionary<int, bool> PresenceByPortIndex { get; }
		}

		private class UpdateInputsPresenceAction : BaseAction<AvpgPriority>, IMatchIntProperty
		{
			public UpdateInputsPresenceAction(int portIndex, bool isAudioInputPresent) : base(AvpgPriority.AudioInputs)
			{
				this.PortIndex = portIndex;
				this.IsAudioInputPresent = isAudioInputPresent;
			}

			public int PortIndex { get; }
			public bool IsAudioInputPresent { get; }

			public int IntValue => this.PortIndex;
		}

		private class UpdateAnalogOutputPresenceAction : BaseAction<AvpgPriority>, IMatchIntProperty
		{
			public UpdateAnalogOutputPresenceAction(int portIndex, bool isAudioOutputPresent) : base(AvpgPriority.AudioOutputs)
			{
				this.PortIndex = portIndex;
				this.IsAudioOutputPresent = isAudioOutputPresent;
			}

			public int PortIndex { get; }
			public bool IsAudioOutputPresent { get; }

			public int IntValue => this.PortIndex;
		}

		/// <summary>
		/// A null Completed handle, as RequestDisconnect passes, means nobody waits.
		/// DisconnectAndWait passes a handle and waits up to 10 seconds for it.
		/// </summary>
		private class DisconnectAction : BaseAction<AvpgPriority>
		{
			public DisconnectAction(System.Threading.EventWaitHandle? completed, bool simulateConnected) : base(AvpgPriority.Disconnect)
			{
				this.Completed = completed;
				this.SimulateConnected = simulateConnected;
			}

			public System.Threading.EventWaitHandle? Completed { get; }
			public bool SimulateConnected { get; }
		}

		private class ConnectAction : BaseAction<AvpgPriority>
		{
			public ConnectAction(CompleteConnectionParameters parameters) : base(AvpgPriority.Connect)
			{
				this.Parameters = parameters;
			}

			public CompleteConnectionParameters Parameters
			{
				get;
				private set;
			}
		}

		private class UpdateConnectionAction : BaseAction<AvpgPriority>
		{
			public UpdateConnectionAction(CompleteConnectionParameters completeConnectionParameters) : base(AvpgPriority.UpdateConnection)
			{
				this.CompleteConnectionParameters = completeConnectionParameters;
			}
			public CompleteConnectionParameters CompleteConnectionParameters { get; private set; }
		}

		private class UpdateSettingsAction : BaseAction<AvpgPriority>
		{
			public UpdateSettingsAction(RxPresentGroupSettings settings) : base(AvpgPriority.UpdateSettings)
			{
				this.Settings = settings;
			}

			public RxPresentGroupSettings Settings
			{
				get;
				private set;
			}
		}

		private class UpdateDisplayOutputIdsLinkedToTouchscreenAction : BaseAction<AvpgPriority>
		{
			public UpdateDisplayOutputIdsLinkedToTouchscreenAction(List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen) : base(AvpgPriority.UpdateDisplayOutputIdsLinkedToTouchscreen)
			{
				this.DisplayOutputIdsLinkedToTouchscreen = displayOutputIdsLinkedToTouchscreen;
			}
			public List<RxDisplayOutputId> DisplayOutputIdsLinkedToTouchscreen
			{
				get;
				private set;
			}
		}

		/// <summary>
		/// Queued by EnqueuePeriodicProcessingAction only when the timer's elapsed count is a
		/// multiple of 500 / 100 = 5, which is once per 500 ms at the 100 ms interval.
		/// </summary>
		private class PeriodicProcessingAction : BaseAction<AvpgPriority>
		{
			public PeriodicProcessingAction() : base(AvpgPriority.PeriodicProcessing)
			{
			}
		}

		private class SelectOrientationAction : BaseAction<AvpgPriority>, IMatchIntProperty
		{
			public SelectOrientationAction(RxDisplayOutputId outputId, MonitorOrientation orientation) : base(AvpgPriority.DisplayOutputs)
			{
				this.OutputId = outputId;
				this.Orientation = orientation;
			}

			public RxDisplayOutputId OutputId { get; private set; }
			public MonitorOrientation Orientation { get; private set; }

			/// <summary>
			/// Offset by MatchOffsetForOrientation, e.g. output id 2 gives 2 + 16 = 18.
			/// </summary>
			public int IntValue => (int)this.OutputId + AVController.MatchOffsetForOrientation;
		}

		private class FirstFrameReadyAction : BaseAction<AvpgPriority>, IMatchStringProperty
		{
			public FirstFrameReadyAction(ulong moduleHandle, uint inputpPortIndex) : base(AvpgPriority.FirstFrameReady)
			{
				this.ModuleHandle = moduleHandle;
				this.InputPortIndex = inputpPortIndex;
			}

			public ulong ModuleHandle { get; private set; }
			public uint InputPortIndex { get; private set; }
			/// <summary>
			/// Joins handle and port with a dash, e.g. handle 42 and port 3 give "42-3".
			/// </summary>
			public string StringValue => $"{this.ModuleHandle}-{this.InputPortIndex}";
		}
		#endregion Private event actions
	}
}
