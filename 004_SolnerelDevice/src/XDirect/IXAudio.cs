/*
 * Adds gain, mute and parameter queries to a module; each reports its outcome through a
 * LowLevelReturnCode.
 */
using Solnerel.Types;

namespace Solnerel.Device.XDirect
{
    public interface IXAudio : IXModule
    {
        LowLevelReturnCode SetGain(int gain);

        LowLevelReturnCode Mute(bool muteState);

        LowLevelReturnCode GetAudioParameters(out NativeMethods.Xmsl_AudioParameters audioParameters);
    }
}
