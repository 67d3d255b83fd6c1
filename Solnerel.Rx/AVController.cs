/*
 * Runs audio/video control requests one at a time on a single background thread. Public methods
 * wrap each request in an action object and enqueue it with that action's own priority. The thread
 * named AVCtrl.ProcReq consumes the queue and calls the matching operation on the RxPresentGroup
 * built in the constructor. Several methods change the present group directly on the caller's
 * thread and then enqueue the shared NoOp action, so the worker follows up with
 * ProcessImpatientAction. After each dispatched action the worker runs periodic processing, and a
 * 100 ms timer adds a dedicated periodic action. A few methods block with a timeout on an
 * AutoResetEvent that the worker sets once their action is handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using AppAndDevice;

using Solnerel.Device;
using Solnerel.Types;

using NLog;

using Utilities.Device;

namespace Solnerel.Rx
{
    /// <summary>
    /// Owns the present group, the action queue and the periodic timer. Callers never run queued
    /// work themselves; it runs one item at a time on the worker thread started by the constructor.
    /// </summary>
    internal class AVController : IDisposable
    {
        /// <summary>
        /// Period of the shared timer. Together with the multiple-of-five filter in
        /// EnqueuePeriodicProcessingAction, a tick counter that advances once per period yields one
        /// PeriodicProcessingAction about every 500 ms.
        /// </summary>
        public static readonly TimeSpan PeriodicInterval = TimeSpan.FromMilliseconds(100);

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Added to PortIndex to form UpdateOutputPresenceAction.IntValue, so display port 0 yields
        /// 1 and port 3 yields 4. The input and analog output presence actions use the raw port
        /// index instead.
        /// </summary>
        private static readonly int MatchOffsetForUpdatePresence = 1;
        /// <summary>
        /// Added to the output id for SelectOrientationAction.IntValue, so those values start at 16
        /// for output id 0, while display presence values start at 1 for port 0.
        /// </summary>
        private static readonly int MatchOffsetForOrientation = 16;
        /// <summary>
        /// A single instance is enqueued by every method that only needs the worker to call
        /// ProcessImpatientAction; it holds no per-call data.
        /// </summary>
        private static readonly NoOpAction NoOp = new NoOpAction();

        /// <summary>
        /// Marker file path. CaptureDisplayOutputCompositors acts only while a file exists here,
        /// and it checks again on each call.
        /// </summary>
        private static readonly string CompositorCaptureActivationFile = "/rw/config/CaptureDisplayOutputs";
        /// <summary>
        /// Shared between caller threads, which add to it through AddAction, and the worker thread,
        /// which is its only consumer. Each action supplies its own priority.
        /// </summary>
        private readonly AvpgQueue<Device.BaseAction<ActionCode, AvpgPriority>> actionQueue = new AvpgQueue<Device.BaseAction<ActionCode, AvpgPriority>>();
        /// <summary>
        /// The concrete RxPresentGroup seen through its public interface. The worker casts it to
        /// IRxPresentGroupPseudoPrivate to reach the operations that are only called from that
        /// thread.
        /// </summary>
        private readonly IRxPresentGroupPublic receiverPresentGroupPublic;

        /// <summary>
        /// Calls EnqueuePeriodicProcessingAction every PeriodicInterval. It is released in
        /// Dispose(true).
        /// </summary>
        private readonly Utilities.Device.SharedTimer periodicProcessingTimer;

        /// <summary>
        /// Guards Dispose so the timer is released only once.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Every argument is passed straight to the RxPresentGroup constructor. The worker thread
        /// starts before the timer is created, so timer-driven actions already have a consumer when
        /// they arrive.
        /// </summary>
        public AVController(Solnerel.Device.ILowLevelFrontEndSessionData lowLevelFrontEndSessionData, int decodeBudget,
            Dictionary<int, DisplayOutputLayoutRegions> layoutRegionsByLayoutId, bool supportsStabilizedLatency, bool maximizeMonitorCompatibility, bool enableMonitorPowerManagement, int monitorPowerManagementDelay,
            bool keepOverlayMessagesHidden, bool muteDigitalAudioOutputWithConnectedHeadphone, List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen)
        {
            this.receiverPresentGroupPublic = new RxPresentGroup(lowLevelFrontEndSessionData, decodeBudget, layoutRegionsByLayoutId, supportsStabilizedLatency, maximizeMonitorCompatibility, enableMonitorPowerManagement, monitorPowerManagementDelay,
                keepOverlayMessagesHidden, muteDigitalAudioOutputWithConnectedHeadphone, displayOutputIdsLinkedToTouchscreen);
            // Re-raises the present group's events from this object and passes the present group's
            // sender through unchanged. The controller's event field is read at raise time, so
            // subscribers added after construction still receive the events.
            this.receiverPresentGroupPublic.DisplayExistenceChanged += (sender, info) =>
            {
                this.DisplayExistenceChanged?.Invoke(sender, info);
            };
            this.receiverPresentGroupPublic.OSDVisibilityChanged += (sender, isVisible) => this.OSDVisibilityChanged?.Invoke(sender, isVisible);

            this.StartProcessRequestsThread();

            // Initialize the timer
            this.periodicProcessingTimer = new SharedTimer(this.EnqueuePeriodicProcessingAction, null, PeriodicInterval,
                PeriodicInterval);
        }

        /// <summary>
        /// Raised on whatever thread the present group raises its own DisplayExistenceChanged. The
        /// field is null when no one subscribes, which is why the forwarders use ?.
        /// </summary>
        public event EventHandler<DisplayExistenceEventArgs> DisplayExistenceChanged;
        public event EventHandler<EventArgs<bool>> OSDVisibilityChanged;

        /// <summary>
        /// Gets a value indicating whether at least one display is detected.
        /// </summary>
        /// <returns>true if one display is detected</returns>
        public bool IsDisplayDetected
        {
            // Returns false rather than throwing if the present group reference is null.
            get => this.receiverPresentGroupPublic?.IsAtLeastOneDisplayPresent ?? false;
        }

        #region Connection From Web Services

        /// <summary>
        /// Queues a ConnectAction and returns at once. The worker later passes the parameters to
        /// the present group's Connect.
        /// </summary>
        public void Connect(CompleteConnectionParameters parameters)
        {
            using (new IntervalWatch())
            {
                this.AddAction(new ConnectAction(parameters));
            }
        }

        /// <summary>
        /// Fire-and-forget: no wait handle is attached, so the worker's Completed?.Set() does
        /// nothing. simulateConnected is forwarded unchanged to the present group's Disconnect.
        /// </summary>
        public void Disconnect(bool simulateConnected)
        {
            using (new IntervalWatch())
            {
                this.AddAction(new DisconnectAction(null, simulateConnected));
            }
        }

        /// <summary>
        /// Blocks the caller until the worker has run Disconnect or 10 seconds have passed,
        /// whichever comes first. The WaitOne result is ignored, so the method returns the same way
        /// in both cases. The using block disposes the event on return, and a late Set on the
        /// worker then raises the ObjectDisposedException that the worker catches.
        /// </summary>
        public void DisconnectAndWait()
        {
            using (new IntervalWatch())
            {
                using (AutoResetEvent disconnected = new AutoResetEvent(false))
                {
                    this.AddAction(new DisconnectAction(disconnected, false));
                    disconnected.WaitOne(TimeSpan.FromSeconds(10D));
                }
            }
        }

        #endregion Connection From Web Services

        #region OSD Control

        /// <summary>
        /// Changes the present group on the caller's thread, then queues NoOp. The worker then
        /// calls ProcessImpatientAction and afterwards ExecutePeriodicProcessing(false).
        /// </summary>
        public void ShowOSD()
        {
            using (new IntervalWatch())
            {
                this.receiverPresentGroupPublic.ShowVirtualScreen();
                this.AddAction(NoOp);
            }
        }

        /// <summary>
        /// Same pattern as ShowOSD: a direct call on the caller's thread, followed by a NoOp for
        /// the worker.
        /// </summary>
        public void HideOSD()
        {
            using (new IntervalWatch())
            {
                this.receiverPresentGroupPublic.HideVirtualScreen();
                this.AddAction(NoOp);
            }
        }

        public void CaptureOSD()
        {
            using (new IntervalWatch())
            {
                this.receiverPresentGroupPublic.CaptureVirtualScreen();
                this.AddAction(NoOp);
            }
        }

        /// <summary>
        /// Input indexes that IsWhithinNetClientCompositorInputRange rejects are dropped without a
        /// log entry, and no action is queued for them.
        /// </summary>
        public void SetFirstFrameIsReady(ulong moduleHandle, uint intputIndex)
        {
            using (new IntervalWatch())
            {
                if (RxPresentGroup.IsWhithinNetClientCompositorInputRange(intputIndex))
                {
                    this.AddAction(new FirstFrameReadyAction(moduleHandle, intputIndex));
                }
            }
        }

        #endregion

        /// <summary>
        /// Does nothing unless the marker file exists. When it does, the capture request goes
        /// directly to the present group, and NoOp follows it to the worker.
        /// </summary>
        public void CaptureDisplayOutputCompositors(bool hideVirtualScreen)
        {
            bool captureCompositors = File.Exists(CompositorCaptureActivationFile);
            if (captureCompositors)
            {
                using (new IntervalWatch())
                {
                    this.receiverPresentGroupPublic.CaptureDisplayOutputCompositors(hideVirtualScreen);
                    this.AddAction(NoOp);
                }
            }
        }

        /// <summary>
        /// Accepts any enum type. audioEnumValue and value reach the present group unchanged on the
        /// caller's thread, and a NoOp follows.
        /// </summary>
        public void SetAudioLevel<T>(T audioEnumValue, int value) where T : Enum
        {
            using (new IntervalWatch())
            {
                this.receiverPresentGroupPublic.SetAudioLevel(audioEnumValue, value);
                this.AddAction(NoOp);
            }
        }

        /// <summary>
        /// Same direct-call-then-NoOp pattern as SetAudioLevel.
        /// </summary>
        public void Mute<T>(T audioEnumValue, bool mute) where T : Enum
        {
            using (new IntervalWatch())
            {
                this.receiverPresentGroupPublic.Mute(audioEnumValue, mute);
                this.AddAction(NoOp);
            }
        }

        /// <summary>
        /// Each call queues its own HandleFailureEventAction holding one handle. When the worker
        /// receives several of these in one queue item, it merges their handles before making a
        /// single HandleFailure call.
        /// </summary>
        public void ProcessFailure(ulong moduleHandle)
        {
            this.AddAction(new HandleFailureEventAction(moduleHandle));
        }

        /// <summary>
        /// Nothing waits for this. The worker applies the given state through SetConnectionState.
        /// </summary>
        public void SuspendConnection(ConnectionState state)
        {
            using (new IntervalWatch())
            {
                /* we accept to loose async requests that will be too late - their actions will be ignored*/
                this.AddAction(new SuspendConnectionAction(null, state));
                /* no need to wait for completion */
            }
        }

        /// <summary>
        /// Maps the flag to a failure state: true gives CanNotConnectDueToSecureSessionFailure and
        /// false gives CanNotConnectDueToNetworkSessionFailure. The caller waits up to 20 seconds
        /// for the worker to apply it, the longest wait in this class.
        /// </summary>
        public void SuspendConnectionForSecureSessionFailure(bool isNetworkPresent)
        {
            using (new IntervalWatch())
            {
                using (AutoResetEvent suspended = new AutoResetEvent(false))
                {
                    this.AddAction(new SuspendConnectionAction(suspended, isNetworkPresent ? ConnectionState.CanNotConnectDueToSecureSessionFailure : ConnectionState.CanNotConnectDueToNetworkSessionFailure));
                    suspended.WaitOne(TimeSpan.FromSeconds(20D));
                }
            }
        }

        /// <summary>
        /// Copies the handles into a new HashSet, so duplicates collapse (5, 5, 9 becomes {5, 9})
        /// and later changes to the caller's sequence do not reach the queued action. A null
        /// sequence makes the HashSet constructor throw ArgumentNullException before anything is
        /// queued. The caller waits at most 10 seconds.
        /// </summary>
        public void SuspendConnectionForSecureLinkFailure(IEnumerable<ulong> handles)
        {
            using (new IntervalWatch())
            {
                using (AutoResetEvent suspended = new AutoResetEvent(false))
                {
                    this.AddAction(new SelectiveSuspendConnectionAction(suspended, new HashSet<ulong>(handles)));
                    suspended.WaitOne(TimeSpan.FromSeconds(10D));
                }
            }
        }

        /// <summary>
        /// The worker turns this into SetConnectionState(ConnectionState.CanConnect); nothing waits
        /// for it.
        /// </summary>
        public void ResumeConnection()
        {
            using (new IntervalWatch())
            {
                /* we accept to loose async requests that will be too late - their actions will be ignored*/
                this.AddAction(new ResumeConnectionAction());
                /* no need to wait for completion */
            }
        }

        #region Connected Devices Management

        /// <summary>
        /// Hot-plug events are queued rather than applied here. The action's IntValue is PortIndex
        /// plus MatchOffsetForUpdatePresence.
        /// </summary>
        public void ProcessMonitorHotPlugDetected(int portIndex, bool isDetected)
        {
            var action = new UpdateOutputPresenceAction { PortIndex = portIndex, IsDisplayPresent = isDetected };
            this.AddAction(action);
        }

        /// <summary>
        /// The dictionary reference is stored, not copied. Any change made to it before the worker
        /// runs InitDisplayPresences is seen by that call.
        /// </summary>
        public void ProcessMonitorsInit(Dictionary<int, bool> presenceByPortIndex)
        {
            var action = new UpdateDisplayOutputPresencesAction { PresenceByPortIndex = presenceByPortIndex };
            this.AddAction(action);
        }

        /// <summary>
        /// This action's IntValue is the raw port index, with no offset.
        /// </summary>
        public void ProcessInputSignalChangedDetected(int portIndex, bool isDetected)
        {
            var action = new UpdateInputsPresenceAction { PortIndex = portIndex, IsAudioInputPresent = isDetected };
            this.AddAction(action);
        }

        public void ProcessAnalogAoutCableDetected(int portIndex, bool isDetected)
        {
            var action = new UpdateAnalogOutputPresenceAction { PortIndex = portIndex, IsAudioOutputPresent = isDetected };
            this.AddAction(action);
        }

        /// <summary>
        /// Switches all monitors to power saving on the caller's thread. The queued NoOp then lets
        /// the worker follow up.
        /// </summary>
        public void EnterMonitorsPowerSaving()
        {
            using (new IntervalWatch())
            {
                this.receiverPresentGroupPublic.SetAllMonitorsPowerSavingState(true);
                this.AddAction(NoOp);
            }
        }

        public void LeaveMonitorsPowerSaving()
        {
            using (new IntervalWatch())
            {
                this.receiverPresentGroupPublic.SetAllMonitorsPowerSavingState(false);
                this.AddAction(NoOp);
            }
        }

        #endregion

        #region Parameters and Handles Management

        /// <summary>
        /// Dispatched to UpdateConnectionParameters rather than Connect, under its own ActionCode
        /// and priority.
        /// </summary>
        public void Update(CompleteConnectionParameters completeConnectionParameters)
        {
            var action = new UpdateConnectionAction(completeConnectionParameters);
            this.AddAction(action);
        }

        public void UpdateSettings(RxPresentGroupSettings settings)
        {
            var action = new UpdateSettingsAction(settings);
            this.AddAction(action);
        }

        /// <summary>
        /// The list reference is queued as is and handed to the present group on the worker thread.
        /// </summary>
        public void UpdateDisplayOutputIdsLinkedToTouchscreen(List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen)
        {
            var action = new UpdateDisplayOutputIdsLinkedToTouchscreenAction(displayOutputIdsLinkedToTouchscreen);
            this.AddAction(action);
        }

        /// <summary>
        /// Queued with the same DisplayOutputs priority as display presence updates. Its IntValue
        /// is the output id plus MatchOffsetForOrientation.
        /// </summary>
        public void SetOrientation(RxDisplayOutputId outputId, MonitorOrientation orientation)
        {
            this.AddAction(new SelectOrientationAction(outputId, orientation));
        }

        /// <summary>
        /// The query methods below call the present group on the caller's thread without going
        /// through the queue, so they can run while queued actions are still pending.
        /// </summary>
        public Dictionary<ulong, string> GetUuidOfNetClients()
        {
            return this.receiverPresentGroupPublic.GetImmutableNetClientUuidByHandle();
        }

        public Dictionary<int, ulong> GetDisplayHandleValues()
        {
            return this.receiverPresentGroupPublic.GetImmutableDisplayHandleValues();
        }

        public (ulong, int) GetAudioBackChannelCaptureHandleAndPortIndex()
        {
            return this.receiverPresentGroupPublic.GetAudioBackChannelCaptureHandleAndPortIndex();
        }

        public Dictionary<int, ulong> GetAudioPlaybackHandlesAndPortIndexes()
        {
            return this.receiverPresentGroupPublic.GetImmutableAudioPlaybackHandles();
        }

        #endregion Parameters and Handles Management

        #region Statistics Management

        /// <summary>
        /// Keyed by RegionKey. Each value pairs whether the virtual screen is mapped with that
        /// region's output statistics.
        /// </summary>
        public Dictionary<RegionKey, (bool isVirtualScreenMapped, OutputStatistics outputStatistics)> GetPresentGroupsStatistics()
        {
            return this.receiverPresentGroupPublic.GetImmutableOutputStatistics();
        }

        public RxStatistics GetAudioBackChannelStatistics(RxStatistics receiverStats)
        {
            return this.receiverPresentGroupPublic.GetAudioBackChannelStatistics(receiverStats);
        }
        #endregion

        #region Monitor identification

        /// <summary>
        /// Uses ?. on the present group, unlike most methods here, but enqueues NoOp whether or not
        /// the call was made.
        /// </summary>
        public void SetMonitorIdentificationVisibility(bool isVisible)
        {
            this.receiverPresentGroupPublic?.SetMonitorIdentificationVisibility(isVisible);
            this.AddAction(NoOp);
        }

        public void SetFocus(string transmitterUuid)
        {
            receiverPresentGroupPublic?.SetFocus(transmitterUuid);
            this.AddAction(NoOp);
        }
        #endregion

        #region Actions

        /// <summary>
        /// Timer callback. It enqueues only when state is a SharedTimer whose ElapsedCounter is a
        /// multiple of 5 (0, 5, 10, ...). A null or non-SharedTimer state enqueues nothing.
        /// </summary>
        private void EnqueuePeriodicProcessingAction(object state)
        {
            if (state is SharedTimer timer && timer.ElapsedCounter % 5 == 0)
            {
                this.AddAction(new PeriodicProcessingAction());
            }
        }

        /// <summary>
        /// Has priority NoInterest. On the worker it triggers ProcessImpatientAction, followed by
        /// the usual periodic processing.
        /// </summary>
        private class NoOpAction : BaseAction<ActionCode, AvpgPriority>
        {
            public NoOpAction()
                : base(ActionCode.NoOp, AvpgPriority.NoInterest)
            {
            }
        }

        /// <summary>
        /// Starts with one handle. The worker may add handles from other failure actions delivered
        /// in the same queue item, so Handles can grow after construction.
        /// </summary>
        private class HandleFailureEventAction : BaseAction<ActionCode, AvpgPriority>
        {
            #region Constructors

            public HandleFailureEventAction(ulong moduleHandle)
                : base(ActionCode.HandleFailureEvent, AvpgPriority.Failure)
            {
                this.Handles.Add(moduleHandle);
            }

            #endregion

            #region Properties

            public HashSet<ulong> Handles { get; private set; } = new HashSet<ulong>();

            #endregion
        }

        /// <summary>
        /// Its IMatchProperty members give a fixed StringValue of "KeepMe" and
        /// KeepSpecificReferenceAfterMatch of true. SpecificReference reads and writes Completed,
        /// so any non-null object assigned to it must be an EventWaitHandle, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private class SuspendConnectionAction : BaseAction<ActionCode, AvpgPriority>, IMatchProperty
        {
            #region Constructors

            public SuspendConnectionAction(EventWaitHandle completed, ConnectionState state)
                : base(ActionCode.SuspendConnect, AvpgPriority.SuspendConnect)
            {
                this.Completed = completed;
                this.State = state;
            }

            #endregion

            #region Properties

            public EventWaitHandle Completed { get; private set; }
            public ConnectionState State { get; }

            public string StringValue => "KeepMe";

            public int IntValue => throw new NotImplementedException();

            public bool KeepSpecificReferenceAfterMatch { get => true; set => throw new NotImplementedException(); }
            public object SpecificReference { get => this.Completed; set { this.Completed = (EventWaitHandle)value; } }

            #endregion
        }

        /// <summary>
        /// Carries a handle set and an optional wait handle. The worker passes the set to
        /// HandleFailure and does not change the overall connection state.
        /// </summary>
        private class SelectiveSuspendConnectionAction : BaseAction<ActionCode, AvpgPriority>
        {
            #region Constructors

            public SelectiveSuspendConnectionAction(EventWaitHandle completed, HashSet<ulong> handles)
                : base(ActionCode.SelectiveSuspendConnect, AvpgPriority.PartialSuspendConnect)
            {
                this.Completed = completed;
                this.Handles = handles;
            }

            #endregion

            #region Properties

            public EventWaitHandle Completed { get; private set; }
            public HashSet<ulong> Handles { get; private set; }

            #endregion
        }

        private class ResumeConnectionAction : BaseAction<ActionCode, AvpgPriority>
        {
            #region Constructors

            public ResumeConnectionAction()
                : base(ActionCode.ResumeConnect, AvpgPriority.ResumeConnect)
            {
            }

            #endregion
        }

        /// <summary>
        /// The dispatch key read by the worker's switch. Unknown is the zero default and, like any
        /// value not handled there, only produces a warning.
        /// </summary>
        private enum ActionCode
        {
            Unknown = 0,
            UpdateDisplayPresence,
            UpdateDisplayPresences,
            UpdateInputAudioPresence,
            UpdateOutputAudioPresence,
            Connect,
            Disconnect,
            SuspendConnect,
            ResumeConnect,
            SelectiveSuspendConnect,
            UpdateConnection,
            UpdateSettings,
            UpdateDisplayOutputIdsLinkedToTouchscreen,
            HandleFailureEvent,
            PeriodicProcessing,
            NoOp,
            SelectOrientation,
            FirstFrameReady
        }

        /// <summary>
        /// Display hot-plug action. IntValue is PortIndex + 1, so port 2 gives 3. Reading
        /// StringValue or SpecificReference throws NotImplementedException.
        /// </summary>
        private class UpdateOutputPresenceAction : BaseAction<ActionCode, AvpgPriority>, IMatchProperty
        {
            #region Constructors

            public UpdateOutputPresenceAction()
                : base(ActionCode.UpdateDisplayPresence, AvpgPriority.DisplayOutputs)
            {
            }

            #endregion

            #region Properties

            public int PortIndex
            {
                get;
                set;
            }

            public bool IsDisplayPresent { get; set; }

            public string StringValue => throw new NotImplementedException();

            public int IntValue => this.PortIndex + MatchOffsetForUpdatePresence;

            #endregion
            public bool KeepSpecificReferenceAfterMatch { get => false; set => throw new NotImplementedException(); }
            public object SpecificReference { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        }

        /// <summary>
        /// Carries a full port-to-presence map. Unlike the single-port presence actions, it does
        /// not implement IMatchProperty.
        /// </summary>
        private class UpdateDisplayOutputPresencesAction : BaseAction<ActionCode, AvpgPriority>
        {
            #region Constructors

            public UpdateDisplayOutputPresencesAction()
                : base(ActionCode.UpdateDisplayPresences, AvpgPriority.DisplayOutputs)
            {
            }

            #endregion

            #region Properties

            public Dictionary<int, bool> PresenceByPortIndex { get; set; }

            #endregion
        }

        /// <summary>
        /// Audio input presence. IntValue equals PortIndex with no offset, so port 2 gives 2, the
        /// same value an analog output presence action gives for port 2.
        /// </summary>
        private class UpdateInputsPresenceAction : BaseAction<ActionCode, AvpgPriority>, IMatchProperty
        {
            #region Constructors

            public UpdateInputsPresenceAction()
                : base(ActionCode.UpdateInputAudioPresence, AvpgPriority.AudioInputs)
            {
            }

            #endregion

            #region Properties

            public int PortIndex
            {
                get;
                set;
            }

            public bool IsAudioInputPresent { get; set; }

            public string StringValue => throw new NotImplementedException();

            public int IntValue => this.PortIndex;
            #endregion

            public bool KeepSpecificReferenceAfterMatch { get => false; set => throw new NotImplementedException(); }
            public object SpecificReference { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        }

        private class UpdateAnalogOutputPresenceAction : BaseAction<ActionCode, AvpgPriority>, IMatchProperty
        {
            #region Constructors

            public UpdateAnalogOutputPresenceAction()
                : base(ActionCode.UpdateOutputAudioPresence, AvpgPriority.AudioOutputs)
            {
            }

            #endregion

            #region Properties

            public int PortIndex
            {
                get;
                set;
            }

            public bool IsAudioOutputPresent
            {
                get;
                set;
            }

            public string StringValue => throw new NotImplementedException();

            public int IntValue => this.PortIndex;

            #endregion
            public bool KeepSpecificReferenceAfterMatch { get => false; set => throw new NotImplementedException(); }
            public object SpecificReference { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        }

        /// <summary>
        /// Completed is null when queued by Disconnect and set when queued by DisconnectAndWait.
        /// The worker signals it after the present group's Disconnect returns.
        /// </summary>
        private class DisconnectAction : BaseAction<ActionCode, AvpgPriority>
        {
            #region Constructors

            public DisconnectAction(EventWaitHandle completed, bool simulateConnected)
                : base(ActionCode.Disconnect, AvpgPriority.Disconnect)
            {
                this.Completed = completed;
                this.SimulateConnected = simulateConnected;
            }

            #endregion

            #region Properties

            public EventWaitHandle Completed { get; private set; }

            public bool SimulateConnected { get; private set; }

            #endregion
        }

        private class ConnectAction : BaseAction<ActionCode, AvpgPriority>
        {
            #region Constructors

            public ConnectAction(CompleteConnectionParameters parameters)
                : base(ActionCode.Connect, AvpgPriority.Connect)
            {
                this.Parameters = parameters;
            }

            #endregion

            #region Properties

            public CompleteConnectionParameters Parameters { get; private set; }

            #endregion
        }

        /// <summary>
        /// Holds parameters for UpdateConnectionParameters and is dispatched separately from
        /// ConnectAction.
        /// </summary>
        private class UpdateConnectionAction : BaseAction<ActionCode, AvpgPriority>
        {
            #region Constructors

            public UpdateConnectionAction(CompleteConnectionParameters completeConnectionParameters)
                : base(ActionCode.UpdateConnection, AvpgPriority.UpdateConnection)
            {
                this.CompleteConnectionParameters = completeConnectionParameters;
            }

            #endregion

            #region Properties

            public CompleteConnectionParameters CompleteConnectionParameters { get; private set; }

            #endregion
        }

        private class UpdateSettingsAction : BaseAction<ActionCode, AvpgPriority>
        {
            #region Constructors

            public UpdateSettingsAction(RxPresentGroupSettings settings)
                : base(ActionCode.UpdateSettings, AvpgPriority.UpdateSettings)
            {
                this.Settings = settings;
            }

            #endregion

            #region Properties

            public RxPresentGroupSettings Settings { get; private set; }

            #endregion
        }

        private class UpdateDisplayOutputIdsLinkedToTouchscreenAction : BaseAction<ActionCode, AvpgPriority>
        {
            #region Constructors

            public UpdateDisplayOutputIdsLinkedToTouchscreenAction(List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen)
                : base(ActionCode.UpdateDisplayOutputIdsLinkedToTouchscreen, AvpgPriority.UpdateDisplayOutputIdsLinkedToTouchscreen)
            {
                this.DisplayOutputIdsLinkedToTouchscreen = displayOutputIdsLinkedToTouchscreen;
            }
            #endregion

            #region Properties

            public List<RxDisplayOutputId> DisplayOutputIdsLinkedToTouchscreen { get; private set; }

            #endregion
        }

        /// <summary>
        /// Has no payload. The worker passes true to ExecutePeriodicProcessing for it and skips the
        /// follow-up call, so periodic processing runs once for this item.
        /// </summary>
        private class PeriodicProcessingAction : BaseAction<ActionCode, AvpgPriority>
        {
            #region Constructors

            public PeriodicProcessingAction()
                : base(ActionCode.PeriodicProcessing, AvpgPriority.PeriodicProcessing)
            {
            }

            #endregion
        }

        /// <summary>
        /// Orientation request for one output. IntValue is (int)OutputId + 16, so output id 1 gives
        /// 17.
        /// </summary>
        private class SelectOrientationAction : BaseAction<ActionCode, AvpgPriority>, IMatchProperty
        {
            public SelectOrientationAction(RxDisplayOutputId outputId, MonitorOrientation orientation)
              : base(ActionCode.SelectOrientation, AvpgPriority.DisplayOutputs)
            {
                this.OutputId = outputId;
                this.Orientation = orientation;
            }

            public RxDisplayOutputId OutputId { get; private set; }

            public MonitorOrientation Orientation { get; private set; }

            public string StringValue => throw new NotImplementedException();

            public int IntValue => (int)this.OutputId + MatchOffsetForOrientation;

            #region IMatchProperty Members

            public bool KeepSpecificReferenceAfterMatch { get => false; set => throw new NotImplementedException(); }
            public object SpecificReference { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
            #endregion
        }

        /// <summary>
        /// StringValue joins the module handle and input index with a hyphen; handle 42 and input 3
        /// give "42-3".
        /// </summary>
        private class FirstFrameReadyAction : BaseAction<ActionCode, AvpgPriority>, IMatchProperty
        {
            public FirstFrameReadyAction(ulong moduleHandle, uint inputPortIndex)
              : base(ActionCode.FirstFrameReady, AvpgPriority.FirstFrameReady)
            {
                this.ModuleHandle = moduleHandle;
                this.InputPortIndex = inputPortIndex;
            }

            public ulong ModuleHandle
            {
                get;
                private set;
            }

            public uint InputPortIndex { get; private set; }

            public string StringValue => $"{this.ModuleHandle}-{this.InputPortIndex}";

            public int IntValue => throw new NotImplementedException();

            public bool KeepSpecificReferenceAfterMatch { get => false; set => throw new NotImplementedException(); }
            public object SpecificReference { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        }
        #endregion

        #region Processing Thread Management

        /// <summary>
        /// Starts the single consumer thread. It loops while Consume returns true, so it ends only
        /// when the queue stops yielding items. Because it is a background thread, it does not keep
        /// the process alive.
        /// </summary>
        private void StartProcessRequestsThread()
        {
            Thread receiverPresentGroupThread = new Thread(() =>
            {
                // Each item carries a primary Value and may carry further actions in Values; only
                // the HandleFailureEvent case reads Values.
                while (this.actionQueue.Consume(out var item))
                {
                    var baseAction = item.Value;

                    try
                    {
                        // The present group's internal operations are reached only here, through
                        // this interface, so they all run on this one thread.
                        IRxPresentGroupPseudoPrivate pseudoPrivateReceiverPresentGroup = this.receiverPresentGroupPublic as IRxPresentGroupPseudoPrivate;

                        // Records whether this item was itself the periodic action, so periodic
                        // processing runs exactly once per item.
                        var periodicIsAlreadyRun = false;
                        switch (baseAction.Code)
                        {
                            case ActionCode.UpdateDisplayPresences:
                                var updateDisplayPresence = baseAction as UpdateDisplayOutputPresencesAction;
                                pseudoPrivateReceiverPresentGroup.InitDisplayPresences(updateDisplayPresence.PresenceByPortIndex);
                                break;
                            case ActionCode.UpdateDisplayPresence:
                                var updateOutputPresence = baseAction as UpdateOutputPresenceAction;
                                pseudoPrivateReceiverPresentGroup.UpdateDisplayPresence(updateOutputPresence.PortIndex, updateOutputPresence.IsDisplayPresent);
                                break;
                            case ActionCode.UpdateInputAudioPresence:
                                var updateInputsPresence = baseAction as UpdateInputsPresenceAction;
                                pseudoPrivateReceiverPresentGroup.UpdateInputAudioPresence(updateInputsPresence.PortIndex, updateInputsPresence.IsAudioInputPresent);
                                break;
                            case ActionCode.UpdateOutputAudioPresence:
                                var updateAnalogOutputPresence = baseAction as UpdateAnalogOutputPresenceAction;
                                pseudoPrivateReceiverPresentGroup.UpdateOutputAudioPresence(updateAnalogOutputPresence.PortIndex, updateAnalogOutputPresence.IsAudioOutputPresent);
                                break;
                            case ActionCode.SelectOrientation:
                                var selectOrientation = baseAction as SelectOrientationAction;
                                pseudoPrivateReceiverPresentGroup.SelectOutputOrientation(selectOrientation.OutputId, selectOrientation.Orientation);
                                break;
                            case ActionCode.Connect:
                                var connect = baseAction as ConnectAction;
                                pseudoPrivateReceiverPresentGroup.Connect(connect.Parameters);
                                break;
                            case ActionCode.Disconnect:
                                var disconnect = baseAction as DisconnectAction;
                                pseudoPrivateReceiverPresentGroup.Disconnect(disconnect.SimulateConnected);

                                try
                                {
                                    // Signalled only after Disconnect returns, so a
                                    // DisconnectAndWait caller resumes once the present group has
                                    // disconnected, unless its 10-second wait has already expired.
                                    disconnect.Completed?.Set();
                                }
                                catch (ObjectDisposedException) // somebody has released the waithandle just after the Completed is null check !! as opposed to the logging we don't want to warn for
                                {
                                }

                                break;
                            case ActionCode.HandleFailureEvent:
                                var handleFailureEvent = baseAction as HandleFailureEventAction;

                                // Values may be null or empty. Extra HandleFailureEventAction
                                // entries are merged into the primary action's set, so {7} plus
                                // {7, 9} gives {7, 9}, and entries of other types are ignored.
                                if ((item.Values?.Count ?? 0) > 0)
                                {
                                    foreach (var ite in item.Values)
                                    {
                                        if (ite is HandleFailureEventAction connectionFailureItem)
                                        {
                                            handleFailureEvent.Handles.UnionWith(connectionFailureItem.Handles);
                                        }
                                    }
                                }

                                pseudoPrivateReceiverPresentGroup.HandleFailure(handleFailureEvent.Handles);
                                break;
                            case ActionCode.SuspendConnect:
                                {
                                    var suspendConnect = baseAction as SuspendConnectionAction;
                                    // The state comes from the caller: SuspendConnection passes
                                    // any state, and SuspendConnectionForSecureSessionFailure
                                    // passes one of two failure states.
                                    pseudoPrivateReceiverPresentGroup.SetConnectionState(suspendConnect.State);

                                    try
                                    {
                                        suspendConnect.Completed?.Set();
                                    }
                                    catch (ObjectDisposedException) // somebody has released the waithandle just after the Completed is null check !! as opposed to the logging we don't want to warn for
                                    {
                                    }

                                    break;
                                }
                            case ActionCode.ResumeConnect:
                                {
                                    pseudoPrivateReceiverPresentGroup.SetConnectionState(ConnectionState.CanConnect);
                                    break;
                                }
                            case ActionCode.SelectiveSuspendConnect:
                                {
                                    var suspendConnect = baseAction as SelectiveSuspendConnectionAction;
                                    // Applies HandleFailure to just the caller's handle set, then
                                    // releases the waiting caller.
                                    pseudoPrivateReceiverPresentGroup.HandleFailure(suspendConnect.Handles);

                                    try
                                    {
                                        suspendConnect.Completed?.Set();
                                    }
                                    catch (ObjectDisposedException) // somebody has released the waithandle just after the Completed is null check !! as opposed to the logging we don't want to warn for
                                    {
                                    }

                                    break;
                                }
                            case ActionCode.UpdateConnection:
                                {
                                    var changeConnection = baseAction as UpdateConnectionAction;
                                    pseudoPrivateReceiverPresentGroup.UpdateConnectionParameters(changeConnection.CompleteConnectionParameters);
                                    break;
                                }
                            case ActionCode.UpdateSettings:
                                {
                                    var changeSettings = baseAction as UpdateSettingsAction;
                                    pseudoPrivateReceiverPresentGroup.UpdateSettings(changeSettings.Settings);
                                    break;
                                }
                            case ActionCode.UpdateDisplayOutputIdsLinkedToTouchscreen:
                                {
                                    var updateAction = baseAction as UpdateDisplayOutputIdsLinkedToTouchscreenAction;
                                    pseudoPrivateReceiverPresentGroup.UpdateDisplayOutputIdsLinkedToTouchscreen(updateAction.DisplayOutputIdsLinkedToTouchscreen);
                                    break;
                                }
                            case ActionCode.FirstFrameReady:
                                {
                                    var firstFrameReadyAction = baseAction as FirstFrameReadyAction;
                                    pseudoPrivateReceiverPresentGroup.SetFirstFrameReady(firstFrameReadyAction.ModuleHandle, firstFrameReadyAction.InputPortIndex);
                                    break;
                                }
                            case ActionCode.PeriodicProcessing:
                                periodicIsAlreadyRun = true;
                                // Passes true, and the check after the switch then skips the
                                // second call for this item.
                                pseudoPrivateReceiverPresentGroup.ExecutePeriodicProcessing(periodicIsAlreadyRun);
                                break;
                            case ActionCode.NoOp:
                                // Follows up on changes that callers made directly on the present
                                // group, such as OSD, audio, power saving or focus changes.
                                pseudoPrivateReceiverPresentGroup.ProcessImpatientAction();
                                break;
                            case ActionCode.Unknown:
                            default:
                                Log.Warn($"Unknown action request {baseAction} - no processing done !");
                                break;
                        }

                        // Every other action, including NoOp and unknown codes, is followed by
                        // periodic processing with false. A burst of queued actions therefore
                        // gives one periodic pass per action, on top of the timer-driven ones.
                        if (periodicIsAlreadyRun == false)
                        {
                            pseudoPrivateReceiverPresentGroup.ExecutePeriodicProcessing(periodicIsAlreadyRun);
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from one action is logged and the loop moves to the next
                        // item. Periodic processing for that item is skipped because the throw
                        // leaves the try block first.
                        Log.Error($"Exception occurred in async action processing, current action = {baseAction ?? (object)"(unknown action)"}", e);
                        continue;
                    }
                }
            })
            {
                Name = "AVCtrl.ProcReq",
                IsBackground = true
            };
            receiverPresentGroupThread.Start();
        }

        #endregion

        /// <summary>
        /// The only way into the queue. The action's own PriorityInQueue decides its place,
        /// whatever thread calls this.
        /// </summary>
        private void AddAction(BaseAction<ActionCode, AvpgPriority> action)
        {
            this.actionQueue.EnqueueItem(action, action.PriorityInQueue);
        }
        #region IDisposable Support

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the timer is released. The isDisposed flag turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    this.periodicProcessingTimer.Dispose();
                }

                this.isDisposed = true;
            }
        }

        #endregion
    }
}
