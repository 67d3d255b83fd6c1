using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Device.NativeMethods;
using Solnerel.Types;
using log4net;

namespace Solnerel.Tx
{
    /// <summary>
    /// Represents the streaming pipeline for a transmitter device
    /// </summary>
    public class TxPipeline : IDisposable
    {
        #region Constructors and destructors

        /// <summary>
        /// Static constructor, makes sure the preview folder exists
        /// </summary>
        static TxPipeline()
        {
            // A failure here is only logged. The type still loads, and later preview saves to this
            // folder fail on their own.
            if (!Directory.Exists(PreviewFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(PreviewFolderPath);
                }
                catch (Exception ex) when (ex is IOException || ex is SecurityException || ex is UnauthorizedAccessException)
                {
                    Log.ErrorFormat("'{0}' doesn't exist and we failed to create the folder - preview storage will fail! Specific error: {1}", PreviewFolderPath, ex);
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="session">X session to which the pipeline is associated</param>
        /// <param name="fileNamePrefix">Prefix used to build the preview file name</param>
        /// <param name="inputPortIndex">Input port index (zero-base offset)</param>
        /// <param name="avSupport">A/V combination this pipeline is able to stream</param>
        /// <param name="networkInterfaceId">Id of the network intrerface to bind on</param>
        public TxPipeline (XSession session,
                            string fileNamePrefix,
                            int inputPortIndex,
                            AVCombination avSupport,
                            string networkInterfaceId,
                            RoutingScheme routingScheme)
        {
            this.session = session;
            // With prefix "tx" and port index 1, the path is "/tmp/previews/tx_1.png". The folder
            // constant already ends with a slash, so plain concatenation is enough.
            PreviewFilePath = PreviewFolderPath + fileNamePrefix + "_" + inputPortIndex + ExtensionFile;
            PortIndex = inputPortIndex;
            AvSupport = avSupport;
            this.networkInterfaceId = networkInterfaceId;
            this.routingScheme = routingScheme;

            // Deletes any picture left at this path from an earlier run, so an old frame is never
            // served as the current preview.
            DestroyPicture();

            // The worker starts right away, but it blocks on startStreamingWaitHandle, which is
            // created unsignaled. Nothing is built until StartStreaming sets the handle.
            StartMonitorStreamingThread();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Pipeline input port index (zero-base offset)
        /// </summary>
        public int PortIndex
        {
            get;
            private set;
        }

        /// <summary>
        /// A/V combination this pipeline is able to stream
        /// </summary>
        public AVCombination AvSupport
        {
            get;
            private set;
        }

        /// <summary>
        /// Path of the file holding the preview picture
        /// </summary>
        public string PreviewFilePath
        {
            get;
            private set;
        } = string.Empty;

        /// <summary>
        /// Gets the handle associated to 'the' audio capture module of the pipeline.
        ///
        /// Audio-only pipelines use the analog audio capture module,
        /// all other pipelines use the digital audio capture module.
        /// </summary>
        public ulong AudioCaptureHandle
        {
            get
            {
                // Audio-only pipelines report the analog module and all others the digital one.
                // The result is 0 when that module has not been created.
                return AvSupport == AVCombination.Audio ? analogAudioCapture?.Handle ?? 0 : audioCapture?.Handle ?? 0;
            }
        }

        /// <summary>
        /// Is capture really started ?
        /// </summary>
        public bool IsCaptureStarted
        {
            get
            {
                // The audio modules are read without a lock. Only the video capture field is
                // guarded, because the worker replaces it under captureSyncLock.
                bool isStarted = (audioCapture?.IsStarted ?? false) ||
                                    (analogAudioCapture?.IsStarted ?? false);
                lock (captureSyncLock)
                {
                    isStarted |= capture?.IsStarted ?? false;
                }
                return isStarted;
            }
        }

        /// <summary>
        /// Indicates whether audio signal is captured
        /// </summary>
        public bool CapturingAudio
        {
            get
            {
                // This is false when audio was not requested, even if a digital audio module is
                // still present.
                return captureAudio ? audioCapture?.Exists ?? false : false;
            }
        }

        /// <summary>
        /// Gets or sets valid audio parameters
        /// These parameters are the last one available when a signal is present
        /// Some devices may have difficulty to find again the audio parameters
        /// We only save here the parameters available when a signal is present
        /// </summary>
        public AudioParameters LastAudioParametersWhenSignalPresent
        {
            get
            {
                return lastAudioParametersWhenSignalPresent;
            }
            set
            {
                // Assigns only on a change, using the equality defined by AudioParameters.
                if (lastAudioParametersWhenSignalPresent != value)
                {
                    lastAudioParametersWhenSignalPresent = value;
                }
            }
        }
        #endregion

        #region Public methods

        public static int GetFreeNetChannelBasePort (string clientIpAddress)
        {
            int basePort;
            // Scans upward from 8814 in steps of 5, for example 8814, then 8819, then 8824, until
            // it finds a slot that is free or already held by this same client.
            basePort = BaseChannelPort;

            string value = null;
            bool isFreeChannelPort = false;
            do
            {

                // The map is static, so every pipeline in the process shares one set of
                // reservations.
                if (netChannelBasePortToAddress.TryGetValue(basePort, out value))
                {
                    // A slot already reserved for the same address is handed back, so a client
                    // that reconnects keeps its port.
                    if (!string.IsNullOrWhiteSpace(value) && value == clientIpAddress)
                    {
                        isFreeChannelPort = true;
                    }
                }
                else
                {
                    isFreeChannelPort = true;
                    // Claiming a free slot records the reservation at once. Nothing in this class
                    // ever removes an entry.
                    netChannelBasePortToAddress[basePort] = clientIpAddress;
                }

                if (!isFreeChannelPort)
                {
                    basePort += 5;
                }
            } while (!isFreeChannelPort);

            return basePort;
        }
        /// <summary>
        /// Starts or updates the streaming process of the pipeline
        ///
        /// When this method returns, the streaming may not be not started yet but in queue to do so, so errors may still occur
        /// </summary>
        /// <param name="routingScheme"></param>
        /// <param name="captureAudio">Whether streaming should stream the digital audio captured along with video</param>
        /// <param name="multicastAddress">Multicast address to stream to</param>
        /// <param name="isStreamEncrypted">Indicates whether stream should be encrypted</param>
        /// <param name="quality">Encoding quality level</param>
        public void StartStreaming (RoutingScheme routingScheme,
                                    bool captureAudio,
                                    string multicastAddress,
                                    VideoMode videoMode,
                                    bool isStreamEncrypted,
                                    EncodingQualityLevel quality)
        {
            Stopwatch stopwatch = null;
            if (Extio3Device.EnableTimingLogging)
            {
                stopwatch = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(TxPipeline), nameof(StartStreaming));
                stopwatch.Start();
            }
            try
            {
                lock (operationSyncLock)
                {
                    // A set handle means streaming is already requested. In that case the call
                    // returns without changing any parameter. Use UpdateStreaming to change a
                    // running pipeline.
                    if (startStreamingWaitHandle.WaitOne(0))
                    {
                        Log.WarnFormat("Pipeline {0}: Already started, no changes applied", PortIndex);
                        return;
                    }

                    // The video link's encoding is worked out from the video mode, so a pipeline
                    // that streams video is not started without one.
                    if (AvSupport == AVCombination.Full && videoMode == null)
                    {
                        Log.WarnFormat("Pipeline {0}: No video mode, streaming not started", PortIndex);
                        return;
                    }

                    this.routingScheme = routingScheme;
                    this.captureAudio = captureAudio;
                    this.multicastAddress = multicastAddress;
                    this.videoMode = videoMode;
                    this.isStreamEncrypted = isStreamEncrypted;
                    encodingQuality = quality;

                    Log.InfoFormat("Pipeline {0} parameters: Video mode = {1}, Capture audio = {2}, Is encrypted = {3}, Quality = {4}, Routing scheme = {5}, address = {6}",
                                        PortIndex,
                                        this.videoMode?.ToString() ?? "none",
                                        this.captureAudio,
                                        this.isStreamEncrypted,
                                        encodingQuality,
                                        this.routingScheme,
                                        this.multicastAddress ?? "none");

                    // Seeds the client map with the one default target. In multicast this is the
                    // group address. Otherwise it is loopback, which CreateNetServer binds to the
                    // "lo" interface.
                    if (this.routingScheme == RoutingScheme.Multicast)
                    {
                        if (!clientDataByTargetIps.ContainsKey(multicastAddress))
                        {
                            clientDataByTargetIps[multicastAddress] = new ClientData(multicastAddress, TxStreamingPort);
                        }
                    }
                    else if (!clientDataByTargetIps.ContainsKey(LoopBackIpAddress))
                    {
                        clientDataByTargetIps[LoopBackIpAddress] = new ClientData(LoopBackIpAddress, TxStreamingPort);
                    }

                    // Setting the handle releases the worker. The modules are built and started
                    // asynchronously on its next pass, so errors show up only in the log.
                    startStreamingWaitHandle.Set();
                }
            }
            finally
            {
                if (stopwatch != null)
                {
                    stopwatch.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(TxPipeline), nameof(StartStreaming), (stopwatch.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond));
                }
            }
        }

        /// <summary>
        /// Stops the streaming process of the pipeline
        /// </summary>
        /// <returns>Errors returned by the stop operation. 0 means success</returns>
        public LowLevelReturnCode StopStreaming()
        {
            Stopwatch stopwatch = null;
            if (Extio3Device.EnableTimingLogging)
            {
                stopwatch = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(TxPipeline), nameof(StopStreaming));
                stopwatch.Start();
            }
            try
            {
                LowLevelReturnCode result = LowLevelReturnCode.Success;

                lock (operationSyncLock)
                {
                    // The worker is parked at its barrier first, so it cannot rebuild or start
                    // modules while they are being stopped and disposed here. The handle is left
                    // reset, which lets StartStreaming run again later.
                    SuspendThread();
                    lock (captureSyncLock)
                    {
                        if (capture != null)
                        {
                            result = capture.Stop();
                            Log.DebugFormat("Pipeline {0} : Stop video capture = {1}", PortIndex, result);
                        }
                    }

                    if (audioCapture != null)
                    {
                        // The returned code is the last stop result that was assigned, so an audio
                        // stop result replaces the video one.
                        result = audioCapture.Stop();
                        Log.DebugFormat("Pipeline {0} : Stop audio capture = {1}", PortIndex, result);
                    }

                    if (analogAudioCapture != null)
                    {
                        analogAudioCapture.Stop();
                        Log.DebugFormat("Pipeline {0} : Stop analog audio capture = {1}", PortIndex, result);
                    }

                    // TearDown destroys the net servers and links of every client, but the client
                    // map itself keeps its entries.
                    TearDown();
                    return result;
                }
            }
            finally
            {
                if (stopwatch != null)
                {
                    stopwatch.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(TxPipeline), nameof(StopStreaming), (stopwatch.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond));
                }
            }
        }

