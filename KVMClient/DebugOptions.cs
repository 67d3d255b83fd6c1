using System;

namespace KVMClient
{
    /// <summary>
    /// Options relating to debugging and loggins
    /// </summary>
    public class DebugOptions
    {
        /// <summary>
        /// Whether or not recording is active
        /// </summary>
        public bool IsRecordingActive { get; set; }

        /// <summary>
        /// Whether or not to append to the recorded output file
        /// </summary>
        public bool IsRecordingAppended { get; set; }

        /// <summary>
        /// Whether or not playback is active
        /// </summary>
        public bool IsPlaybackActive { get; set; }

        /// <summary>
        /// Whether or not playback is fast forwarded
        /// </summary>
        public bool IsPlaybackFastForwarded { get; set; }

        /// <summary>
        /// Whether or not to ignore the incoming webproxy reference
        /// </summary>
        public bool IgnoreProxy { get; set; } = false;

        /// <summary>
        /// This performs all the necessary validation checks for you
        /// </summary>
        /// <exception cref="ArgumentException">Thrown when the options are not valid</exception>
        public void IsValid()
        {
            // Despite the name, this returns nothing and signals invalid options only by throwing
            // ArgumentException.
            SetReplayOptions();
        }

        /// <summary>
        /// Clone the object 
        /// </summary>
        /// <returns>The clone</returns>
        public DebugOptions Clone()
        {
            // Every property must be listed here, or a new option would silently keep its default
            // in clones.
            return new DebugOptions
            {
                IsRecordingActive = this.IsRecordingActive,
                IsPlaybackActive = this.IsPlaybackActive,
                IsRecordingAppended = this.IsRecordingAppended,
                IsPlaybackFastForwarded = this.IsPlaybackFastForwarded,
                RecordingLocation = this.RecordingLocation,
                IgnoreProxy = this.IgnoreProxy
            };
        }

        /// <summary>
        /// This function forces recording and playback to be mutually exclusive and
        /// requires a recording location when either of them is active
        /// </summary>
        private void SetReplayOptions()
        {
            // Recording and playback share RecordingLocation, so both cannot be active at once.
            if (this.IsRecordingActive && this.IsPlaybackActive)
            {
                throw new ArgumentException("Cannot have both recording and playback active.");
            }

            if (this.IsRecordingActive || this.IsPlaybackActive)
            {
                // Empty is the default, so turning recording or playback on without setting a
                // location fails here.
                if (String.IsNullOrEmpty(this.RecordingLocation))
                {
                    throw new ArgumentException("Recording location must be specified when recording or playback is active.", nameof(RecordingLocation));
                }
            }
        }

        /// <summary>
        /// Path to the location of the recording playback if active
        /// </summary>
        public string RecordingLocation { get; set; } = String.Empty;
    }
}
