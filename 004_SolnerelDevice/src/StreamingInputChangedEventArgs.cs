/*
 * Carries an immutable snapshot of a streaming input to event handlers: connection, detected
 * signals with their parameters, audio compatibility and whether it is streaming.
 */
using Solnerel.Types;
using System;

namespace Solnerel.Device
{
    public class StreamingInputChangedEventArgs : EventArgs
    {
        public StreamingInputChangedEventArgs(bool isConnected, AVCombination detectedSignals, bool isAudioSignalCompatible,
            AudioParameters audioParameters, VideoParameters videoParameters, bool isStreaming)
        {
            IsConnected = isConnected;
            DetectedSignals = detectedSignals;
            // The two presence flags are derived from detectedSignals, not passed in. For example,
            // Audio | Video sets both flags, and Video alone sets only IsVideoSignalPresent.
            IsAudioSignalPresent = detectedSignals.HasFlag(AVCombination.Audio);
            IsAudioSignalCompatible = isAudioSignalCompatible;
            AudioParameters = audioParameters;
            IsVideoSignalPresent = detectedSignals.HasFlag(AVCombination.Video);
            VideoParameters = videoParameters;
            IsStreaming = isStreaming;
        }

        public bool IsConnected { get; }
        public AVCombination DetectedSignals { get; }
        public bool IsVideoSignalPresent { get; }
        public VideoParameters VideoParameters { get; }
        public bool IsAudioSignalPresent { get; }
        public bool IsAudioSignalCompatible { get; }
        public AudioParameters AudioParameters { get; }
        public bool IsStreaming { get; }
    }
}
