using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.Tx.Pipeline;
using Solnerel.Types;
using NLog;
using ServiceStack;
using Utilities.Device;

namespace Solnerel.Tx
{
    public class AVController :
            ControllerBase<IOInformationChangedEventArgs, TxPipelinePriority, BaseAction<TxPipelinePriority>>,
            IAVController,
            ITxErrorModule
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        private readonly ITxPipeline txPipeline;
        private readonly ILowLevelFrontEndClient lowLevelFrontEndClient;
        private bool isDisposed;
        private Timer periodicProcessingTimer;
        /// <summary>
        /// This is both the initial delay and the period of the watchdog timer, so a periodic
        /// action is queued about every 900 ms.
        /// </summary>
        public static readonly TimeSpan PeriodicInterval = TimeSpan.FromMilliseconds(900);

        /// <summary>
        /// This maps a net server module handle to the input port index it had when it reported
        /// ready. It is used to decide whether a port still has a ready server after one of its
        /// servers goes away.
        /// </summary>
        private Dictionary<ulong, int> portIndexOfNetServerReadyByModuleHandle = new Dictionary<ulong, int>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="lowLevelFrontEnd">The low level library representing the extio.</param>
        /// <param name="disableMaQoS">If true, disable Multicast QoS</param>
        /// <remarks>The construction workload is processed in this thread.</remarks>
        public AVController(LowLevelFrontEnd lowLevelFrontEnd, bool disableMaQoS) : base(new TxPipelineQueue<BaseAction<TxPipelinePriority>>())
        {
            if (lowLevelFrontEnd == null)
            {
                // It means the construction failed with the caller
                throw new ArgumentNullException(nameof(lowLevelFrontEnd), $"{nameof(lowLevelFrontEnd)} cannot be null.");
            }

            if (lowLevelFrontEnd.Session == null)
            {
                // It means the construction failed with the caller
                throw new ArgumentNullException("Session", "Session cannot be null.");
            }

            this.lowLevelFrontEndClient = lowLevelFrontEnd;

            TxPipeline pipeline = new TxPipeline(
                    lowLevelFrontEnd.Session,
                    lowLevelFrontEnd.DeviceInformation.m_uiVinCount,
                    lowLevelFrontEnd.LineInInputPortIndex,
                    lowLevelFrontEnd.LineOutOutputPortIndex,
                    lowLevelFrontEnd.TxDisplayPortAudioOutputPortIndex,
                    (int)lowLevelFrontEnd.DeviceInformation.m_uiOnBoardVoutCount,
                    lowLevelFrontEnd.DeviceInformation.m_szSerialNumber,
                    disableMaQoS);
            // These handlers are attached before the pipeline is stored and before the timer
            // starts, so no pipeline event raised during the first periodic processing is missed.
            pipeline.IOInformationChanged += this.TxPipelineIOInformationChangedHandler;
            pipeline.StatisticsCreated += this.TxPipelineStatsCreatedHandler;
            pipeline.ThumbnailChanged += this.ThumbnailChangedHandler;
            pipeline.ServerAutomaticallyDestroyed += this.TxPipelineServerAutomaticallyDestroyedHandler;
            pipeline.DisplayExistenceChanged += this.OnDisplayExistenceChanged;

            this.txPipeline = pipeline;
            WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(AVController)}.{nameof(this.txPipeline)}", this.txPipeline.ToJson());
                    
