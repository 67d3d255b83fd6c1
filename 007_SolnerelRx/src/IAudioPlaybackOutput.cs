/*
 * Exposes the ulong handle of an audio playback output.
 */
namespace Solnerel.Rx
{
    internal interface IAudioPlaybackOutput
    {
        ulong AudioPlaybackHandle { get; }
    }
}
