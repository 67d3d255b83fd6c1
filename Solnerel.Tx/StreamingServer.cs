/*
 * Manages one streaming server per target IP address for a single input port, and sends captured
 * DisplayPort video and audio, or analog audio, to each of them. ConnectServersToCapture picks a
 * path by capture type. The Prepare methods create each client's net server and capture links only
 * when they are missing, and reuse them on later calls. If connecting fails or throws, that
 * client's server and links are destroyed in a finally block, so the next connect attempt builds
 * them again. Statistics are polled at most every 750 ms into a shared field that GetStatistics
 * takes and clears atomically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Device;
using static Solnerel.Device.NativeMethods;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Tx
{
  internal partial class StreamingServer
  {
    private static readonly Log4NetExt Log = new Log4NetExt(log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));

    private const uint Minimum4KEncodingThresholdWidth = 3840;
    private const uint Minimum4KEncodingThresholdHeight = 2160;
    private const uint Minimum4KEncodingThresholdFrameRate = 60;

    /// <summary>
    /// Loopback destinations are bound to this interface name instead of the caller's network
    /// interface.
    /// </summary>
    private const string LoopBackInterfaceName = "lo";
    /// <summary>
    /// Also selects which client supplies statistics when more than one client is registered.
    /// </summary>
    private const string LoopBackIpAddress = "127.0.0.1";

    private StreamingParameters streamingParameters;
    private XSession session;
    private InputStatistics latestStatistics;
    private bool isAdvancedDisplayModesEnabled;

    /// <summary>
    /// Keyed by target IP address; each entry owns that client's net server and links.
    /// </summary>
    private Dictionary<string, ClientData> clientDataByTargetIps = new Dictionary<string, ClientData>(10);

    /// <summary>
    /// Offsets port numbers (net channel port by 1 per index, base port by 6 per index) and sets
    /// the DisplayPort stream path; it is also used in every log and module name.
    /// </summary>
    private int portIndex = -1;

    /// <summary>
    /// Minimum time between two native statistics queries in CreateStatisticsIfRequired.
    /// </summary>
    private static TimeSpan statisticsInterval = TimeSpan.FromMilliseconds(750);
    /// <summary>
    /// Starting at MinValue makes the first check always pass the interval test.
    /// </summary>
    private DateTime lastStatisticsTaken = DateTime.MinValue;

    public StreamingServer(
      XSession session,
      int inputPortIndex,
      bool isAdvancedDisplayModesEnabled,
      StreamingParameters streamingParameters)
    {
      this.session = session;
      portIndex = inputPortIndex;
      this.isAdvancedDisplayModesEnabled = isAdvancedDisplayModesEnabled;
      UpdateStreamingParameters(streamingParameters);
    }

    /// <summary>
    /// When false, CreateStatisticsIfRequired clears the published statistics instead of querying
    /// the net server.
    /// </summary>
    public bool DoStream { get; set; }

    /// <summary>
    /// DisplayPort is tested first; a capture of any other type leaves all clients untouched.
    /// </summary>
    public void ConnectServersToCapture(CaptureBase capture, string networkInterfaceID)
    {
      var displayPortCapture = capture as DisplayPortCapture;
      if (displayPortCapture != null)
      {
        ConnectServersToDisplayPortCapture(displayPortCapture, networkInterfaceID);
        return;
      }

      var analogCapture = capture as AnalogCapture;
      if (analogCapture != null)
      {
        ConnectServersToAnalogCapture(analogCapture, networkInterfaceID);
      }
    }

    /// <summary>
    /// Entries stay in the dictionary, so a later ConnectServersToCapture recreates their servers
    /// and links because those are null again.
    /// </summary>
    public void DisconnectServersFromCapture()
    {
      foreach(var clientData in clientDataByTargetIps.Values)
      {
        clientData.DestroyServerAndLinks();
      }
    }

    /// <summary>
    /// Does nothing for an unknown address; the server and links are destroyed before the entry is
    /// dropped.
    /// </summary>
    public void RemoveServer(string targetIpAddress)
    {
      ClientData clientData;
      if (clientDataByTargetIps.TryGetValue(targetIpAddress, out clientData))
      {
        clientData.DestroyServerAndLinks();
        clientData = null;
        clientDataByTargetIps.Remove(targetIpAddress);
        Log.Info(string.Format("StreamingServer{0}: Client at {1} is removed", portIndex, targetIpAddress));
      }
    }

    /// <summary>
    /// Returns true after tearing down the first client whose net server has the failed handle; the
    /// entry is kept for rebuilding. Returns false when no client matches, including clients whose
    /// NetServer is null.
    /// </summary>
    public bool ProcessFailure(ulong moduleHandle)
    {
      foreach (var clientData in clientDataByTargetIps.Values)
      {
        if (clientData.NetServer?.Handle == moduleHandle)
        {
          clientData.DestroyServerAndLinks();
          return true;
        }
      }

      return false;
    }

    public void CreateStatisticsIfRequired()
    {
      // Throttle: with the 750 ms interval, calls 200 ms apart query the native module at most
      // once every four calls.
      if (DateTime.UtcNow - lastStatisticsTaken > statisticsInterval)
      {
        // This branch returns before lastStatisticsTaken is updated, so while streaming is off
        // every call clears the field again.
        if (DoStream == false)
        {
          System.Threading.Interlocked.Exchange(ref latestStatistics, null);
          return;
        }
        else
        {
          ClientData clientData = null;

          // With exactly one client its statistics are used whatever its address; with several (or
          // none), only a loopback client is used, and without one clientData stays null and the
          // statistics are cleared.
          if (clientDataByTargetIps.Count == 1)
          {
            clientData = clientDataByTargetIps.Select(v => v.Value).First();
          }
          else
          {
            clientDataByTargetIps.TryGetValue(LoopBackIpAddress, out clientData);
          }

          NativeMethods.Xmsl_ModuleStatsEx videoStats, audioStats;
          // One native call fills both the video and the audio counters; any result other than
          // Success clears the published value.
          if (clientData?.NetServer != null && NativeMethods.Xmsl_GetModuleStatsEx(clientData.NetServer.Handle, out videoStats, out audioStats) == LowLevelReturnCode.Success)
          {
            var volatileStatistics = new InputStatistics();

            volatileStatistics.Video = new VideoInputStatistics()
            {
              Duration = videoStats.m_uiTimeUsec,
              FramesEncoded = videoStats.m_uiBufferCount,
              BytesEncoded = videoStats.m_uiByteCount,
            };
            volatileStatistics.Audio = new AudioInputStatistics()
            {
              Duration = audioStats.m_uiTimeUsec,
              SamplesEncoded = audioStats.m_uiBufferCount,
              BytesEncoded = audioStats.m_uiByteCount,
            };

            // Atomic swap so GetStatistics on another thread sees either the old or the new
            // snapshot, never a partly built one.
            System.Threading.Interlocked.Exchange(ref latestStatistics, volatileStatistics);
          }
          else
          {
            System.Threading.Interlocked.Exchange(ref latestStatistics, null);
          }
        }

        // Recorded after both success and failure, so a failing query is also retried only after
        // the interval.
        lastStatisticsTaken = DateTime.UtcNow;
      }
    }

    public InputStatistics GetStatistics()
    {
      // Takes and clears the snapshot, so each snapshot is returned once; a second call before the
      // next refresh returns null.
      return System.Threading.Interlocked.Exchange(ref latestStatistics, null);
    }

    private void ConnectServersToAnalogCapture(AnalogCapture analogCapture, string networkInterfaceID)
    {
      // Analog capture carries audio only, so a started audio capture is required before any
      // client is connected.
      if (analogCapture?.AudioCapture?.IsStarted != true)
      {
        Log.Debug(string.Format("StreamingServer{0}: Audio capture not started", portIndex));
        return;
      }

      // linksOk starts false, so a failed prepare, an unconnected link or an exception makes the
      // finally block tear down that client; any exception still propagates to the caller.
      foreach (var clientData in clientDataByTargetIps.Values)
      {
        var linksOk = false;
        try
        {
          if (PrepareAnalogCaptureStreaming(clientData, analogCapture, networkInterfaceID) == LowLevelReturnCode.Success)
          {
            linksOk = clientData.AudioCaptureToNetServerLink?.EnsureConnected() == true;
          }

          if (linksOk)
          {
            // Refreshes statistics after each connected client, still limited by the 750 ms
            // interval.
            CreateStatisticsIfRequired();
          }
        }
        finally
        {
          if (linksOk == false)
          {
            clientData.DestroyServerAndLinks();
          }
        }
      }
    }

    private void ConnectServersToDisplayPortCapture(DisplayPortCapture displayPortCapture, string networkInterfaceID)
    {
      // Video must be running; audio is optional but, if it exists, it must be started too.
      if (displayPortCapture?.VideoCapture?.IsStarted != true)
      {
        Log.Debug(string.Format("StreamingServer{0}: Video capture not started", portIndex));
        return;
      }
      if (displayPortCapture?.AudioCapture != null && displayPortCapture.AudioCapture.IsStarted == false)
      {
        Log.Debug(string.Format("StreamingServer{0}: Audio capture not started", portIndex));
        return;
      }

      foreach (var clientData in clientDataByTargetIps.Values)
      {
        var linksOk = false;
        try
        {
          if (PrepareDisplayPortCaptureStreaming(clientData, displayPortCapture, networkInterfaceID) == LowLevelReturnCode.Success)
          {
            linksOk = clientData.VideoCaptureToNetServerLink?.EnsureConnected() == true;
            // The audio link is only required to connect when the capture has audio.
            if (linksOk && displayPortCapture.AudioCapture != null)
            {
              linksOk = clientData.AudioCaptureToNetServerLink?.EnsureConnected() == true;
            }
          }

          if (linksOk)
          {
            CreateStatisticsIfRequired();
          }
        }
        finally
        {
          if (linksOk == false)
          {
            clientData.DestroyServerAndLinks();
          }
        }
      }
    }

    private LowLevelReturnCode PrepareDisplayPortCaptureStreaming(ClientData clientData, DisplayPortCapture capture, string networkInterfaceID)
    {
      if (clientData == null)
      {
        return LowLevelReturnCode.InvalidArgument;
      }

      // The net server is created lazily and kept across calls; a creation failure aborts before
      // any link is made.
      if (clientData.NetServer == null)
      {
        XNetServer server;
        var result = CreateNetServer(capture, clientData.TargetIpAddress, clientData.BasePortLowerBound, clientData.NetChannelBasePort, networkInterfaceID, clientData.ForceUnicast, out server);
        if (result != LowLevelReturnCode.Success)
        {
          Log.Debug(string.Format("StreamingServer{0}: Failed to create net server; target IP {1}, ", portIndex, clientData.TargetIpAddress) +
                          string.Format("net channel base port {0}", clientData.NetChannelBasePort));
          return result;
        }

        clientData.NetServer = server;
      }
      // The user init data is sent only when the video link is first created, not on later calls.
      if (clientData.VideoCaptureToNetServerLink == null)
      {
        clientData.VideoCaptureToNetServerLink = CreateVideoCaptureToNetServerLink(capture, clientData.NetServer, clientData.ForceUnicast);
        // Tells the net server whether the link halves the frame rate and which video parameters
        // were detected, using a default struct when none were detected.
        NetServerUserData userData = new NetServerUserData
        {
          m_bIsFrameRateDecimationInEffect = clientData.VideoCaptureToNetServerLink.Parameters.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.UseFpsDivisor),
          m_oVideoParameters = capture.DetectedVideoParameters != null ? NativeConverters.ToNative(capture.DetectedVideoParameters) : new Xmsl_VideoParameters(),
        };

        // The unmanaged buffer is sized from the struct and freed in finally once
        // Xmsl_SetUserInitData has returned.
        var ptrUserData = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(userData));
        try
        {
          System.Runtime.InteropServices.Marshal.StructureToPtr(userData, ptrUserData, true);
          NativeMethods.Xmsl_SetUserInitData(clientData.NetServer.Handle, ptrUserData, (uint)System.Runtime.InteropServices.Marshal.SizeOf(userData));
        }
        finally
        {
          System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrUserData);
        }
      }
      if (capture.AudioCapture != null)
      {
        if (clientData.AudioCaptureToNetServerLink == null)
        {
          clientData.AudioCaptureToNetServerLink = new XAudioLink()
          {
            Name = string.Format("StreamingServer{0}.AudioCaptureToNetServer", portIndex),
          };
          // Audio goes to net server input 1; the video link uses input 0.
          clientData.AudioCaptureToNetServerLink.Parameters.m_uiActiveParams = ModLinkAudioActiveParams.DecoderIndex;
          clientData.AudioCaptureToNetServerLink.Destination = clientData.NetServer;
          clientData.AudioCaptureToNetServerLink.DestinationPortIndex = 1;
        }
        else
        {
          Log.Debug(string.Format("StreamingServer{0}: AudioCaptureToNetServerLink already exists.", portIndex));
        }
        // A source is attached only while the link has none, so an existing source is never
        // replaced.
        if (capture.AudioCapture != null && clientData.AudioCaptureToNetServerLink != null && clientData.AudioCaptureToNetServerLink.Source == null)
        {
          clientData.AudioCaptureToNetServerLink.Source = capture.AudioCapture;
        }
      }
      else
      {
        Log.Debug(string.Format("StreamingServer{0}: AudioCapture not created.", portIndex));
      }

      return LowLevelReturnCode.Success;
    }

    /// <summary>
    /// Same lazy pattern as the DisplayPort path, but with a single audio link and no user init
    /// data.
    /// </summary>
    LowLevelReturnCode PrepareAnalogCaptureStreaming(ClientData clientData, AnalogCapture analogCapture, string networkInterfaceID)
    {
      if (clientData == null)
      {
        return LowLevelReturnCode.InvalidArgument;
      }
      if (clientData.NetServer == null)
      {
        XNetServer server;
        var result = CreateNetServer(analogCapture, clientData.TargetIpAddress, clientData.BasePortLowerBound, clientData.NetChannelBasePort, networkInterfaceID, clientData.ForceUnicast, out server);
        if (result != LowLevelReturnCode.Success)
        {
          Log.Debug(string.Format("StreamingServer{0}: Failed to create net server; target IP {1}, ", portIndex, clientData.TargetIpAddress) +
                          string.Format("net channel base port {0}", clientData.NetChannelBasePort));
          return result;
        }

        clientData.NetServer = server;
      }

      if (clientData.AudioCaptureToNetServerLink == null)
      {
        clientData.AudioCaptureToNetServerLink = new XAudioLink()
        {
          Name = string.Format("Pipeline{0}.AnalogCaptureToNetServer", portIndex),
        };
        clientData.AudioCaptureToNetServerLink.Parameters.m_uiActiveParams = ModLinkAudioActiveParams.DecoderIndex;
        clientData.AudioCaptureToNetServerLink.Destination = clientData.NetServer;
        clientData.AudioCaptureToNetServerLink.DestinationPortIndex = 1;
      }

      if (analogCapture?.AudioCapture != null)
      {
        if (clientData.AudioCaptureToNetServerLink?.Source == null)
        {
          clientData.AudioCaptureToNetServerLink.Source = analogCapture?.AudioCapture;
        }
      }

      return LowLevelReturnCode.Success;
    }

    /// <summary>
    /// Fills the net server parameters from the capture type, the client settings and the streaming
    /// parameters, then creates the native module. netServer is assigned even when Create fails,
    /// but callers store it only on Success.
    /// </summary>
    private LowLevelReturnCode CreateNetServer(
      CaptureBase capture,
      string destinationAddress,
      int basePortLowerBound,
      int netChannelBasePort,
      string networkInterfaceID,
      bool forceUnicast, 
      out XNetServer netServer)
    {
      var displayPortCapture = capture as DisplayPortCapture;
      var analogCapture = capture as AnalogCapture;

      netServer = new XNetServer(session)
      {
        Name = string.Format("NetServer{0}.{1}", portIndex, destinationAddress),
      };

      // Video is enabled only for DisplayPort; audio only when an audio capture exists and is
      // started.
      netServer.Parameters.m_bEnableVideo = displayPortCapture != null;
      netServer.Parameters.m_bEnableAudio = capture.AudioCapture?.IsStarted ?? false;
      netServer.Parameters.m_eProtocol = Xmsl_NetProtocol.RTSP_TCP_Server;
      netServer.Parameters.m_uiRtspPort = 3049;
      if (analogCapture != null)
      {
        // Analog streams have no video frame, hence the zero frame size and the fixed path.
        netServer.Parameters.m_oFrameSize = new Xmsl_Size(0, 0);
        netServer.Parameters.m_szPath = "A0";
      }
      else if (displayPortCapture != null)
      {
        NativeMethods.Xmsl_Size frameSize;
        NativeMethods.Xmsl_FrameRate frameRate;
        NativeMethods.Xmsl_PixelFormat pixelFormat;
        NativeMethods.Xmsl_GetVideoFrameInfo(displayPortCapture.VideoCapture.Handle, out frameSize, out frameRate, out pixelFormat);
        Log.Info(string.Format("StreamingServer{0}: Video information of the capture: Frame size = {1}, ", portIndex, frameSize) +
                        string.Format("Frame rate = {0}, Pixel format = {1}", frameRate, pixelFormat));

        netServer.Parameters.m_oFrameSize = frameSize;
        // Example: portIndex 0 gives path "S1", portIndex 2 gives "S3".
        netServer.Parameters.m_szPath = "S" + (portIndex + 1);
      }
      // Example: net channel base 5000 with portIndex 2 gives 5002; base port lower bound 6000
      // with portIndex 2 gives 6012. The ushort casts wrap any value above 65535.
      netServer.Parameters.m_uiNetChannelPort = (ushort)(netChannelBasePort + portIndex);
      netServer.Parameters.m_uiBasePort = (ushort)(basePortLowerBound + 6 * portIndex);
      netServer.Parameters.m_uiMcastTTL = 16;
      netServer.Parameters.m_auiMcastAddr = new byte[4];
      netServer.Parameters.m_bUseIPv6 = false;
      // The destination is parsed into a 4-byte IPv4 field, matching m_bUseIPv6 = false.
      NativeConverters.ParseAddressString(destinationAddress, ref netServer.Parameters.m_auiMcastAddr);

      // Encryption is set when the stream parameters ask for it, and always when unicast is
      // forced.
      if (streamingParameters.EncryptStream || forceUnicast == true) // mandatory if unicast transport is used
      {
        netServer.Parameters.m_uiNetChannelOptions = NetChannelServerOptions.EncryptPayload;
        Log.Debug(string.Format("StreamingServer{0}: Creating NetServer: Stream is encrypted", this.portIndex));
      }

      if (destinationAddress != LoopBackIpAddress)
      {
        netServer.Parameters.m_szNetInterface = networkInterfaceID;
      }
      else
      {
        netServer.Parameters.m_szNetInterface = LoopBackInterfaceName;
      }
      Log.Info(string.Format("StreamingServer{0}: Net server created for {1} with base port = {2} ", portIndex, destinationAddress, netServer.Parameters.m_uiBasePort) +
                      string.Format("and net channel port = {0} on interface {1}", netServer.Parameters.m_uiNetChannelPort, netServer.Parameters.m_szNetInterface));

      // OR keeps the encryption flag set above while adding the QoS transport option.
      if (!Extio3Device.DisableMaQoS)
      {
        netServer.Parameters.m_uiNetChannelOptions |= NetChannelServerOptions.MaQosTransport;
      }
      Log.Debug(string.Format("StreamingServer{0}: Creating NetServer with disableMaQoS = {1}", portIndex, Extio3Device.DisableMaQoS));

      netServer.Parameters.m_oPixFmt = NativeMethods.Xmsl_PixelFormat.NV12_Unsigned;

      // Falls back to the default congestion level when no streaming parameters are set.
      NetworkCongestionControlParamCalculator.UpdateNetworkCongestionControlParameters(ref netServer.Parameters, streamingParameters?.NetworkCongestionControl ?? NetworkCongestionControlLevel.Default);
      Log.Info(string.Format("StreamingServer{0}: Using network congestion control parameters: {1}", portIndex, streamingParameters?.NetworkCongestionControl));

      return netServer.Create();
    }

    /// <summary>
    /// Builds an H.264 ABR link from the DisplayPort video capture to net server input 0; the
    /// encoder settings come from the current frame size and frame rate.
    /// </summary>
    private XVideoLink CreateVideoCaptureToNetServerLink(DisplayPortCapture capture, XNetServer netServerToConnect, bool limitMaxBitrate)
    {
      var link = new XVideoLink()
      {
        Name = string.Format("StreamingServer{0}.CaptureToNetServer", portIndex),
      };

      if (capture?.VideoCapture != null)
      {
        link.Source = capture.VideoCapture;
      }
      link.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.H264 | ModLinkVideoActiveParams.RateMode;
      link.Parameters.m_oH264Encoding.m_oRateCtl.m_eMode = Xmsl_EncodeMode.ABR;

      NativeMethods.Xmsl_Size frameSize;
      NativeMethods.Xmsl_FrameRate frameRate;
      NativeMethods.Xmsl_PixelFormat pixelFormat;
      NativeMethods.Xmsl_GetVideoFrameInfo(capture.VideoCapture.Handle, out frameSize, out frameRate, out pixelFormat);

      var framesPerSecond = frameRate.AsDouble();
      // Example: 60 fps with advanced display modes gives divisor 2, so 30 fps reaches the
      // encoder; exactly 48 fps is not divided.
      if (isAdvancedDisplayModesEnabled && framesPerSecond > 48)
      {
        link.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.UseFpsDivisor;
        link.Parameters.m_uiFpsDivisor = 2;
        framesPerSecond /= 2;

        Log.Info(string.Format("StreamingServer{0}: Frame rate divided by {1}", portIndex, link.Parameters.m_uiFpsDivisor));
      }
      // Passes 2 as the bitrate limit argument when the client forces unicast, and uint.MaxValue
      // otherwise.
      EncodingParamCalculator.UpdateEncodingParameters(ref link.Parameters.m_oH264Encoding, streamingParameters?.EncodingQuality ?? EncodingQualityLevel.Default, 
                                             frameSize, framesPerSecond,
                                             limitMaxBitrate? 2u : uint.MaxValue);
      Log.Info(string.Format("StreamingServer{0}: Using encoding parameters: {1}", portIndex, link.Parameters.m_oH264Encoding));

      link.Destination = netServerToConnect;
      link.DestinationPortIndex = 0;
      return link;
    }

    /// <summary>
    /// Per-client settings, fixed at construction, plus the native modules built for that client,
    /// which stay null until prepared and after teardown.
    /// </summary>
    private class ClientData
    {

      public ClientData(string targetIpAddress, int basePortLowerBound, int netChannelBasePort, bool forceUnicast = false)
      {
        ForceUnicast = forceUnicast;
        TargetIpAddress = targetIpAddress;
        BasePortLowerBound = basePortLowerBound;
        NetChannelBasePort = netChannelBasePort;
      }
      public bool ForceUnicast { get; }

      public string TargetIpAddress { get; }

      public int BasePortLowerBound { get; }

      public int NetChannelBasePort { get; }

      public XNetServer NetServer { get; set; }

      public XVideoLink VideoCaptureToNetServerLink { get; set; }

      public XAudioLink AudioCaptureToNetServerLink { get; set; }

      /// <summary>
      /// Disposes both links before the net server they feed, and nulls each reference so repeated
      /// calls are harmless and the Prepare methods rebuild everything.
      /// </summary>
      public void DestroyServerAndLinks()
      {
        AudioCaptureToNetServerLink?.Dispose();
        AudioCaptureToNetServerLink = null;

        VideoCaptureToNetServerLink?.Dispose();
        VideoCaptureToNetServerLink = null;

        NetServer?.Dispose();
        NetServer = null;
      }
      /// <summary>
      /// Includes only the fixed settings, not the native modules.
      /// </summary>
      public override string ToString()
      {
        return $"{nameof(ForceUnicast)}={ForceUnicast}, {nameof(TargetIpAddress)}={TargetIpAddress}, {nameof(BasePortLowerBound)}={BasePortLowerBound}, " + 
          $"{nameof(NetChannelBasePort)}={NetChannelBasePort}";
        }
    }
  }
}
