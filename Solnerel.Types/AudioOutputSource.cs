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
        AnalogPrimaryAudioStream = 13,
        AuxInStereo = 14,
        Headphones = 15,
        Lineout = 16,
        Network = 17,
        Enabled = 18,
        RxAnalog = 19,
        TxInSoundInAEC = 20,
        TxInSPDIFIn = 21,
        TxInSPDIFAEC = 22,
        TxInSPDIFSynchronisedIn = 23,
        TxInSPDIFSynchronisedInAEC = 24,
        None = Disabled,
        Backchannel = BackChannel,
        AnalogIn = TxLineIn,
        Linein = TxLineIn,
        TxInAnalog = TxLineIn,
        TxInSoundIn = TxLineIn,
        RegionForeground = RegionSelectionDigital,
        RegionBackground = RegionSelectionAnalog,
        TxInVideoInput1 = AudioVideoStream1, VoutA = AudioVideoStream1, Display1Foreground = AudioVideoStream1, DisplayIn1 = AudioVideoStream1, Display_Output_1 = AudioVideoStream1,
        Display1Background = LineInFromTxOnMonitor1,
        TxInVideoInput2 = AudioVideoStream2, VoutB = AudioVideoStream2, Display2Foreground = AudioVideoStream2, DisplayIn2 = AudioVideoStream2, Display_Output_2 = AudioVideoStream2,
        Display2Background = LineInFromTxOnMonitor2,
        TxInVideoInput3 = AudioVideoStream3, VoutC = AudioVideoStream3, Display3Foreground = AudioVideoStream3,
        Display3Background = LineInFromTxOnMonitor3,
        TxInVideoInput4 = AudioVideoStream4, VoutD = AudioVideoStream4, Display4Foreground = AudioVideoStream4,
        Display4Background = LineInFromTxOnMonitor4,
        TxAudio = AudioVideoStream1, Rx2Audio = AudioVideoStream2, Rx3Audio = AudioVideoStream3, Rx4Audio = AudioVideoStream4,
    }
}
