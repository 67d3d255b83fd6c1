namespace Solnerel.Types
{
    /// <summary>
    /// Indicates an audio output source.
    /// </summary>
    public enum AudioOutputSource
    {
        /// <summary>
        /// Indicates audio output is disabled.
        /// </summary>
        Disabled = 0,

        /// <summary>
        /// Indicates the audio output receives the audio/video stream 1 from the transmitters.
        /// </summary>
        AudioVideoStream1 = 1,

        /// <summary>
        /// Indicates the audio output receives the audio/video stream 2 from the transmitters.
        /// </summary>
        AudioVideoStream2 = 2,

        /// <summary>
        /// Indicates the audio output receives the audio/video stream 3 from the transmitters.
        /// </summary>
        AudioVideoStream3 = 3,

        /// <summary>
        /// Indicates the audio output receives the audio/video stream 4 from the transmitters.
        /// </summary>
        AudioVideoStream4 = 4,

        /// <summary>
        /// Indicates the audion output receives the line-in audio from the transmitter.
        /// </summary>
        TxLineIn = 5,

        /// <summary>
        /// Indicates the audio output receives the back channel.
        /// </summary>
        BackChannel = 6,

        /// <summary>
        /// Indicates the audio output receives the line in from monitor at output 1 if available.
        /// </summary>
        LineInFromTxOnMonitor1 = 7,

        /// <summary>
        /// Indicates the audio output receives the line in from monitor at output 2 if available.
        /// </summary>
        LineInFromTxOnMonitor2 = 8,

        /// <summary>
        /// Indicates the audio output receives the line in from monitor at output 3 if available.
        /// </summary>
        LineInFromTxOnMonitor3 = 9,

        /// <summary>
        /// Indicates the audio output receives the line in from monitor at output 4 if available.
        /// </summary>
        LineInFromTxOnMonitor4 = 10,

        /// <summary>
        /// Indicates the audio output receives the region selection digital audio signal.
        /// </summary>
        RegionSelectionDigital = 11,

        /// <summary>
        /// Indicates the audio output receives the region selection analog audio signal.
        /// </summary>
        RegionSelectionAnalog = 12,
    }
}
