/*
 * Extends RxRegionSelection with the audio type to play back for the selected region. Equality,
 * hashing, text and deep copying first handle the inherited part through the base class and then
 * add AudioPlayback on top.
 */
using System;
using System.Runtime.Serialization;

using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Selection of a quadrant on a RxDisplayOutput for audio playback.
    /// </summary>
    [DataContract]
    [Api(Description = "Selection of a quadrant on a RxDisplayOutput for audio playback.")]
    public class RxRegionAudioPlaybackSelection : RxRegionSelection
    {
        public RxRegionAudioPlaybackSelection() : base()
        {
        }

        /// <summary>
        /// The audio type to playback.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "AudioPlayback", Description = "The audio type to playback.", IsRequired = true)]
        public RxRegionAudioPlayback AudioPlayback { get; set; }

        public static bool operator ==(RxRegionAudioPlaybackSelection left, RxRegionAudioPlaybackSelection right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(RxRegionAudioPlaybackSelection left, RxRegionAudioPlaybackSelection right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RxRegionAudioPlaybackSelection);
        }

        public bool Equals(RxRegionAudioPlaybackSelection other)
        {
            // This == binds to this class's operator, whose reference checks settle null without
            // calling back into Equals.
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }
            // The inherited selection is compared by base.Equals before AudioPlayback. Together
            // with the exact-type check above, this means a plain RxRegionSelection never equals
            // this subclass.
            return base.Equals(other) &&
                AudioPlayback == other.AudioPlayback;
        }

        public override int GetHashCode()
        {
            // Starts from the base hash, so the inherited state and AudioPlayback both feed the
            // result, matching what Equals compares.
            var hash = base.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + AudioPlayback.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            // Appends the audio type to the base text, giving the base description followed by
            // audio and the AudioPlayback value.
            return string.Format("{0} audio {1}", base.ToString(), AudioPlayback);
        }

        public override object DeepClone()
        {
            // The clone is created as this derived type and passed to the base DeepClone overload
            // for the inherited members; AudioPlayback is set after that call.
            var clone = new RxRegionAudioPlaybackSelection();
            DeepClone(clone);
            clone.AudioPlayback = AudioPlayback;

            return clone;
        }
    }
}
