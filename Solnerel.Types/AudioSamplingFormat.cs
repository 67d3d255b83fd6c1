namespace Solnerel.Types
{
    /// <summary>
    /// Indicates an audio sampling format.
    /// </summary>
    public enum AudioSamplingFormat
    {
        /// <summary>
        /// Unknow format.
        /// </summary>
        Unknown = 0x00,

        /// <summary>
        /// 16 bits per sample, stereo, 22050Hz sampling rate.
        /// </summary>
        SampleAt16BitStereo22050Hz = 0x01,

        /// <summary>
        /// 16 bits per sample, stereo, 24000Hz sampling rate.
        /// </summary>
        SampleAt16BitStereo24000Hz = 0x02,

        /// <summary>
        /// 16 bits per sample, stereo, 32000Hz sampling rate.
        /// </summary>
        SampleAt16BitStereo32000Hz = 0x04,

        /// <summary>
        /// 16 bits per sample, stereo, 44100Hz sampling rate.
        /// </summary>
        SampleAt16BitStereo44100Hz = 0x08,

        /// <summary>
        /// 16 bits per sample, stereo, 48000Hz sampling rate.
        /// </summary>
        SampleAt16BitStereo48000Hz = 0x10,

        /// <summary>
        /// 16 bits per sample, stereo, 88200Hz sampling rate.
        /// </summary>
        SampleAt16BitStereo88200Hz = 0x20,

        /// <summary>
        /// 16 bits per sample, stereo, 96000Hz sampling rate.
        /// </summary>
        SampleAt16BitStereo96000Hz = 0x40,

        /// <summary>
        /// 16 bits per sample, stereo, 176400Hz sampling rate.
        /// </summary>
        SampleAt16BitStereo176400Hz = 0x80,

        /// <summary>
        /// 16 bits per sample, stereo, 192000Hz sampling rate.
        /// </summary>
        SampleAt16BitStereo192000Hz = 0x100,
    }
}
