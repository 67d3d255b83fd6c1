/*
 * Drives an audio/video streaming server that links the video capture, and the audio capture when
 * it is started, to a separate net server for each client, with H.264 encoding settings.
 * ConformToState is the entry point. It derives shared encoding settings from all clients and from
 * the server's own parameters, compares them with what each client's existing links were built
 * with, and rebuilds only the clients that differ. Rebuilding goes through
 * ConnectCaptureToClientServer, which builds the video link with
 * CreateVideoCaptureToNetServerLink. When the server is stopped or video capture is not running,
 * all client data is reset and the client details container is destroyed.
 */
using AppAndDevice;

using Solnerel.Device;
using Solnerel.Device.NativeMethods;
using Solnerel.Device.XDirect;
using Solnerel.Types;

using NLog;

using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Solnerel.Tx
{
    internal class AudioVideoStreamingServer : StreamingServer
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        public AudioVideoStreamingServer(
            XSession session,
            int inputPortIndex,
            bool disableMaQoS,
            ICaptureClient capture)
            : base(session, inputPortIndex, disableMaQoS, capture)
        {
        }

        /// <summary>
        /// Clients whose links already match the derived settings and capture handles are left
        /// untouched, so repeated calls only rebuild what changed.
        /// </summary>
        public override void ConformToState()
        {
            if (IsStarted)
            {
                if (Capture.VideoCapture?.IsStarted == true)
                {
                    var isDirty = false;

                    // Bit rate reduction and advanced display mode apply to every client as soon
                    // as any one client override or the server's own parameters request them.
                    var maxBitRateReduced = ClientDatas.Any(c => c.StreamingParametersToOverwrite?.IsMaxBitRateReduced == true) ||
                        StreamingParameters.IsMaxBitRateReduced == true;

                    var isAdvancedDisplayModeEnabled = ClientDatas.Any(c => c.StreamingParametersToOverwrite?.IsAdvancedDisplayModeEnabled == true) ||
                        StreamingParameters.IsAdvancedDisplayModeEnabled == true;

                    // Clients without an override count as PREDEFINED_VALUE_HIGH, and with no
                    // clients the start value is PREDEFINED_VALUE_HIGH; the minimum is taken over
                    // the underlying enum values.
                    var lowestEncodingQualityLevel = ClientDatas.Any() ?
                        ClientDatas.Min(c => c.StreamingParametersToOverwrite?.EncodingQuality ?? EncodingQualityLevel.PREDEFINED_VALUE_HIGH) :
                        EncodingQualityLevel.PREDEFINED_VALUE_HIGH;

                    // The server's own quality caps the result, and when it is null
                    // PREDEFINED_VALUE_LOW is used, so the result's value never exceeds that
                    // level's value.
                    lowestEncodingQualityLevel = (EncodingQualityLevel)Math.Min(
                        (int)lowestEncodingQualityLevel,
                        (int)(StreamingParameters.EncodingQuality ?? EncodingQualityLevel.PREDEFINED_VALUE_LOW));

                    // The encoder gets a scale factor of 2 when any reduction is requested,
                    // otherwise uint.MaxValue.
                    var newMaxBitRateScaleFactor = maxBitRateReduced ?
                        2u :
                        uint.MaxValue;

                    foreach (var clientData in ClientDatas)
                    {
                        // Without an existing video link source the client is always reconnected.
                        // Audio counts as changed only if audio capture is running, so a missing
                        // audio link with stopped audio does not force a rebuild by itself.
                        var isVideoChanged = true;
                        var isAudioChanged = Capture.AudioCapture?.IsStarted == true;

                        if (clientData.VideoCaptureToNetServerLink?.Source?.Exists == true)
                        {
                            // A rebuild is needed if the link was built from another capture
                            // module or with settings that differ from the ones just derived.
                            isVideoChanged = clientData.VideoCaptureToNetServerLink.Source.Handle != Capture.VideoCapture.Handle ||
                                clientData.MaxBitRateScaleFactorForEncoder != newMaxBitRateScaleFactor ||
                                clientData.LowestEncodingQualityLevel != lowestEncodingQualityLevel ||
                                clientData.AdvancedDisplayModeEnabled != isAdvancedDisplayModeEnabled;
                        }

                        if (clientData.AudioCaptureToNetServerLink?.Source?.Exists == true)
                        {
                            isAudioChanged = clientData.AudioCaptureToNetServerLink.Source.Handle != Capture.AudioCapture?.Handle;
                        }

                        if (isVideoChanged || isAudioChanged)
                        {
                            Log.Info($"AudioVideoStreamingServer{PortIndex}: Connection between the capture and server requested for {clientData.TargetIpAddress} " +
                                $"with update of video {isVideoChanged} and audio {isAudioChanged}");

                            // The reset must come first, because ConnectCaptureToClientServer
                            // returns INVALID_OPERATION while a net server or link is still
                            // assigned. The new settings are stored before connecting because the
                            // video link is built from them.
                            clientData.ResetServerData();

                            clientData.MaxBitRateScaleFactorForEncoder = newMaxBitRateScaleFactor;

                            clientData.LowestEncodingQualityLevel = lowestEncodingQualityLevel;

                            clientData.AdvancedDisplayModeEnabled = isAdvancedDisplayModeEnabled;

                            isDirty = true;

                            this.ConnectCaptureToClientServer(clientData);
                        }
                    }

                    // The container is rebuilt once per pass, after all clients are processed, and
                    // only if at least one client was reconnected.
                    if (isDirty)
                    {
                        this.CreateStreamingClientDetailsContainer();
                    }
                }
                else
                {
                    // Without running video capture nothing can be streamed, so the server data of
                    // every client is dropped.
                    this.ResetAllClientData();
                    this.DestroyStreamingClientDetailsContainer();
                }
            }
            else
            {
                this.ResetAllClientData();
                this.DestroyStreamingClientDetailsContainer();
            }
        }

        /// <summary>
        /// Builds the net server and links for one client whose data was reset. It returns SUCCESS
        /// only when the video link, and the audio link if audio capture is running, both connect.
        /// It returns ERR_PARTIAL_OPERATION when the net server exists but a link failed, and
        /// otherwise the failure code of the earlier step.
        /// </summary>
        private LowLevelReturnCode ConnectCaptureToClientServer(ClientData clientData)
        {
            if (Capture.VideoCapture == null)
            {
                Log.Warn($"AudioVideoStreamingServer{PortIndex}: Null video capture");

                return LowLevelReturnCode.FAIL_GENERAL;
            }

            if (clientData == null)
            {
                Log.Warn($"AudioVideoStreamingServer{PortIndex}: Null client data");

                return LowLevelReturnCode.FAIL_GENERAL;
            }

            if (clientData.NetServer != null ||
                clientData.AudioCaptureToNetServerLink != null ||
                clientData.VideoCaptureToNetServerLink != null ||
                clientData.AudioCaptureToNetServerLink?.Source != null ||
                clientData.VideoCaptureToNetServerLink?.Source != null)
            {
                Log.Warn($"AudioVideoStreamingServer{PortIndex}: Data not reset for client at {clientData.TargetIpAddress}");

                return LowLevelReturnCode.INVALID_OPERATION;
            }

            var isAudioCaptureStarted = Capture.AudioCapture?.IsStarted == true;

            // Only the frame size is used here; it is passed by reference into net server
            // creation.
            NativeMethods.Xmsl_GetVideoFrameInfo(Capture.VideoCapture.Handle, out var frameSize, out var _, out var _);

            // Server names are one-based, so port index 0 gives S1.
            var netServerName = "S" + (this.PortIndex + 1).ToString();

            var createNetServerResult = CreateNetServer(netServerName, clientData, true, isAudioCaptureStarted, ref frameSize, out var netServer);

            if (createNetServerResult != LowLevelReturnCode.SUCCESS)
            {
                Log.Warn($"AudioVideoStreamingServer{PortIndex}: Failed to create net server; target IP {clientData.TargetIpAddress}, " +
                    $"net channel port {clientData.NetChannelPort}");

                return createNetServerResult;
            }

            // The net server is assigned before the links are built so it can be set as their
            // destination.
            clientData.Assign(netServer);

            clientData.VideoCaptureToNetServerLink = CreateVideoCaptureToNetServerLink(
                    clientData.AdvancedDisplayModeEnabled,
                    clientData.LowestEncodingQualityLevel,
                    clientData.MaxBitRateScaleFactorForEncoder);

            clientData.VideoCaptureToNetServerLink.Destination = clientData.NetServer;

            // The decimation flag is read from the video link just built, so this structure must
            // be filled after that link exists; missing video parameters become a default
            // structure.
            var userDataStructure = new NetServerUserData
            {
                m_bIsAdvancedDisplayModeEnabled = clientData.AdvancedDisplayModeEnabled,
                m_bIsFrameRateDecimationInEffect = clientData.VideoCaptureToNetServerLink.Parameters.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.FPS_DIVISOR),
                m_oVideoParameters = this.Capture.CurrentVideoParameters?.ToNative() ?? new Xmsl_VideoParameters(),
            };

            // The structure lives in unmanaged memory only for the Xmsl_SetUserInitData call and
            // is freed in the finally block even if that call throws.
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(userDataStructure));

            try
            {
                Marshal.StructureToPtr(userDataStructure, ptr, true);

                NativeMethods.Xmsl_SetUserInitData(clientData.NetServer.Handle, ptr, (uint)Marshal.SizeOf(userDataStructure));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            var videoLinkConnected = clientData.VideoCaptureToNetServerLink.Connect() == LowLevelReturnCode.SUCCESS;

            // Audio counts as connected when audio capture is not running, so a video-only stream
            // can still return SUCCESS.
            bool audioLinkConnected = true;

            if (isAudioCaptureStarted)
            {
                clientData.AudioCaptureToNetServerLink = this.CreateAudioCaptureLinkToNetServer();

                clientData.AudioCaptureToNetServerLink.Destination = clientData.NetServer;

                audioLinkConnected = clientData.AudioCaptureToNetServerLink.Connect() == LowLevelReturnCode.SUCCESS;
            }
            else
            {
                Log.Debug($"AudioVideoStreamingServer{PortIndex}: AudioCapture not created.");
            }

            if (videoLinkConnected && audioLinkConnected)
            {
                return LowLevelReturnCode.SUCCESS;
            }
            else
            {
                return LowLevelReturnCode.ERR_PARTIAL_OPERATION;
            }
        }

        /// <summary>
        /// Builds an unconnected VBR H.264 video link from the current video capture; callers set
        /// the destination and call Connect. The first argument receives the client's advanced
        /// display mode flag.
        /// </summary>
        private XVideoLink CreateVideoCaptureToNetServerLink(bool applyFrameRateDivisor, EncodingQualityLevel qualityLevel, uint maxBitRateScaleFactor)
        {
            var result = new XVideoLink
            {
                Name = $"{nameof(AudioVideoStreamingServer)}{PortIndex}.{nameof(Capture.VideoCapture)}ToNetServer",
            };

            result.Source = Capture.VideoCapture;

            result.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.RATE_MIN_QUALITY | ModLinkVideoActiveParams.ENCODING;
            result.Parameters.m_oH264Encoding.m_oRateCtl.m_eMode = Xmsl_EncodeMode.MODE_VBR;

            // If frame info cannot be read, quality falls back to PREDEFINED_VALUE_LOW, and the
            // frame size and rate that came back are still used.
            var result2 = NativeMethods.Xmsl_GetVideoFrameInfo(Capture.VideoCapture.Handle, out var frameSize, out var frameRate, out var unusedFormat);

            if (result2 != LowLevelReturnCode.SUCCESS)
            {
                Log.Error($"AudioVideoStreamingServer{PortIndex}: Xmsl_GetVideoFrameInfo returned {result2}");

                qualityLevel = EncodingQualityLevel.PREDEFINED_VALUE_LOW;
            }

            Log.Debug($"Using {frameSize} @ {frameRate}, quality level = {qualityLevel} and max bit rate scale factor = {maxBitRateScaleFactor}");

            var frameRateDouble = frameRate.AsDouble();

            // Example: a 60 fps source with the divisor set sends every second frame, and encoding
            // is computed for 30 fps; at 48 fps or below no divisor is set.
            if (applyFrameRateDivisor && frameRateDouble > 48.0)
            {
                result.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.FPS_DIVISOR;

                result.Parameters.m_uiFpsDivisor = 2;

                frameRateDouble /= 2.0;

                Log.Info($"AudioVideoStreamingServer{PortIndex}: Frame rate divided by {result.Parameters.m_uiFpsDivisor}");
            }

            EncodingParamCalculator.UpdateEncodingParameters(ref result.Parameters.m_oH264Encoding, qualityLevel, frameSize, frameRateDouble, maxBitRateScaleFactor);

            Log.Info($"AudioVideoStreamingServer{PortIndex}: Using encoding parameters: {result.Parameters.m_oH264Encoding}");

            result.DestinationPortIndex = 0;

            return result;
        }
    }
}
