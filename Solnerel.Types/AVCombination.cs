namespace Solnerel.Types
{
    using System;

    /// <summary>
    /// Indicates the audio-video combination for an external USB stream.
    /// </summary>
    [Flags]
    public enum AVCombination
    {
        /// <summary>
        /// No stream
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicates only audio is used.
        /// </summary>
        Audio = 1 << 0,

        /// <summary>
        /// Indicates only video is used.
        /// </summary>
        Video = 1 << 1,

        /// <summary>
        /// Indicates both audio and video are used.
        /// </summary>
        AudioAndVideo = Audio | Video,
        NonInteractiveAV = Video,
        NetClientAudioOutputVideoOutputAnalog = 1 << 3,
        AUDIO = Audio,
        AudioOnly = Audio,
        AVCombination2 = Audio,
        VIDEO = Video,
        BaseT = Video,
        AUDIOVISUAL = AudioAndVideo,
        AudioVideo = AudioAndVideo,
        Av = AudioAndVideo,
        AVSync = AudioAndVideo,
        AVOutput = AudioAndVideo,
        IO = AudioAndVideo,
        VideoAndCompositeAudio = AudioAndVideo,
    }
}
