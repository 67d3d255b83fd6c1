using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.KeepAlive.Core;
using Solnerel.Types;
using KVMClient;
using NLog;
using Utilities.Device;

namespace Solnerel.Rx
{
	/// <summary>Receiver AV porting management.</summary>
	internal partial class AVController
		: ControllerBase<IOInformationChangedEventArgs, AvpgPriority, BaseAction<AvpgPriority>>, IAVController
		, IRxAVControllerRemoteClient
	{
		#region Private static fields

		/// <summary>The interval between two periodic wake ups.</summary>
		public static readonly TimeSpan PeriodicInterval = TimeSpan.FromMilliseconds(100.0);

		// The Solnerel Logger
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		/// <summary>The position in the match where the port index is, for the <see cref="UpdateOutputPresenceAction"/></summary>
		private static readonly int MatchOffsetForUpdatePresence = 1;

		/// <summary>The position in the match where the port index is, for the <see cref="SelectOrientationAction"/></summary>
		private static readonly int MatchOffsetForOrientation = 16;

		/// <summary>
		/// Single shared instance; enqueuing it only wakes the consumer so periodic processing runs
		/// after an out-of-queue change to the present group.
		/// </summary>
		private static readonly NoOpAction NoOp = new NoOpAction();

		/// <summary>
		/// The compositor capture is only performed when this file exists on the device.
		/// </summary>
		private static readonly string CompositorCaptureActivationFile = "/rw/config/CaptureDisplayOutputs";
		#endregion Private static fields

		#region Private fields
		private readonly IRxPresentGroupPublic receiverPresentGroupPublic;

		/// <summary>A timer for queuing the periodic processing action.</summary>
		private readonly SharedTimer periodicProcessingTimer;

		/// <summary>The session data.</summary>
		private readonly ISessionData sessionData;

		/// <summary>The low level API client.</summary>
		private readonly ILowLevelFrontEndClient lowLevelFrontEndClient;

		/// <summary>The settings controller.</summary>
		private readonly IRxSettingsController settingsController;

		#region New Code
		/// <summary>
		/// Guards against disposing the periodic timer twice when Dispose is called more than once.
		/// </summary>
		private bool isDisposed;
		/// <summary>
		/// Null while monitor power management is disabled; created on first enable and disposed
		/// again on disable.
		/// </summary>
		private Timer? inactivityTimer;
		/// <summary>
		/// True only when a Smart AVI is present, a user is logged in and this receiver lacks the
		/// USB focus; while set, the inactivity countdown is stopped.
		/// </summary>
		private bool isInactivityTimerPaused;

		private bool enableMonitorPowerManagement;
		/// <summary>
		/// Delay in minutes before monitors enter power saving; a zero value arms the timer to fire
		/// immediately.
		/// </summary>
		private int monitorPowerManagementDelay;

		private bool areMonitorsInPowerSaving;

		/// <summary>
		/// Derived from the user name of the last authentication event; empty or whitespace counts
		/// as logged out.
		/// </summary>
		private bool isUserLoggedIn;
		private bool isVirtualScreenVisible;
		/// <summary>
		/// Keyed by video output port index, filled by DisplayPort hot plug events. IsHdcp is false
		/// for any unplugged monitor.
		/// </summary>
		private readonly Dictionary<int, (bool IsPlugged, bool IsHdcp)> monitors;
		/// <summary>
		/// Becomes true once every video output has reported at least once; before that, hot plugs
		/// only fill the dictionary and send nothing per port.
		/// </summary>
		private bool monitorsInitDone;
		#endregion New Code

		#endregion Private fields
		private record SmartAVIInfo(bool IsPresent, bool HasUsbFocus);

		private SmartAVIInfo smartAVIInfo = new SmartAVIInfo(false, false);

		#region New Code
		private void AddAction(BaseAction<AvpgPriority> action)
		{
			// Enqueue the action
			this.Queue.EnqueueItem(action, action.PriorityInQueue);
			// Publishes the queue depth after each enqueue so a growing backlog is visible.
			WriterAccess.Instance.AddOrUpdate("Controller.AVController.QueueCount", Queue.Count);
		}
		#endregion New Code

		/// <summary>
		/// Initializes a new instance of the <see cref="AVController"/> class.
		/// </summary>
		/// <param name="sessionData">The session info provider.</param>
		/// <param name="lowLevelFrontEndClient">The low level API client.</param>
		/// <param name="settingsController">The settings controller.</param>
		/// <param name="decodeBudget">The total budget in percentage of the video decoder.</param>
		public AVController(ISessionData sessionData, ILowLevelFrontEndClient lowLevelFrontEndClient, IRxSettingsController settingsController, int decodeBudget, Dictionary<int, DisplayOutputLayoutRegions> layoutRegionsByLayoutId, List<MonitorSettings> monitorSettings)
			: base(new AvpgQueue<BaseAction<AvpgPriority>>())
		{
			this.sessionData = sessionData;
			this.lowLevelFrontEndClient = lowLevelFrontEndClient;
			this.settingsController = settingsController;

			// Capacity is the expected number of video outputs; the same count decides when
			// initial presence reporting is complete.
			this.monitors = new Dictionary<int, (bool IsPlugged, bool IsHdcp)>(this.sessionData.CommonInformationSessionData.DetailedDeviceType.VideoIOCount());

			// High bit rate video output is enabled on every board except the one with this PCB
			// number.
			bool hbrVideoOutput = this.sessionData.CommonInformationSessionData.PCBNumber != "7517-00";

			// Create TC6 presenter group for the session associated with this controller
			this.receiverPresentGroupPublic = new RxPresentGroup(sessionData.LowLevelFrontEndSessionData, decodeBudget, layoutRegionsByLayoutId, hbrVideoOutput, monitorSettings);
			this.receiverPresentGroupPublic.DisplayExistenceChanged += this.OnDisplayExistenceChanged;
			// Item1 is the visibility and also drives the power saving check in
			// SetAllMonitorsPowerSavingState; Item2 is the partial update flag.
			this.receiverPresentGroupPublic.OSDVisibilityChanged += (object sender, EventArgs<(bool, bool)> isVisible) =>
			{
				this.OSDVisibilityChanged?.Invoke(sender, isVisible);
				WriterAccess.Instance.AddOrUpdate("Controller.AVController.OSD Is Visible", isVisible);
				this.isVirtualScreenVisible = isVisible.Value.Item1;
			};
			this.receiverPresentGroupPublic.StatisticsCreated += (object sender, RxStatisticsCreatedEventArgs stats) => { this.StatisticsCreated?.Invoke(sender, stats); };

			// Start periodic processing timer
			this.periodicProcessingTimer = new SharedTimer(this.EnqueuePeriodicProcessingAction, null, AVController.PeriodicInterval, AVController.PeriodicInterval);
		}

		#region Public events

		/// <summary>Raised periodically by controller thread when monitor identification visibility is modified.</summary>
		public event EventHandler<EventArgs<(bool IsVisible, bool IsPartialUpdate)>>? OSDVisibilityChanged;

		/// <summary>Raised periodically by the controller thread to provide updated statistics.</summary>
		public event EventHandler<RxStatisticsCreatedEventArgs>? StatisticsCreated;

		/// <summary>Raised when appropriate if an audio glitch was detected.</summary>
		public event EventHandler<EventArgs<AudioGlitchOccurrence>>? AudioGlitchDetected;

		/// <summary>Raised 5 Hz if a new set of latency figures was generated.</summary>
		public event EventHandler<EventArgs<LatencyStatistic>>? LatencyStatisticsUpdated;

		/// <summary>Raised when appropriate if a frame was skipped.</summary>
		public event EventHandler<EventArgs<FrameSkippedOccurence>>? FrameSkippedDetected;

		/// <summary>Raised when appropriate if monitor power saving state changed.</summary>
		public event EventHandler<EventArgs<bool>>? OSDMonitorsPowerSavingChanged;

		#endregion Public events

		#region IRxAVControllerRemoteClient

		/// <summary>
		/// Reports false rather than throwing if the present group is not available.
		/// </summary>
		public bool IsDisplayDetected { get => this.receiverPresentGroupPublic?.IsAtLeastOneDisplayPresent ?? false; }

		#endregion IRxAVControllerRemoteClient

		#region Protected overridden methods

		/// <summary>
		/// Gets the tag associated with this controller to use when logging events.
		/// </summary>
		/// <value>The controller tag.</value>
		protected override string ControllerTag => "[AV]";

		/// <summary>
		/// Releases all unmanaged and optionally managed resources associated with this instance.
		/// </summary>
		/// <param name="disposing"><c>true</c> to indicate this object is being disposed,
		/// <c>false</c> to indicate it is being finalized.</param>
		protected override void Dispose(bool disposing)
		{
			if (!this.isDisposed)
			{
				if (disposing)
				{
					// Stops the periodic wake ups first so no new action is queued while the base
					// class tears down the queue.
					this.periodicProcessingTimer.Dispose();
				}

				this.isDisposed = true;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Performs specified action based on priority.
		/// </summary>
		/// <param name="entry">The entry ready for consumption.</param>
		protected override void ProcessConsumption(ReactiveQueueEntry<BaseAction<AvpgPriority>> entry)
		{
			// All processing goes through this cast. A present group that does not implement the
			// interface leaves it null, and every action would throw.
			IRxPresentGroupPseudoPrivate? receiverPresentGroupPseudoPrivate = this.receiverPresentGroupPublic as IRxPresentGroupPseudoPrivate;
			var doPeriodicProc = false;
			// Records the queue depth after each dequeue, matching the update made in AddAction.
			WriterAccess.Instance.AddOrUpdate("Controller.AVController.QueueCount", Queue.Count);
			switch (entry.Value)
			{
				case UpdateDisplayOutputPresencesAction action:
					receiverPresentGroupPseudoPrivate.ProcessInitDisplayPresences(action.PresenceByPortIndex);
					break;

				case UpdateOutputPresenceAction action:
					receiverPresentGroupPseudoPrivate.ProcessUpdateDisplayPresence(action.PortIndex, action.IsDisplayPresent);
					break;

				case UpdateInputsPresenceAction action:
					receiverPresentGroupPseudoPrivate.ProcessUpdateInputAudioPresence(action.PortIndex, action.IsAudioInputPresent);
					break;

				case UpdateAnalogOutputPresenceAction action:
					receiverPresentGroupPseudoPrivate.ProcessUpdateOutputAudioPresence(action.PortIndex, action.IsAudioOutputPresent);
					break;

				case SelectOrientationAction action:
					receiverPresentGroupPseudoPrivate.ProcessSelectOutputOrientation(action.OutputId, action.Orientation);
					break;

				case ConnectAction action:
					receiverPresentGroupPseudoPrivate.ProcessConnect(action.Parameters);
					break;

				case DisconnectAction action:
					receiverPresentGroupPseudoPrivate.ProcessDisconnect(action.SimulateConnected);
					try
					{
						// The waiting caller disposes the handle once its wait times out. Setting
						// it afterwards throws ObjectDisposedException, which is ignored.
						action.Completed?.Set();
					}
					catch (ObjectDisposedException)
					{
						// Nothing to do, safe to ignore
					}

					break;

				case HandleFailureEventAction action:
					// Packed entries are failure actions merged by the queue; their handles are
					// merged so each failed module is handled once in a single call.
					if (entry.AreEntriesPacked)
					{
						// "Fold" those entries into the main action
						foreach (var otherAction in entry.Values.OfType<HandleFailureEventAction>())
						{
							action.Handles.UnionWith(otherAction.Handles);
						}
					}

					receiverPresentGroupPseudoPrivate.ProcessHandleFailure(action.Handles);
					break;

				case ConnectionStateAction action:
					receiverPresentGroupPseudoPrivate.ProcessSetConnectionState(action.State);
					try
					{
						action.Completed?.Set();
					}
					catch (ObjectDisposedException)
					{
						// Nothing to do, safe to ignore
					}

					break;

				case SelectiveSuspendConnectionAction action:
					// No need to inspect the entry for packing, it is always a pass-through and never "folded" into another one

					// Delegate to low level client
					// NOTE: This event is currently still on the AvpgPriorityQueue, but that queue is not assigning it a priority out of the AvpgPriority range
					//       so it is processed in the same place as before this refactoring, as a pass-through event from interface to within the AVController Receiver code
					receiverPresentGroupPseudoPrivate.ProcessHandleFailure(action.Handles);
					try
					{
						action.Completed?.Set();
					}
					catch (ObjectDisposedException)
					{
						// Nothing to do, safe to ignore
					}

					break;

				case UpdateConnectionAction action:
					// No need to inspect the entry for packing, it is always a pass-through and never "folded" into another one

					receiverPresentGroupPseudoPrivate.ProcessUpdateConnectionParameters(action.CompleteConnectionParameters);
					break;

				case UpdateSettingsAction action:
					// Power management settings are applied before the present group sees the new
					// settings.
					this.UpdatePowerManagementSettings(action.Settings);
					receiverPresentGroupPseudoPrivate.ProcessUpdateSettings(action.Settings);
					break;

				case UpdateDisplayOutputIdsLinkedToTouchscreenAction action:
					// No need to inspect the entry for packing, it is always a pass-through and never "folded" into another one

					receiverPresentGroupPseudoPrivate.ProcessUpdateDisplayOutputIdsLinkedToTouchscreen(action.DisplayOutputIdsLinkedToTouchscreen);
					break;

				case FirstFrameReadyAction action:
					receiverPresentGroupPseudoPrivate.ProcessSetFirstFrameReady(action.ModuleHandle, action.InputPortIndex);
					break;

				case PeriodicProcessingAction:
					doPeriodicProc = true;
					// Passes true only for the timer-driven action, which does the full periodic
					// pass.
					receiverPresentGroupPseudoPrivate.ProcessExecutePeriodicProcessing(doPeriodicProc);
					break;

				case NoOpAction:
					receiverPresentGroupPseudoPrivate.ProcessImpatientAction();
					break;

				default:
					Log.Warn($"Unknown action request {entry} - no processing done !");
					// Returns before the trailing periodic call so unknown actions cause no
					// processing at all.
					return;
			}

			if (!doPeriodicProc)
			{
				// Every other action is followed by a light periodic pass with false, so queued
				// changes take effect without waiting for the next timer tick.
				receiverPresentGroupPseudoPrivate.ProcessExecutePeriodicProcessing(doPeriodicProc);
			}
		}

		private void UpdatePowerManagementSettings(RxPresentGroupSettings presentGroupSettings)
		{
			// Only a change in delay or enable state touches the timer, so repeating the same
			// settings does not restart the countdown.
			if (this.monitorPowerManagementDelay != presentGroupSettings.MonitorPowerManagementDelay || this.enableMonitorPowerManagement != presentGroupSettings.EnableMonitorPowerManagement)
			{
				this.monitorPowerManagementDelay = presentGroupSettings.MonitorPowerManagementDelay;
				this.enableMonitorPowerManagement = presentGroupSettings.EnableMonitorPowerManagement;

				if (this.enableMonitorPowerManagement)
				{
					if (this.inactivityTimer == null)
					{
						// Created disarmed; LeaveMonitorsPowerSaving arms it with the configured
						// delay.
						this.inactivityTimer = new Timer(state =>
						{
							this.EnterMonitorsPowerSaving();
						}, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
					}

					// Wakes the monitors and restarts the countdown with the new delay.
					this.LeaveMonitorsPowerSaving();
				}
				else if (this.inactivityTimer != null)
				{
					// Disarms before disposing so no callback can fire during teardown.
					this.inactivityTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
					this.inactivityTimer.Dispose();
					this.inactivityTimer = null;
				}
			}
		}
		private void EnqueuePeriodicProcessingAction(object? state)
		{
			// The state argument is expected to be the timer itself; any other state skips the
			// tick.
			if (state is SharedTimer timer)
			{
				// Periodic processing every 0.5s
				if (timer.ElapsedCounter % (500 / (ulong)PeriodicInterval.Milliseconds) == 0)
				{
					this.AddAction(new PeriodicProcessingAction());
				}
			}
		}
		#endregion Protected overridden methods

		#region MC Action Request delegates

		public string? DetermineClientUUID(ulong moduleHandle)
		{
			// Looks up the handle among network clients first; a missing handle yields a default
			// pair whose Value is null.
			string? uuidversion = this.GetUuidOfNetClients()?.FirstOrDefault((Func<KeyValuePair<ulong, string>, bool>)(p => p.Key == moduleHandle)).Value;

			// Falls back to the audio back channel, whose handle is not in the network client map.
			if (string.IsNullOrWhiteSpace(uuidversion))
			{
				(ulong Handle, _, string Uuid) ret = this.GetAudioBackChannelValues();
				if (ret.Handle == moduleHandle)
				{
					uuidversion = ret.Uuid;
				}
			}

			return uuidversion;
		}

		/// <summary>
		/// Request the destruction of the module identified as the parameter. Note that the connection will be then marked as failed and will be restarted automatically.
		/// </summary>
		public void RequestDestroyModule(ulong moduleHandle)
		{
			AddAction(new HandleFailureEventAction(moduleHandle));
		}

		/// <summary>
		/// Destroy the clients specified by the uuid
		/// </summary>
		public void DestroyClients(string uuid)
		{
			// All network client handles whose UUID matches. An empty match still queues an action
			// with an empty set.
			var uuidList = this.GetUuidOfNetClients()?.Where(p => p.Value == uuid).Select(p => p.Key);
			if (uuidList != null)
			{
				using (AutoResetEvent handle = new AutoResetEvent(false))
				{
					AddAction(new SelectiveSuspendConnectionAction(handle, new HashSet<ulong>(uuidList)));
					// Blocks the caller for up to 10 seconds. A timeout returns silently and
					// disposes the handle, which the consumer then tolerates.
					handle.WaitOne(TimeSpan.FromSeconds(10));
				}
			}
		}

		/// <summary>
		/// Requests that the clients are destroyed
		/// </summary>
		public void DestroyAll()
		{
			using (AutoResetEvent handle = new AutoResetEvent(false))
			{
				AddAction(new ConnectionStateAction(ConnectionState.SuspendedConnection, handle));
				// Waits up to 20 seconds for the suspension before allowing connections again; the
				// second action is queued even if the wait timed out.
				handle.WaitOne(TimeSpan.FromSeconds(20));
				AddAction(new ConnectionStateAction(ConnectionState.CanConnect));
			}
		}

		/// <summary>
		/// Requests connection.
		/// Specified session parameters are applied for this connection, and all subsequent connections until a new disconnection.
		/// </summary>
		/// <param name="parameters">The connection parameters.</param>
		public void RequestConnect(CompleteConnectionParameters parameters)
		{
			AddAction(new ConnectAction(parameters));
		}

		/// <summary>
		/// Requests disconnection.
		/// Such a request will be blocked if already disconnected.
		/// </summary>
		/// <param name="simulateConnected"><c>true</c> to simulate the device is now connected, <c>false</c> otherwise.</param>
		public void RequestDisconnect(bool simulateConnected)
		{
			// No completion handle, so nothing is signalled when processing ends.
			AddAction(new DisconnectAction(null, simulateConnected));
		}

		/// <summary>
		/// Requests disconnection, without simulating the device is connected, and waits for the request to be effectively addressed.
		/// </summary>
		public void DisconnectAndWait()
		{
			using (AutoResetEvent handle = new AutoResetEvent(false))
			{
				// Add action
				this.AddAction(new DisconnectAction(handle, false));

				// Wait for end of add action
				handle.WaitOne(TimeSpan.FromSeconds(10));
			}
		}

		/// <summary>
		/// Requests a change of the current connection state.
		/// </summary>
		/// <param name="state">The new connection state.</param>
		public void RequestSetConnectionState(ConnectionState state)
		{
			AddAction(new ConnectionStateAction(state));
		}

		/// <summary>
		/// Requests to update connection.
		/// </summary>
		/// <param name="completeConnectionParameters">Connection Parameters</param>
		public void RequestUpdate(CompleteConnectionParameters completeConnectionParameters)
		{
			AddAction(new UpdateConnectionAction(completeConnectionParameters));
		}

		/// <summary>
		/// Requests the Receiver to start routing USB from a new output (or none at all), when (or if) available
		/// </summary>
		/// <param name="displayOutputIdsLinkedToTouchscreen">List of display output ids which may be linked to the USB drop-in touchscreen</param>
		public void RequestUpdateDisplayOutputIdsLinkedToTouchscreen(List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen)
		{
			AddAction(new UpdateDisplayOutputIdsLinkedToTouchscreenAction(displayOutputIdsLinkedToTouchscreen));
		}

		/// <summary>
		/// Get a list of Uuid by Net Client Handle
		/// </summary>
		public Dictionary<ulong, string>? GetUuidOfNetClients()
		{
			return this.receiverPresentGroupPublic.GetImmutableNetClientUuidByHandle();
		}

		/// <summary>
		/// Get a dictionary of handles by port index for local display
		/// </summary>
		public Dictionary<int, ulong>? GetDisplayHandleValues()
		{
			return this.receiverPresentGroupPublic.GetImmutableDisplayHandleValues();
		}

		/// <summary>
		/// Gets the only handle, port index and Uuid (in that order) for the one audio back channel handle
		/// </summary>
		public (ulong Handle, int PortIndex, string Uuid) GetAudioBackChannelValues()
		{
			return this.receiverPresentGroupPublic.GetAudioBackChannelValues();
		}

		/// <summary>
		/// Gets the handle of AudioPlayBack module per port index
		/// </summary>
		public Dictionary<int, ulong> GetAudioPlaybackHandlesAndPortIndexes()
		{
			return this.receiverPresentGroupPublic.GetImmutableAudioPlaybackHandles();
		}

		/// <summary>
		/// Gets the overall client group statistics, merged with the stats related to the drop-in USB audio back-channel
		/// </summary>
		public RxStatistics? GetAudioBackChannelStatistics(RxStatistics receiverStats)
		{
			return this.receiverPresentGroupPublic.GetAudioBackChannelStatistics(receiverStats);
		}

		/// <summary>
		/// Sets the transmitter currently having the USB focus.
		/// </summary>
		public void SetFocus(string transmitterUuid, bool isSmartAviPresent, bool isRxUsbFocusSelected)
		{
			this.receiverPresentGroupPublic?.SetFocus(transmitterUuid, isSmartAviPresent, isRxUsbFocusSelected);

			// SetFocus acts on the present group directly; the no-op wakes the consumer so the
			// change is applied by a periodic pass.
			this.AddAction(NoOp);
		}
		#endregion MC Action Request delegates

		/// <summary>
		/// Processes the HOT PLUG detection event.
		/// THIS HANDLER IS CALLED FROM A SPECIFIC EVENT THREAD
		/// </summary>
		/// <param name="sender">Not used.</param>
		/// <param name="e">The event arguments.</param>
		public void MonitorHotPlugDetectedHandler(object sender, XMSLMonitorHotPlugDetectedEventArgs e)
		{
			// Only DisplayPort outputs update monitor state; auxiliary hot plug signals are
			// ignored.
			if (e.VideoOutId.m_eVoutType != NativeMethods.Xmsl_VoutType.Xmsl_VoutType_DISPLAYPORT)
			{
				// Only take DP signals into account ; don't take "AUX monitor HotPlug" signal into account
				return;
			}

			Log.Debug($"Low level HOT PLUG event on output {e.VideoOutPortIndex}, plugged = {e.IsPlugged}");

			// Defaults describe an unplugged monitor and are sent as such when e.IsPlugged is
			// false.
			bool isHdcpCapableOnMonitor = false;
			string monitorModel = string.Empty;
			string monitorManufacturer = string.Empty;
			string monitorSerialNumber = string.Empty;
			VideoMode monitorRecommendedMode = new VideoMode { FrameRate = new FrameRate(), FrameSize = new Size(), IsInterlaced = false };
			bool isHbrVideo = false;
			uint edidLength = 0;
			byte[]? edidData = null;
			VideoOutputInformation videoOutputInformation = new VideoOutputInformation();

			if (e.IsPlugged)
			{
				this.lowLevelFrontEndClient.GetVideoOutputInformation(e.VideoOutId, out monitorModel, out monitorManufacturer, out monitorSerialNumber, out monitorRecommendedMode, out isHdcpCapableOnMonitor, out isHbrVideo, out edidLength, out edidData);

				Log.Debug($"Preferred mode of output port {e.VideoOutPortIndex}: {monitorRecommendedMode.FrameSize.Width} x {monitorRecommendedMode.FrameSize.Height} @ {monitorRecommendedMode.FrameRate}");
				Log.Info($"[STORY] Display plugged in on output port {e.VideoOutPortIndex}. Preferred video mode: {monitorRecommendedMode.FrameSize.Width} x {monitorRecommendedMode.FrameSize.Height} @ {monitorRecommendedMode.FrameRate}fps.");
			}
			else
			{
				Log.Info($"[STORY] Display unplugged from output port {e.VideoOutPortIndex}");
			}

			// Build CTP message "STATE - Diplay Input" strings
			videoOutputInformation.MonitorManufacturer = monitorManufacturer;
			videoOutputInformation.MonitorModel = monitorModel;
			videoOutputInformation.MonitorSerialNumber = monitorSerialNumber;
			videoOutputInformation.MonitorRecommendedMode = monitorRecommendedMode;
			// A zero EDID length reports the shared empty EDID instead of the possibly null
			// buffer.
			videoOutputInformation.Edid = edidLength == 0 ? EdidInformation.EmptyEDID : edidData;
			videoOutputInformation.IsHdcpCapable = isHdcpCapableOnMonitor;
			videoOutputInformation.IsConnected = e.IsPlugged;

			// Signal the change ourselves to our front-end (and ultimately to the display)
			IORxInformation ioInformation = new IORxInformation(e.IsPlugged, isHbrVideo ? AVCombination.AudioVideoTMDS : AVCombination.AudioVideo, videoOutputInformation, isHbrVideo);
			// The front end is told about the physical plug state before any HDCP filtering is
			// applied to the presence sent to the present group.
			this.SignalBaseChanges(new IOInformationChangedEventArgs(IOType.Output, (int)e.VideoOutPortIndex, ioInformation));
			// Recorded before the HDCP checks so noHdcpCapableMonitor includes this event.
			this.monitors[(int)e.VideoOutPortIndex] = (e.IsPlugged, isHdcpCapableOnMonitor);

			// True also when all monitors are unplugged, because unplugged entries carry IsHdcp
			// false.
			bool noHdcpCapableMonitor = this.monitors.Values.All(p => !p.IsHdcp);
			bool isHdcpEnabled = this.sessionData.LowLevelFrontEndSessionData.IsHdcpEnabled;

			if (this.monitorsInitDone)
			{
				// With HDCP on and no capable monitor left, every output is reported absent in one
				// action instead of per port.
				if (isHdcpEnabled && noHdcpCapableMonitor)
				{
					var presences = this.monitors.ToDictionary(k => k.Key, v => false);
					this.AddAction(new UpdateDisplayOutputPresencesAction(presences));
					return;
				}

				// With HDCP enabled, a plugged monitor that lacks HDCP support counts as absent.
				bool isDisplayPresent = e.IsPlugged && (!isHdcpEnabled || isHdcpCapableOnMonitor);
				this.AddAction(new UpdateOutputPresenceAction((int)e.VideoOutPortIndex, isDisplayPresent));
			}
			else if (this.monitors.Count == this.sessionData.CommonInformationSessionData.DetailedDeviceType.VideoIOCount())
			{
				if (isHdcpEnabled && noHdcpCapableMonitor)
				{
					// At start up with HDCP on and no capable monitor, HDCP is switched off
					// through settings and initialisation stays pending until the next hot plug.
					this.settingsController.AutoDisableHdcp();
					return;
				}

				// Initial presences use the raw plug state without HDCP filtering.
				var presences = this.monitors.ToDictionary(k => k.Key, v => v.Value.IsPlugged);
				this.AddAction(new UpdateDisplayOutputPresencesAction(presences));
				this.monitorsInitDone = true;
			}
		}

		/// <summary>
		/// Processes the port cable HOT PLUG detection event for analog AOUT.
		/// THIS HANDLER IS CALLED FROM A SPECIFIC EVENT THREAD
		/// </summary>
		/// <remarks>
		/// On Gen3 devices, if the inputs are not present, the event will not be fired even if the outputs are actually plugged/unplugged,
		/// as the underlying events are sent from the inputs.
		/// If the inputs are present, then the events will be fired (in that direction): inputs are firing the event even if the outputs don't have any cable.
		/// </remarks>
		/// <param name="sender">Not used.</param>
		/// <param name="e">The event arguments.</param>
		public void AnalogAoutCableDetectedHandler(object sender, XMSLAnalogAoutCableDetectedEventArgs e)
		{
			using var _ = new IntervalWatch("Controller.AVController.AnalogAoutCableDetectedHandler");
			// Build CTP message
			IORxInformation ioInformation = new IORxInformation(e.IsPlugged, AVCombination.Audio, null);

			// Labels the port only for the log message; it does not affect the action queued.
			var portKind = e.AudioOutPortIndex == this.sessionData.LowLevelFrontEndSessionData.HeadphoneOutputPortIndex
				? "Headphone output"
				: e.AudioOutPortIndex == this.sessionData.LowLevelFrontEndSessionData.LineOutOutputPortIndex
					? "Line output"
					: e.AudioOutPortIndex == this.sessionData.LowLevelFrontEndSessionData.TxDisplayPortAudioOutputPortIndex
						? "Tx display audio output"
						: "Unknown";

			if (e.IsPlugged)
			{
				Log.Info($"[STORY] New analog audio out cable plugged in. Port: {e.AudioOutPortIndex} ({portKind})");
			}
			else
			{
				Log.Info($"[STORY] Analog audio out cable unplugged. Port: {e.AudioOutPortIndex} ({portKind})");
			}

			// Signal the change, up to the display going black if relevant
			this.SignalBaseChanges(new IOInformationChangedEventArgs(IOType.Output, (int)e.AudioOutPortIndex, ioInformation));
			// The front end is signalled before the action is queued, matching the order used for
			// video hot plugs.
			this.AddAction(new UpdateAnalogOutputPresenceAction((int)e.AudioOutPortIndex, e.IsPlugged));
		}

		/// <summary>
		/// Processes the port cable HOT PLUG detection event for analog/digital AIN.
		/// THIS HANDLER IS CALLED FROM A SPECIFIC EVENT THREAD
		/// </summary>
		/// <remarks>
		/// On Gen3 devices, if the inputs are not present, the event will not be fired even if the outputs are actually plugged/unplugged,
		/// as the underlying events are sent from the inputs.
		/// If the inputs are present, then the events will be fired (in that direction): inputs are firing the event even if the outputs don't have any cable.
		/// </remarks>
		/// <param name="sender">Not used.</param>
		/// <param name="e">The event arguments.</param>
		public void InputSignalChangedHandler(object sender, InputSignalChangedEventArgs e)
		{
			using var _ = new IntervalWatch("Controller.AVController.InputSignalChangedHandler");
			var ioInformation = new IORxInformation(e.IsAudioSignalPresent, AVCombination.Audio, null, e.IsAudioSignalPresent);
			this.SignalBaseChanges(new IOInformationChangedEventArgs(IOType.Input, e.InputPortIndex, ioInformation));
			this.AddAction(new UpdateInputsPresenceAction(e.InputPortIndex, e.IsAudioSignalPresent));
		}

		/// <summary>
		/// Processes the 1st video frame ready event.
		/// THIS HANDLER IS CALLED FROM A SPECIFIC EVENT THREAD
		/// </summary>
		/// <param name="sender">Not used.</param>
		/// <param name="e">The event arguments.</param>
		public void FirstFrameReadyHandler(object sender, XMSLFirstFrameReadyEventArgs e)
		{
			using var _ = new IntervalWatch("Controller.AVController.FirstFrameReadyHandler");
			// Only compositor inputs used by network clients are forwarded; other inputs are
			// ignored.
			if (RxPresentGroup.IsWhithinNetClientCompositorInputRange(e.InputIndex))
			{
				// Notify our own
				this.AddAction(new FirstFrameReadyAction(e.ModuleHandle, e.InputIndex));
			}
		}

		/// <summary>
		/// Processes the audio glitch detection event for audio streaming.
		/// THIS HANDLER IS CALLED FROM A SPECIFIC EVENT THREAD
		/// </summary>
		/// <param name="sender">Not used.</param>
		/// <param name="e">The event arguments.</param>
		public void AudioGlitchDetectedHandler(object sender, XMSLAudioGlitchedEventArgs e)
		{
			// Fallback values
			int portIndex = -1;
			bool fail = true;
			bool isUsbPlayback = false;

			// Search for audio playback module
			var audioPlaybackCouple = this.GetAudioPlaybackHandlesAndPortIndexes().FirstOrDefault((ap => ap.Value == e.ModuleHandle));
			// Search for audio back channel module
			var audioBabackChannelValues = GetAudioBackChannelValues();

			// A default pair means no playback module matched. A genuine entry with key 0 and
			// handle 0 would also look like a miss.
			if (!audioPlaybackCouple.Equals(default(KeyValuePair<int, ulong>)))
			{
				// We are glitching from AudioPlayback, extract port
				fail = false;
				portIndex = audioPlaybackCouple.Key;
			}
			else if (audioBabackChannelValues.Handle == e.ModuleHandle)
			{
				// We are glitching from the audio back channel, extract port
				fail = false;
				portIndex = audioBabackChannelValues.PortIndex;
				// Back channel glitches are reported as output direction, playback module glitches
				// as input.
				isUsbPlayback = true;
			}

			if (portIndex < 0 || fail == true)
			{
				// Unable to find module associated with glitch, ignore
				Log.Info($"Audio glitch detected but cannot find corresponding Module : MODULE={e.ModuleHandle}, "
					+ $"TYPE={e.Type}{(e.Type == NativeMethods.Xmsl_AudioGlitchType.Xmsl_AudioGlitchType_SAMPLE_DROPPED ? $", SampleDropped={e.SampleDropped}" : string.Empty)}");
				return;
			}

			var eventArgs = new AudioGlitchOccurrence(
				portIndex,
				e,
				isUsbPlayback ? PortDirection.Output : PortDirection.Input
			);

			this.AudioGlitchDetected?.Invoke(this, new EventArgs<AudioGlitchOccurrence>(eventArgs));
		}

		/// <summary>
		/// Processes the latency statistics update event for audio streaming.
		/// THIS HANDLER IS CALLED FROM A SPECIFIC EVENT THREAD
		/// </summary>
		/// <param name="sender">Not used.</param>
		/// <param name="e">The event arguments.</param>
		public void LatencyStatisticsUpdatedHandler(object sender, XMSLLatencyStatEventArg e)
		{
			var displayHandles = this.GetDisplayHandleValues();
			// A null map or no matching handle both give the default pair, and the event is
			// dropped.
			var val = displayHandles?.FirstOrDefault((handle) => handle.Value == e?.ModuleHandle) ?? default(KeyValuePair<int, ulong>);

			if (!val.Equals(default(KeyValuePair<int, ulong>)))
			{
				int portIndex = val.Key;

				LatencyStatistic eventArgs = new LatencyStatistic(
					portIndex,
					e
				);

				this.LatencyStatisticsUpdated?.Invoke(this, new EventArgs<LatencyStatistic>(eventArgs));
			}
		}

		/// <summary>
		/// Processes the skipped frame event for video streaming.
		/// THIS HANDLER IS CALLED FROM A SPECIFIC EVENT THREAD
		/// </summary>
		/// <param name="sender">Not used.</param>
		/// <param name="e">The event arguments.</param>
		public void FrameSkippedHandler(object sender, XMSLSkipFrameEventArgs e)
		{
			var displayHandles = this.GetDisplayHandleValues();
			var val = displayHandles?.FirstOrDefault((m) => m.Value == e?.ModuleHandle) ?? default(KeyValuePair<int, ulong>);

			if (!val.Equals(default(KeyValuePair<int, ulong>)))
			{
				int portIndex = val.Key;

				FrameSkippedOccurence eventArgs = new FrameSkippedOccurence(
					portIndex,
					e
				);

				this.FrameSkippedDetected?.Invoke(this, new EventArgs<FrameSkippedOccurence>(eventArgs));
			}
		}

		/// <summary>
		/// Processes Rx settings change.
		/// </summary>
		/// <param name="sender">Not used.</param>
		/// <param name="e">The new settings.</param>
		public void RxSettingsChangedHandler(object sender, EventArgs<RxSettings> e)
		{
			var settings = e.Value;
			var presentGroupSettings = new RxPresentGroupSettings
			{
				MaximizeMonitorCompatibility = settings.MaximizeMonitorCompatibility,

				EnableMonitorPowerManagement = settings.EnableMonitorPowerSaving,
				MonitorPowerManagementDelay = settings.MonitorPowerSavingDelay,

				KeepOverlayMessagesHidden = settings.KeepOverlayMessagesHidden,
				MuteDigitalAudioOutWhenHeadphoneConnected = settings.MuteDigitalAudioOutWhenHeadphoneConnected,
				NetworkCongestionControl = settings.NetworkCongestionControl,

				RxDisplayOutputIdsWithOSD = settings.RxDisplayOutputIdsWithOSD,

				IGMPv3 = settings.IGMPv3,

				ShowBorderOnInputFocusRegion = settings.ShowUsbFocusBorderIndicator,
				BorderColorOfInputFocusRegion = settings.UsbFocusBorderIndicatorColor,

				ShowStreamsIdentification = settings.ShowConnectedVideoSourceName,
			};

			var action = new UpdateSettingsAction(presentGroupSettings);
			this.AddAction(action);
		}

		/// <summary>
		/// When Smart AVI is present, an event for the Rx USB Connection status arrives.
		/// If there is any change on the Smart AVI presence or where the USB is going (this receiver or other one) then the monitor power savings is updated if needed.
		/// </summary>
		/// <param name="sender">Not used.</param>
		/// <param name="e">The event arguments.</param>
		public void UsbInformationChangedHandler(object sender, EventArgs e)
		{
			// Throws if the arguments are not the expected type, since the null-forgiving cast is
			// dereferenced directly.
			var eventArgs = (e as EventArgs<UsbXmslInformation>)!.Value;

			if (this.smartAVIInfo.IsPresent != eventArgs.IsSmartAviPresent || this.smartAVIInfo.HasUsbFocus != eventArgs.IsRxUsbFocusSelected)
			{
				this.smartAVIInfo = new SmartAVIInfo(eventArgs.IsSmartAviPresent, eventArgs.IsRxUsbFocusSelected);
				// The pause state is recomputed only when presence or focus actually changed, not
				// on every event.
				this.UpdatePausedMonitorsPowerSaving();
			}

			// Focus is always pushed, even when the Smart AVI state is unchanged.
			this.receiverPresentGroupPublic?.SetFocus(eventArgs.CurrentlyFocusedTransmitterUUID, eventArgs.IsSmartAviPresent, eventArgs.IsRxUsbFocusSelected);

			this.AddAction(NoOp);
		}

		/// <summary>
		/// When authentication changes and if Smart AVI is present, the new user is updated for further invalidation, and the monitors that were in power saving are waken up.
		/// If the user has no access to or has no USB access, the monitors will never return to power saving.
		/// </summary>
		/// <param name="s">Not used.</param>
		/// <param name="e">The event arguments.</param>
		public void AuthenticationChangedHandler(object s, EventArgs e)
		{
			Credentials eventArgs = (e as EventArgs<CredentialsExt>)!.Value;

			// If no username, the session is logged out -- which means that no user can have access to anything
			this.isUserLoggedIn = !string.IsNullOrWhiteSpace(eventArgs.UserName);

			// The focus border area on the virtual screen is enabled only while no user is logged
			// in.
			this.receiverPresentGroupPublic?.SetUsbFocusBorderAreaOnVirtualScreen(!this.isUserLoggedIn);

			this.UpdatePausedMonitorsPowerSaving();
			// Forced so monitors wake even while the countdown is paused; LeaveMonitorsPowerSaving
			// then keeps the timer stopped.
			this.LeaveMonitorsPowerSaving(true);
		}

		private void OnDisplayExistenceChanged(object? sender, EventArgs<(int PortIndex, bool IsDisplayPresent, VideoParameters videoParameters)> e)
		{
			// Update the front-end information
			var hdcpVideoOutput = false;
			string monitorModel = string.Empty;
			string monitorManufacturer = string.Empty;
			string monitorSerialNumber = string.Empty;
			VideoMode monitorRecommendedMode = new VideoMode { FrameRate = new FrameRate(), FrameSize = new Size(), IsInterlaced = false };
			bool isHbrVideo = false;
			uint edidLength = 0;
			byte[]? edidData = null;

			var videoOutputInformation = new VideoOutputInformation();
			if (e.Value.IsDisplayPresent)
			{
				// Monitor details are read only for a present display; an absent one keeps the
				// empty defaults.
				this.lowLevelFrontEndClient.GetVideoOutputInformation(this.lowLevelFrontEndClient.GetVideoOutId(e.Value.PortIndex), out monitorModel, out monitorManufacturer, out monitorSerialNumber, out monitorRecommendedMode, out hdcpVideoOutput, out isHbrVideo, out edidLength, out edidData);
			}

			videoOutputInformation.MonitorManufacturer = monitorManufacturer;
			videoOutputInformation.MonitorModel = monitorModel;
			videoOutputInformation.MonitorSerialNumber = monitorSerialNumber;
			videoOutputInformation.MonitorRecommendedMode = monitorRecommendedMode;
			videoOutputInformation.Edid = edidLength == 0 ? EdidInformation.EmptyEDID : edidData;
			videoOutputInformation.IsHdcpCapable = hdcpVideoOutput;
			videoOutputInformation.IsConnected = e.Value.IsDisplayPresent;
			videoOutputInformation.VideoParameters = e.Value.videoParameters;
			// The display counts as enabled only when video parameters were supplied with the
			// event.
			videoOutputInformation.IsDisplayEnabled = videoOutputInformation.VideoParameters != null;

			var ioInformation = new IORxInformation(e.Value.IsDisplayPresent, isHbrVideo ? AVCombination.AudioVideoTMDS : AVCombination.AudioVideo, videoOutputInformation, isHbrVideo);

			this.SignalBaseChanges(new IOInformationChangedEventArgs(IOType.Output, e.Value.PortIndex, ioInformation));
		}

		public void SetAllMonitorsPowerSavingState(bool isActive)
		{
			// Applied only when a Smart AVI is present and the virtual screen is visible;
			// otherwise the request is ignored.
			if (this.smartAVIInfo.IsPresent && this.isVirtualScreenVisible)
			{
				this.receiverPresentGroupPublic.SetAllMonitorsPowerSavingState(isActive);
			}
		}
	}
}
