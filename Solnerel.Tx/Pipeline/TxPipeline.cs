/*
 * Serializes control of one input port's capture and network streaming onto a single background
 * worker thread. Public calls and a 900 ms timer wrap each request as an action with its own
 * priority in a TxPipelineQueue. The worker takes one action at a time and dispatches it by its
 * code to a private *Internal method. After every action it runs a periodic pass that re-applies
 * the capture state when it has drifted and refreshes statistics and thumbnails. Start, stop and
 * update requests reach capture and streaming through the worker, but Dispose stops both directly
 * on the calling thread once the timer has shut down. The queue subclass sizes its per-priority
 * lists, keys server requests by client address, and flushes Failure entries when a secure-session
 * failure is dequeued.
 */
namespace Solnerel.Tx.Pipeline
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Threading;

	using Solnerel.Device;
	using Solnerel.Types;

	using Utilities.Device;

	public class TxPipeline : IDisposable
	{
		private static readonly Log4NetExt Log = new Log4NetExt(log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType));

		private readonly object actionQueueSyncLock = new object();

		private readonly object captureSyncLock = new object();

		private bool isDisposed;

		/// <summary>
		/// Set to null in Dispose; the worker keeps its own reference, taken when it was started.
		/// </summary>
		private TxPipelineQueue<BaseAction<ActionCode, TxPipelinePriority>> txPipelineQueue = new TxPipelineQueue<BaseAction<ActionCode, TxPipelinePriority>>();

		/// <summary>
		/// Shared by the *Internal methods; its DoCapture flag and its conformity checks decide
		/// whether servers get connected.
		/// </summary>
		private CaptureBase capture;

		private StreamingServer streamingServer;

		/// <summary>
		/// Set by StartStreamingInternal, cleared by StopStreamingInternal, and passed to every
		/// ConnectServersToCapture call.
		/// </summary>
		private string networkInterfaceId;

		private Timer periodicProcessingTimer;

		/// <summary>
		/// Written in AddAction on the enqueuing thread, then read and reset on the worker; while
		/// true, the next processed action is logged even if it is a periodic one.
		/// </summary>
		private bool dueForPeriodicLogging;

		private List<Tuple<LowLevelReturnCode, string>> previousReturnCodeGrabPicture = new List<Tuple<LowLevelReturnCode, string>>();

		/// <summary>
		/// Counts periodic actions processed without logging; starts at 1 and goes back to 1 after
		/// a logged cycle.
		/// </summary>
		private int indexPeriodicLog = 1;

		public TxPipeline(Device.XDirect.XSession session, int inputPortIndex, AVCombination avSupport, StreamingParameters streamingParameters, bool isAdvancedDisplayModesEnabled, string fileNamePrefix, Transmitter.UpdatePreviewsRevisionCallBack updateThumbnailRevision, bool isPointToPointEnabled)
		{
			this.PortIndex = inputPortIndex;
			this.AvSupport = avSupport;

			// The flags must match exactly: DisplayPortCapture for Audio|Video, AnalogCapture for
			// Audio alone, and any other combination leaves capture unset.
			if (this.AvSupport == (AVCombination.Audio | AVCombination.Video))
			{
				this.capture = new DisplayPortCapture(session, inputPortIndex, fileNamePrefix, updateThumbnailRevision, isPointToPointEnabled);
			}
			else if (this.AvSupport == AVCombination.Audio)
			{
				this.capture = new AnalogCapture(session, inputPortIndex);
			}

			this.streamingServer = new StreamingServer(session, inputPortIndex, isAdvancedDisplayModesEnabled, streamingParameters);

			// The worker starts before the timer, so the periodic actions enqueued from 900 ms on,
			// one every 900 ms, find a consumer already running.
			this.StartProcessRequestsThread();
			this.periodicProcessingTimer = new Timer(this.EnqueuePeriodicProcessingAction, null,
				TimeSpan.FromMilliseconds(900), TimeSpan.FromMilliseconds(900));
		}

		/// <summary>
		/// Selects the branch in the worker's switch; Unknown and PeriodicProcessing do nothing
		/// there beyond the periodic pass that follows every action.
		/// </summary>
		internal enum ActionCode
		{
			Unknown,
			StartCapture,
			StopCapture,
			UpdateCapture,
			StartStreaming,
			StopStreaming,
			UpdateStreaming,
			HandleFailureEvent,
			HandleSecureSessionFailureEvent,
			AddServer,
			RemoveServer,
			PeriodicProcessing
		}

		#region Public Properties

		public int PortIndex { get; private set; }

		public AVCombination AvSupport { get; private set; }

		/// <summary>
		/// Read straight from the capture on the caller's thread, not through the queue.
		/// </summary>
		public ulong AudioCaptureHandle
		{
			get
			{
				return this.capture.AudioCaptureHandle;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Like the other request methods below, this only enqueues; the work runs later on the
		/// worker, so the capture state has not changed when the call returns.
		/// </summary>
		public void StartCapture()
		{
			this.AddAction(new StartCaptureAction());
		}

		public void StopCapture()
		{
			this.AddAction(new StopCaptureAction());
		}

		/// <summary>
		/// Folds the four booleans into two flag sets, e.g. audioSignalChanged and
		/// videoSignalPresent true, the rest false, gives signalChanged = Audio and signalPresent =
		/// Video.
		/// </summary>
		public void UpdateCapture(bool audioSignalChanged, bool audioSignalPresent, bool videoSignalChanged, bool videoSignalPresent,
								  VideoParameters videoParameters, AudioParameters audioParameters)
		{
			var signalChanged = (AVCombination)0;
			var signalPresent = (AVCombination)0;
			if (audioSignalChanged)
			{
				signalChanged |= AVCombination.Audio;
			}

			if (audioSignalPresent)
			{
				signalPresent |= AVCombination.Audio;
			}

			if (videoSignalChanged)
			{
				signalChanged |= AVCombination.Video;
			}

			if (videoSignalPresent)
			{
				signalPresent |= AVCombination.Video;
			}

			// The action constructor takes changed before present; the worker passes them back in
			// the present-first order of UpdateCaptureInternal.
			this.AddAction(new UpdateCaptureAction(signalChanged, signalPresent, videoParameters, audioParameters));
		}

		public void StartStreaming(string networkInterfaceID)
		{
			AddAction(new StartStreamingAction(networkInterfaceID));
		}

		public void StopStreaming()
		{
			AddAction(new StopStreamingAction());
		}

		public void UpdateStreaming(StreamingParameters parameters)
		{
			AddAction(new UpdateStreamingAction(parameters));
		}

		public void ConnectClient(bool forceUnicast, string clientIpAddress, int basePortLowerBound, int netChannelBasePort)
		{
			AddAction(new AddServerAction(forceUnicast, clientIpAddress, basePortLowerBound, netChannelBasePort));
		}

		public void DisconnectClient(string clientIpAddress)
		{
			AddAction(new RemoveServerAction(clientIpAddress));
		}

		public void ProcessFailure(ulong moduleHandle)
		{
			AddAction(new HandleFailureEventAction(moduleHandle));
		}

		/// <summary>
		/// The worker blocks in SignalAndWait on this barrier until every other participant has
		/// signaled, and all later actions wait meanwhile.
		/// </summary>
		public void ProcessSecureSessionFailure(Barrier completedRendezVous)
		{
			AddAction(new HandleSecureSessionFailureEventAction(completedRendezVous));
		}

		/// <summary>
		/// Runs on the caller's thread; the as-cast makes it a no-op unless the capture is a
		/// DisplayPortCapture.
		/// </summary>
		public void ShowPrivacyThumbnail()
		{
			(this.capture as DisplayPortCapture)?.ShowPrivacyThumbnail();
		}

		public void ShowCaptureThumbnail()
		{
			(this.capture as DisplayPortCapture)?.ShowCaptureThumbnail();
		}

		/// <summary>
		/// Read directly on the caller's thread; returns null when there is no streaming server.
		/// </summary>
		public InputStatistics GetTxPipelineStatistics()
		{
			return this.streamingServer?.GetStatistics();
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this.isDisposed)
			{
				if (disposing)
				{
					// Timer.Dispose(WaitHandle) signals the event once pending callbacks have
					// finished, so no EnqueuePeriodicProcessingAction runs after this. When it
					// returns false the event will not be signaled, so the wait is skipped.
					if (this.periodicProcessingTimer != null)
					{
						using (var timerDisposed = new ManualResetEvent(false))
						{
							if (this.periodicProcessingTimer.Dispose(timerDisposed))
							{
								timerDisposed.WaitOne();
							}
						}
					}

					this.periodicProcessingTimer = null;

					// Capture and streaming are stopped here directly on the disposing thread
					// rather than through the queue.
					this.StopCaptureInternal();
					this.StopStreamingInternal();
					// Closes the queue for adding; the worker loop ends when Consume returns
					// false.
					this.txPipelineQueue.CompleteAdding = true;
					this.txPipelineQueue = null;
				}

				this.isDisposed = true;
			}
		}

		/// <summary>
		/// Recomputes dueForPeriodicLogging on every enqueue: with indexPeriodicLog at 4000, 4000 %
		/// 4000 == 0 makes it true, and at 1 to 3999 it is false. Periodic actions are logged only
		/// when due; all other actions are always logged.
		/// </summary>
		private void AddAction(BaseAction<ActionCode, TxPipelinePriority> action)
		{
			const int PeriodicLogInterval = 4000;
			this.dueForPeriodicLogging = (this.indexPeriodicLog % PeriodicLogInterval) == 0;
			if (!(action is PeriodicProcessingAction) || this.dueForPeriodicLogging)
			{
				Log.Debug($"TxP{this.PortIndex}: Queuing {action}.");
			}

			// The priority comes from the action itself, fixed by its subclass constructor.
			this.txPipelineQueue.EnqueueItem(action, action.PriorityInQueue);
		}

		/// <summary>
		/// Timer callback, run on a thread-pool thread every 900 ms.
		/// </summary>
		private void EnqueuePeriodicProcessingAction(object state)
		{
			AddAction(new PeriodicProcessingAction());
		}

		private void StartProcessRequestsThread()
		{
			// Taken as a local so that the loop keeps the queue after Dispose sets the field to
			// null.
			var queue = this.txPipelineQueue;
			var processRequestsThread = new Thread(() =>
			{
				while (true)
				{
					ReactiveQueueEntry<BaseAction<ActionCode, TxPipelinePriority>> actionWrapper;
					// A false result is the only exit from the loop.
					if (!queue.Consume(out actionWrapper))
					{
						break;
					}

					var action = actionWrapper.Value;
					if (!(action is PeriodicProcessingAction) || this.dueForPeriodicLogging)
					{
						Log.Debug($"TxP{this.PortIndex}: Begin processing of {action}.");
					}

					// An exception from any action is logged and the loop goes on with the next
					// one. For that iteration the periodic pass and the log counter update are
					// skipped.
					try
					{
						var startTime = DateTime.UtcNow;
						switch (action.Code)
						{
							case ActionCode.StartCapture:
								this.StartCaptureInternal();
								break;

							case ActionCode.StopCapture:
								this.StopCaptureInternal();
								break;

							case ActionCode.UpdateCapture:
								// The as-casts hold because each ActionCode is set only by its
								// matching subclass constructor.
								var actionUpdateCapture = action as UpdateCaptureAction;
								this.UpdateCaptureInternal(actionUpdateCapture.SignalPresent, actionUpdateCapture.SignalChanged,
									actionUpdateCapture.VideoParameters, actionUpdateCapture.AudioParameters);
								break;

							case ActionCode.StartStreaming:
								var actionStartStreaming = action as StartStreamingAction;
								this.StartStreamingInternal(actionStartStreaming.NetworkInterfaceID);
								break;

							case ActionCode.StopStreaming:
								this.StopStreamingInternal();
								break;

							case ActionCode.UpdateStreaming:
								var actionUpdateStreaming = action as UpdateStreamingAction;
								this.UpdateStreamingInternal(actionUpdateStreaming.Parameters);
								break;

							case ActionCode.HandleFailureEvent:
								var actionHandleFailure = action as HandleFailureEventAction;
								this.ProcessFailureInternal(actionHandleFailure.Handle);
								break;

							case ActionCode.HandleSecureSessionFailureEvent:
								var actionHandleSecureSessionFailure = action as HandleSecureSessionFailureEventAction;
								this.ProcessSecureSessionFailureInternal(actionHandleSecureSessionFailure.CompletedRendezVous);
								break;

							case ActionCode.AddServer:
								var actionAddServerAction = action as AddServerAction;
								this.AddServerInternal(actionAddServerAction.ForceUnicast, actionAddServerAction.TargetIpAddress,
									actionAddServerAction.BasePortLowerBound, actionAddServerAction.NetChannelBasePort);
								break;

							case ActionCode.RemoveServer:
								var actionRemoveServerAction = action as RemoveServerAction;
								this.RemoveServerInternal(actionRemoveServerAction.TargetIpAddress);
								break;

							case ActionCode.Unknown:
							case ActionCode.PeriodicProcessing:
								break;

							default:
								break;
						}

						var endTime = DateTime.UtcNow;
						// Trace: the index starts at 1, and each unlogged periodic action adds
						// one, so it reaches 4000 after 3999 of them. The next AddAction sets due,
						// and the next processed action is logged and resets the cycle. At 900 ms
						// per tick that is about 3999 × 0.9 s ≈ 60 minutes.
						if (!(action is PeriodicProcessingAction) || this.dueForPeriodicLogging)
						{
							Log.Debug($"TxP{this.PortIndex}: Action request {action} took {(endTime - startTime).TotalMilliseconds}ms to complete");
							if (this.dueForPeriodicLogging)
							{
								this.indexPeriodicLog = 1;
								this.dueForPeriodicLogging = false;
							}
						}
						else if (action is PeriodicProcessingAction)
						{
							this.indexPeriodicLog++;
						}

						// Runs after every action, not only PeriodicProcessing, so each request is
						// followed by a conformity check and a statistics and thumbnail refresh.
						this.ExecutePeriodicProcessingInternal();
					}
					catch (Exception ex)
					{
						Log.Error($"TxP{this.PortIndex}: Exception occurred in async action processing, " +
								  "current action = " + (action?.ToString() ?? "(unknown action)"), ex);
					}
				}
			})
			{
				// Background thread, so it does not keep the process alive.
				Name = $"TxP.{this.PortIndex}",
				IsBackground = true
			};

			processRequestsThread.Start();
		}

		/// <summary>
		/// TryToStream runs only when the capture reports it does not conform to its state; the
		/// conforming and reconnecting happen inside it.
		/// </summary>
		private void ExecutePeriodicProcessingInternal()
		{
			if (!this.capture.IsConformToState())
			{
				this.TryToStream();
			}

			this.streamingServer?.CreateStatisticsIfRequired();
			(this.capture as DisplayPortCapture)?.CreateThumbnailIfRequired();
		}

		/// <summary>
		/// Applies the capture state with no changed signals (AVCombination.None). On success it
		/// disconnects if any signal is denied and reconnects when streaming is on; on failure it
		/// disconnects all servers.
		/// </summary>
		private void TryToStream()
		{
			// Try to stream only with an opened capture
			if (this.capture.DoCapture)
			{
				AVCombination signalsToDeny;
				AVCombination signalsToAccept;
				if (this.capture.ConformToState(AVCombination.None, out signalsToDeny, out signalsToAccept))
				{
					if (signalsToDeny != 0)
					{
						// Disconnect signals no longer captured
						this.streamingServer.DisconnectServersFromCapture();
					}

					if (this.streamingServer.DoStream)
					{
						// Connect signals acceptable to streaming
						this.streamingServer.ConnectServersToCapture(this.capture, this.networkInterfaceId);
					}
				}
				else
				{
					Log.Debug("Capture does not conform to the state of detected signal.");
					this.streamingServer.DisconnectServersFromCapture();
				}
			}
		}

		/// <summary>
		/// Servers are disconnected before the barrier, so the other participants go on only after
		/// this pipeline has stopped sending. Reconnection is tried only after all of them have
		/// met.
		/// </summary>
		private void ProcessSecureSessionFailureInternal(Barrier completedRendezVous)
		{
			this.streamingServer.DisconnectServersFromCapture();
			completedRendezVous.SignalAndWait();
			this.TryToStream();
		}

		/// <summary>
		/// The handle is checked against the capture first, then against the streaming server. A
		/// capture failure also disconnects servers before retrying, while a server failure only
		/// retries. An unknown handle is just logged.
		/// </summary>
		private void ProcessFailureInternal(ulong moduleHandle)
		{
			if (this.capture.ProcessFailure(moduleHandle))
			{
				Log.Debug($"Pipeline{this.PortIndex}: Capture module #{moduleHandle} found");
				this.streamingServer.DisconnectServersFromCapture();
				this.TryToStream();
			}
			else if (this.streamingServer.ProcessFailure(moduleHandle))
			{
				Log.Debug($"Pipeline{this.PortIndex}: NetServer module #{moduleHandle} found");
				this.TryToStream();
			}
			else
			{
				Log.Debug($"Pipeline{this.PortIndex}: Module #{moduleHandle} not found");
			}
		}

		private void RemoveServerInternal(string targetIpAddress)
		{
			streamingServer.RemoveServer(targetIpAddress);
		}

		private void AddServerInternal(bool forceUnicast, string targetIpAddress, int basePortLowerBound, int netChannelBasePort)
		{
			this.streamingServer.AddServer(forceUnicast, targetIpAddress, basePortLowerBound, netChannelBasePort);

			// A new client is connected at once only when streaming is on and capture is open and
			// already conforms. Otherwise the next conformity pass connects it.
			if (this.streamingServer.DoStream && this.capture.DoCapture && this.capture.IsConformToState())
			{
				this.streamingServer.ConnectServersToCapture(this.capture, this.networkInterfaceId);
			}
		}

		/// <summary>
		/// Uses the same reconnection condition as AddServerInternal, so new parameters take effect
		/// at once only when capture is open and conforming and streaming is on.
		/// </summary>
		private void UpdateStreamingInternal(StreamingParameters streamingParameters)
		{
			this.streamingServer.UpdateStreamingParameters(streamingParameters);
			if (this.streamingServer.DoStream && this.capture.DoCapture && this.capture.IsConformToState())
			{
				this.streamingServer.ConnectServersToCapture(this.capture, this.networkInterfaceId);
			}
		}

		/// <summary>
		/// DoStream is cleared first, so no later TryToStream, AddServer or UpdateStreaming
		/// reconnects until streaming is started again.
		/// </summary>
		private void StopStreamingInternal()
		{
			this.streamingServer.DoStream = false;
			this.networkInterfaceId = string.Empty;
			Log.Info("Streaming is stopped.");
			this.streamingServer.DisconnectServersFromCapture();
		}

		/// <summary>
		/// With capture closed or not conforming, nothing connects here; StartCaptureInternal or a
		/// later TryToStream connects once those conditions hold.
		/// </summary>
		private void StartStreamingInternal(string networkInterfaceID)
		{
			this.streamingServer.DoStream = true;
			this.networkInterfaceId = networkInterfaceID;
			Log.Info("Streaming is started.");

			if (this.capture.DoCapture && this.capture.IsConformToState())
			{
				this.streamingServer.ConnectServersToCapture(this.capture, this.networkInterfaceId);
			}
		}

		private void UpdateCaptureInternal(AVCombination signalPresent, AVCombination signalChanged,
			VideoParameters videoParameters, AudioParameters audioParameters)
		{
			// The update comes first, so DetectedSignals and the conformity check below see the
			// new signal state.
			this.capture.UpdateDetectedSignal(signalPresent, signalChanged, videoParameters, audioParameters);

			// If there is no more signal, disconnect always 
			if (this.capture.DetectedSignals == 0)
			{
				this.streamingServer.DisconnectServersFromCapture();
			}

			// Check conformity with the state of detected signal, but only for the opened capture
			if (this.capture.DoCapture)
			{
				Log.Info($"Capture{this.PortIndex}: Detected change for signal {this.capture.DetectedSignals}");

				AVCombination signalsToDeny;
				AVCombination signalsToAccept;
				// Unlike TryToStream, this passes the signals that actually changed, e.g. Video
				// when only the video signal changed.
				if (this.capture.ConformToState(signalChanged, out signalsToDeny, out signalsToAccept))
				{
					if (signalsToDeny != 0)
					{
						// Disconnect signals no longer captured
						this.streamingServer.DisconnectServersFromCapture();
					}

					if (this.streamingServer.DoStream)
					{
						// Connect signals acceptable to streaming
						this.streamingServer.ConnectServersToCapture(this.capture, this.networkInterfaceId);
					}
				}
				else
				{
					Log.Debug("Capture does not conform to the state of detected signal.");
					this.streamingServer.DisconnectServersFromCapture();
				}
			}
		}

		/// <summary>
		/// Called from the worker and from Dispose. The ConformToState result is ignored, since a
		/// closed capture has nothing to connect.
		/// </summary>
		private void StopCaptureInternal()
		{
			this.capture.DoCapture = false;
			Log.Info("Capture is stopped.");
			this.streamingServer.DisconnectServersFromCapture();

			// Apply the capture state to the possible detected signal
			AVCombination signalsToDeny;
			AVCombination signalsToAccept;
			this.capture.ConformToState(AVCombination.None, out signalsToDeny, out signalsToAccept);
		}

		/// <summary>
		/// Connects only when conformity succeeds and streaming is already on; otherwise
		/// StartStreamingInternal does the connecting later.
		/// </summary>
		private void StartCaptureInternal()
		{
			this.capture.DoCapture = true;
			Log.Info("Capture is started.");

			// If there is a detected signal, apply it
			AVCombination signalsToDeny;
			AVCombination signalsToAccept;
			if (this.capture.ConformToState(AVCombination.None, out signalsToDeny, out signalsToAccept) && this.streamingServer.DoStream)
			{
				this.streamingServer.ConnectServersToCapture(this.capture, this.networkInterfaceId);
			}
		}
		#endregion

		#region Sub-Classes

		/// <summary>
		/// Each action subclass fixes its code and its queue priority; start and stop share the
		/// Capture priority.
		/// </summary>
		internal class StartCaptureAction : BaseAction<ActionCode, TxPipelinePriority>
		{
			public StartCaptureAction()
				: base(ActionCode.StartCapture, TxPipelinePriority.Capture)
			{
			}
		}

		internal class StopCaptureAction : BaseAction<ActionCode, TxPipelinePriority>
		{
			public StopCaptureAction()
				: base(ActionCode.StopCapture, TxPipelinePriority.Capture)
			{
			}
		}

		/// <summary>
		/// Takes signalChanged before signalPresent, the reverse of UpdateCaptureInternal.
		/// </summary>
		internal class UpdateCaptureAction : BaseAction<ActionCode, TxPipelinePriority>
		{
			public UpdateCaptureAction(AVCombination signalChanged, AVCombination signalPresent, VideoParameters videoParameters, AudioParameters audioParameters)
				: base(ActionCode.UpdateCapture, TxPipelinePriority.Update)
			{
				this.SignalChanged = signalChanged;
				this.SignalPresent = signalPresent;
				this.VideoParameters = videoParameters;
				this.AudioParameters = audioParameters;
			}

			public AVCombination SignalChanged { get; }

			public AVCombination SignalPresent { get; }

			public VideoParameters VideoParameters { get; }

			public AudioParameters AudioParameters { get; }
		}

		internal class StartStreamingAction : BaseAction<ActionCode, TxPipelinePriority>
		{
			public StartStreamingAction(string networkInterfaceID)
				: base(ActionCode.StartStreaming, TxPipelinePriority.Streaming)
			{
				this.NetworkInterfaceID = networkInterfaceID;
			}

			public string NetworkInterfaceID { get; }
		}

		internal class StopStreamingAction : BaseAction<ActionCode, TxPipelinePriority>
		{
			public StopStreamingAction()
				: base(ActionCode.StopStreaming, TxPipelinePriority.Streaming)
			{
			}
		}

		internal class UpdateStreamingAction : BaseAction<ActionCode, TxPipelinePriority>
		{
			public UpdateStreamingAction(StreamingParameters parameters)
				: base(ActionCode.UpdateStreaming, TxPipelinePriority.Update)
			{
				this.Parameters = parameters;
			}

			public StreamingParameters Parameters { get; private set; }
		}

		/// <summary>
		/// Of the IMatchProperty members, StringValue, the target address, is the one the queue in
		/// this file reads. IntValue, SpecificReference and the KeepSpecificReferenceAfterMatch
		/// setter throw NotImplementedException.
		/// </summary>
		internal class AddServerAction : BaseAction<ActionCode, TxPipelinePriority>, IMatchProperty
		{
			public AddServerAction(bool forceUnicast, string targetIpAddress, int basePortLowerBound, int netChannelBasePort)
				: base(ActionCode.AddServer, TxPipelinePriority.Server)
			{
				this.ForceUnicast = forceUnicast;
				this.TargetIpAddress = targetIpAddress;
				this.BasePortLowerBound = basePortLowerBound;
				this.NetChannelBasePort = netChannelBasePort;
			}

			public bool ForceUnicast { get; }

			public string TargetIpAddress { get; }

			public int BasePortLowerBound { get; }

			public int NetChannelBasePort { get; }

			public string StringValue
			{
				get
				{
					return this.TargetIpAddress;
				}
			}

			public int IntValue
			{
				get
				{
					throw new NotImplementedException();
				}
			}

			public bool KeepSpecificReferenceAfterMatch
			{
				get
				{
					return false;
				}

				set
				{
					throw new NotImplementedException();
				}
			}

			public object SpecificReference
			{
				get
				{
					throw new NotImplementedException();
				}

				set
				{
					throw new NotImplementedException();
				}
			}
		}

		/// <summary>
		/// Shares the Server priority and the StringValue of AddServerAction, so the queue derives
		/// the same pattern for adding and removing one client.
		/// </summary>
		internal class RemoveServerAction : BaseAction<ActionCode, TxPipelinePriority>, IMatchProperty
		{
			public RemoveServerAction(string targetIpAddress)
				: base(ActionCode.RemoveServer, TxPipelinePriority.Server)
			{
				this.TargetIpAddress = targetIpAddress;
			}

			public string TargetIpAddress { get; private set; }

			public string StringValue
			{
				get
				{
					return this.TargetIpAddress;
				}
			}

			public int IntValue
			{
				get
				{
					throw new NotImplementedException();
				}
			}

			public bool KeepSpecificReferenceAfterMatch
			{
				get
				{
					return false;
				}

				set
				{
					throw new NotImplementedException();
				}
			}

			public object SpecificReference
			{
				get
				{
					throw new NotImplementedException();
				}

				set
				{
					throw new NotImplementedException();
				}
			}
		}

		internal class HandleFailureEventAction : BaseAction<ActionCode, TxPipelinePriority>
		{
			public HandleFailureEventAction(ulong handle)
				: base(ActionCode.HandleFailureEvent, TxPipelinePriority.Failure)
			{
				this.Handle = handle;
			}

			public ulong Handle { get; private set; }
		}

		/// <summary>
		/// Queued at FailSecureSession priority; dequeuing it sets off the Failure flush in
		/// TxPipelineQueue.
		/// </summary>
		internal class HandleSecureSessionFailureEventAction : BaseAction<ActionCode, TxPipelinePriority>
		{
			public HandleSecureSessionFailureEventAction(Barrier completedRendezVous)
				: base(ActionCode.HandleSecureSessionFailureEvent, TxPipelinePriority.FailSecureSession)
			{
				this.CompletedRendezVous = completedRendezVous;
			}

			public Barrier CompletedRendezVous { get; private set; }
		}

		/// <summary>
		/// Carries no data; the periodic pass that follows every action does the work.
		/// </summary>
		internal class PeriodicProcessingAction : BaseAction<ActionCode, TxPipelinePriority>
		{
			public PeriodicProcessingAction()
				: base(ActionCode.PeriodicProcessing, TxPipelinePriority.PeriodicProcessing)
			{
			}
		}
		#endregion
	}

	#region Thread Related Classes

	/// <summary>
	/// The member order sets the numeric values, from FailSecureSession = 0 to NoInterest = 7;
	/// TxPipelineQueue sizes its lists by these members.
	/// </summary>
	internal enum TxPipelinePriority
	{
		FailSecureSession,
		Capture,
		Streaming,
		Server,
		Update,
		Failure,
		PeriodicProcessing,
		NoInterest
	}

	internal sealed class TxPipelineQueue<TEntry> : ReactiveQueueBase<TxPipelinePriority, TEntry> where TEntry : class
	{
		private static readonly Log4NetExt Log = new Log4NetExt(log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType));

		public TxPipelineQueue()
		{
		}

		/// <summary>
		/// Gives 0 to NoInterest, 1 to FailSecureSession, Capture, Streaming and
		/// PeriodicProcessing, and 16 to Server, Update and Failure. Any member without a case
		/// throws, so a new priority needs a case here.
		/// </summary>
		protected override void InitializationOfValueTypes()
		{
			foreach (TxPipelinePriority priority in Enum.GetValues(typeof(TxPipelinePriority)))
			{
				switch (priority)
				{
					case TxPipelinePriority.NoInterest:
						InitializePriorityLists(priority, 0);
						break;
					case TxPipelinePriority.FailSecureSession:
					case TxPipelinePriority.Capture:
					case TxPipelinePriority.Streaming:
					case TxPipelinePriority.PeriodicProcessing:
						InitializePriorityLists(priority, 1);
						break;
					case TxPipelinePriority.Server:
					case TxPipelinePriority.Update:
					case TxPipelinePriority.Failure:
						InitializePriorityLists(priority, 16);
						break;
					default:
						throw new NotImplementedException($"{priority} is not correctly initialized.");
				}
			}
		}

		/// <summary>
		/// Returns the client address as the pattern only for Server-priority entries that
		/// implement IMatchProperty, and null for every other entry.
		/// </summary>
		protected override object GetPatternToMatchForEnqueue(TxPipelinePriority priority, TEntry entry)
		{
			object result = null;

			var matchPropertyEntry = entry as IMatchProperty;
			if (matchPropertyEntry != null)
			{
				if (priority == TxPipelinePriority.Server)
				{
					result = matchPropertyEntry.StringValue;
				}
			}

			return result;
		}

		/// <summary>
		/// A dequeued FailSecureSession entry makes the base flush Failure-priority entries, using
		/// the sequence number of this entry.
		/// </summary>
		protected override ReactiveQueueEntry<TEntry> DequeueItem((TxPipelinePriority, int) item)
		{
			// Dequeue and flush run under QueueLock together, so no other work guarded by that
			// lock can come between them.
			lock (QueueLock)
			{
				var entry = base.DequeueItem(item);

				if (item.Item1.Equals(TxPipelinePriority.FailSecureSession))
				{
					base.FlushEntries(entry.SequenceNumber, TxPipelinePriority.Failure);
				}

				return entry;
			}
		}
	}

	#endregion
}
