namespace Solnerel.Types
{
    /// <summary>
    /// Indicates the signal type of an audio stream.
    /// </summary>
    public enum AudioSignalType
    {
        /// <summary>
        /// Indicates the audio stream is analog.
        /// </summary>
        Analog = 0x01,

        /// <summary>
        /// Indicates the audio stream is digital.
        /// </summary>
        Digital = 0x02,
        HeadPhone = Analog,
        Analogue = Analog,
        Embedded = Digital,
    }
}
