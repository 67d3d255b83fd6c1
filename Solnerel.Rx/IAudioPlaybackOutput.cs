namespace Solnerel.Rx {
    /// <summary>
    /// Defines an interface to audio playback output.
    /// </summary>
    internal interface IAudioPlaybackOutput {
        /// <summary>
        /// Gets the audio playback handle.
        /// </summary>
        /// <value>
        /// The audio playback handle.
        /// </value>
        ulong AudioPlaybackHandle { get; }
    }
}
