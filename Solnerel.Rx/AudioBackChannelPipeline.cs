/*
 * Captures analog audio from one device port and streams it to a multicast address. Start builds
 * the chain in order: a capture module, the stored gain and mute for the source picked by port
 * index, a started capture, a net server set up for RTP multicast, then a link from the capture
 * into the server's input port 1. Stop disposes those objects and clears the started flag. SetGain
 * and Mute keep per-source values so that a later Start reuses them, and apply them at once only
 * to a live capture of that source.
 */
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using NLog;
using Utilities.Device;
using AppAndDevice;
using static Solnerel.Device.NativeMethods;

namespace Solnerel.Rx
{
    internal class AudioBackChannelPipeline
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        private XSession session;
        private XAudioCapture analogAudioCapture;
        private XNetServer netServer;
        private XAudioLink audioCaptureToNetServerLink;
        /// <summary>
        /// Each gain stays -1 until SetGain stores one for that source, and Start passes the
        /// matching value to the capture unchanged, so a Start before any SetGain sends -1.
        /// </summary>
        private int microphoneGain = -1;
        private int lineInGain = -1;
        /// <summary>
        /// Both mute flags start false, and Start calls Mute on a new capture only when the stored
        /// flag for its source is true.
        /// </summary>
        private bool microphoneMute;
        private bool lineInMute;
        /// <summary>
        /// This is set true only after the link connects, so any early return in Start leaves it
        /// false and the next Start goes through Stop and a full rebuild.
        /// </summary>
        private bool isStarted;

        public AudioBackChannelPipeline(XSession session)
        {
            this.session = session;
        }

        public int PortIndex { get; private set; }
        /// <summary>
        /// Both handles read 0 before Start, after Stop, or while that module is absent.
        /// </summary>
        public ulong AudioCaptureHandle => analogAudioCapture?.Handle ?? 0;
        public ulong NetServerHandle => netServer?.Handle ?? 0;
        /// <summary>
        /// This is assigned in Start and kept after Stop, and it chooses which stored gain and mute
        /// apply and whether SetGain or Mute reach the hardware.
        /// </summary>
        public RxBackChannelAudioSource BackChannelAudioSourceInUse { get; private set; }

        public void Start(uint portIndex, string destinationAddress, string networkInterfaceId)
        {
            using (var watch = new IntervalWatch())
            {
                // Test if an analog back channel source is already configured and started for the requested port.
                // If that's the case, it is not necessary to restart the back channel.
                // Only when the link to network from the netServer need to be modified (MC address used or network interface ID used). 
                if (isStarted)
                    if (PortIndex == (int)portIndex)
                        if (netServer?.Parameters.m_auiMcastAddr?.Length == 4)
                            if (Device.NativeConverters.FormatAddressString(netServer.Parameters.m_auiMcastAddr) == destinationAddress)
                                if (netServer?.Parameters.m_szNetInterface == networkInterfaceId)
                                {
                                    // This is reached only when all five checks pass: already
                                    // started, same port, a 4-byte multicast address that formats
                                    // to destinationAddress, and the same interface id. Any
                                    // difference falls through to Stop and a rebuild.
                                    Log.Debug($"No start needed: already started for port #{portIndex} and NetServer at {destinationAddress}");
                                    return;
                                }

                // Stop first
                Stop();

                // Store port index
                PortIndex = (int)portIndex;
                // Port 0 maps to Microphone and any other port to LineIn, so Start(0, …) uses
                // microphoneGain and microphoneMute, while Start(2, …) uses the line-in values.
                BackChannelAudioSourceInUse = PortIndex == 0 ? RxBackChannelAudioSource.Microphone : RxBackChannelAudioSource.LineIn;

                // Create Audio capture module for the analog back channel of the port
                analogAudioCapture = new XAudioCapture(session) { Name = $"Pipeline{portIndex}.BackChannelCapture" };
                analogAudioCapture.Parameters.m_uiPortIndex = portIndex;
                analogAudioCapture.Parameters.m_bLowLatency = false;
                analogAudioCapture.Parameters.m_eFormat = Xmsl_AudioFormat.Xmsl_AF_8ChWave;

                // On failure the capture object stays assigned and isStarted stays false, so the
                // next Stop or Start disposes it.
                if (analogAudioCapture.Create() != LowLevelReturnCode.Ok)
                    return;

                // Configure and unmute analog back channel
                var gain = BackChannelAudioSourceInUse == RxBackChannelAudioSource.Microphone ?
                           microphoneGain : lineInGain;
                if (analogAudioCapture.SetGain(gain) != LowLevelReturnCode.Ok)
                {
                    Log.Debug("Fail to set back channel volume.");
                    return;
                }
                Log.Debug($"Back channel volume set to {gain}. BackChannelAudioSourceInUse={BackChannelAudioSourceInUse}");

                var muteState = BackChannelAudioSourceInUse == RxBackChannelAudioSource.Microphone ?
                                microphoneMute : lineInMute;
                // When the stored state is false, no mute call is made on the newly created
                // capture.
                if (muteState)
                {
                    if (analogAudioCapture.Mute(muteState) != LowLevelReturnCode.Ok)
                    {
                        Log.Debug("Fail to mute back channel volume.");
                        return;
                    }

                    Log.Debug("Back channel volume muted.");
                }

                // Start audio capture
                if (analogAudioCapture.Start() != LowLevelReturnCode.Ok)
                    return;

                // Create NetServer
                netServer = new XNetServer(session);
                netServer.Name = $"Pipeline{portIndex}.BackChannelNetServer";
                netServer.Parameters.m_bEnableVideo = false;
                netServer.Parameters.m_bEnableAudio = true;
                netServer.Parameters.m_eProtocol = Xmsl_NetProtocol.Xmsl_RTP_Mcast;
                netServer.Parameters.m_uiBasePort = Extio3Device.BasePortForAudioBackChannel;
                netServer.Parameters.m_uiRtspPort = 3049;
                netServer.Parameters.m_oFrameSize = new Xmsl_Size(0, 0);
                netServer.Parameters.m_szPath = "A0";
                netServer.Parameters.m_uiMcastTTL = 16;
                // Four bytes are allocated before ParseAddressString fills them by ref, and this
                // length is what the early-exit check in Start requires.
                netServer.Parameters.m_auiMcastAddr = new byte[4];
                netServer.Parameters.m_bUseIPv6 = false;
                netServer.Parameters.m_uiNetChannelPort = Extio3Device.ChannelPortForAudioBackChannel;

                // Get the specified address to a byte array.
                Device.NativeConverters.ParseAddressString(destinationAddress, ref netServer.Parameters.m_auiMcastAddr);
                Log.Info($"Net server created for {destinationAddress} with base port = {netServer.Parameters.m_uiBasePort} " +
                         $"and net channel port = {netServer.Parameters.m_uiNetChannelPort} on interface {netServer.Parameters.m_szNetInterface}");

                netServer.Parameters.m_uiNetChannelOptions = NetChannelServerOptions.EnableAutoBandwidthSet;
                // The interface id is assigned after the log line above, and the next Start call
                // compares it against networkInterfaceId.
                netServer.Parameters.m_szNetInterface = networkInterfaceId;
                if (netServer.Create() != LowLevelReturnCode.Ok)
                    return;

                // Linking: analogAudioCapture(port(PortIndex)) --> netServer(port#1)
                audioCaptureToNetServerLink = new XAudioLink
                {
                    Name = $"Pipeline{portIndex}.AnalogAudioCaptureToNetServer",
                    Source = analogAudioCapture,
                    Destination = netServer,
                    DestinationPortIndex = 1
                };

                // Only a successful connect here marks the pipeline started. Earlier failures
                // leave the created modules for Stop to dispose.
                if (audioCaptureToNetServerLink.Connect() != LowLevelReturnCode.Ok)
                    return;

                isStarted = true;
            }
        }