            // Start the watchdog only now as it is assumed the initialization has been done within this thread.
            this.periodicProcessingTimer = new Timer(this.PeriodicTimerCallback, null, PeriodicInterval, PeriodicInterval);
        }

        /// <summary>
        /// Event raised when a "statistics" entry has been created, this generally occurs every 2 seconds.
        /// The thread sending this event is a thread from the tread pool, not the interface of the Controller.
        /// </summary>
        public event EventHandler<IOStatisticsCreatedEventArgs> StatisticsCreated;

        /// <inheritdoc cref="IAVController.StreamInformationChanged"/>
        public event EventHandler<EventArgs<StreamInformation>> StreamInformationChanged;

        /// <summary>
        /// A low level audio glitch was reported.
        /// </summary>
        public event EventHandler<EventArgs<AudioGlitchOccurrence>> AudioGlitchDetected;

        /// <summary>
        /// A thumbnail is available.
        /// </summary>
        public event EventHandler<ThumbnailChangedEventArgs> ThumbnailChanged;

        /// <summary>
        /// A server was automatically destroyed, triggering critical error onboard led
        /// </summary>
        public event EventHandler<ServerAutomaticallyDestroyedEventArgs> ServerAutomaticallyDestroyed;

        protected override string ControllerTag => "[AVController]";

        /// <summary>
        /// This function is called to add a server embedded into the controller. The server will respond to unicast
        /// requests. Only one server per unique entry provided will be created. The servers created with this function
        /// will scan all the inputs if a signal is supported and will select automatically the input. The method returns
        /// before the execution of the function
        /// <para/>
        /// This method is an asynchronous call.
        /// </summary>
        /// <param name="targetIpAddress">IP address within the NIC's subnet range where processing will occur.</param>
        /// <param name="basePortLowerBound">Specifies lower bound of the port range from which to search.</param>
        /// <param name="netChannelBasePort">Specifies the port used by usb data and back channel server.</param>
        /// <param name="serverStreamingParameters">The preferred streaming parameters.</param>
        /// <param name="networkCongestionControl">Congestion control level to be applied to server. If set example to
        /// <see cref="NetworkCongestionControlLevel.None"/>, the DSCP of the streams is ignored in layer 3.</param>
        public void RequestAddUnicastServer(
            string targetIpAddress,
            int basePortLowerBound,
            int netChannelBasePort,
            StreamingParameters serverStreamingParameters,
            NetworkCongestionControlLevel networkCongestionControl)
        {
            this.AddAction(
                new AddUnicastServerAction(
                    targetIpAddress,
                    basePortLowerBound,
                    netChannelBasePort,
                    serverStreamingParameters,
                    networkCongestionControl));
        }

        /// <summary>
        /// This function is called to add a server embedded into the controller corresponding to a specific input. The server will
        /// respond to unicast request. Only one server per unique entry provided will be created. The server will use the specifed
        /// port index for the switch rather that scanning all the inputs. The method returns
        /// before the execution of the function
        /// <para/>
        /// This method is an asynchronous call
        /// </summary>
        /// <param name="portIndex">The specified input port index.</param>
        /// <param name="targetIpAddress">IP address within the NIC's subnet range where processing will occur.</param>
        /// <param name="basePort">Base port used by the server to derive all coms port for various AV streams.</param>
        /// <param name="netChannelPort">Specifies the port used by Data and back channel server.</param>
        /// <param name="autoDestroyServer">The server will be automatically destroyed if the input signal is lost for 5 seconds.</param>
        /// <param name="streamingParametersToOverwrite">Streaming parameters applied to server. If the input is not video or no signal is present,
        /// the parameters will be ignored.</param>
        /// <param name="networkCongestionControl">Congestion control level to be applied to server. If set example to
        /// <see cref="NetworkCongestionControlLevel.None"/>, the DSCP of the streams is ignored in layer 3.</param>
        public void RequestAddUnicastServerOnSpecificInput(
            int portIndex,
            string targetIpAddress,
            int basePort,
            int netChannelPort,
            bool autoDestroyServer,
            StreamingParameters streamingParametersToOverwrite,
            NetworkCongestionControlLevel networkCongestionControl)
        {
            this.AddAction(
                new AddUnicastServerOnSpecificInputAction(
                    portIndex,
                    targetIpAddress,
                    basePort,
                    netChannelPort,
                    autoDestroyServer,
                    streamingParametersToOverwrite,
                    networkCongestionControl));
        }

        /// <summary>
        /// This function is called to remove a server embedded into the controller. The server will no longer respond to
        /// unicast requests. The method returns before the execution of the function
        /// <para/>
        /// This method is an asynchronous call
        /// </summary>
        /// <param name="targetIpAddress">IP address within the NIC's subnet range where processing will occur.</param>
        /// <param name="basePortLowerBound">Specifies lower bound of the port range from which to search.</param>
        public void RequestRemoveUnicastServer(string targetIpAddress, int basePortLowerBound)
        {
            this.AddAction(new RemoveUnicastServerAction(targetIpAddress, basePortLowerBound));
        }

        /// <summary>
        /// This function is called to add servers embedded into the controller to respond to multicast
        /// requests. The method returns before the execution of the function.
        /// <para/>
        /// This method is an asynchronous call
        /// </summary>
        /// <param name="targetIpAddressByPort">Multicast group address within class of ip address D range mapped to the port to be listened on.</param>
        /// <param name="basePortLowerBound">Specifies lower bound of the port range from which to search.</param>
        /// <param name="netChannelBasePort">Specifies the port used by usb data and back channel server.</param>
        /// <param name="streamingParametersToOverwrite">Streaming parameters applied to server. If the input is not video or no signal is present,
        /// the parameters will be ignored.</param>
        public void RequestAddMulticastServers(
            Dictionary<int, string> targetIpAddressByPort,
            int basePortLowerBound,
            int netChannelBasePort,
            StreamingParameters streamingParametersToOverwrite)
        {
            this.AddAction(
                new AddMulticastServersAction(
                    targetIpAddressByPort,
                    basePortLowerBound,
                    netChannelBasePort,
                    streamingParametersToOverwrite));
        }

        /// <summary>
        /// This function is called to remove servers embedded into the controller specified in the list. The method
        /// returns before the execution of the function
        /// <para/>
        /// This method is an asynchronous call
        /// </summary>
        /// <param name="servers">List of servers to be removed</param>
        public void RequestRemoveSpecificServers(IEnumerable<string> servers)
        {
            this.AddAction(new RemoveSpecificServersAction(servers));
        }

        /// <summary>
        /// This function is called to remove all servers embedded into the controller. No server will respond to unicast
        /// requests anymore. The method returns before the execution of the function
        /// <para/>
        /// This method is an asynchronous call
        /// </summary>
        public void RequestRemoveServers()
        {
            this.AddAction(new RemoveServersAction());
        }

        /// <summary>
        /// Configure the thumbnail generation system to use a generic thumbnail (usually when no source
        /// of thumbnail is present).
        /// </summary>
        public void UseGenericThumbnail()
        {
            this.txPipeline.UseGenericThumbnail();
        }

        /// <summary>
        /// Configure the thumbnail generation system to use a captured screen/input.
        /// </summary>
        public void UseCaptureThumbnail()
        {
            this.txPipeline.UseCaptureThumbnail();
        }

        /// <summary>
        /// Request periodic thumbnail generation (use <see cref="RequestDisableThumbnailsGeneration"/> to stop it).
        /// </summary>
        public void RequestEnableThumbnailsGeneration()
        {
            this.AddAction(new EnableThumbnailsAction());
        }

        /// <summary>
        /// Request periodic thumbnail generation to stop (use <see cref="RequestEnableThumbnailsGeneration"/> to enable it).
        /// </summary>
        public void RequestDisableThumbnailsGeneration()
        {
            this.AddAction(new DisableThumbnailsAction());
        }

        /// <summary>
        /// This function is called to add a back off channel requests based on unicast destined to a known client.
        /// The method returns before the execution of the function
        /// <para/>
        /// This method is an asynchronous call
        /// </summary>
        /// <param name="serverAddress">IP address within the NIC's subnet range where processing will occur.</param>
        /// <param name="clientAddress">IP address within the NIC's subnet range of the client where we connect.</param>
        /// <param name="basePort">Client base port.</param>
        /// <param name="netChannelPort">Specifies the port used by usb data and back channel communication.</param>
        /// <param name="networkCongestionControl">Congestion control level to be applied to back channel. If set example to
        /// <see cref="NetworkCongestionControlLevel.None"/>, the DSCP of the streams is ignored in layer 3.</param>
        public void RequestConnectBackChannelToClient(
            string serverAddress,
            string clientAddress,
            int basePort,
            int netChannelPort,
            NetworkCongestionControlLevel networkCongestionControl)
        {
            this.AddAction(
                new ConnectBackChannelAction(
                    serverAddress,
                    clientAddress,
                    basePort,
                    netChannelPort,
                    networkCongestionControl));
        }

        /// <summary>
        /// This function is called to update a back channel.
        /// </summary>
        /// <param name="networkCongestionControl">Congestion control level to be applied to back channel. If set example to
        /// <see cref="NetworkCongestionControlLevel.None"/>, the DSCP of the streams is ignored in layer 3.</param>
        public void RequestUpdateBackChannelConnection(NetworkCongestionControlLevel networkCongestionControl)
        {
            this.AddAction(new UpdateBackChannelAction(networkCongestionControl));
        }

        /// <summary>
        /// This function is called to remove a back off channel for line out/data usb.
        /// The method returns before the execution of the function.
        /// <para/>
        /// This method is an asynchronous call
        /// </summary>
        public void RequestDisconnectBackChannelFromClient()
        {
            this.AddAction(new DisconnectBackChannelAction());
        }

        /// <summary>
        /// Used to destroy a module in specific cases. Used to be implemented in a way to directly destroy the
        /// module without using a new "action" to be pushed into the queue.
        /// </summary>
        /// <param name="moduleHandle">The module to be destroyed when the action is run in the controller.</param>
        public void RequestDestroyModule(ulong moduleHandle)
        {
            // Intent here is not to respond quickly but only once all the action will be processed
            this.AddAction(new DestroyModuleAction(moduleHandle));
        }

        /// <summary>
        /// Request to destroy every client. This function is normally called before sending a request that must be
        /// used without any client only such as a reset or the final destroy.
        /// </summary>
        public void RequestDestroyClients(string uuid)
        {
            // The uuid argument is not passed on, so every client is destroyed regardless of its
            // value.
            this.AddAction(new DestroyClientsAction());
        }

        /// <summary>
        /// Called on final destruction of the whole object in a similar way than calling the destructor for a C++ object.
        /// </summary>
        /// <remarks>
        /// Difference between this and RequestSuspendNetworkAccess is that this one releases the low level stuff hold by
        /// the creation of Orbuculo whereas "Suspend" expects the object to continue to exist but do not process anything
        /// in the socket with the client.
        /// </remarks>
        public void DestroyAll()
        {
            // The wait handle is disposed when this block ends, and the consumer may still call
            // Set on it after the timeout has passed. ProcessConsumption catches the
            // ObjectDisposedException for exactly that case, so the two must stay in step.
            using (ManualResetEvent waitHandle = new ManualResetEvent(false))
            {
                this.AddAction(new SuspendNetworkAccessAction(waitHandle));

                // DestroyAll is called within the Termination signal in RealAVMaster, that would block the event message thread in Avahi.
                // Some error were recorded occasionally in event_free(e->pEvent) in that thread before outter destroy() is called in Avahi.Close()
                // if blocking the event message thread for over 10 seconds.
                // According to source code of Avahi, when receiving such message (namely AVAHI_MESSAGE_EVENT_KILL) in that thread, the thread is blocked and
                // everthing else is thereby blocked until the Termination signal is handled completely.
                // There could be unresponding issues on the web-app site if it fails to clean up in the tempo.
                var timeout = TimeSpan.FromSeconds(15);
                // A timeout only logs. DestroyAll then returns while the suspend action may still
                // be queued or running, so a caller cannot take a return to mean the suspension
                // has finished.
                if (!waitHandle.WaitOne(timeout))
                {
                    Log.Debug($"{nameof(this.DestroyAll)} didn't complete the destruction in the {timeout} allowed.");
                }
            }
        }

        #region ITxEvents

        /// <summary>
        /// Event handler in charge to notify the Controller a cable has been detected or not.
        /// The event handler should not do any AVInterface call but simply schedules an "action"
        /// to notify the system in charge of the change. This function do not execute a call directly so
        /// in consequence can return quickly and return "void" (no status).
        /// </summary>
        /// <remarks>No lock performed.</remarks>
        public void VinCableDetectedHandler(object sender, XMSLVinCableDetectedEventArgs e)
        {
            this.AddAction(new UpdateCableDetectionAction(e.VideoInPortIndex, e.IsPlugged));
        }

        /// <summary>
        /// Event handler called when XMSL detects the insertion of an "headphone type" cable for the port
        /// which is capable only of analog audio output
        /// </summary>
        public void AnalogAoutCableDetectedHandler(object sender, XMSLAnalogAoutCableDetectedEventArgs e)
        {
            // The change is signalled at once, before the action is queued, so observers see the
            // new plug state even while the queue is busy. The pipeline is updated later, on the
            // consumer thread.
            this.SignalBaseChanges(new IOInformationChangedEventArgs(IOType.IOTxOutput, (int)e.AudioOutPortIndex, new IOTxInformation(e.IsPlugged, AVCombination.Audio, false, null, false, false, null, null)));
            this.AddAction(new UpdateAnalogOutputPresenceAction(){ PortIndex = (int)e.AudioOutPortIndex, IsAudioOutputPresent = e.IsPlugged});
        }

        /// <inheritdoc cref="IAVControllerEvents.InputSignalChanged"/>
        public void InputSignalChangedHandler(object sender, InputSignalChangedEventArgs e)
        {
            AVCombination existingSignal = AVCombination.None;
            // A flag is set only when that kind of detection was actually performed. A stale
            // Present value for audio or video that was not probed therefore never counts as an
            // existing signal.
            if (e.DetectionPerformed.HasFlag(AVCombination.Audio) && e.IsAudioSignalPresent)
            {
                existingSignal |= AVCombination.Audio;
            }

            if (e.DetectionPerformed.HasFlag(AVCombination.Video) && e.IsVideoSignalPresent)
            {
                existingSignal |= AVCombination.Video;
            }

            // The constructor's parameters are ordered (signalChanged, signalPresent). Here the
            // detection mask fills signalChanged and the computed signals fill signalPresent.
            // ProcessConsumption passes SignalPresent before SignalChanged, so keep both orders in
            // step when editing.
            this.AddAction(new UpdateCaptureAction(e.InputPortIndex, e.DetectionPerformed, existingSignal, e.VideoParameters, e.AudioParameters));
        }

        /// <summary>
        /// A signal is received, this may tell us by getting it or cancel it that some net server now can
        /// respond or not since the server can be used as a back off channel or a regular server.
        /// </summary>
        public void NetServerIsReadyHandler(object sender, XMSLNetServerEventArgs e)
        {
            int localPortIndex = this.txPipeline.GetDetailsOfNetServerModuleHandle(e.ModuleHandle).Item1;
            Log.Debug($"Net server #{e.ModuleHandle} is ready = {e.IsReady}");

            // The pipeline returns -1 when the handle is not one of its net servers. Such events
            // are ignored apart from the debug log line.
            if (localPortIndex != -1)
            {
                bool isPresent = e.IsReady;
                if (e.IsReady)
                {
                    // Only servers that reported ready are recorded. The not-ready branch relies
                    // on this map to know the port index the handle held before, so a handle that
                    // never reported ready takes the "not found" path and raises no event.
                    this.portIndexOfNetServerReadyByModuleHandle[e.ModuleHandle] = localPortIndex;
                    WriterAccess.Instance.AddOrUpdate(
                        $"Controller.{nameof(AVController)}.{nameof(portIndexOfNetServerReadyByModuleHandle)}.[{e.ModuleHandle}]",
                        $"Port index {portIndexOfNetServerReadyByModuleHandle[e.ModuleHandle]}");
                }
                else if (portIndexOfNetServerReadyByModuleHandle.TryGetValue(e.ModuleHandle, out int formerPortIndex))
                {
                    portIndexOfNetServerReadyByModuleHandle.Remove(e.ModuleHandle);
                    WriterAccess.Instance.Remove($"Controller.{nameof(AVController)}.{nameof(portIndexOfNetServerReadyByModuleHandle)}.[{e.ModuleHandle}]");
                    // A changed port index for the same handle is treated as inconsistent. The
                    // entry has already been removed above, and no stream event is raised.
                    if (formerPortIndex == localPortIndex)
                    {
                        // The port stays present if some other ready net server still maps to the
                        // same port index. For example, if handles 7 and 9 both map to port 2 and
                        // handle 7 drops, port 2 is still reported present because of handle 9.
                        isPresent = portIndexOfNetServerReadyByModuleHandle.Any(p => p.Key != e.ModuleHandle && p.Value == formerPortIndex);
                    }
                    else
                    {
                        Log.Error($"Net server module handle {e.ModuleHandle} is found with different indexes: localPortIndex={formerPortIndex} and portIndex={localPortIndex}.");
                        return;
                    }
                }
                else
                {
                    Log.Debug($"Net server module handle {e.ModuleHandle} is not found, canot update it.");
                    return;
                }

                StreamInformation newStreamInformation = new StreamInformation()
                {
                    IsPresent = isPresent,
                    PortIndex = localPortIndex,
                };

                this.StreamInformationChanged?.Invoke(this, new EventArgs<StreamInformation>(newStreamInformation));
            }
        }

        /// <summary>
        /// Audio glitch report from WMS.
        /// </summary>
        public void AudioGlitchDetectedHandler(object sender, XMSLAudioGlitchedEventArgs e)
        {
            int portIndex = this.txPipeline.GetPortIndexOfAudioModuleHandle(e.ModuleHandle, out PortDirection direction);
            if (portIndex < 0)
            {
                Log.Info($"Audio glitch detected but cannot find corresponding Module : MODULE={e.ModuleHandle}, " +
                    $"TYPE={e.Type}{(e.Type == NativeMethods.Xmsl_AudioGlitchType.XMSL_AUDIO_GLITCH_TYPE_SAMPLE ? $", SampleDropped={e.SampleDropped}" : string.Empty)}");
                return;
            }

            AudioGlitchOccurrence occurrence = new AudioGlitchOccurrence(portIndex, e, direction);
            this.AudioGlitchDetected?.Invoke(this, new EventArgs<AudioGlitchOccurrence>(occurrence));
        }

        /// <summary>
        /// Low Level is informing us that some monitor has been plugged or unplugged.
        /// </summary>
        public void MonitorHotPlugDetectedHandler(object sender, XMSLMonitorHotPlugDetectedEventArgs e)
        {
            // Only the on-board DisplayPort output at index 0 is handled, because it is the one
            // that feeds the local preview. All other outputs are ignored here.
            if (e.VideoOutId.m_eVoutType != NativeMethods.Xmsl_VoutType.XMSL_VOUT_DISPLAYPORT ||
                e.VideoOutPortIndex != 0)
            {
                return;
            }

            Log.Debug($"Low level HOT PLUG event on output {e.VideoOutPortIndex}, plugged = {e.IsPlugged}");
            // Inform the external world about the change in the low level display information
            this.SignalUpdatedVideoOutputInformation(e.VideoOutId, e.IsPlugged, null);

            this.AddAction(new UpdateLocalPreviewPresenceAction(e.IsPlugged));
        }

        /// <summary>
        /// Configuration parameter of Tx changed
        /// </summary>
        public void TxSettingsChangedHandler(object sender, EventArgs<Solnerel.Types.TxSettings> e)
        {
            var settings = e.Value;
            var streamParams = new StreamingParameters(
                settings.EncodingQuality,
                settings.IsStreamEncrypted,
                settings.IsAdvancedDisplayModesEnabled,
                null);
            var captureParams = new VideoCaptureParameters(
                settings.ShowPreviewsWhenUserConnected);
            this.AddAction(new UpdateParametersAction(captureParams, streamParams));
        }

        /// <summary>
        /// New status of the "critical module" presence. There are some part of Solnerel which are critical and no other should
        /// exist when a critical module is run. "Hardware control" is typically a critical module and no orbuculo must run while
        /// it is running.
        /// </summary>
        public void CriticalModuleChangedHandler(object sender, EventArgs e)
        {
            // Only a tuple payload of (name, ipAddress, isRunning) is acted on; any other
            // EventArgs is ignored. When isRunning is false, network access is restored on the
            // given address; when it is true, network access is suspended.
            if (e is EventArgs<(string name, string ipAddress, bool isRunning)> status)
            {
                if (!status.Value.isRunning)
                {
                    this.AddAction(new RestoreNetworkAccessAction(status.Value.ipAddress));
                }
                else
                {
                    // The parameterless suspend action carries no wait handle. Set is skipped
                    // through the null-conditional call in ProcessConsumption.
                    this.AddAction(new SuspendNetworkAccessAction());
                }
            }
        }

        /// <inheritdoc cref="IAVControllerEvents.NetClientConnectionChanged"/>
        public void NetClientConnectionChangedHandler(object sender, XMSLNetClientConnectionEventArgs e)
        {
            this.AddAction(new UpdateNetClientConnectionStateAction(e.ModuleHandle, e.ConnectionState, e.IPaddress));
        }
        #endregion

        #region ITx_Local_Console
        /// <inheritdoc cref="IAVControllerLocalConsoleClient.SetLocalConsoleEnabledState"/>
        public void SetLocalConsoleEnabledState(bool isEnabled)
        {
            this.AddAction(new SetLocalConsoleEnableStateAction(isEnabled));
        }

        /// <inheritdoc cref="IAVControllerLocalConsoleClient.SetLocalConsoleInputSource"/>
        public void SetLocalConsoleInputSource(LocalConsoleInputSourceId inputSource)
        {
            this.AddAction(new SetLocalConsoleInputSourceAction(inputSource));
        }

        /// <inheritdoc cref="IAVControllerLocalConsoleClient.MoveToNextInputForLocalConsole"/>
        public void MoveToNextInputForLocalConsole()
        {
            this.AddAction(new MoveToNextInputForLocalConsoleAction());
        }

        /// <inheritdoc cref="IAVControllerImmutable.GetNetServerModuleHandles"/>
        public HashSet<ulong> GetNetServerModuleHandles()
        {
            return this.txPipeline.GetNetServerModuleHandles();
        }
        #endregion

        /// <summary>
        /// Specify cleanup method upon destruction. If disposing is set to false, it means the
        /// object is ungracefully destroyed and system was terminated. You must not touch static variables.
        /// </summary>
        /// <param name="disposing">true if requested by the developer.</param>
        protected override void Dispose(bool disposing)
        {
            // The isDisposed check makes repeated Dispose calls no-ops, so the base class is
            // disposed only once.
            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // The timer is stopped before the base disposal. Otherwise a tick could enqueue
                // work while the base class is tearing down.
                this.periodicProcessingTimer?.Dispose();
                this.periodicProcessingTimer = null;
            }

            this.isDisposed = true;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Process the action from the action queue.
        /// </summary>
        /// <param name="entry">The item extracted from the queue including the action to perform and the current queue size.</param>
        /// <remarks>No locking required.</remarks>
        protected override void ProcessConsumption(ReactiveQueueEntry<BaseAction<TxPipelinePriority>> entry)
        {
            // The pipeline object is assumed to implement ITxPipelinePseudoPrivate. If it did not,
            // pipePriv would be null and every case below would throw.
            ITxPipelinePseudoPrivate pipePriv = this.txPipeline as ITxPipelinePseudoPrivate;

            WriterAccess.Instance.AddOrUpdate("Controller.AVController.QueueCount", this.Queue.Count);
            switch (entry.Value)
            {
                case UpdateCableDetectionAction detection:
                    pipePriv.UpdateCableDetected(detection.PortIndex, detection.IsDetected);
                    break;
                case UpdateCaptureAction capture:
                    pipePriv.UpdateCapture(capture.PortIndex, capture.SignalPresent, capture.SignalChanged, capture.VideoParameters, capture.AudioParameters);
                    break;
                case UpdateParametersAction param:
                    pipePriv.UpdateParameters(param.VideoCaptureParameters, param.StreamingParameters);
                    break;
                case UpdateAnalogOutputPresenceAction presence:
                    pipePriv.UpdateOutputAudioPresence(presence.PortIndex, presence.IsAudioOutputPresent);
                    break;
                case AddMulticastServersAction addMulticastAction:
                    // Multicast servers are always created with congestion control None, whatever
                    // the caller's settings are.
                    pipePriv.AddServers(addMulticastAction.TargetIpAddressByPort, addMulticastAction.BasePortLowerBound, addMulticastAction.NetChannelBasePort, addMulticastAction.StreamingParametersToOverwrite, NetworkCongestionControlLevel.None);
                    break;
                case AddUnicastServerAction addAction:
                    // The false argument keeps the server from being destroyed automatically. Only
                    // the specific-input variant passes a caller-chosen auto-destroy flag.
                    pipePriv.AddServer(addAction.TargetIpAddress, addAction.BasePortLowerBound, addAction.NetChannelBasePort, false, addAction.StreamingParametersToOverwrite, addAction.NetworkCongestionControl);
                    break;
                case AddUnicastServerOnSpecificInputAction addActionOnSpecificInput:
                    pipePriv.AddServerOnSpecificInput(addActionOnSpecificInput.PortIndex, addActionOnSpecificInput.TargetIpAddress, addActionOnSpecificInput.BasePort, addActionOnSpecificInput.NetChannelPort, addActionOnSpecificInput.AutoDestroyServer, addActionOnSpecificInput.StreamingParametersToOverwrite, addActionOnSpecificInput.NetworkCongestionControl);
                    break;
                case RemoveUnicastServerAction removeAction:
                    pipePriv.RemoveServer(removeAction.TargetIpAddress, removeAction.BasePortLowerBound);
                    break;
                case RemoveSpecificServersAction removeAction:
                    pipePriv.RemoveSpecificServers(removeAction.Servers);
                    break;
                case RemoveServersAction _:
                    pipePriv.RemoveServers();
                    break;
                case ConnectBackChannelAction connectAction:
                    pipePriv.ConnectLineOutToServer(connectAction.ServerAddress, connectAction.ClientAddress, connectAction.BasePort, connectAction.NetChannelPort, connectAction.NetworkCongestionControl);
                    break;
                case UpdateBackChannelAction connectAction:
                    pipePriv.UpdateLineOut(connectAction.NetworkCongestionControl);
                    break;
                case DisconnectBackChannelAction _:
                    pipePriv.DisconnectLineOut();
                    break;
                case EnableThumbnailsAction _:
                    pipePriv.EnableThumbnails();
                    break;
                case DisableThumbnailsAction _:
                    pipePriv.DisableThumbnails();
                    break;
                case DestroyModuleAction destroy:
                    pipePriv.DestroyModule(destroy.Handle);
                    break;
                case SuspendNetworkAccessAction suspend:
                    pipePriv.SuspendNetworkAccess();
                    try
                    {
                        suspend.WaitHandle?.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                        // In this exception the sender does not give a damn about the reported status
                    }

                    break;
                case RestoreNetworkAccessAction restore:
                    pipePriv.RestoreNetworkAccess(restore.IpAddress);
                    break;
                case DestroyClientsAction _:
                    pipePriv.DestroyClients();
                    break;
                case PeriodicProcessingAction _:
                    // Call the interface that this periodic function is executed by the controller thread.
                    pipePriv.ExecutePeriodicProcessing();
                    break;
                case UpdateNetClientConnectionStateAction updateClientState:
                    pipePriv.UpdateNetClientState(updateClientState.NetServerHandle, updateClientState.ClientConnectionState, updateClientState.ClientIPaddress);
                    break;
                case UpdateLocalPreviewPresenceAction setPresence:
                    pipePriv.UpdateLocalPreviewPresence(setPresence.IsDisplayPresent);
                    break;
                case SetLocalConsoleEnableStateAction setEnableState:
                    pipePriv.UpdateLocalPreviewEnableState(setEnableState.IsEnabled);
                    break;
                case SetLocalConsoleInputSourceAction setInputSource:
                    pipePriv.UpdateLocalPreviewInputSource(setInputSource.SourceId);
                    break;
                case MoveToNextInputForLocalConsoleAction _:
                    pipePriv.MoveToNextInputForLocalPreview();
                    break;
                default:
                    // An unknown action returns before AlwaysExecute, so the post-action step runs
                    // only for recognised actions.
                    Log.Warn($"{this.ControllerTag} Unknown action request {entry} - no processing done !");
                    return;
            }

            // This runs after every recognised action, including the periodic watchdog action.
            // That guarantees it runs at least about once per PeriodicInterval.
            pipePriv.AlwaysExecute();
        }
        #region Action classes to be pushed into the queue by external entities

        internal class UpdateCableDetectionAction : BaseAction<TxPipelinePriority>
        {
            public UpdateCableDetectionAction(int portIndex, bool isDetected) : base(TxPipelinePriority.Update)
            {
                this.PortIndex = portIndex;
                this.IsDetected = isDetected;
            }

            public int PortIndex { get; }

            public bool IsDetected { get; }
        }

        internal class UpdateCaptureAction : BaseAction<TxPipelinePriority>
        {
            public UpdateCaptureAction(int portIndex, AVCombination signalChanged, AVCombination signalPresent, VideoParameters videoParameters, AudioParameters audioParameters)
                : base(TxPipelinePriority.Update)
            {
                this.PortIndex = portIndex;
                this.SignalChanged = signalChanged;
                this.SignalPresent = signalPresent;
                this.VideoParameters = videoParameters;
                this.AudioParameters = audioParameters;
            }

            public int PortIndex { get; }

            public AVCombination SignalChanged { get; }

            public AVCombination SignalPresent { get; }

            public VideoParameters VideoParameters { get; }

            public AudioParameters AudioParameters { get; }
        }

        internal class UpdateParametersAction : BaseAction<TxPipelinePriority>
        {
            public UpdateParametersAction(VideoCaptureParameters videoCaptureParameters, StreamingParameters streamingParameters)
                : base(TxPipelinePriority.Update)
            {
                this.VideoCaptureParameters = videoCaptureParameters;
                this.StreamingParameters = streamingParameters;
            }

            public VideoCaptureParameters VideoCaptureParameters { get; }

            public StreamingParameters StreamingParameters { get; }
        }

        internal class AddUnicastServerAction : BaseAction<TxPipelinePriority>, IMatchStringProperty
        {
            public AddUnicastServerAction(
                string targetIpAddress,
                int basePortLowerBound,
                int netChannelBasePort,
                StreamingParameters streamingParametersToOverwrite,
                NetworkCongestionControlLevel networkCongestionControl)
                : base(TxPipelinePriority.CreateUnicastServer)
            {
                this.TargetIpAddress = targetIpAddress;
                this.BasePortLowerBound = basePortLowerBound;
                this.NetChannelBasePort = netChannelBasePort;
                this.StreamingParametersToOverwrite = streamingParametersToOverwrite;
                this.NetworkCongestionControl = networkCongestionControl;
            }

            public string TargetIpAddress { get; }

            public int BasePortLowerBound { get; }

            public int NetChannelBasePort { get; }

            public StreamingParameters StreamingParametersToOverwrite { get; }

            public NetworkCongestionControlLevel NetworkCongestionControl { get; }

            /// <summary>
            /// The matching key is the target address alone. Two unicast add requests for the same
            /// address, even with different ports, share a key.
            /// </summary>
            public string StringValue => this.TargetIpAddress;
        }

        internal class AddUnicastServerOnSpecificInputAction : BaseAction<TxPipelinePriority>, IMatchStringProperty
        {
            public AddUnicastServerOnSpecificInputAction(
                int portIndex,
                string targetIpAddress,
                int basePort,
                int netChannelPort,
                bool autoDestroyServer,
                StreamingParameters streamingParametersToOverwrite,
                NetworkCongestionControlLevel networkCongestionControl)
                : base(TxPipelinePriority.CreateUnicastServer)
            {
                this.TargetIpAddress = targetIpAddress;
                this.PortIndex = portIndex;
                this.BasePort = basePort;
                this.NetChannelPort = netChannelPort;
                this.AutoDestroyServer = autoDestroyServer;
                this.StreamingParametersToOverwrite = streamingParametersToOverwrite;
                this.NetworkCongestionControl = networkCongestionControl;
            }

            public string TargetIpAddress { get; }

            public int PortIndex { get; }

            public int BasePort { get; }

            public int NetChannelPort { get; }

            public bool AutoDestroyServer { get; }

            public StreamingParameters StreamingParametersToOverwrite { get; }

            public NetworkCongestionControlLevel NetworkCongestionControl { get; }

            /// <summary>
            /// The key combines the address with the base port. This keeps requests for different
            /// inputs on the same address distinct.
            /// </summary>
            public string StringValue => $"{this.TargetIpAddress}-{this.BasePort}";
        }

        internal class AddMulticastServersAction : BaseAction<TxPipelinePriority>
        {
            public AddMulticastServersAction(
                Dictionary<int, string> targetIpAddressByPort,
                int basePortLowerBound,
                int netChannelBasePort,
                StreamingParameters streamingParametersToOverwrite)
                : base(TxPipelinePriority.CreateMulticastServers)
            {
                this.TargetIpAddressByPort = targetIpAddressByPort;
                this.BasePortLowerBound = basePortLowerBound;
                this.NetChannelBasePort = netChannelBasePort;
                this.StreamingParametersToOverwrite = streamingParametersToOverwrite;
            }

            public Dictionary<int, string> TargetIpAddressByPort { get; }

            public int BasePortLowerBound { get; }

            public int NetChannelBasePort { get; }

            public StreamingParameters StreamingParametersToOverwrite { get; }
        }

        internal class RemoveUnicastServerAction : BaseAction<TxPipelinePriority>, IMatchStringProperty
        {
            public RemoveUnicastServerAction(string targetIpAddress, int basePortLowerBound)
                : base(TxPipelinePriority.RemoveUnicastServer)
            {
                this.TargetIpAddress = targetIpAddress;
                this.BasePortLowerBound = basePortLowerBound;
            }

            public string TargetIpAddress { get; }

            public int BasePortLowerBound { get; }

            public string StringValue => this.TargetIpAddress;
        }

        internal class RemoveSpecificServersAction : BaseAction<TxPipelinePriority>
        {
            public RemoveSpecificServersAction(IEnumerable<string> servers)
                : base(TxPipelinePriority.RemoveSpecificServers)
            {
                this.Servers = servers;
            }

            public IEnumerable<string> Servers { get; }
        }

        internal class RemoveServersAction : BaseAction<TxPipelinePriority>
        {
            public RemoveServersAction()
                : base(TxPipelinePriority.RemoveAllServers)
            {
            }
        }

        // "Back" channel is the name used for line out but never really formalized.
        internal class ConnectBackChannelAction : BaseAction<TxPipelinePriority>
        {
            public ConnectBackChannelAction(string serverAddress, string clientAddress, int basePort, int netChannelPort, NetworkCongestionControlLevel networkCongestionControl)
                : base(TxPipelinePriority.BackChannel)
            {
                this.ServerAddress = serverAddress;
                this.ClientAddress = clientAddress;
                this.BasePort = basePort;
                this.NetChannelPort = netChannelPort;
                this.NetworkCongestionControl = networkCongestionControl;
            }

            public string ServerAddress { get; }

            public string ClientAddress { get; }

            public int BasePort { get; }

            public int NetChannelPort { get; }

            public NetworkCongestionControlLevel NetworkCongestionControl { get; }
        }

        // "Back" channel is the name used for line out but never really formalized.
        internal class UpdateBackChannelAction : BaseAction<TxPipelinePriority>
        {
            public UpdateBackChannelAction(NetworkCongestionControlLevel networkCongestionControl)
                : base(TxPipelinePriority.BackChannelUpdate)
            {
                this.NetworkCongestionControl = networkCongestionControl;
            }

            public NetworkCongestionControlLevel NetworkCongestionControl { get; }
        }

        internal class DisconnectBackChannelAction : BaseAction<TxPipelinePriority>
        {
            public DisconnectBackChannelAction()
                : base(TxPipelinePriority.BackChannel)
            {
            }
        }

        internal class DestroyModuleAction : BaseAction<TxPipelinePriority>
        {
            /// <summary>
            /// Failure priority is given to module destruction; its rank against the other levels
            /// is set by TxPipelinePriority.
            /// </summary>
            public DestroyModuleAction(ulong handle) : base(TxPipelinePriority.Failure)
            {
                this.Handle = handle;
            }

            public ulong Handle { get; }
        }

        internal class SuspendNetworkAccessAction : BaseAction<TxPipelinePriority>, IMatchStringProperty
        {
            public SuspendNetworkAccessAction() : base(TxPipelinePriority.SuspendNetworkAccess)
            {
            }

            public SuspendNetworkAccessAction(ManualResetEvent waitHandle) : base(TxPipelinePriority.SuspendNetworkAccess)
            {
                this.WaitHandle = waitHandle;
            }

            public ManualResetEvent WaitHandle { get; }

            /// <summary>
            /// The key is the type name, so all suspend requests share a single key; restore
            /// requests use a separate one of their own.
            /// </summary>
            public string StringValue => nameof(SuspendNetworkAccessAction);
        }

        internal class RestoreNetworkAccessAction : BaseAction<TxPipelinePriority>, IMatchStringProperty
        {
            /// <summary>
            /// Restore uses the same priority as suspend, so the two are ordered among themselves
            /// by queue position rather than overtaking each other.
            /// </summary>
            public RestoreNetworkAccessAction(string ipAddress) : base(TxPipelinePriority.SuspendNetworkAccess)
            {
                this.IpAddress = ipAddress;
            }

            public string IpAddress { get; }

            public string StringValue => nameof(RestoreNetworkAccessAction);
        }

        internal class DestroyClientsAction : BaseAction<TxPipelinePriority>
        {
            public DestroyClientsAction() : base(TxPipelinePriority.DestroyClients)
            {
            }
        }

        /// <summary>
        /// Used to implement the watchdog function, the controller really wants to be sure something happen internally every X amount of time.
        /// </summary>
        internal class PeriodicProcessingAction : BaseAction<TxPipelinePriority>
        {
            public PeriodicProcessingAction() : base(TxPipelinePriority.PeriodicProcessing)
            {
            }
        }

        private class EnableThumbnailsAction : BaseAction<TxPipelinePriority>
        {
            public EnableThumbnailsAction() : base(TxPipelinePriority.Capture)
            {
            }
        }

        private class DisableThumbnailsAction : BaseAction<TxPipelinePriority>
        {
            public DisableThumbnailsAction() : base(TxPipelinePriority.Capture)
            {
            }
        }

        private class UpdateAnalogOutputPresenceAction : BaseAction<TxPipelinePriority>, IMatchIntProperty
        {
            public UpdateAnalogOutputPresenceAction() : base(TxPipelinePriority.AudioOutputs)
            {
            }

            /// <summary>
            /// These are settable rather than constructor-set because the handler fills them with
            /// an object initializer.
            /// </summary>
            public int PortIndex { get; set; }

            public bool IsAudioOutputPresent { get; set; }

            /// <summary>
            /// The output port index is the matching key, so presence updates for different audio
            /// outputs stay distinct.
            /// </summary>
            public int IntValue => this.PortIndex;
        }

        private class UpdateNetClientConnectionStateAction : BaseAction<TxPipelinePriority>
        {
            public UpdateNetClientConnectionStateAction(ulong moduleHandle, NetClientConnectionState clientConnectionState, string clientIPaddress) : base(TxPipelinePriority.NetClientConnectionState)
            {
                this.NetServerHandle = moduleHandle;
                this.ClientConnectionState = clientConnectionState;
                this.ClientIPaddress = clientIPaddress;
            }

            public ulong NetServerHandle { get; }

            public NetClientConnectionState ClientConnectionState { get; }

            public string ClientIPaddress { get; }
        }

        private class UpdateLocalPreviewPresenceAction : BaseAction<TxPipelinePriority>
        {
            public UpdateLocalPreviewPresenceAction(bool isDisplayPresent) : base(TxPipelinePriority.LocalPreview)
            {
                this.IsDisplayPresent = isDisplayPresent;
            }

            public bool IsDisplayPresent { get; }
        }

        private class SetLocalConsoleEnableStateAction : BaseAction<TxPipelinePriority>
        {
            public SetLocalConsoleEnableStateAction(bool isEnabled) : base(TxPipelinePriority.LocalPreview)
            {
                this.IsEnabled = isEnabled;
            }

            public bool IsEnabled { get; }
        }

        private class MoveToNextInputForLocalConsoleAction : BaseAction<TxPipelinePriority>
        {
            public MoveToNextInputForLocalConsoleAction() : base(TxPipelinePriority.LocalPreview)
            {
            }
        }

        private class SetLocalConsoleInputSourceAction : BaseAction<TxPipelinePriority>
        {
            public SetLocalConsoleInputSourceAction(LocalConsoleInputSourceId inputSourceId) : base(TxPipelinePriority.LocalPreview)
            {
                this.SourceId = inputSourceId;
            }

            public LocalConsoleInputSourceId SourceId { get; }
        }
        #endregion

        private void ThumbnailChangedHandler(object sender, ThumbnailChangedEventArgs e)
        {
            this.ThumbnailChanged?.Invoke(sender, e);
        }

        private void TxPipelineStatsCreatedHandler(object sender, IOStatisticsCreatedEventArgs e)
        {
            this.StatisticsCreated?.Invoke(this, e);
        }

        private void TxPipelineIOInformationChangedHandler(object sender, IOInformationChangedEventArgs e)
        {
            this.SignalBaseChanges(e);
        }

        private void TxPipelineServerAutomaticallyDestroyedHandler(object sender, ServerAutomaticallyDestroyedEventArgs e)
        {
            this.ServerAutomaticallyDestroyed?.Invoke(sender, e);
        }

        /// <summary>
        /// Enqueue a command to be processed as soon as possible i.e. taking into account the queue processing priority.
        /// </summary>
        private void AddAction(BaseAction<TxPipelinePriority> action)
        {
            // Order of processing follows the action's priority, not the order of arrival. For
            // example, a Failure-priority destroy may overtake updates that were queued earlier.
            this.Queue.EnqueueItem(action, action.PriorityInQueue);
            WriterAccess.Instance.AddOrUpdate("Controller.AVController.QueueCount", this.Queue.Count);
        }

        /// <summary>
        /// Timer call back for the watchdog function.
        /// </summary>
        private void PeriodicTimerCallback(object state)
        {
            // The callback runs on a thread-pool thread, so it only enqueues. The periodic work
            // itself then runs on the controller's consumer thread.
            this.AddAction(new PeriodicProcessingAction()); // We just schedule a "control" into the controller to be processed
        }

        private void OnDisplayExistenceChanged(object sender, EventArgs<(int portIndex, bool isConnected, VideoParameters effectiveDisplayParameters)> e)
        {
            this.SignalUpdatedVideoOutputInformation(this.lowLevelFrontEndClient.GetVideoOutId(e.Value.portIndex), e.Value.isConnected, e.Value.effectiveDisplayParameters);
        }

        private void SignalUpdatedVideoOutputInformation(NativeMethods.Xmsl_VoutId videoOutId, bool isConnected, VideoParameters effectiveDisplayParameters)
        {
            bool hdcp = false;
            var productName = string.Empty;
            var manufacturer = string.Empty;
            var serialNumber = string.Empty;
            var recommendedVideoMode = new VideoMode() { FrameRate = new FrameRate(), FrameSize = new Size(), IsInterlaced = false };
            var hdmiMode = false;

            uint edidSize = 0;
            byte[] edidBuf = null;

            // When the monitor is disconnected, the low level layer is not queried, and the empty
            // defaults above are what gets reported.
            if (isConnected)
            {
                this.lowLevelFrontEndClient.GetVideoOutputInformation(
                    videoOutId,
                    out productName,
                    out manufacturer,
                    out serialNumber,
                    out recommendedVideoMode,
                    out hdcp,
                    out hdmiMode,
                    out edidSize,
                    out edidBuf);
            }

            var outputInformation = new VideoOutputInformation();
            outputInformation.MonitorManufacturer = manufacturer;
            outputInformation.MonitorModel = productName;
            outputInformation.MonitorSerialNumber = serialNumber;
            outputInformation.MonitorRecommendedMode = recommendedVideoMode;
            // A zero size reported by the low level layer is taken as "no EDID", and the shared
            // empty EDID is used instead of the returned buffer.
            outputInformation.Edid = edidSize == 0 ? EdidInformation.EmptyEDID : edidBuf;
            outputInformation.IsHdcpCapable = hdcp;
            outputInformation.IsConnected = isConnected;
            outputInformation.VideoParameters = effectiveDisplayParameters;
            // The display counts as enabled only when effective parameters are known. Hot-plug
            // callers pass null, so for them it is always false.
            outputInformation.IsDisplayEnabled = outputInformation.VideoParameters != null;

            // HDMI mode is taken to carry audio together with video; DisplayPort mode carries
            // video only.
            var da = new IOTxInformation(isConnected, hdmiMode ? AVCombination.AudioVideo : AVCombination.Video, false, null, false, false, null, outputInformation);

            // Every update is reported against the on-board DisplayPort output index, whatever
            // videoOutId was passed in.
            this.SignalBaseChanges(new IOInformationChangedEventArgs(IOType.IOTxOutput, CommonInformationController.TxOnBoardDisplayPortOutputPortIndex, da));
        }
    }
}