        /// <summary>
        /// Modifies the pipeline parameters but streaming and audio capture are beeing set accordingly in asynchronouns way.
        /// </summary>
        /// <param name="routingScheme"></param>
        /// <param name="captureAudio">Whether streaming should stream the digital audio captured along with video</param>
        /// <param name="multicastAddress">Multicast address to stream to</param>
        /// <param name="isStreamEncrypted">Indicates whether stream should be encrypted</param>
        /// <param name="quality">Encoding quality level</param>
        /// <param name="needToDisconnectClient">Indicates whether the calling method has to disconnect the client</param>
        public LowLevelResult UpdateStreaming (RoutingScheme routingScheme,
                                               bool captureAudio,
                                               string multicastAddress,
                                               bool isStreamEncrypted,
                                               EncodingQualityLevel quality,
                                               out bool needToDisconnectClient)
        {
            lock (operationSyncLock)
            {
                // The returned flag records whether streaming was running, so ResetThread resumes
                // the worker only in that case.
                bool suspended = SuspendThread();

                // Changing either the routing scheme or the address counts as a new destination.
                bool destinationUpdated = routingScheme != this.routingScheme ||
                    multicastAddress != this.multicastAddress;
                // Quality only affects video encoding, so audio-only pipelines never rebuild their
                // links for it.
                bool qualityUpdated = (quality != encodingQuality) &&
                    AvSupport.HasFlag(AVCombination.Video);
                // The net server carries the audio-enable and encryption options, so toggling
                // either one means the net server has to be recreated.
                bool requireRecreateAudioCapture = captureAudio != this.captureAudio ||
                    (isStreamEncrypted != this.isStreamEncrypted);

                // The caller must drop its clients when the destination changes, because every
                // per-client entry is discarded below.
                needToDisconnectClient = destinationUpdated;

                encodingQuality = quality;
                this.routingScheme = routingScheme;
                this.captureAudio = captureAudio;
                this.multicastAddress = multicastAddress;
                this.isStreamEncrypted = isStreamEncrypted;

                Log.InfoFormat("Pipeline {0} updated parameters: Video mode = {1}, Capture audio = {2}, Is encrypted = {3}, Quality = {4}, Routing scheme = {5}, multicast address = {6}",
                                PortIndex,
                                videoMode,
                                this.captureAudio,
                                this.isStreamEncrypted,
                                encodingQuality,
                                this.routingScheme,
                                this.multicastAddress);

                if (destinationUpdated)
                {
                    Log.DebugFormat("Pipeline {0}: Re-create the initial net server for {1}", PortIndex, this.routingScheme);

                    foreach (var clientDataByTargetIp in clientDataByTargetIps)
                        clientDataByTargetIp.Value.DestroyServerAndLinks();

                    // Unicast clients added through ConnectClient are dropped here too. Only the
                    // default multicast or loopback target is recreated.
                    clientDataByTargetIps.Clear();

                    if (this.routingScheme == RoutingScheme.Multicast)
                    {
                        clientDataByTargetIps[multicastAddress] = new ClientData(multicastAddress, TxStreamingPort);
                    }
                    else
                    {
                        clientDataByTargetIps[LoopBackIpAddress] = new ClientData(LoopBackIpAddress, TxStreamingPort);
                    }
                }
                else
                {
                    if (requireRecreateAudioCapture)
                    {
                        Log.DebugFormat("Pipeline {0}: Re-create all the net server", PortIndex);

                        foreach(var clientDataByTargetIp in clientDataByTargetIps)
                        {
                            // Only the modules are destroyed and the entries are kept. Because
                            // NetServer becomes null, the worker's next pass rebuilds each one
                            // with the new options.
                            clientDataByTargetIp.Value.DestroyServerAndLinks();
                        }
                    }
                    else if (qualityUpdated)
                    {
                        Log.DebugFormat("{1}: Pipeline {0}: Updating the link between the net server and video capture", PortIndex, nameof(UpdateStreaming));

                        foreach (var clientData in clientDataByTargetIps.Values)
                        {
                            if (clientData.NetServer != null)
                            {
                                // The new link is connected before the old one is marked as
                                // disconnected, so the net server is never left without a video
                                // source while the switch happens.
                                XVideoLink newCaptureToNetServerLink = CreateVideoCaptureToNetServerLink(clientData.NetServer);
                                var oldCaptureToNetServerLink = clientData.VideoCaptureToNetServerLink;
                                newCaptureToNetServerLink.Connect();
                                clientData.VideoCaptureToNetServerLink = newCaptureToNetServerLink;
                                oldCaptureToNetServerLink?.MarkAsDisconnected();
                            }
                        }
                    }
                }
                
                // Resumes the worker only if this call was the one that suspended it.
                ResetThread(suspended);
                return new LowLevelResult(LowLevelReturnCode.Success);
            }
        }

