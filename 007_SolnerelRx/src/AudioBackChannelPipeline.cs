/*
 * Runs a single back-channel audio pipeline: an analog audio capture on one input port, linked
 * into a network server that streams the audio to a given IPv4 or IPv6 destination. Start builds
 * the modules in order (capture, gain, mute, start capture, server, link) and returns early at the
 * first failed step. Stop disposes them. Gain and mute are kept per source (microphone or
 * line-in), so values set while the pipeline is stopped are applied by the next Start. The handle
 * and statistics members report 0 or defaults while the modules are absent.
 */
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using KVMClient;
using Utilities.Device;
using static Solnerel.Device.NativeMethods;

namespace Solnerel.Rx
{
  internal class AudioBackChannelPipeline
  {
    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

    private readonly XSession session;

    /// <summary>
    /// Stays -1 until SetGain stores a value, and Start passes whatever is stored to the capture.
    /// </summary>
    private int microphoneGain = -1;

    private int lineInGain = -1;

    private XAudioCapture? analogAudioCapture;

    private XNetServer? netServer;

    private XAudioLink? audioCaptureToNetServerLink;

    private bool microphoneMute;

    private bool lineInMute;

    /// <summary>
    /// Set only after every step of Start succeeds. A Start that fails partway leaves it false, so
    /// the next call with the same arguments rebuilds instead of taking the early-out.
    /// </summary>
    private bool isStarted;

    public AudioBackChannelPipeline(XSession session)
    {
      this.session = session;
    }

    /// <summary>
    /// Level used by the running pipeline, compared in Start's early-out. Stop resets it to
    /// NotSpecified.
    /// </summary>
    private NetworkCongestionControlLevel networkCongestionControl;

    public int PortIndex { get; private set; }

    /// <summary>
    /// 0 while no capture module exists, for example before Start or after Stop.
    /// </summary>
    public ulong AudioCaptureHandle => analogAudioCapture?.Handle ?? 0;

    public ulong NetServerHandle => netServer?.Handle ?? 0;

    public RxBackChannelAudioSource BackChannelAudioSourceInUse { get; private set; }

    public void Start(uint portIndex, string destinationAddress, string networkInterfaceId, NetworkCongestionControlLevel networkCongestionControl)
    {
      using (new IntervalWatch())
      {
        // Formats the 4-byte multicast address held by the current server and compares it as a
        // string with the requested destination. It is false when there is no server or the
        // address is not IPv4.
        var destinationIPv4InUse = netServer?.Parameters.m_auiMcastAddr?.Length == 4 && NativeConverters.FormatAddressString(netServer.Parameters.m_auiMcastAddr) == destinationAddress;
        var destinationIPv6InUse = netServer?.Parameters.m_auiMcastAddrIPv6?.Length == 8 && NativeConverters.FormatIPv6AddressString(netServer.Parameters.m_auiMcastAddrIPv6) == destinationAddress;
        // The rebuild is skipped only when the pipeline is running and the port, address,
        // interface and congestion level all match. Any single difference tears down and rebuilds
        // every module.
        if (isStarted && PortIndex == portIndex && (destinationIPv4InUse || destinationIPv6InUse) && netServer?.Parameters.m_szNetInterface == networkInterfaceId && this.networkCongestionControl == networkCongestionControl)
        {
          Log.Debug($"No start needed: already started for port #{portIndex} and NetServer at {destinationAddress}");
          return;
        }

        // Pipeline restart is required also when the destanation address is changed in one of the synchronized receiver
        Stop();

        PortIndex = (int)portIndex;

        // Port 0 selects the microphone and any other port selects line-in. For example, port 1
        // picks LineIn, so lineInGain and lineInMute apply below.
        BackChannelAudioSourceInUse = (PortIndex == (int)0) ? RxBackChannelAudioSource.Microphone : RxBackChannelAudioSource.LineIn;

        this.networkCongestionControl = networkCongestionControl;

        analogAudioCapture = new XAudioCapture(session)
        {
          Name = $"Pipeline{portIndex}.BackChannelCapture"
        };
        analogAudioCapture.Parameters.m_uiPortIndex = portIndex;
        analogAudioCapture.Parameters.m_bLowLatency = false;
        analogAudioCapture.Parameters.m_eFormat = Xmsl_AudioFormat.XmslAudioFormatSInt16;

        if (analogAudioCapture.Create() != LowLevelReturnCode.Success)
        {
          return;
        }

        var gain = BackChannelAudioSourceInUse == RxBackChannelAudioSource.Microphone ? microphoneGain : lineInGain;
        if (analogAudioCapture.SetGain(gain) != LowLevelReturnCode.Success)
        {
          Log.Debug($"Fail to set back channel volume.");
          return;
        }

        Log.Debug($"Back channel volume set to {gain}. BackChannelAudioSourceInUse={BackChannelAudioSourceInUse}");

        var mute = BackChannelAudioSourceInUse == RxBackChannelAudioSource.Microphone ? microphoneMute : lineInMute;
        // Mute is sent only when the stored state is true, because a freshly created capture is
        // left at its default state otherwise.
        if (mute)
        {
          if (analogAudioCapture.Mute(mute) != LowLevelReturnCode.Success)
          {
            Log.Debug($"Fail to mute back channel volume.");
            return;
          }
          else
          {
            Log.Debug($"Back channel volume muted.");
          }
        }

        if (analogAudioCapture.Start() != LowLevelReturnCode.Success)
        {
          return;
        }

        // The parsed value is discarded; only whether parsing succeeds decides between the IPv6
        // and IPv4 parameter fields.
        var isIPv6 = IPV6Address.TryParse(destinationAddress, out var _);
        
        netServer = new XNetServer(session)
        {
          Name = $"Pipeline{portIndex}.BackChannelNetServer",
        };
        netServer.Parameters.m_bEnableVideo = false;
        netServer.Parameters.m_bEnableAudio = true;
        netServer.Parameters.m_eProtocol = Xmsl_NetProtocol.XmslNetProtocolExio2;
        netServer.Parameters.m_uiBasePort = 6804;
        netServer.Parameters.m_uiRtspPort = 3049;
        netServer.Parameters.m_oFrameSize = new Xmsl_Size(0, 0);
        netServer.Parameters.m_szPath = "A0";
        netServer.Parameters.m_uiMcastTTL = 16;

        if (isIPv6)
        {
          netServer.Parameters.m_auiMcastAddrIPv6 = new ushort[8];
          // Square brackets are stripped first, so a bracketed literal such as [::1] is parsed as
          // ::1.
          NativeConverters.ParseIpv6AddressString(destinationAddress.Replace("[", string.Empty).Replace("]", string.Empty),
            ref netServer.Parameters.m_auiMcastAddrIPv6);
        }
        else
        {
          netServer.Parameters.m_auiMcastAddr = new byte[4];
          NativeConverters.ParseAddressString(destinationAddress, ref netServer.Parameters.m_auiMcastAddr);
        }

        netServer.Parameters.m_bUseIPv6 = isIPv6;
        netServer.Parameters.m_uiNetChannelPort = 8886;
        netServer.Parameters.m_uiNetChannelOptions = NetChannelServerOptions.SendOnlyStreams;
        netServer.Parameters.m_szNetInterface = networkInterfaceId;

        Log.Info($"Net server created for {destinationAddress} with base port = {netServer.Parameters.m_uiBasePort} " +
          $"and net channel port = {netServer.Parameters.m_uiNetChannelPort} on IP address {netServer.Parameters.m_szNetInterface}");

        // Runs after the fixed fields are filled and before Create, so whatever it writes into the
        // parameters is what Create uses.
        NetworkCongestionControlParamCalculator.UpdateNetworkCongestionControlParameters(ref netServer.Parameters, networkCongestionControl);

        if (netServer.Create() != LowLevelReturnCode.Success)
        {
          return;
        }

        audioCaptureToNetServerLink = new XAudioLink() { Name = $"Pipeline{portIndex}.AnalogAudioCaptureToNetServer" };
        if (analogAudioCapture != null)
        {
          audioCaptureToNetServerLink.Source = analogAudioCapture;
        }
        audioCaptureToNetServerLink.Destination = netServer;
        audioCaptureToNetServerLink.DestinationPortIndex = 1;

        if (audioCaptureToNetServerLink.Connect() != LowLevelReturnCode.Success)
        {
          return;
        }

        isStarted = true;
      }
    }

