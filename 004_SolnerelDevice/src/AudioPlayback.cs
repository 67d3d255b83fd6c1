/*
 * Owns one XAudioPlayback module for an output port and the single XAudioLink that feeds it from
 * an audio source module. Create must succeed before Connect, which otherwise returns
 * Xmsl_RcPrecondViolated. Connect keeps an existing connected link only when its source still
 * exists, has the requested handle and matches the requested sync-group settings; otherwise it
 * drops the link and builds a new one. Destroy releases the link before destroying the module. The
 * module handle is published through Interlocked so other threads read whole values, and the last
 * requested mute state is cached and reapplied on every Connect.
 */
using Solnerel.Device.Utilities;
using Solnerel.Device.XDirect;
using System.Threading;
using AppAndDevice;
using KVM.Types.Core;
using NLog;

namespace Solnerel.Device
{
  /// <summary>
  /// Encapsulated flow: audiosource --> audioPlayback
  /// </summary>
  public class AudioPlayback
  {
    #region Constants

    private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

    #endregion Constants

    #region Instance fields

    /// <summary>
    /// Null until Create succeeds, and set back to null by a failed Create or a successful Destroy.
    /// </summary>
    private XAudioPlayback audioPlayback;
    /// <summary>
    /// The one link into the playback module; null when none is held, and cleared by Disconnect, a
    /// matching DisconnectFrom, Destroy and any rebuild in Connect.
    /// </summary>
    private XAudioLink sourceModuleToAudioPlaybackLink;
    private XSession session;
    /// <summary>
    /// The constructor casts the int port index to uint, so Create casts back to int to detect
    /// negatives: -1 becomes 4294967295 here and (int) gives -1 again.
    /// </summary>
    private uint portIndex = uint.MaxValue;
    private Types.AVCombination outputCombination;
    /// <summary>
    /// Kept as long because Interlocked.Read and Exchange operate on long; the property casts to
    /// and from ulong without changing the bits.
    /// </summary>
    private long audioPlaybackHandle;
    /// <summary>
    /// Last mute state requested through Mute; starts false and is pushed to the module by each
    /// Connect.
    /// </summary>
    private bool muteState;

    #endregion Instance fields

    #region Constructor/Destructor

    public AudioPlayback(XSession session, int portIndex, Types.AVCombination outputCombination)
    {
      this.session = session;
      this.portIndex = (uint)portIndex;
      this.outputCombination = outputCombination;
    }

    #endregion Constructor/Destructor

    #region Instance properties

    public ulong AudioPlaybackHandle
    {
      get
      {
        // Interlocked.Read makes the 64-bit read atomic even in a 32-bit process.
        return (ulong)Interlocked.Read(ref audioPlaybackHandle);
      }
      private set
      {
        Interlocked.Exchange(ref audioPlaybackHandle, (long)value);
      }
    }

    #endregion Instance properties

    #region Instance methods (operations)

    public Types.LowLevelReturnCode Create()
    {
      // A port index built from a negative int is rejected here before any native module is
      // created.
      if ((int)portIndex < 0)
      {
        Log.Info("Audio output port index is not valid (audio is most-likely disabled).");
        return Types.LowLevelReturnCode.Xmsl_RcInvalid;
      }

      Types.LowLevelReturnCode ret = Types.LowLevelReturnCode.Xmsl_RcOk;

      // A new module is built only when none is held or the held one no longer exists; otherwise
      // nothing is called and Xmsl_RcOk is returned.
      if ((audioPlayback == null) || (audioPlayback.Exists == false))
      {
        audioPlayback = new XAudioPlayback(session);
        audioPlayback.Name = $"Output{portIndex}.AudioPlayback";

        // The native module is told which output port it plays on; the name above carries the same
        // index.
        audioPlayback.Parameters.m_uiPortIndex = portIndex;
        ret = audioPlayback.Create();
        if (ret == Types.LowLevelReturnCode.Xmsl_RcOk)
        {
          AudioPlaybackHandle = audioPlayback.Handle;
        }
        else
        {
          // Dropping the failed module lets the next Create start over and makes
          // AudioPlaybackHandle read 0.
          audioPlayback = null;
          AudioPlaybackHandle = 0;
        }
      }

      return ret;
    }

    public Types.LowLevelReturnCode Destroy()
    {
      if (audioPlayback == null)
      {
        return Types.LowLevelReturnCode.Xmsl_RcOk;
      }

      // The link is released before the module is destroyed; its return code is not checked here.
      this.Disconnect();

      Types.LowLevelReturnCode ret = Types.LowLevelReturnCode.Xmsl_RcOk;
      // If the native module already vanished, no destroy call is made and the references are
      // simply cleared.
      if (audioPlayback.Exists)
      {
        ret = audioPlayback.Destroy();
      }

      // On a failed destroy the module reference and handle stay set, so Destroy can be called
      // again.
      if (ret == Types.LowLevelReturnCode.Xmsl_RcOk)
      {
        // Clear the field on success only.
        AudioPlaybackHandle = 0;
        audioPlayback = null;
      }

      return ret;
    }

