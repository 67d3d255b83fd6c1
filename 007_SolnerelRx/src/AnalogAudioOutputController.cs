/*
 * Wraps one audio playback module for an analog audio output port, keeping the port index and
 * output id it was built with. Activate creates the native playback and then sets one extended
 * parameter on it, and Deactivate destroys it. The handle that the parameter call targets comes
 * from that creation step. The other members forward to the playback, and return BadParameter or
 * null when the playback reference is null.
 */
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Solnerel.Device;

namespace Solnerel.Rx
{
    class AnalogAudioOutputController : IAudioPlaybackOutput
    {
        private readonly AudioPlayback audioPlayback;

        public AnalogAudioOutputController(int portIndex, RxAnalogAudioOutputId outputId, XSession session)
        {
            PortIndex = portIndex;
            OutputId = outputId;
            // The playback is only constructed here, as audio-only; the native module is not
            // created until Activate calls Create.
            audioPlayback = new AudioPlayback(session, portIndex, AVCombination.Audio);
        }

        public int PortIndex { get; private set; }

        public RxAnalogAudioOutputId OutputId { get; private set; }

        public ulong AudioPlaybackHandle => audioPlayback.AudioPlaybackHandle;

        public LowLevelReturnCode Activate()
        {

            var resultCode = audioPlayback.Create();
            // The parameter step runs only after Create succeeds; otherwise Create's failure code
            // is returned unchanged.
            if (resultCode == LowLevelReturnCode.Success)
            {
                // Only the ActiveParamAudioDuoCount flag is assigned in this struct; no other
                // field is set here.
                NativeMethods.Xmsl_AudioPlaybackParamEx oAudioPlaybackParamEx = new NativeMethods.Xmsl_AudioPlaybackParamEx()
                {
                    m_uiActiveParams = NativeMethods.AudioPlaybackExActiveParams.ActiveParamAudioDuoCount,
                };

                NativeMethods.Xmsl_AudioPlaybackParamExTyped oSettings = new NativeMethods.Xmsl_AudioPlaybackParamExTyped()
                {
                    m_eType = NativeMethods.Xmsl_ModuleType.XMSL_AUDIO_PLAYBACK,
                    m_oAudioPlaybackParamEx = oAudioPlaybackParamEx,
                };

                // The result of the parameter call replaces Create's success code, so Activate
                // reports a failure from either step.
                resultCode = NativeMethods.Xmsl_SetModuleParamEx(audioPlayback.AudioPlaybackHandle, ref oSettings);
            }
            
            return resultCode;
        }

        public LowLevelReturnCode Deactivate()
        {
            return audioPlayback.Destroy();
        }

        public LowLevelReturnCode Connect(XNetClient netClient)
        {
            // audioPlayback is readonly and set in the constructor, so BadParameter comes back
            // only if that reference is null.
            return audioPlayback?.Connect(netClient) ?? LowLevelReturnCode.BadParameter;
        }

        public LowLevelReturnCode Disconnect()
        {
            return audioPlayback?.Disconnect() ?? LowLevelReturnCode.BadParameter;
        }

        public LowLevelReturnCode Disconnect(ulong moduleHandle)
        {
            return audioPlayback?.Disconnect(moduleHandle) ?? LowLevelReturnCode.BadParameter;
        }

        public LowLevelReturnCode SetVolume(int volume)
        {
            return audioPlayback?.SetVolume(volume) ?? LowLevelReturnCode.BadParameter;
        }

        public LowLevelReturnCode Mute(bool muteState)
        {
            return audioPlayback?.Mute(muteState) ?? LowLevelReturnCode.BadParameter;
        }

        public OutputStatistics CreateStatistics()
        {
            return audioPlayback?.CreateStatistics();
        }
    }
}
