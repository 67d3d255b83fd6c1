/*
 * Wraps one AudioPlayback module for an analog output port and exposes it through
 * IAudioPlaybackOutput, always built with the AnalogTxIndependent combination. Activate creates
 * the playback module and, only when creation returns Xmsl_RcOk, turns on low latency mode through
 * a native parameter call; Deactivate destroys it. The connection, volume, mute and statistics
 * members forward to the wrapped playback and fall back to Xmsl_RcNotAvailable, or null for
 * statistics, if that reference is null.
 */
using Solnerel.Device.XDirect;

namespace Solnerel.Device
{
  internal class AnalogAudioOutputController : IAudioPlaybackOutput
  {
    #region Instance fields

    private readonly AudioPlayback audioPlayback;

    #endregion Instance fields

    #region Constructor/Destructor

    public AnalogAudioOutputController(int portIndex, XSession session)
    {
      PortIndex = portIndex;
      // With AnalogTxIndependent, AudioPlayback.Connect builds its link without the
      // low-latency-vout and sync-group parameters, which it sets only for
      // AnalogRxFromRxAudioMatrix.
      audioPlayback = new AudioPlayback(session, portIndex, Solnerel.Types.AVCombination.AnalogTxIndependent);
    }

    #endregion Constructor/Destructor

    #region IAudioPlaybackOutput

    /// <inheritdoc cref="IAudioPlaybackOutput.PortIndex"/>
    public int PortIndex { get; private set; }

    /// <inheritdoc cref="IAudioPlaybackOutput.AudioPlaybackHandle"/>
    public ulong AudioPlaybackHandle
    {
      get { return audioPlayback.AudioPlaybackHandle; }
    }

    /// <inheritdoc cref="IAudioPlaybackOutput.Activate()"/>
    public Solnerel.Types.LowLevelReturnCode Activate()
    {
      // Create returns Xmsl_RcInvalid for a negative port index and returns Xmsl_RcOk without
      // change if the module already exists, so a repeated Activate sets low latency mode again on
      // the existing module.
      var llr = audioPlayback.Create();
      if (llr == Solnerel.Types.LowLevelReturnCode.Xmsl_RcOk)
      {
        // Also set low latency mode just after successful creation of the audio module.
        NativeMethods.Xmsl_AudioPlaybackParamExTyped audPlaybackExTyped = new NativeMethods.Xmsl_AudioPlaybackParamExTyped
        {
          m_eType = NativeMethods.Xmsl_ModuleType.Dst_AudioPlayback,
          m_oAudioPlaybackParamEx =
          {
            m_uiActiveParams = NativeMethods.AudioPlaybackExActiveParams.m_bLowLatency
          }
        };
        // This result replaces the creation code, so a failure here is what Activate reports; the
        // created module is not destroyed.
        llr = NativeMethods.Xmsl_SetModuleParamEx(audioPlayback.AudioPlaybackHandle, ref audPlaybackExTyped);
      }
      return llr;
    }

    /// <inheritdoc cref="IAudioPlaybackOutput.Deactivate()"/>
    public Solnerel.Types.LowLevelReturnCode Deactivate()
    {
      return audioPlayback.Destroy();
    }

    /// <inheritdoc cref="IAudioPlaybackOutput.Connect(XNetClient)"/>
    public Solnerel.Types.LowLevelReturnCode Connect(XNetClient netClient)
    {
      // Passes false and 0: no audio/video synchronization, and the sync group id is then not
      // written to the link.
      return 
        audioPlayback?.Connect(netClient, false, 0) ??
        Solnerel.Types.LowLevelReturnCode.Xmsl_RcNotAvailable;
    }

    /// <inheritdoc cref="IAudioPlaybackOutput.Disconnect()"/>
    public Solnerel.Types.LowLevelReturnCode Disconnect()
    {
      return
        audioPlayback?.Disconnect() ??
        Solnerel.Types.LowLevelReturnCode.Xmsl_RcNotAvailable;
    }

    /// <inheritdoc cref="IAudioPlaybackOutput.Disconnect(ulong)"/>
    public Solnerel.Types.LowLevelReturnCode Disconnect(ulong moduleHandle)
    {
      // Returns Xmsl_RcNotFound when the connected link's source has a different handle, leaving
      // that link connected.
      return
        audioPlayback?.DisconnectFrom(moduleHandle) ??
        Solnerel.Types.LowLevelReturnCode.Xmsl_RcNotAvailable;
    }

    /// <inheritdoc cref="IAudioPlaybackOutput.SetVolume(int)"/>
    public Solnerel.Types.LowLevelReturnCode SetVolume(int volume)
    {
      return 
        audioPlayback?.SetVolume(volume) ??
        Solnerel.Types.LowLevelReturnCode.Xmsl_RcNotAvailable;
    }

    /// <inheritdoc cref="IAudioPlaybackOutput.Mute(bool)"/>
    public Solnerel.Types.LowLevelReturnCode Mute(bool muteState)
    {
      return 
        audioPlayback?.Mute(muteState) ??
        Solnerel.Types.LowLevelReturnCode.Xmsl_RcNotAvailable;
    }

    /// <inheritdoc cref="IAudioPlaybackOutput.CreateStatistics()"/>
    public PlaybackStatistics CreateStatistics()
    {
      // Null when there is no connected link, its source no longer exists or the native statistics
      // call fails.
      return 
        audioPlayback?.CreateStatistics();
    }

    #endregion IAudioPlaybackOutput
  }
}
