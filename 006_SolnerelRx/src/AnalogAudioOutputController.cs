/*
 * Wraps one AudioPlayback tied to a session and port and exposes it as an IAudioPlaybackOutput
 * whose calls return a LowLevelReturnCode. Activate creates the underlying playback and Deactivate
 * destroys it. Connect, disconnect, volume, mute and statistics calls all forward to that same
 * instance.
 */
using Solnerel.Device.XDirect;
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal class AnalogAudioOutputController : IAudioPlaybackOutput
    {
        private readonly AudioPlayback audioPlayback;

        public AnalogAudioOutputController(int portIndex, RxAnalogAudioOutputId outputId, XSession session)
        {
            PortIndex   = portIndex;
            OutputId    = outputId;

            // Only the port differs between outputs; the output combination given to the playback
            // is fixed to AVCombination2 for every instance.
            audioPlayback =
                new AudioPlayback(
                        session,
                        portIndex,
                        outputCombination: AVCombination.AVCombination2
                    );
        }

        public int PortIndex { get; private set; }

        public RxAnalogAudioOutputId OutputId { get; private set; }

        /// <summary>
        /// Read from the playback on each access rather than cached here.
        /// </summary>
        public ulong AudioPlaybackHandle => audioPlayback.AudioPlaybackHandle;

        public LowLevelReturnCode Activate()
        {
            return audioPlayback.Create();
        }

        public LowLevelReturnCode Deactivate()
        {
            return audioPlayback.Destroy();
        }

        public LowLevelReturnCode Connect(XNetClient netClient)
        {
            return audioPlayback?.Connect(netClient) ?? LowLevelReturnCode.UNINITIALIZED;
        }

        public LowLevelReturnCode Disconnect()
        {
            return audioPlayback?.Disconnect() ?? LowLevelReturnCode.UNINITIALIZED;
        }

        /// <summary>
        /// Unlike the parameterless Disconnect, this overload passes the module handle through to
        /// the playback.
        /// </summary>
        public LowLevelReturnCode Disconnect(ulong moduleHandle)
        {
            return audioPlayback?.Disconnect(moduleHandle) ?? LowLevelReturnCode.UNINITIALIZED;
        }

        public LowLevelReturnCode SetVolume(int volume)
        {
            return audioPlayback?.SetVolume(volume) ?? LowLevelReturnCode.UNINITIALIZED;
        }

        public LowLevelReturnCode Mute(bool muteState)
        {
            return audioPlayback?.Mute(muteState) ?? LowLevelReturnCode.UNINITIALIZED;
        }

        public OutputStatistics CreateStatistics()
        {
            // Returns the playback's statistics object directly instead of a status code.
            return audioPlayback?.CreateStatistics();
        }
    }
}