    public Types.LowLevelReturnCode Connect(IXModule audioSourceModule, bool synchronizeAudioWithVideo, uint syncGroupId)
    {
      // Connect needs a live playback module from Create; it never creates one itself.
      if ((audioPlayback == null) ||
          (audioPlayback.Exists == false))
      {
        return Types.LowLevelReturnCode.Xmsl_RcPrecondViolated;
      }

      bool needsAudioLinkConfiguration = false;

      // An existing link survives only if it is connected, its source still exists, the source
      // handle equals the requested one and the sync flag and id match the request; each other
      // branch sets needsAudioLinkConfiguration.
      if (sourceModuleToAudioPlaybackLink != null)
      {
        if (sourceModuleToAudioPlaybackLink.IsConnected)
        {
          // Need to do something only if currently exists a connected link.
          if (sourceModuleToAudioPlaybackLink.Source?.Exists ?? false) // i.e. does really exist
          {
            // Link - source module still exists.. check the audio source.
            if (sourceModuleToAudioPlaybackLink.Source.Handle != audioSourceModule.Handle)
            {
              // We have to change the audio source... first disconnect previous link...
              sourceModuleToAudioPlaybackLink.Disconnect();
              sourceModuleToAudioPlaybackLink = null;
              needsAudioLinkConfiguration = true;
            }
            else
            {
              // Audio source is right... let's check setting of the sync group.
              if ((synchronizeAudioWithVideo && (!sourceModuleToAudioPlaybackLink.Parameters.m_uiActiveParams.HasFlag(NativeMethods.ModLinkAudioActiveParams.m_bSyncGroupId))) ||
                  ((!synchronizeAudioWithVideo) && sourceModuleToAudioPlaybackLink.Parameters.m_uiActiveParams.HasFlag(NativeMethods.ModLinkAudioActiveParams.m_bSyncGroupId)) ||
                  (synchronizeAudioWithVideo && (sourceModuleToAudioPlaybackLink.Parameters.m_uiSyncGroupId != syncGroupId)))
              {
                // We have to change/remove the sync group id... first disconnect the previous link...
                sourceModuleToAudioPlaybackLink.Disconnect();
                sourceModuleToAudioPlaybackLink = null;
                needsAudioLinkConfiguration = true;
              }
            }
          }
          else
          {
            // The source module is gone, so the link cannot be disconnected natively and is only
            // marked disconnected.
            sourceModuleToAudioPlaybackLink.MarkAsDisconnected();
            sourceModuleToAudioPlaybackLink = null;
            needsAudioLinkConfiguration = true;
          }
        }
        else
        {
          // Delete non-connected link to check sync group id...
          sourceModuleToAudioPlaybackLink = null;
          needsAudioLinkConfiguration = true;
        }
      }
      else
      {
        // No link held yet, so one must be built.
        needsAudioLinkConfiguration = true;
      }

      if (needsAudioLinkConfiguration)
      {
        // Setup and connect link...
        sourceModuleToAudioPlaybackLink = new XAudioLink();
        sourceModuleToAudioPlaybackLink.Name = $"Output{portIndex}.audioSourceToAudioPlaybackLink";

        // Low latency and the sync group are written only for AnalogRxFromRxAudioMatrix; other
        // combinations get a link with its default parameters.
        if (outputCombination == Types.AVCombination.AnalogRxFromRxAudioMatrix)
        {
          sourceModuleToAudioPlaybackLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkAudioActiveParams.m_bLowLatencyVout;
          // The low-latency video output is identified by this playback's port index.
          sourceModuleToAudioPlaybackLink.Parameters.m_uiLowLatencyVout = portIndex;

          if (synchronizeAudioWithVideo)
          {
            sourceModuleToAudioPlaybackLink.Parameters.m_uiActiveParams |= NativeMethods.ModLinkAudioActiveParams.m_bSyncGroupId;
            // The sync flag and id are added only on request, which is what the sync check above
            // compares against on the next call.
            sourceModuleToAudioPlaybackLink.Parameters.m_uiSyncGroupId = syncGroupId;
          }
        }

        sourceModuleToAudioPlaybackLink.Source = audioSourceModule;
        sourceModuleToAudioPlaybackLink.Destination = audioPlayback;
        // The link always targets input port 0 of the playback module.
        sourceModuleToAudioPlaybackLink.DestinationPortIndex = 0;
      }

      Types.LowLevelReturnCode ret = Types.LowLevelReturnCode.Xmsl_RcOk;
      // A kept link is already connected, so no native call is made and Xmsl_RcOk is returned.
      if (sourceModuleToAudioPlaybackLink.IsConnected == false)
      {
        ret = sourceModuleToAudioPlaybackLink.Connect();
      }
      // Ensure mute/unmute state.
      audioPlayback.Mute(muteState);
      // The result of reapplying mute is discarded; the caller sees only the link connection code.
      return ret;
    }

