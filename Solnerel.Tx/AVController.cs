/*
 * Coordinates a transmitter's per-input media pipelines and an optional audio return path from the
 * receiver. The constructor builds one TxPipeline per input port, keyed by port index, and, if an
 * analogue audio output exists, an activated present group that plays network audio to that line
 * output. Most public methods fan a single command (capture, streaming, thumbnails, client
 * connections, failures) out to every pipeline; back-channel calls go only to the present group.
 * Capture and streaming commands use separate locks, client connects and disconnects share a
 * third, and client base ports are handed out from a map kept for the controller's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.Device;
using System.Threading;

using Solnerel.Device.XDirect;
using Solnerel.Tx.Pipeline;
using Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Tx
{
    public class AVController : IDisposable
    {
        private XSession session;

        /// <summary>
        /// Keyed by input port index; the constructor adds one entry per input, so a duplicate
        /// PortIndex in inputsInfo makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, TxPipeline> fixedPipelines = new Dictionary<int, TxPipeline>(4);

        /// <summary>
        /// Stays null when no analogue audio output is found; back-channel methods check for null
        /// or activation before using it.
        /// </summary>
        AVPresentGroupBase backChannelPresentGroup;
		
        private AnalogAudioOutController lineoutController;
		
        /// <summary>
        /// Base port to the client IP it was given; filled by GetFreeNetChannelBasePort and only
        /// ever added to in this class.
        /// </summary>
        private Dictionary<int, string> netChannelBasePortToAddress = new Dictionary<int, string>(10);
        /// <summary>
        /// The same store instance is passed to the present group as a producer and read here as a
        /// consumer, so module handles the group records can later be looked up by port in
        /// GetBackChannelStatistics.
        /// </summary>
        private INetClientStoreConsumer netClientStoreConsumer = new NetClientStore();

        private object captureLock = new object();
        private object streamingLock = new object();
        private object clientLock = new object();

        private bool isDisposed = false;
       
        public AVController(XSession session,
            InputInformation[] inputsInfo, OutputInformation[] outputsInfo, string fileNamePrefix,
            Transmitter.UpdatePreviewsRevisionCallBack updateThumbnailRevision, TxSettings transmitterSettings,
            bool isPointToPointEnabled)
        {
            if (session == null)
            {
                throw new InvalidOperationException("XSession cannot be null.");
            }
            this.session = session;

            foreach (InputInformation input in inputsInfo)
            {
                // When transmitterSettings is null each field falls back to a default, including
                // an empty multicast address for this port.
                StreamingParameters sessionParameters = new StreamingParameters(
                    transmitterSettings?.EncodingQuality ?? EncodingQualityLevel.Default,
                    transmitterSettings?.NetworkCongestionControl ?? NetworkCongestionControlLevel.Off,
                    transmitterSettings?.IsStreamEncrypted ?? true,
                    transmitterSettings?.RoutingScheme ?? RoutingScheme.Multicast,
                    transmitterSettings?.MulticastAddresses[input.PortIndex] ?? string.Empty);

                fixedPipelines.Add(input.PortIndex,
                    new TxPipeline(
                        this.session,
                        input.PortIndex,
                        input.AVSupport,
                        sessionParameters,
                        transmitterSettings?.IsAdvancedDisplayModesEnabled ?? false,
                        fileNamePrefix,
                        updateThumbnailRevision,
                        isPointToPointEnabled));
            }

            if (outputsInfo != null && outputsInfo.Length > 0)
            {
                // If we have an audio output send it back to RX
                // We only support lineout at present
                OutputInformation lineoutInfo = outputsInfo.FirstOrDefault(
                    (c) => c.AVSupport == AVCombination.Audio && c.Audio.AudioSignalType == AudioSignalType.Analogue);

                if (lineoutInfo != null)
                {
                    lineoutController = new AnalogAudioOutController(this.session, lineoutInfo.PortIndex)
                    {
                        Source = AudioOutputSource.Network
                    };
                    // Activated straight away, so the back channel is ready before
                    // ConnectToRxBackChannel is called.
                    backChannelPresentGroup = new AnalogAudioPresentGroup(
                        session, netClientStoreConsumer as INetClientStoreProducer, lineoutInfo.PortIndex, null, lineoutController,
                        AudioOutputSource.Network, true);
                    backChannelPresentGroup.Activate(null);
                }
            }
        }

        public bool IsCaptureStarted { get; private set; }

        public bool IsStreamingStarted { get; private set; }

        public void StartCapture()
        {
            using (var timedSection = new IntervalWatch())
            {
                lock (this.captureLock)
                {
                    // The flag is set only after every pipeline has started, so an exception from
                    // one pipeline leaves IsCaptureStarted false.
                    foreach (TxPipeline pipeline in this.fixedPipelines.Values)
                    {
                        pipeline.StartCapture();
                    }
                    this.IsCaptureStarted = true;
                }
            }
        }

        public void StopCapture()
        {
            using (var timedSection = new IntervalWatch())
            {
                lock (this.captureLock)
                {
                    // The flag is cleared before the pipelines are stopped, so it reads false
                    // while the stop is under way.
                    this.IsCaptureStarted = false;
                    foreach (TxPipeline pipeline in this.fixedPipelines.Values)
                    {
                        pipeline.StopCapture();
                    }
                }
            }
        }

        public void StartStreaming(string networkInterfaceID)
        {
            using (var timedSection = new IntervalWatch())
            {
                lock (this.streamingLock)
                {
                    foreach (TxPipeline pipeline in this.fixedPipelines.Values)
                    {
                        pipeline.StartStreaming(networkInterfaceID);
                    }
                    // Set after all pipelines start streaming on the given interface; an exception
                    // leaves it unchanged.
                    this.IsStreamingStarted = true;
                }
            }
        }

        public void StopStreaming()
        {
            using (var timedSection = new IntervalWatch())
            {
                lock (this.streamingLock)
                {
                    this.IsStreamingStarted = false;
                    foreach (TxPipeline pipeline in this.fixedPipelines.Values)
                    {
                        pipeline.StopStreaming();
                    }
                }
            }
        }

        public void UpdateStreaming(TxSettings transmitterSettings)
        {
            // Unlike the constructor, this reads transmitterSettings and its per-port multicast
            // address with no null fallback.
            foreach (TxPipeline pipeline in this.fixedPipelines.Values)
            {
                StreamingParameters sessionParameters = new StreamingParameters(
                    transmitterSettings.EncodingQuality,
                    transmitterSettings.NetworkCongestionControl,
                    transmitterSettings.IsStreamEncrypted,
                    transmitterSettings.RoutingScheme,
                    transmitterSettings.MulticastAddresses[pipeline.PortIndex]);

                pipeline.UpdateStreaming(sessionParameters);
            }
        }

        public void ShowPrivacyThumbnail()
        {
            foreach (TxPipeline pipeline in this.fixedPipelines.Values)
            {
                pipeline.ShowPrivacyThumbnail();
            }
        }

        public void ShowCaptureThumbnail()
        {
            foreach (TxPipeline pipeline in this.fixedPipelines.Values)
            {
                pipeline.ShowCaptureThumbnail();
            }
        }

        public void ConnectToRxBackChannel(string serverAddress, string clientAddress, string networkInterfaceID)
        {
            // Does nothing unless the present group exists and reports itself activated.
            if (backChannelPresentGroup?.State?.IsActivated == true)
            {
                // Just put the relevant information in the Source Port field, the logic will all be hard coded anyway
                // We will send to the selected Outputs UDP port, the one we set up to accept the return signal from RX.
                ConnectionParameters connectionParameters = new ConnectionParameters(
                    string.Empty, serverAddress, serverAddress, clientAddress,
                    RoutingScheme.Unicast, null, Extio3Device.ChannelPortForAudioBackChannel,
                    networkInterfaceID);
                // Connects as a client over unicast to the receiver at serverAddress, using the
                // fixed back-channel port.
                backChannelPresentGroup.ConnectToStream(connectionParameters, new UpdatableParameters(), false, ConnectionMethod.Client);
            }
        }

        public void DisconnectFromRxBackChannel()
        {
            if (backChannelPresentGroup?.State?.IsActivated == true)
            {
                backChannelPresentGroup.DisconnectFromStream(false);
            }
        }

        public void ProcessInputSignalChange(InputSignalChangedEventArgs signalChangedEventArgs)
        {
            TxPipeline pipeline = null;
            // Events for a port index with no pipeline are ignored.
            if (this.fixedPipelines.TryGetValue(signalChangedEventArgs.InputPortIndex, out pipeline))
            {
                // DetectionPerformed tells the pipeline which of audio and video were actually
                // checked, so a presence flag for an unchecked kind can be told apart from a real
                // loss.
                pipeline.UpdateCapture(signalChangedEventArgs.DetectionPerformed.HasFlag(AVCombination.Audio),
                    signalChangedEventArgs.IsAudioSignalPresent, 
                    signalChangedEventArgs.DetectionPerformed.HasFlag(AVCombination.Video),
                    signalChangedEventArgs.IsVideoSignalPresent, 
                    signalChangedEventArgs.VideoParameters, 
                    signalChangedEventArgs.AudioParameters);
            }
        }

        private static readonly Log4NetExt Log = new Log4NetExt(log4net.LogManager.GetLogger(
System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType));

        /// <summary>
        /// Every pipeline is given the handle; each one decides whether the failed module belongs
        /// to it.
        /// </summary>
        public void ProcessStoppedOnFailure(UInt64 moduleHandle)
        {
            Log.Info($"ProcessStoppedOnFailure: faulting module handle = {moduleHandle}");
            foreach (TxPipeline pipeline in this.fixedPipelines.Values)
            {
                pipeline.ProcessFailure(moduleHandle);
            }
        }

        /// <summary>
        /// Only the back channel handles signal loss; pipelines are not told.
        /// </summary>
        public void ProcessSignalLost(UInt64 moduleHandle, LowLevelReturnCode code)
        {
            if (backChannelPresentGroup != null)
            {
                backChannelPresentGroup.ProcessFailure(moduleHandle, code, false, null, null);
            }
        }

        public void ProcessFailSecureSession(Barrier completedRendezVous)
        {
            // One participant per pipeline, plus one for the back channel if it exists, is
            // registered before the barrier is handed to any of them.
            completedRendezVous.AddParticipants(this.fixedPipelines.Count);
            if (backChannelPresentGroup != null)
            {
                completedRendezVous.AddParticipant();
            }
            foreach (TxPipeline pipeline in this.fixedPipelines.Values)
            {
                pipeline.ProcessSecureSessionFailure(completedRendezVous);
            }
            // Uses handle 0 and the secure-session-disconnected code, with the flag set to true
            // and the barrier passed in.
            backChannelPresentGroup?.ProcessFailure(0,LowLevelReturnCode.XMSL_SECURE_SESSION_DISCONNECTED,true, null, completedRendezVous);
        }

        public void GetTxPipelinesStatistics(ref TxStatistics transmitterStats)
        {
            foreach (KeyValuePair<int, TxPipeline> keyAndPipeline in this.fixedPipelines)
            {
                TxPipeline pipeline = keyAndPipeline.Value;
                // Pipelines with no audio or video support are skipped and leave no entry in the
                // statistics.
                if (pipeline.AvSupport != AVCombination.None)
                {
                    InputStatistics portStatistics = pipeline.GetTxPipelineStatistics();
                    if (portStatistics != null)
                    {
                        // Parts the port does not support are cleared; for a video-only port, for
                        // example, Audio is set to null and only Video is reported.
                        if (!pipeline.AvSupport.HasFlag(AVCombination.Audio))
                        {
                            portStatistics.Audio = null;
                        }
                        if (!pipeline.AvSupport.HasFlag(AVCombination.Video))
                        {
                            portStatistics.Video = null;
                        }
                        transmitterStats.InputsStatisticsByPortIndex[pipeline.PortIndex] = portStatistics;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the port index whose audio module has this handle, or -1 if none; pipeline
        /// capture handles are searched before the back channel's playback handle, and the out
        /// flags say which kind matched.
        /// </summary>
        public int GetPortIndexOfAudioModuleHandle(UInt64 moduleHandle, out bool captureModule, out bool playbackModule)
        {
            captureModule = false;
            playbackModule = false;
            if (fixedPipelines != null)
            {
                foreach (TxPipeline pipeline in fixedPipelines.Values)
                {
                    if (pipeline.AudioCaptureHandle == moduleHandle)
                    {
                        captureModule = true;
                        return pipeline.PortIndex;
                    }
                }
            }

            if (backChannelPresentGroup is AnalogAudioPresentGroup analogPresentGroup &&
                analogPresentGroup.LineoutAudioPlaybackHandle == moduleHandle)
            {
                playbackModule = true;
                return analogPresentGroup.PortIndex;
            }

            return -1;
        }


        public void ConnectClient(bool forceUnicast, string clientIpAddress, int basePortLowerBound, out int netChannelBasePort)
        {
            lock (clientLock)
            {
                // The same base port is given to every pipeline, so a client sees one base port
                // across all inputs.
                netChannelBasePort = GetFreeNetChannelBasePort(clientIpAddress);
                foreach (KeyValuePair<int, TxPipeline> keyAndPipeline in fixedPipelines)
                {
                    keyAndPipeline.Value.ConnectClient(forceUnicast, clientIpAddress, basePortLowerBound, netChannelBasePort);
                }
            }
        }

        public void DisconnectClient(string clientIpAddress)
        {
            lock (clientLock)
            {
                foreach (KeyValuePair<int, TxPipeline> keyAndPipeline in fixedPipelines)
                {
                    keyAndPipeline.Value.DisconnectClient(clientIpAddress);
                }
            }
        }

        public void GetBackChannelStatistics(ref TxStatistics transmitterStats)
        {
            // Only an analogue audio present group reports statistics, and only while it is
            // activated.
            if (backChannelPresentGroup is AnalogAudioPresentGroup analogPresentGroup)
            {
                Dictionary<int, ulong> portToModuleHandleMap = netClientStoreConsumer.GetModuleHandleByPort();
                if (analogPresentGroup.State.IsActivated)
                {
                    ulong moduleHandle = 0;
                    NativeMethods.Xmsl_ModuleStatsEx moduleStats;
                    NativeMethods.Xmsl_ModuleStatsEx moduleStatsEx;
                    // The entry is written only when a module handle is recorded for the output
                    // port and the native statistics call returns XMSL_OK; otherwise the output is
                    // left out.
                    if (portToModuleHandleMap.TryGetValue(analogPresentGroup.PortIndex, out moduleHandle) &&
                        NativeMethods.Xmsl_GetModuleStatsEx(moduleHandle, out moduleStats, out moduleStatsEx) == LowLevelReturnCode.XMSL_OK)
                    {
                        OutputStatistics outputStatistics = new OutputStatistics()
                        {
                            Audio = new AudioOutputStatistics()
                            {
                                Duration = moduleStatsEx.m_uiTimeUsec,
                                SamplesDecoded = moduleStatsEx.m_uiBufferCount,
                                BytesDecoded = moduleStatsEx.m_uiByteCount
                            }
                        };
                        transmitterStats.OutputsStatisticsByPortIndex[analogPresentGroup.PortIndex] = outputStatistics;
                    }
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops.
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Only the pipelines are disposed here.
                    foreach (KeyValuePair<int, TxPipeline> keyAndPipeline in this.fixedPipelines)
                    {
                        keyAndPipeline.Value.Dispose();
                    }
                }
                isDisposed = true;
            }
        }

        /// <summary>
        /// Scans candidate ports from 8814 upward in steps of 5 and returns either the port already
        /// mapped to this client or the first unmapped one, which it then claims. For example, with
        /// 8814 mapped to client A, a call for client B skips 8814 and claims 8819, while a later
        /// call for A returns 8814 again.
        /// </summary>
        private int GetFreeNetChannelBasePort(string clientIpAddress)
        {
            int currentPort = 8814;
            bool gotPort = false;
            string assignedToAddress = null;
            do
            {
                if (this.netChannelBasePortToAddress.TryGetValue(currentPort, out assignedToAddress))
                {
                    // A port held by a blank or different address is skipped rather than reused.
                    if (!string.IsNullOrWhiteSpace(assignedToAddress) && assignedToAddress == clientIpAddress)
                    {
                        gotPort = true;
                    }
                }
                else
                {
                    gotPort = true;
                    this.netChannelBasePortToAddress[currentPort] = clientIpAddress;
                }

                // The loop ends only once a port is found, so it keeps going until it reaches the
                // client's own port or an unmapped one.
                if (!gotPort)
                {
                    currentPort += 5;
                }
            } while (!gotPort);

            return currentPort;
        }
    }
}