        /// <summary>
        /// Adds a unicast client
        /// </summary>
        /// <param name="clientIpAddress"></param>
        /// <param name="netChannelBasePort"></param>
        public void ConnectClient (string clientIpAddress, int netChannelBasePort)
        {
            lock (operationSyncLock)
            {
                // Clients can only be added in unicast mode. Otherwise the call does nothing and
                // does not suspend the worker.
                if (routingScheme != RoutingScheme.Unicast)
                    return;
                bool needToRestart = SuspendThread();

                if (!clientDataByTargetIps.ContainsKey(clientIpAddress))
                {
                    // Only the entry is added here. Its net server and links are created by the
                    // worker on its next pass.
                    clientDataByTargetIps[clientIpAddress] = new ClientData(clientIpAddress, netChannelBasePort);
                    Log.InfoFormat("Client at {0} is added in pipeline {1}", clientIpAddress, PortIndex);
                }
                else
                {
                    Log.InfoFormat("Client at {0} is already connected in pipeline {1}", clientIpAddress, PortIndex);
                }
                ResetThread(needToRestart);
            }
        }

        /// <summary>
        /// Removes a client
        /// </summary>
        /// <param name="clientIpAddress"></param>
        public void DisconnectClient (string clientIpAddress)
        {
            lock (operationSyncLock)
            {
                bool needToRestart = SuspendThread();
                ClientData clientData = null;
                if (clientDataByTargetIps.TryGetValue(clientIpAddress, out clientData))
                {
                    clientData.DestroyServerAndLinks();
                    clientData = null;
                    clientDataByTargetIps.Remove(clientIpAddress);
                    Log.InfoFormat("Client at {0} is removed of pipeline {1}", clientIpAddress, PortIndex);
                }
                ResetThread(needToRestart);
            }
        }

        /// <summary>
        /// Cleans up the current preview picture
        /// </summary>
        public void DestroyPicture()
        {
            // Clean up the existing preview picture if it exists
            if (File.Exists(PreviewFilePath))
            {
                // Runs before anything else writes to this path, so a failed grab or save never
                // leaves a stale picture behind.
                File.Delete(PreviewFilePath);
            }
        }

        /// <summary>
        /// Sets up a default picture as current preview picture
        /// </summary>
        /// <param name="defaultPicture">Picture to use as default</param>
        public void PutDefaultPicture(object defaultPicture)
        {
            DestroyPicture();
            // Any object that is not an Image leaves the preview with no file at all.
            if (defaultPicture is System.Drawing.Image)
            {
                ((System.Drawing.Image)defaultPicture).Save(PreviewFilePath);
            }
        }

        /// <summary>
        /// Grabs a picture and creates a preview picture file on a storage visible to the outside world (using HTTP)
        /// </summary>
        /// <returns>Whether the grab picture op was a complete success or not</returns>
        public bool GrabPicture()
        {
            List<Tuple<LowLevelReturnCode, string>> currentReturnCode = new List<Tuple<LowLevelReturnCode, string>>();
            
            LowLevelReturnCode result = LowLevelReturnCode.Success;

            // Parameters for external destination module creation
            const uint FrameRate = 60;
            // The frame is scaled to 86x48 before it is saved as the small preview picture.
            const uint FrameWidth = 86;
            const uint FrameHeight = 48;
            const Xmsl_PixelFormat PixelFormat = Xmsl_PixelFormat.XMSL_PIXFMT_RGB32BPP;
            // Stays 0 if module creation fails. The later destroy calls run only after a
            // successful creation.
            ulong externalDestHandle = 0;

            {
                Xmsl_Size frameSize = new Xmsl_Size() { m_uiHeight = FrameHeight, m_uiWidth = FrameWidth };
                 var externalModParam = new Xmsl_ExternalParam()
                {
                    m_oParamHdr = new Xmsl_ModuleParamHdr()
                    {
                        m_eType = Xmsl_ModuleType.XMSL_MODTYPE_EXTERNAL,
                        m_pvPrivateData = IntPtr.Zero
                    },
                    m_oFrameSize = frameSize,
                    m_oFrameRate = new Xmsl_FrameRate()
                    {
                        m_uiNumerator = FrameRate,
                        m_uiDenominator = 1
                    },
                    m_oPixelFormatAndColorSpace = NativeMethods.CombinePixelFormatAndColorSpace(PixelFormat, Xmsl_ColorSpace.XMSL_CS_DEFAULT),
                    m_pfnNextBufferCb = null,
                    m_pvUserDataCb = IntPtr.Zero
                };

                result = NativeMethods.Xmsl_CreateModule(session.Handle, ref externalModParam, out externalDestHandle);
                currentReturnCode.Add(new Tuple<LowLevelReturnCode, string>(result, $"Pipeline {PortIndex}: GrabPicture: Xmsl_CreateModule(external) returned {result}"));

                // Every step is recorded in the list. Success for the whole grab requires every
                // recorded code to be Success.
                if (currentReturnCode[currentReturnCode.Count - 1].Item1 == LowLevelReturnCode.Success)
                {
                    Xmsl_ModLinkVideoParam videoLinkParameters = new Xmsl_ModLinkVideoParam()
                    {
                        m_oHdr = new Xmsl_MediaLinkParamHdr()
                        {
                            // Audio and generic parameter flags should be 0, but the request will still succeed
                            m_eType = Xmsl_MediaType.XMSL_MEDIA_VIDEO
                        },
                        m_uiActiveParams = ModLinkVideoActiveParams.Format
                                | ModLinkVideoActiveParams.Area,
                        m_oDstRect = new Xmsl_Rectangle()
                        {
                            m_oPos = new Xmsl_Position()
                            {
                                m_iX = 0,
                                m_iY = 0
                            },
                            m_oSize = frameSize
                        },
                        m_eScaleType = Xmsl_ScaleType.XMSL_SCALE_LANCZOS
                    };

                    // The lock is held for the whole connect, write and wait sequence, so the
                    // worker cannot dispose or replace the capture module while the temporary link
                    // exists.
                    lock (captureSyncLock)
                    {
                        if (capture != null && capture.Exists)
                        {
                            result = NativeMethods.Xmsl_ConnectModule(capture.Handle,
                                                    externalDestHandle,
                                                    0,
                                                    ref videoLinkParameters,
                                                    IntPtr.Zero);
                            string conectLog = $"Group {PortIndex}: GrabPicture: Xmsl_ConnectModule returned {result}";
                            currentReturnCode.Add(new Tuple<LowLevelReturnCode, string>(result, conectLog));

                            if (result == LowLevelReturnCode.Success)
                            {
                                // Asks for the next frame to be written as PNG. The wait below
                                // makes sure at least one buffer is actually dispatched before the
                                // link is disconnected.
                                result = NativeMethods.Xmsl_WriteNextFrameToPngFile(externalDestHandle, PreviewFilePath);
                                conectLog = $"Pipeline {PortIndex}: GrabPicture: Xmsl_WriteNextFrameToPngFile returned {result}";
                                currentReturnCode.Add(new Tuple<LowLevelReturnCode, string>(result, conectLog));

                                // Wait for at least one buffer to be dispatched to the external destination before disconnecting
                                if (result == LowLevelReturnCode.Success)
                                {
                                    Xmsl_ModuleStats stats = new Xmsl_ModuleStats()
                                    {
                                        m_uiBufferCount = 0,
                                        m_uiByteCount = 0,
                                        m_uiTimeUsec = 0
                                    };

                                    // The first successful read sets the baseline count. The loop
                                    // ends as soon as a later read shows a higher count.
                                    ulong startBufferCount = 0;
                                    currentReturnCode.Add(new Tuple<LowLevelReturnCode, string>(LowLevelReturnCode.Success, $"Pipeline {PortIndex}: GrabPicture: waiting for external dest stats..."));

                                    // Retry up to 1000 times
                                    for (int retryCount = 0; retryCount < 1000; retryCount++)
                                    {
                                        result = NativeMethods.Xmsl_GetModuleStats(externalDestHandle, ref stats);
                                        if (result == LowLevelReturnCode.Success)
                                        {
                                            if (retryCount == 0)
                                            {
                                                startBufferCount = stats.m_uiBufferCount;
                                            }
                                            else if (stats.m_uiBufferCount > startBufferCount)
                                            {
                                                break;
                                            }
                                            
                                            System.Threading.Thread.Sleep(1);
                                        }
                                        // If the module is gone something is really wrong.
                                        else
                                        {
                                            currentReturnCode.Add(new Tuple<LowLevelReturnCode, string>(result, $"Pipeline {PortIndex}: GrabPicture: Xmsl_GetModuleStats returned {result}"));
                                            break;
                                        }
                                    }

                                    currentReturnCode.Add(new Tuple<LowLevelReturnCode, string>(LowLevelReturnCode.Success, $"Pipeline {PortIndex}: GrabPicture: external dest stats wait completed"));
                                }

                                // Disconnects only after the wait, whatever the wait ended with.
                                result = NativeMethods.Xmsl_DisconnectModule(capture.Handle,
                                                                             externalDestHandle,
                                                                             0);
                                conectLog = $"Pipeline {PortIndex}: GrabPicture: Xmsl_DisconnectModule(netServer) returned {result}";
                                currentReturnCode.Add(new Tuple<LowLevelReturnCode, string>(result, conectLog));
                            }

                            // The temporary module is always destroyed once it has been connected
                            // or tried, so repeated grabs do not pile up modules.
                            result = NativeMethods.Xmsl_DestroyModule(externalDestHandle);
                            conectLog = $"Pipeline {PortIndex}: GrabPicture: Xmsl_DestroyModule(external) returned {result}";
                            currentReturnCode.Add(new Tuple<LowLevelReturnCode, string>(result, conectLog));
                        }
                        else
                        {
                            // When there is no capture module, the module created above is still
                            // destroyed, and CaptureNotReady marks the grab as failed.
                            result = NativeMethods.Xmsl_DestroyModule(externalDestHandle);
                            currentReturnCode.Add(new Tuple<LowLevelReturnCode, string>(LowLevelReturnCode.CaptureNotReady, "Capture module doesn't exist."));
                        }

                    }
                }
            }
            // Details are logged only when the number of recorded steps differs from the previous
            // grab. This keeps a repeated identical outcome from flooding the log.
            return this.WriteGrabPictureLog(currentReturnCode);
        }