    /// <summary>
    /// Disposes the link before the two modules it connects. Each field is nulled, so calling Stop
    /// again, or from Start, is harmless.
    /// </summary>
    public void Stop()
    {
      using (new IntervalWatch())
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

        networkCongestionControl = NetworkCongestionControlLevel.NotSpecified;

        isStarted = false;
      }
    }

    /// <summary>
    /// Stores the gain for the given source even when nothing is running. It pushes the gain to the
    /// live capture only when that source is the one in use. For example, with port 0 running
    /// (microphone), SetGain(LineIn, 5) stores 5 and returns NotSupported.
    /// </summary>
    public LowLevelReturnCode SetGain(RxBackChannelAudioSource rxBackChannelAudioSource, int gain)
    {
      var ret = LowLevelReturnCode.NotSupported;
      if (rxBackChannelAudioSource == RxBackChannelAudioSource.LineIn)
      {
        lineInGain = gain;
      }
      else if (rxBackChannelAudioSource == RxBackChannelAudioSource.Microphone)
      {
        microphoneGain = gain;
      }
      if ((analogAudioCapture != null) && BackChannelAudioSourceInUse == rxBackChannelAudioSource)
      {
        ret = analogAudioCapture.SetGain(gain);
      }

      return ret;
    }

    /// <summary>
    /// Same pattern as SetGain: the state is remembered per source for the next Start, and applied
    /// immediately only to a running capture of the matching source; otherwise the result is
    /// NotSupported.
    /// </summary>
    public LowLevelReturnCode Mute(RxBackChannelAudioSource rxBackChannelAudioSource, bool muteState)
    {
      var ret = LowLevelReturnCode.NotSupported;
      if (rxBackChannelAudioSource == RxBackChannelAudioSource.LineIn)
      {
        lineInMute = muteState;
      }
      else if (rxBackChannelAudioSource == RxBackChannelAudioSource.Microphone)
      {
        microphoneMute = muteState;
      }
      if ((analogAudioCapture != null) && BackChannelAudioSourceInUse == rxBackChannelAudioSource)
      {
        ret = analogAudioCapture.Mute(muteState);
      }

      return ret;
    }

    /// <summary>
    /// Statistics come from the network server. Without a server the handle is 0, both outputs are
    /// defaults and the result is false.
    /// </summary>
    public bool GetAudioBackChannelStatistics(out Xmsl_ModuleStatsEx videoStatistics, out Xmsl_ModuleStatsEx audioStatistics)
    {
      var netServerHandle = netServer?.Handle ?? 0;
      if (netServerHandle != 0)
      {
        return NativeMethods.Xmsl_GetModuleStatsEx(netServerHandle, out videoStatistics, out audioStatistics) == LowLevelReturnCode.Success;
      }

      videoStatistics = default;
      audioStatistics = default;
      return false;
    }
  }
}