    public Types.LowLevelReturnCode Disconnect()
    {
      // With no link held there is nothing to do and Xmsl_RcOk is returned.
      Types.LowLevelReturnCode ret = Types.LowLevelReturnCode.Xmsl_RcOk;
      if (sourceModuleToAudioPlaybackLink != null)
      {
        // Only if exists there is something we have to disconnect from..
        if (sourceModuleToAudioPlaybackLink.IsConnected)
        {
          if (sourceModuleToAudioPlaybackLink.Source?.Exists ?? false) // i.e. does really exist
          {
            // Source exists: try to do disconnection with Xmsl...
            ret = sourceModuleToAudioPlaybackLink.Disconnect();
          }
          else
          {
            // The source module no longer exists, so the link is only marked disconnected locally.
            sourceModuleToAudioPlaybackLink.MarkAsDisconnected();
          }
        }

        // Clear the reference on the link in any case.
        sourceModuleToAudioPlaybackLink = null;
      }
      return ret;
    }

    /// <summary>
    /// Unlike Disconnect, a held link that is not connected is kept and Xmsl_RcOk is returned.
    /// </summary>
    public Types.LowLevelReturnCode DisconnectFrom(ulong sourceModuleHandle)
    {
      Types.LowLevelReturnCode ret = Types.LowLevelReturnCode.Xmsl_RcOk;
      if (sourceModuleToAudioPlaybackLink != null)
      {
        if (sourceModuleToAudioPlaybackLink.IsConnected)
        {
          if (sourceModuleToAudioPlaybackLink.Source.Handle == sourceModuleHandle)
          {
            ret = sourceModuleToAudioPlaybackLink.Disconnect();
            // The reference is cleared whatever the native disconnect returned.
            sourceModuleToAudioPlaybackLink = null;
          }
          else
          {
            // The link belongs to another source; it is left connected.
            ret = Types.LowLevelReturnCode.Xmsl_RcNotFound;
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Volume is not cached, so it is not reapplied by Connect as mute is.
    /// </summary>
    public Types.LowLevelReturnCode SetVolume(int volume)
    {
      return
        audioPlayback?.SetVolume(volume) ??
        Types.LowLevelReturnCode.Xmsl_RcNotAvailable;
    }

    public Types.LowLevelReturnCode Mute(bool muteState)
    {
      Types.LowLevelReturnCode ret = Types.LowLevelReturnCode.Xmsl_RcOk;

      // Only a change reaches the module: with the cache false, Mute(false) returns Xmsl_RcOk
      // without a call. The cache is updated first, so a request made while no module exists still
      // takes effect at the next Connect.
      if (this.muteState != muteState)
      {
        this.muteState = muteState;

        ret =
          audioPlayback?.Mute(muteState) ??
          Types.LowLevelReturnCode.Xmsl_RcNotAvailable;
      }
      return ret;
    }

    public PlaybackStatistics CreateStatistics()
    {
      // Statistics come from the link's source module, not from the playback module.
      if (sourceModuleToAudioPlaybackLink?.IsConnected ?? false)
      {
        if ((sourceModuleToAudioPlaybackLink.Source?.Exists ?? false) &&
            (NativeMethods.Xmsl_GetModuleStatsEx(sourceModuleToAudioPlaybackLink.Source.Handle, out var _, out var audioModStats) == Types.LowLevelReturnCode.Xmsl_RcOk))
        {
          // Video counters are set to 0; the audio duration, sample and byte counts come from the
          // time in microseconds, buffer count and byte count of the native audio statistics.
          return new PlaybackStatistics(0, 0, 0, audioModStats.m_uiTimeUsec, audioModStats.m_uiBufferCount, audioModStats.m_uiByteCount);
        }
      }

      return null;
    }
    #endregion Instance methods (operations)
  }

  /// <summary>
  /// Read-only snapshot of playback counters; the parameterless constructor sets all six to 0.
  /// </summary>
  public class PlaybackStatistics
  {
    public PlaybackStatistics()
    {
      VideoDuration = 0;
      VideoSamplesDecoded = 0;
      VideoBytesDecoded = 0;
      AudioDuration = 0;
      AudioSamplesDecoded = 0;
      AudioBytesDecoded = 0;
    }

    public PlaybackStatistics(ulong videoDuration, ulong videoSamplesDecoded, ulong videoBytesDecoded, ulong audioDuration, ulong audioSamplesDecoded, ulong audioBytesDecoded)
    {
      VideoDuration = videoDuration;
      VideoSamplesDecoded = videoSamplesDecoded;
      VideoBytesDecoded = videoBytesDecoded;
      AudioDuration = audioDuration;
      AudioSamplesDecoded = audioSamplesDecoded;
      AudioBytesDecoded = audioBytesDecoded;
    }

    public ulong VideoDuration { get; }

    public ulong VideoSamplesDecoded { get; }

    public ulong VideoBytesDecoded { get; }

    public ulong AudioDuration { get; }

    public ulong AudioSamplesDecoded { get; }

    public ulong AudioBytesDecoded { get; }

  }

}