        /// <summary>
        /// Indicates whether the pipeline holds a module of the supplied handle
        ///
        /// We also search within net servers, although this would work in multicast or unicast case
        /// we still loop on each to avoid side effects with potential future evolutions
        /// </summary>
        /// <param name="moduleHandle">Handle of the module to find</param>
        /// <returns>Whether the module has been found or not</returns>
        public bool ContainsModule (ulong moduleHandle)
        {
            Log.DebugFormat("Searching for module #{0} in {1}:{2}",
                                moduleHandle,
                                nameof(TxPipeline),
                                PortIndex);

            bool found = false;

            // The handle is compared against each capture module and every client's net server.
            // Links are not checked.
            found = false || (capture?.Handle == moduleHandle || // May be a module of exactly the provided handle (capture module)
                audioCapture?.Handle == moduleHandle || // May be a module of exactly the provided handle (audio capture module)
                analogAudioCapture?.Handle == moduleHandle || // May be a module of exactly the provided handle (audio capture module)
                (clientDataByTargetIps?.Any((c) => // May be in one of the net servers (net server module)
                {
                    var netServer = c.Value.NetServer;
                    if (netServer == null)
                        return false;
                    return (netServer.Handle == moduleHandle);
                }) ?? false)
            );

            Log.DebugFormat("Module #{0} {3} in {1}:{2}",
                                moduleHandle,
                                nameof(TxPipeline),
                                PortIndex,
                                found ? "found" : "not found");
            return found;
        }

        /// <summary>
        /// Indicates whether the module handle as input is net server or not and returns net server end point ip address if found
        /// </summary>
        /// <param name="moduleHandle"></param>
        /// <param name="netServerDestinationIPAddress"></param>
        /// <returns></returns>
        public bool ContainsNetServerModule (ulong moduleHandle, out string netServerDestinationIPAddress)
        {
            bool found = false;

            netServerDestinationIPAddress = string.Empty;
            // KeyValuePair is a struct, so SingleOrDefault returns a default pair with a null key
            // when nothing matches, and pair.HasValue is then always true. The key test below
            // decides the result. SingleOrDefault throws if more than one entry matches.
            KeyValuePair<string, ClientData>? pair = clientDataByTargetIps?.SingleOrDefault((c) =>
            {
                var netServer = c.Value.NetServer;
                if (netServer == null) return false;

                return netServer.Handle == moduleHandle;

            });

            if (pair.HasValue)
            {
                found = !string.IsNullOrWhiteSpace(pair.Value.Key);
                netServerDestinationIPAddress = pair.Value.Key;
            }

            return found;
        }

        public bool GetTxPipelineStatistics(ref Xmsl_ModuleStatsEx videoStatistics, ref Xmsl_ModuleStatsEx audioStatistics)
        {
            ulong videoModuleHandle = 0;

            // Support only unicast streaming
            ClientData clientData = null;
            // The loopback entry is preferred. Otherwise statistics are read only when there is
            // exactly one client, so with several unicast clients the method returns false.
            if (clientDataByTargetIps.TryGetValue(LoopBackIpAddress, out clientData))
            {
                videoModuleHandle = clientData.NetServer?.Handle ?? 0;
            }
            else if (clientDataByTargetIps.Count == 1)
            {
                var pair = clientDataByTargetIps.First();

                videoModuleHandle = pair.Value?.NetServer?.Handle ?? 0;
            }

            // GetModuleStatsEx returns an error if the module does not exist. This happens when graph is NOT initialized.
            return (videoModuleHandle > 0 && 
                NativeMethods.Xmsl_GetModuleStatsEx(videoModuleHandle, ref videoStatistics, ref audioStatistics) == LowLevelReturnCode.Success);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Releases all the resources used by this pipeline.
        /// 
        /// When overriden in derived classes, should call the base implementation
        /// </summary>
        /// <param name="disposing">Indicates whether we're manually disposing (true) of whether this is the result of the GC calling dtor</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Streaming is stopped before the worker is released, so its final wake-up
                    // finds no modules to start.
                    StopStreaming();

                    // The flag must be set before the handle is signaled. The worker checks it
                    // right after it wakes.
                    stopThread = true;
                    if (startStreamingWaitHandle != null)
                    {
                        if (!startStreamingWaitHandle.WaitOne(0))
                        {
                            // Wakes a worker that is blocked on the handle so that it can see
                            // stopThread and leave its loop. Join then waits for it to finish.
                            startStreamingWaitHandle.Set();
                        }
                        pipelineThread?.Join();
                        startStreamingWaitHandle.Dispose();
                        startStreamingWaitHandle = null;
                    }

                    if (clientDataByTargetIps != null)
                    {
                        foreach (var clientData in clientDataByTargetIps)
                        {
                            clientData.Value.DestroyServerAndLinks();
                        }
                        clientDataByTargetIps.Clear();
                    }
                }
                