        /// <summary>
        /// The link is disposed before the capture and net server it joins. Each field is
        /// null-checked, so calling Stop before Start or twice only clears isStarted. PortIndex and
        /// BackChannelAudioSourceInUse are not reset.
        /// </summary>
        public void Stop()
        {
            using (var watch = new IntervalWatch())
            {
                if (audioCaptureToNetServerLink != null)
                {
                    audioCaptureToNetServerLink.Dispose();
                    audioCaptureToNetServerLink = null;
                }

                if (analogAudioCapture != null)
                {
                    analogAudioCapture.Dispose();
                    analogAudioCapture = null;
                }

                if (netServer != null)
                {
                    netServer.Dispose();
                    netServer = null;
                }

                isStarted = false;
            }
        }

        /// <summary>
        /// The gain is stored for LineIn or Microphone even when it cannot be applied. For example,
        /// SetGain(LineIn, 5) while the microphone is in use stores 5, returns CmdFailed, and the
        /// next Start on a nonzero port applies 5.
        /// </summary>
        public LowLevelReturnCode SetGain(RxBackChannelAudioSource rxBackChannelAudioSource, int gain)
        {
            var result = LowLevelReturnCode.CmdFailed;

            // Store gain
            if (rxBackChannelAudioSource == RxBackChannelAudioSource.LineIn)
                lineInGain = gain;
            else if (rxBackChannelAudioSource == RxBackChannelAudioSource.Microphone)
                microphoneGain = gain;

            // Apply gain if back channel audio capture was started with expected audio source
            if (analogAudioCapture != null && BackChannelAudioSourceInUse == rxBackChannelAudioSource)
            {
                result = analogAudioCapture.SetGain(gain);
            }

            return result;
        }

        /// <summary>
        /// This mirrors SetGain: the flag is always stored for its source, and CmdFailed is
        /// returned unless a capture exists for that same source.
        /// </summary>
        public LowLevelReturnCode Mute(RxBackChannelAudioSource rxBackChannelAudioSource, bool muteState)
        {
            var result = LowLevelReturnCode.CmdFailed;

            // Store mute state
            if (rxBackChannelAudioSource == RxBackChannelAudioSource.LineIn)
                lineInMute = muteState;
            else if (rxBackChannelAudioSource == RxBackChannelAudioSource.Microphone)
                microphoneMute = muteState;

            // Apply mute if back channel audio capture was started with expected audio source
            if (analogAudioCapture != null && BackChannelAudioSourceInUse == rxBackChannelAudioSource)
            {
                result = analogAudioCapture.Mute(muteState);
            }

            return result;
        }

        /// <summary>
        /// Without a net server, both outputs are set to empty structs and the result is false.
        /// Otherwise the native call fills both from the server handle, and the result is true only
        /// on Ok.
        /// </summary>
        public bool GetAudioBackChannelStatistics(out Xmsl_ModuleStatsEx videoStatistics, out Xmsl_ModuleStatsEx audioStatistics)
        {
            ulong mcChannelHandle = netServer?.Handle ?? 0;
            if (mcChannelHandle != 0)
            {
                // Note to developer. The call is rather unusual: 
                // Because the NetServer has only one media type (e.g. Audio), the video stats will be empty.
                return Xmsl_GetModuleStatsEx(mcChannelHandle, out videoStatistics, out audioStatistics) == LowLevelReturnCode.Ok;
            }
            else
            {
                videoStatistics = new Xmsl_ModuleStatsEx();
                audioStatistics = new Xmsl_ModuleStatsEx();
                return false;
            }
        }
    }
}
