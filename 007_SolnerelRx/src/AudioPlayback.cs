/*
 * Manages one audio playback module for an output port and the link that feeds it from some source
 * module. Create must succeed before Connect, which otherwise returns NotInitialized. Connect
 * reuses an existing connected link when the source handle and synchronization settings still
 * match, and replaces it otherwise. The mute state is cached in this object and re-sent to the
 * module on every Connect. Destroy disconnects the link before destroying the module.
 */
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using static Solnerel.Device.NativeMethods;

namespace Solnerel.Rx
{
  public class AudioPlayback
  {
    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

    private XAudioPlayback? audioPlayback;

    private XAudioLink? sourceModuleToAudioPlaybackLink;

    private XSession session;

    uint portIndex = uint.MaxValue;

    private AVCombination outputCombination;

    /// <summary>
    /// Cached mute state. Mute updates it even without a module, and Connect re-applies it.
    /// </summary>
    private bool muteState;

    public AudioPlayback(XSession session, int portIndex, AVCombination outputCombination)
    {
      this.session = session;
      this.portIndex = (uint)portIndex;
      this.outputCombination = outputCombination;
    }

    /// <summary>
    /// 0 when the module was never created, was destroyed, or no longer exists natively.
    /// </summary>
    public ulong AudioPlaybackHandle
    {
      get
      {
        if (!(audioPlayback?.Exists ?? false))
        {
          return 0;
        }
        return audioPlayback.Handle;
      }
    }

    /// <summary>
    /// Does nothing and returns Success if the module already exists. On failure the field is
    /// cleared, so a later call retries from scratch.
    /// </summary>
    public LowLevelReturnCode Create()
    {
      var ret = LowLevelReturnCode.Success;
      if (audioPlayback == null || !audioPlayback.Exists)
      {
        audioPlayback = new XAudioPlayback(session)
        {
          Name = $"Output{portIndex}.AudioPlayback",
        };
        audioPlayback.Parameters.m_uiPortIndex = portIndex;

        ret = audioPlayback.Create();
        if (ret != LowLevelReturnCode.Success)
        {
          audioPlayback = null;
        }
      }

      return ret;
    }

    /// <summary>
    /// The Disconnect result is ignored. The module reference is kept when Destroy fails, so a
    /// later call can try again.
    /// </summary>
    public LowLevelReturnCode Destroy()
    {
      if (audioPlayback == null)
      {
        return LowLevelReturnCode.Success;
      }

      Disconnect();

      var ret = LowLevelReturnCode.Success;
      if (audioPlayback.Exists)
      {
        ret = audioPlayback.Destroy();
      }

      if (ret == LowLevelReturnCode.Success)
      {
        audioPlayback = null;
      }

      return ret;
    }

    public LowLevelReturnCode Connect(IXModule audioSourceModule, bool synchronizeAudioWithVideo, uint syncGroupId)
    {
      if ((audioPlayback == null) || !audioPlayback.Exists)
      {
        return LowLevelReturnCode.NotInitialized;
      }

      var createLink = false;
      if (sourceModuleToAudioPlaybackLink != null)
      {
        if (sourceModuleToAudioPlaybackLink.IsConnected)
        {
          if (sourceModuleToAudioPlaybackLink.Source?.Exists ?? false)
          {
            // A link to a different source is torn down. The next branch also rebuilds when the
            // sync flag does not match the request, or when sync is wanted with another group. For
            // example, a link with the sync flag and group 3, called with sync true and group 4,
            // is rebuilt.
            if (sourceModuleToAudioPlaybackLink.Source.Handle != audioSourceModule.Handle)
            {
              sourceModuleToAudioPlaybackLink.Disconnect();
              sourceModuleToAudioPlaybackLink = null;
              createLink = true;
            }
            else if (synchronizeAudioWithVideo && !sourceModuleToAudioPlaybackLink.Parameters.m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.XmslModLinkAudioDynParamsBitmapSync) ||
                     !synchronizeAudioWithVideo && sourceModuleToAudioPlaybackLink.Parameters.m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.XmslModLinkAudioDynParamsBitmapSync) ||
                      synchronizeAudioWithVideo && sourceModuleToAudioPlaybackLink.Parameters.m_uiSyncGroupId != syncGroupId)
            {
              sourceModuleToAudioPlaybackLink.Disconnect();
              sourceModuleToAudioPlaybackLink = null;
              createLink = true;
            }
          }
          else
          {
            // The source module is gone, so the link is only marked disconnected instead of going
            // through a native disconnect.
            sourceModuleToAudioPlaybackLink.MarkAsDisconnected();
            sourceModuleToAudioPlaybackLink = null;
            createLink = true;
          }
        }
        else
        {
          // A link object that is not connected is dropped and built anew.
          sourceModuleToAudioPlaybackLink = null;
          createLink = true;
        }
      }
      else
      {
        createLink = true;
      }