                isDisposed = true;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Suspends the streaming thread if it isn't so yet
        /// </summary>
        /// <returns>Whether the thread was suspended in this call or was already suspended</returns>
        private bool SuspendThread()
        {
            Stopwatch stopwatch = null;
            if (Extio3Device.EnableTimingLogging)
            {
                stopwatch = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(TxPipeline), nameof(SuspendThread));
                stopwatch.Start();
            }
            try
            {
                bool result = startStreamingWaitHandle.WaitOne(0);
                // If streaming is not running, the worker is already blocked on the handle and
                // there is nothing to suspend.
                if (!result)
                {
                    return result;
                }

                // This two-party barrier meets the worker at the top of its loop. The post-phase
                // action resets the handle before either side continues, so the worker then blocks
                // on WaitOne until ResetThread sets it again.
                blockThreadBarrier = new Barrier(2, (b) =>
                {
                    // After the suspend is done we make sure the next operation will not pass. Resume TxPipeline.Thread
                    // will happen only with a call to ResetThread().
                    startStreamingWaitHandle.Reset();
                });

                // Blocks the caller until the worker finishes its current pass, which can include
                // its one-second sleep, and reaches the barrier.
                blockThreadBarrier.SignalAndWait();

                blockThreadBarrier.Dispose();
                blockThreadBarrier = null;
                return result;
            }
            finally
            {
                Log.DebugFormat("Thread TxP.{0}.{1} suspended", PortIndex, PipelineThreadName);
                if (stopwatch != null)
                {
                    stopwatch.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(TxPipeline), nameof(SuspendThread), (stopwatch.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond));
                }
            }
        }

        /// <summary>
        /// Resets the streaming thread if it isn't so yet
        /// </summary>
        private void ResetThread (bool isSignaled)
        {
            if (isSignaled)
            {
                // Sets the handle only when the caller actually suspended a running worker.
                // Otherwise streaming stays idle.
                startStreamingWaitHandle.Set();
                Log.DebugFormat("Thread TxP.{0}.{1} reset", PortIndex, PipelineThreadName);
            }
        }
        
        /// <summary>
        /// Tears down the graph
        /// </summary>
        private void TearDown()
        {
            Stopwatch stopwatch = null;
            if (Extio3Device.EnableTimingLogging)
            {
                stopwatch = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(TxPipeline), nameof(TearDown));
                stopwatch.Start();
            }
            try
            {
                Log.DebugFormat("Pipeline {0} {1}", PortIndex, nameof(TearDown));
                
                // Links and net servers are destroyed before the capture modules they draw from.
                foreach (var clientData in clientDataByTargetIps)
                {
                    // Destroy infra
                    clientData.Value.DestroyServerAndLinks();
                }

                lock (captureSyncLock)
                {
                    if (capture != null)
                    {
                        capture.Dispose();
                        capture = null;
                    }
                    else
                    {
                        Log.Info("Capture module is already null");
                    }
                }

                if (audioCapture != null)
                {
                    audioCapture.Dispose();
                    audioCapture = null;
                }
                else
                {
                    Log.Info("Audio capture module is already null");
                }

                if (analogAudioCapture != null)
                {
                    analogAudioCapture.Dispose();
                    analogAudioCapture = null;
                }
                else
                {
                    Log.Info("Analog audio capture module is already null");
                }
            }
            finally
            {
                if (stopwatch != null)
                {
                    stopwatch.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(TxPipeline), nameof(TearDown), (stopwatch.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond));
                }
            }
        }

        /// <summary>
        /// Starts the pipeline streaming according to the previously set parameters
        /// </summary>
        private void StartStreamingInternal()
        {
            // Audio-only pipelines start only the analog module and its links. Video and digital
            // audio are never touched.
            if (AvSupport == AVCombination.Audio)
            {
                if (analogAudioCapture == null)
                    return;

                if (!analogAudioCapture.IsStarted &&
                    analogAudioCapture.Exists)
                {
                    analogAudioCapture.Start();
                }

                // Wait for player to be present (possible state change not executed fast enough otherwise)
                if (analogAudioCapture.IsStarted)
                {
                    foreach (var clientData in (this.clientDataByTargetIps).Values)
                    {
                        if (clientData.AudioCaptureToNetServerLink != null &&
                            !(clientData.AudioCaptureToNetServerLink.IsConnected))
                        {
                            clientData.AudioCaptureToNetServerLink.Connect();
                        }
                    }
                }
            }
            else
            {
                // These flags hold the started state seen during this pass. Links are connected
                // only for modules that are actually running.
                bool capturedStarted = false;
                bool audioCapturedStarted = false;
                lock (captureSyncLock)
                {
                    if (capture != null)
                    {
                        if (!capture.IsStarted && capture.Exists)
                        {
                            // Some tests have shown that this function blocks for 6ms most of the time,
                            // which freezes the thread and prevents it from servicing any new property set requests.
                            // That was resolved by adding the 'flush' parameter, that avoids autostart of the capture module
                            // after the call ends.
                            capture.Start(flush: false);
                            Log.DebugFormat("Start Video Capture module: Handle = {0}", capture.Handle);

                            Xmsl_Size frameSize = new Xmsl_Size();
                            Xmsl_FrameRate frameRate = new Xmsl_FrameRate();
                            Xmsl_PixelFormat pixelFMT = new Xmsl_PixelFormat();
                            NativeMethods.Xmsl_GetVideoFrameInfo(capture.Handle, ref frameSize, ref frameRate, ref pixelFMT);

                            Log.InfoFormat("Video information of the capture: Frame size = {0}, Frame rate = {1}, Pixel format = {2}", frameSize, frameRate, pixelFMT);
                        }
                        
                        // Taken inside the lock, so the value matches the module that may be
                        // replaced later.
                        capturedStarted = capture.IsStarted;
                    }
                }

                if (audioCapture != null)
                {
                    if (!audioCapture.IsStarted &&
                        audioCapture.Exists)
                    {
                        // Some tests have shown that this function blocks for 6ms most of the time,
                        // which freezes the thread and prevents it from servicing any new property set requests.
                        // That was resolved by adding the 'flush' parameter, that avoids autostart of the capture module
                        // after the call ends.
                        audioCapture.Start(flush: false);
                    }

                    audioCapturedStarted = audioCapture.IsStarted;
                }

                // Configure connections between modules
                foreach (var clientData in (this.clientDataByTargetIps).Values)
                {
                    // Video
                    if (capturedStarted)
                    {
                        // Already connected links are skipped, which lets the worker run this
                        // every second without reconnecting anything.
                        if (clientData.VideoCaptureToNetServerLink != null &&
                            !(clientData.VideoCaptureToNetServerLink.IsConnected))
                        {
                            if (!clientData.VideoCaptureToNetServerLink.IsConnected)
                            {
                                clientData.VideoCaptureToNetServerLink.Connect();
                            }

                            Xmsl_Size frameSize = new Xmsl_Size();
                            Xmsl_FrameRate frameRate = new Xmsl_FrameRate();
                            Xmsl_PixelFormat pixelFMT = new Xmsl_PixelFormat();
                            NativeMethods.Xmsl_GetVideoFrameInfo(clientData.NetServer.Handle, ref frameSize, ref frameRate, ref pixelFMT);

                            Log.InfoFormat("Video information of the net server: Frame size = {0}, Frame rate = {1}, Pixel format = {2}", frameSize, frameRate, pixelFMT);
                        }
                    }

                    // Audio
                    if (audioCapturedStarted)
                    {
                        if (clientData.AudioCaptureToNetServerLink != null &&
                            !(clientData.AudioCaptureToNetServerLink.IsConnected))
                        {
                            LowLevelReturnCode result = clientData.AudioCaptureToNetServerLink.Connect();
                            Log.DebugFormat("Connection between the net server and audio capture returned {0}",
                                result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the client net server
        /// </summary>
        /// <param name="destinationAddress">Address where the net server should be published</param>
        /// <param name="netChannelBasePort"></param>
        /// <param name="netServer">Resulting net server.</param>
        /// <returns></returns>
        private LowLevelReturnCode CreateNetServer (string destinationAddress, int netChannelBasePort, out XNetServer netServer)
        {
            netServer = new XNetServer(session);
            netServer.Parameters.m_bEnableVideo = AvSupport.HasFlag(AVCombination.Video);
            netServer.Parameters.m_bEnableAudio = captureAudio;
            netServer.Parameters.m_eProtocol = Xmsl_NetProtocol.XMSL_NET_PROTO_MAP;
            // The RTSP port is the same for every pipeline.
            netServer.Parameters.m_uiRtspPort = 3049;

            if (AvSupport == AVCombination.Audio)
            {
                netServer.Parameters.m_oFrameSize = new Xmsl_Size(0, 0);
                netServer.Parameters.m_szPath = $"A0";
                // Audio-only pipelines use slot 12. That gives base port 6720 + 6*12 = 6792, which
                // stays clear of the video slots 6720 + 6*PortIndex.
                netServer.Parameters.m_uiBasePort = (ushort)(TxBasePort + (BasePortOffset * 12));
                // The audio net channel sits 4 above the client's base port. For example, 8814
                // gives 8818.
                netServer.Parameters.m_uiNetChannelPort = (ushort)(netChannelBasePort + TxNetChannelAudioOffset);
            }
            else
            {
                netServer.Parameters.m_oFrameSize = new Xmsl_Size((uint)(videoMode?.FrameSize?.Width ?? 0),
                                                                  (uint)(videoMode?.FrameSize?.Height ?? 0));
                // Port index 0 publishes on path "S1", index 1 on "S2", and so on.
                netServer.Parameters.m_szPath = $"S{PortIndex + 1}";
                // For example, port index 2 gets base port 6720 + 6*2 = 6732.
                netServer.Parameters.m_uiBasePort = (ushort)(TxBasePort + (BasePortOffset * PortIndex));
                // For example, base 8814 on port index 1 gives net channel port 8815.
                netServer.Parameters.m_uiNetChannelPort = (ushort)(netChannelBasePort + PortIndex);
            }

            netServer.Parameters.m_uiMcastTTL = MulticastTimeToLive; //The maximum number of hops a packet can propagate through the network
            netServer.Parameters.m_auiMcastAddr = new byte[4];

            // The destination address string is parsed into the 4-byte address array of the
            // parameters.
            NativeConverters.ParseAddressString(destinationAddress, ref netServer.Parameters.m_auiMcastAddr);

            if (isStreamEncrypted)
            {
                // This assigns with = rather than |=. The QoS option below is ORed in afterwards,
                // so it must come after this line.
                netServer.Parameters.m_uiNetChannelOptions = NetChannelServerOptions.EnableEncryptionAes;
                Log.DebugFormat("{0} for input port {1}: Stream is encrypted", nameof(CreateNetServer), PortIndex);
            }

            // Only 1 connection done in unicast, so we can force network interface to localhost for colocation
            if (destinationAddress != LoopBackIpAddress)
            {
                netServer.Parameters.m_szNetInterface = networkInterfaceId;
            }
            else
            {
                netServer.Parameters.m_szNetInterface = LoopBackInterfaceName;
            }

            Log.InfoFormat("Net server created for {0} with base port = {1} and net channel port = {2} on interface {3}", destinationAddress, netServer.Parameters.m_uiBasePort, netServer.Parameters.m_uiNetChannelPort, netServer.Parameters.m_szNetInterface);

            // Enable disabling QoS for debugging purposes
            if (!Extio3Device.DisableMaQoS)
            {
                netServer.Parameters.m_uiNetChannelOptions |= NetChannelServerOptions.EnableMaQoS;
            }

            Log.DebugFormat("{0}: disableMaQoS {1}", nameof(CreateNetServer), Extio3Device.DisableMaQoS);

            netServer.Parameters.m_oPixFmt = Xmsl_PixelFormat.XMSL_PIXFMT_NV12;
            
            // Returns the native creation code. On failure the caller does not store netServer.
            return netServer.Create();
        }

        /// <summary>
        /// Prepares the graph for video streaming, as well as optional digital audio streaming
        /// </summary>
        private void PrepareDigitalAudioVideoStreaming()
        {
            // Without a video capture module no client gets a net server on this pass. The worker
            // tries again a second later.
            if (CreateVideoCaptureModule() != LowLevelReturnCode.Success) return;

            if (captureAudio)
            {
                if (CreateAudioCaptureModule() != LowLevelReturnCode.Success) return;
            }

            foreach (var clientData in (this.clientDataByTargetIps).Values)
            {
                if (PrepareDigitalAudioVideoStreaming(clientData) != LowLevelReturnCode.Success)
                {
                    // Only a failing client's partial objects are torn down. The other clients are
                    // unaffected, and this one is retried on the next pass.
                    clientData.DestroyServerAndLinks();
                }
            }
        }

        /// <summary>
        /// Prepares the graph for video digital audio and video streaming
        /// </summary>
        /// <returns>Success if all prepare success, otherwise first error</returns>
        private LowLevelReturnCode PrepareDigitalAudioVideoStreaming(ClientData clientData)
        {
            if (clientData == null)
                return LowLevelReturnCode.InvalidParameter;

            // Existing objects are reused, so this runs safely on every worker pass and only fills
            // in whatever is missing.
            if (clientData.NetServer == null)
            {
                LowLevelReturnCode result = CreateNetServer(clientData.TargetIpAddress, clientData.NetChannelBasePort, out XNetServer netServer);
                if (result != LowLevelReturnCode.Success)
                {
                    Log.DebugFormat("Failed to create net server on port {0}, target IP {1}, net channel base port {2}",
                        PortIndex, clientData.TargetIpAddress, clientData.NetChannelBasePort);
                    return result;
                }

                clientData.NetServer = netServer;
            }

            if (clientData.VideoCaptureToNetServerLink == null)
            {
                // This needs videoMode, which only StartStreaming sets.
                clientData.VideoCaptureToNetServerLink = CreateVideoCaptureToNetServerLink(clientData.NetServer);
            }

            if (captureAudio)
            {
                if (clientData.AudioCaptureToNetServerLink == null)
                {
                    clientData.AudioCaptureToNetServerLink = new XAudioLink()
                    {
                        Name = $"{PipelineName}{PortIndex}.AudioCaptureToNetServer",
                    };
                    clientData.AudioCaptureToNetServerLink.Parameters.m_uiActiveParams = ModLinkAudioActiveParams.DstPin;
                    clientData.AudioCaptureToNetServerLink.Destination = clientData.NetServer;
                    // Audio goes into input 1 of the net server and video into input 0.
                    clientData.AudioCaptureToNetServerLink.DestinationPortIndex = 1;
                }

                if (audioCapture != null &&
                    clientData.AudioCaptureToNetServerLink != null &&
                    clientData.AudioCaptureToNetServerLink.Source == null)
                {
                    // The source is attached separately, because the link can exist before the
                    // audio capture module does.
                    clientData.AudioCaptureToNetServerLink.Source = audioCapture;
                }
            }

            return LowLevelReturnCode.Success;
        }

        /// <summary>
        /// Prepares the graph for audio only streaming
        /// </summary>
        private void PrepareAnalogAudioCaptureAndStreaming()
        {
            if (CreateAnalogAudioCaptureModule() != LowLevelReturnCode.Success) return;

            foreach (var clientData in (clientDataByTargetIps).Values)
            {
                if (PrepareAnalogAudioStreaming(clientData) != LowLevelReturnCode.Success)
                {
                    clientData.DestroyServerAndLinks();
                }
            }
        }

        /// <summary>
        /// Prepares the graph for analog audio only streaming
        /// </summary>
        /// <returns>Success if all prepare success, otherwise first error</returns>
        private LowLevelReturnCode PrepareAnalogAudioStreaming(ClientData clientData)
        {
            if (clientData == null)
                return LowLevelReturnCode.InvalidParameter;

            if (clientData.NetServer == null)
            {
                LowLevelReturnCode result = CreateNetServer(clientData.TargetIpAddress, clientData.NetChannelBasePort, out XNetServer netServer);
                if (result != LowLevelReturnCode.Success)
                {
                    Log.DebugFormat("Failed to create net server on port {0}, target IP {1}, net channel base port {2}",
                        PortIndex, clientData.TargetIpAddress, clientData.NetChannelBasePort);
                    return result;
                }

                clientData.NetServer = netServer;
            }

            if (clientData.AudioCaptureToNetServerLink == null)
            {
                clientData.AudioCaptureToNetServerLink = new XAudioLink()
                {
                    Name = $"{PipelineName}{PortIndex}.AnalogAudioCaptureToNetServer"
                };
                clientData.AudioCaptureToNetServerLink.Parameters.m_uiActiveParams = ModLinkAudioActiveParams.DstPin;
                clientData.AudioCaptureToNetServerLink.Destination = clientData.NetServer;
                clientData.AudioCaptureToNetServerLink.DestinationPortIndex = 1;
            }

            if (analogAudioCapture != null)
            {
                if (clientData.AudioCaptureToNetServerLink?.Source == null)
                {
                    clientData.AudioCaptureToNetServerLink.Source = analogAudioCapture;
                }
            }

            return LowLevelReturnCode.Success;
        }

        /// <summary>
        /// Creates the video capture module in the graph
        ///
        /// Does nothing if the capture module already exists.
        /// </summary>
        /// <returns>Success if all prepare success, otherwise first error</returns>
        private LowLevelReturnCode CreateVideoCaptureModule()
        {
            lock (captureSyncLock)
            {
                // A module object that exists but failed to create natively is replaced with a new
                // one.
                if (capture != null && capture.Exists)
                {
                    return LowLevelReturnCode.Success;
                }

                capture = new XCapture(session)
                {
                    Name = $"{PipelineName}{PortIndex}.VideoCapture"
                };

                capture.Parameters.m_uiPortIndex = (uint)PortIndex;
                capture.Parameters.m_oPixFmt = Xmsl_PixelFormat.XMSL_PIXFMT_NV12;

                // The new module is stored even if Create fails. Exists then stays false and the
                // next pass builds it again.
                return capture.Create();
            }
        }

        /// <summary>
        /// Creates and initializes a net server -> capture link (not connected)
        /// </summary>
        /// <returns>Link between SDI capture and net server</returns>
        private XVideoLink CreateVideoCaptureToNetServerLink (XNetServer netServerToConnect)
        {
            XVideoLink CaptureToNetServerLink = new XVideoLink()
            {
                Name = $"{PipelineName}{PortIndex}.CaptureToNetServer",
            };

            lock (captureSyncLock)
            {
                if (capture != null)
                {
                    CaptureToNetServerLink.Source = capture;
                }
            }

            // Only the encoding and rate-control fields are marked active for this link.
            CaptureToNetServerLink.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.VideoEncoding | ModLinkVideoActiveParams.H264RateCtlMode;
            CaptureToNetServerLink.Parameters.m_oH264Encoding.m_oRateCtl.m_eMode = Xmsl_EncodeMode.XMSL_ENCODEMODE_BITRATE;

            // Update encoding parameter
            EncodingParamCalculator.UpdateEncodingParameters(ref CaptureToNetServerLink.Parameters.m_oH264Encoding, encodingQuality, videoMode.FrameSize, videoMode.FrameRate);
            Log.InfoFormat("{0} for port {1}: Using encoding parameters: {2}",
                nameof(CreateVideoCaptureToNetServerLink),
                PortIndex,
                CaptureToNetServerLink.Parameters.m_oH264Encoding);

            CaptureToNetServerLink.Destination = netServerToConnect;
            // Video goes into input 0 of the net server. The audio links use input 1.
            CaptureToNetServerLink.DestinationPortIndex = 0;
            return CaptureToNetServerLink;
        }

        /// <summary>
        /// Creates the capture module in the graph
        ///
        /// Does nothing if the capture module already exists.
        /// </summary>
        /// <returns>Success if all prepare success, otherwise first error</returns>
        private LowLevelReturnCode CreateAudioCaptureModule()
        {
            if (audioCapture?.Exists ?? false)
            {
                return LowLevelReturnCode.Success;
            }

            audioCapture = new XAudioCapture(session)
            {
                Name = $"{PipelineName}{PortIndex}.AudioCapture"
            };

            audioCapture.Parameters.m_uiPortIndex = (uint) PortIndex;
            audioCapture.Parameters.m_bLowLatency = true;
            // The digital audio module enables the silence failsafe. The analog module uses a
            // fixed PCM format instead.
            audioCapture.Parameters.m_bEnableSilenceFailsafe = true;

            return audioCapture.Create();
        }

        /// <summary>
        /// Creates the analog audio capture module in the graph
        ///
        /// Does nothing if the analog audio capture module already exists.
        /// </summary>
        /// <returns>Success if all prepare success, otherwise first error</returns>
        private LowLevelReturnCode CreateAnalogAudioCaptureModule()
        {
            if (analogAudioCapture?.Exists ?? false)
            {
                return LowLevelReturnCode.Success;
            }

            analogAudioCapture = new XAudioCapture(session)
            {
                Name = $"{PipelineName}{PortIndex}.AnalogAudioCapture"
            };

            analogAudioCapture.Parameters.m_uiPortIndex = (uint)PortIndex;
            analogAudioCapture.Parameters.m_bLowLatency = true;
            analogAudioCapture.Parameters.m_eFormat = Xmsl_AudioFormat.XMSL_AUDIOFORMAT_PCM_48000_16_4CH;

            return analogAudioCapture.Create();
        }

        /// <summary>
        /// Writes grab picture log
        /// </summary>
        /// <param name="currentReturnCode"></param>
        /// <returns></returns>
        bool WriteGrabPictureLog(List<Tuple<LowLevelReturnCode, string>> currentReturnCode)
        {
            if (previousReturnCodeGrabPicture.Count != currentReturnCode.Count)
            {
                foreach (var code in currentReturnCode)
                {
                    Log.Debug(code.Item2);
                }

                // The current list becomes the baseline for the next call's comparison.
                previousReturnCodeGrabPicture = currentReturnCode;
            }

            return IsSuccessGrabPicture(currentReturnCode);
        }

        /// <summary>
        /// Check grab picture is success or not
        /// </summary>
        /// <param name="currentReturnCode"></param>
        /// <returns></returns>
        bool IsSuccessGrabPicture(List<Tuple<LowLevelReturnCode, string>> currentReturnCode)
        {
            foreach (var code in currentReturnCode)
            {
                if (code.Item1 != LowLevelReturnCode.Success)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the thread responsible for monitoring streaming
        /// and restart streaming pipeline in case of issues
        /// </summary>
        private void StartMonitorStreamingThread()
        {
            pipelineThread = new Thread(() =>
            {
                while (true)
                {
                    try
                    {   
                        // Does nothing unless SuspendThread has created a barrier. If it has, the
                        // worker meets the caller here, and the handle is reset before the worker
                        // moves on.
                        blockThreadBarrier?.SignalAndWait();
                        if (!startStreamingWaitHandle.WaitOne(0))
                        {
                            Log.Debug("Thread will wait until it is unblocked");
                        }

                        // Streaming stays idle here until the handle is set, either by
                        // StartStreaming, by ResetThread, or by Dispose when shutting down.
                        startStreamingWaitHandle.WaitOne();

                        // Dispose sets the handle only to wake the worker for this check.
                        if (stopThread) break;

                        // Audio-only pipelines build only when audio capture was requested. Full
                        // builds video plus optional audio. Any other combination builds nothing.
                        if (AvSupport == AVCombination.Audio && captureAudio)
                        {
                            PrepareAnalogAudioCaptureAndStreaming();
                        }
                        else if (AvSupport == AVCombination.Full)
                        {
                            PrepareDigitalAudioVideoStreaming();
                        }

                        // Modules are started only if the handle is still set after they are
                        // built.
                        if (startStreamingWaitHandle.WaitOne(0))
                        {
                            StartStreamingInternal();
                        }

                        // The one-second sleep controls how often this loop re-checks modules and
                        // retries. SuspendThread may have to wait through it.
                        Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are only logged. The loop keeps running and tries again on
                        // the next pass.
                        string exMessage = $"TxP.{PortIndex}: Exception occurred in pipeline";
                        Log.Error(exMessage, ex);
                    } 
                }
            });

            // The thread name matches the "TxP.{port}.ProcReq" form used in the suspend and reset
            // log lines.
            pipelineThread.Name = $"TxP.{PortIndex}.ProcReq";
            pipelineThread.Start();
            pipelineThread.IsBackground = true;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Minimum threshold for resolution with respect to 4K 
        /// </summary>
        const uint Minimum4KEncodingThresholdWidth = 3840;

        /// <summary>
        /// Minimum threshold for resolution height with respect to 4K
        /// </summary>
        const uint Minimum4KEncodingThresholdHeight = 2160;

        /// <summary>
        /// Minimum frame rate threshold with respect to 4K
        /// </summary>
        const uint Minimum4KEncodingThresholdFrameRate = 60;

        const string ExtensionFile = ".png";
        const string LoopBackInterfaceName = "lo";
        const string LoopBackIpAddress = "127.0.0.1";
        const string PreviewFolderPath = "/tmp/previews/";

        const string PipelineName = "Pipeline";
        const string PipelineThreadName = "ProcReq";

        const int BaseChannelPort = 8814;
        const int TxStreamingPort = 8809;
        const int TxBasePort = 6720;
        const int BasePortOffset = 6;
        const int TxNetChannelAudioOffset = 4;
        const int MulticastTimeToLive = 16;

        static readonly ILog Log = LogManager.GetLogger(typeof(TxPipeline));

        /// <summary>
        /// This lock guards the capture field, which the worker replaces while other threads read
        /// it.
        /// </summary>
        object captureSyncLock = new object();

        static Dictionary<int, string> netChannelBasePortToAddress = new Dictionary<int, string>();

        List<Tuple<LowLevelReturnCode, string>> previousReturnCodeGrabPicture = new List<Tuple<LowLevelReturnCode, string>>();

        XSession session;

        XCapture capture;
        XAudioCapture audioCapture;
        XAudioCapture analogAudioCapture;

        /// <summary>
        /// Wait handle indicating whether streaming should be running
        /// </summary>
        ManualResetEvent startStreamingWaitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Serializes the public operations that change parameters or the client map against one
        /// another.
        /// </summary>
        object operationSyncLock = new object();

        // Parameters of the operations to execute
        RoutingScheme routingScheme = RoutingScheme.Multicast;
        bool isStreamEncrypted = true;
        EncodingQualityLevel encodingQuality = EncodingQualityLevel.Best;


        /// <summary>
        /// Represents a client with all links on unicast/multicast network
        /// </summary>
        private class ClientData
        {
            /// <summary>
            /// Constructor with required fields
            /// </summary>
            public ClientData(string targetIpAddress, int netChannelBasePort)
            {
                TargetIpAddress = targetIpAddress;
                NetChannelBasePort = netChannelBasePort;
            }

            /// <summary>
            /// Target IP address of the client
            /// </summary>
            public string TargetIpAddress { get; private set; }

            /// <summary>
            /// Net Channel base port for incoming traffic
            /// </summary>
            public int NetChannelBasePort { get; private set; }

            /// <summary>
            /// Net server module
            /// </summary>
            public XNetServer NetServer { get; set; }

            /// <summary>
            /// Video capture module to Net server link
            /// </summary>
            public XVideoLink VideoCaptureToNetServerLink { get; set; }

            /// <summary>
            /// Audio capture module to Net server link
            /// </summary>
            public XAudioLink AudioCaptureToNetServerLink { get; set; }

            /// <summary>
            /// Destroy net server and all links.
            /// </summary>
            public void DestroyServerAndLinks()
            {
                // Each object is disposed and nulled, so calling this twice is harmless and the
                // worker knows to rebuild it.
                if (AudioCaptureToNetServerLink != null)
                {
                    this.AudioCaptureToNetServerLink.Dispose();
                    this.AudioCaptureToNetServerLink = null;
                }

                if (VideoCaptureToNetServerLink != null)
                {
                    this.VideoCaptureToNetServerLink.Dispose();
                    this.VideoCaptureToNetServerLink = null;
                }

                if (NetServer != null)
                {
                    this.NetServer.Dispose();
                    this.NetServer = null;
                }
            }
        }

        /// <summary>
        /// Current client data
        /// key : client ip address
        /// value : client data
        /// </summary>
        Dictionary<string, ClientData> clientDataByTargetIps = new Dictionary<string, ClientData>();

        /// <summary>
        /// Handle to the  thread that monitors streaming
        /// and restart it if necessary
        /// </summary>
        Thread pipelineThread;

        /// <summary>
        /// Variable to inform thread to stop
        /// </summary>
        volatile bool stopThread;

        #region Barrier variables for Resuming Primitive thread

        /// <summary>
        /// Barrier to suspend thread sending primitives
        /// </summary>
        Barrier blockThreadBarrier;

        #endregion
        
        /// <summary>
        /// Video mode currently selected for this pipeline
        /// </summary>
        VideoMode videoMode;

        /// <summary>
        /// Current multicast group
        /// </summary>
        string multicastAddress;

        /// <summary>
        /// Whether to capture audio as well as video
        /// </summary>
        bool captureAudio;

        /// <summary>
        /// Id of the network intrerface to bind the streaming tx to
        /// </summary>
        string networkInterfaceId;

        bool isDisposed;

        AudioParameters lastAudioParametersWhenSignalPresent;

        #endregion
    }
}