      if (createLink)
      {
        sourceModuleToAudioPlaybackLink = new XAudioLink()
        {
          Name = $"Output{portIndex}.audioSourceToAudioPlaybackLink",
        };

        // Only the HDMI combination gets the low-latency and sync parameters; other combinations
        // use the link's default parameters.
        if (outputCombination == AVCombination.HDMI)
        {
          sourceModuleToAudioPlaybackLink.Parameters.m_uiActiveParams = ModLinkAudioActiveParams.XmslModLinkAudioDynParamsBitmapLowLatency;
          // The output's own port index is reused as the low-latency video output index.
          sourceModuleToAudioPlaybackLink.Parameters.m_uiLowLatencyVout = portIndex;
          if (synchronizeAudioWithVideo)
          {
            sourceModuleToAudioPlaybackLink.Parameters.m_uiActiveParams |= ModLinkAudioActiveParams.XmslModLinkAudioDynParamsBitmapSync;
            sourceModuleToAudioPlaybackLink.Parameters.m_uiSyncGroupId = syncGroupId;
          }
        }

        sourceModuleToAudioPlaybackLink.Source = audioSourceModule;
        sourceModuleToAudioPlaybackLink.Destination = audioPlayback;
        sourceModuleToAudioPlaybackLink.DestinationPortIndex = 0;
      }

      var ret = LowLevelReturnCode.Success;
      // A reused, still-connected link is not connected again, and the result stays Success.
      if (!sourceModuleToAudioPlaybackLink.IsConnected)
      {
        ret = sourceModuleToAudioPlaybackLink.Connect();
      }

      // The stored mute state is applied to the module directly, so a recreated module gets it too.
      audioPlayback.Mute(muteState);

      return ret;
    }

    /// <summary>
    /// Always drops the link reference, even when the native disconnect fails. Only that native
    /// result is returned, and it is Success when the source was already gone.
    /// </summary>
    public LowLevelReturnCode Disconnect()
    {
      if (sourceModuleToAudioPlaybackLink != null)
      {
        var disconnectLink = LowLevelReturnCode.Success;
        if (sourceModuleToAudioPlaybackLink.IsConnected)
        {
          if (sourceModuleToAudioPlaybackLink.Source?.Exists ?? false)
          {
            disconnectLink = sourceModuleToAudioPlaybackLink.Disconnect();
          }
          else
          {
            sourceModuleToAudioPlaybackLink.MarkAsDisconnected();
          }
        }
        sourceModuleToAudioPlaybackLink = null;

        return disconnectLink;
      }

      return LowLevelReturnCode.Success;
    }

    /// <summary>
    /// Removes the link only when its source has the given handle. A link from another source stays
    /// and gives NotRemovable; no link or an unconnected link gives Success.
    /// </summary>
    public LowLevelReturnCode Disconnect(ulong moduleHandle)
    {
      if ((sourceModuleToAudioPlaybackLink != null) && sourceModuleToAudioPlaybackLink.IsConnected)
      {
        if (sourceModuleToAudioPlaybackLink.Source.Handle == moduleHandle)
        {
          var ret = sourceModuleToAudioPlaybackLink.Disconnect();
          sourceModuleToAudioPlaybackLink = null;

          return ret;
        }
        else
        {
          return LowLevelReturnCode.NotRemovable;
        }
      }

      return LowLevelReturnCode.Success;
    }

    /// <summary>
    /// Returns NotSupported when no module exists. Unlike mute, the volume is not cached, so it is
    /// not re-applied on Connect or recreation.
    /// </summary>
    public LowLevelReturnCode SetVolume(int volume)
    {
      return audioPlayback?.SetVolume(volume) ?? LowLevelReturnCode.NotSupported;
    }

    /// <summary>
    /// Calls the module only when the state changes, so a second Mute(true) returns Success
    /// untouched. Without a module the state is still stored and NotSupported is returned.
    /// </summary>
    public LowLevelReturnCode Mute(bool muteState)
    {
      var ret = LowLevelReturnCode.Success;

      if (this.muteState != muteState)
      {
        this.muteState = muteState;

        ret = audioPlayback?.Mute(muteState) ?? LowLevelReturnCode.NotSupported;
      }

      return ret;
    }

    /// <summary>
    /// Reads statistics from the source module feeding the link, not from the playback module, and
    /// uses only the audio part. Returns null without a connected link or an existing source, or
    /// when the native call fails.
    /// </summary>
    public OutputStatistics? CreateStatistics()
    {
      if (sourceModuleToAudioPlaybackLink?.IsConnected ?? false)
      {
        if (sourceModuleToAudioPlaybackLink.Source?.Exists ?? false)
        {
          if (NativeMethods.Xmsl_GetModuleStatsEx(sourceModuleToAudioPlaybackLink.Source.Handle, out var videoStatistics, out var audioStatistics) == LowLevelReturnCode.Success)
          {
            var outputStatistics = new OutputStatistics
            {
              Audio = new AudioOutputStatistics
              {
                Duration = audioStatistics.m_uiTimeUsec,
                SamplesDecoded = audioStatistics.m_uiBufferCount,
                BytesDecoded = audioStatistics.m_uiByteCount
              }
            };

            return outputStatistics;
          }
        }
      }

      return null;
    }
  }
}
