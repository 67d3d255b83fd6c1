using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProAV.Fision.FrameworkHelper;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.Types
{
    /// <summary>
    /// This class provides statistics from the host's audio decoder.
    /// </summary>
    [DataContract]
    [Api(Description = "Statistics from an audio output.")]
    public class AudioOutputStatistics : IEquatable<AudioOutputStatistics>, IDeepCloneable
    {
        /// <summary>
        /// An idle audio output.
        /// </summary>
        public static AudioOutputStatistics Idle
        {
            get
            {
                // A new instance is built on every read, with all counters at zero and a default
                // AudioGlitches, so changing it affects no other caller.
                return new AudioOutputStatistics();
            }
        }

        /// <summary>
        /// Total time in micro seconds since the audio decoding was started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Duration", Description = "Total time in microseconds since the audio decoding was started.", IsRequired = true)]
        public ulong Duration { get; set; }

        /// <summary>
        /// Total number of samples decoded since the audio decoding was started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SamplesDecoded", Description = "Total number of samples decoded since the audio decoding was started.", IsRequired = true)]
        public ulong SamplesDecoded { get; set; }

        /// <summary>
        /// Total number of bytes decoded since the audio decoding was started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BytesDecoded", Description = "Total number of bytes decoded since the audio decoding was started.", IsRequired = true)]
        public ulong BytesDecoded { get; set; }

        /// <summary>
        /// Audio glitches statistics.
        /// </summary>
        [DataMember]
        public AudioGlitchesStatistics AudioGlitches { get; set; } = new AudioGlitchesStatistics();

        #region IEquatable<AudioOutputStatistics>
        /// <summary>
        /// Equal to operator.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>True if equal</returns>
        public static bool operator ==(AudioOutputStatistics left, AudioOutputStatistics right)
        {
            // This also covers both operands being null, which compare equal.
            if (ReferenceEquals(left, right))
                return true;

            // At most one side can be null here, because the case where both are null has already
            // returned.
            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Not equal to operator.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>True if not equal</returns>
        public static bool operator !=(AudioOutputStatistics left, AudioOutputStatistics right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Test for equality with another <see cref="AudioOutputStatistics" /> object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public override bool Equals(object obj)
        {
            // An argument of any other type becomes null through "as" and compares unequal.
            return Equals(obj as AudioOutputStatistics);
        }

        /// <summary>
        /// Test for equality with another <see cref="AudioOutputStatistics" /> object.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public bool Equals(AudioOutputStatistics other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Requiring the exact runtime type keeps a derived instance from equalling a base one,
            // so the comparison stays symmetric.
            if (this.GetType() != other.GetType())
                return false;

            // AudioGlitches goes through its own == operator, so the result depends on how
            // AudioGlitchesStatistics defines equality.
            return this.Duration == other.Duration &&
                   this.SamplesDecoded == other.SamplesDecoded &&
                   this.BytesDecoded == other.BytesDecoded &&
                   this.AudioGlitches == other.AudioGlitches;
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // Shift-and-add mixing makes the field order matter. Example: a running value of 1
            // becomes 4 before the next hash is added.
            int hashCode = 0;
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + this.Duration.GetHashCode());
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + this.SamplesDecoded.GetHashCode());
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + this.BytesDecoded.GetHashCode());
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + (this.AudioGlitches?.GetHashCode() ?? 0));
            return hashCode;
        }

        /// <summary>
        /// Overwrites all fields of the target and returns it, so a caller-supplied instance can be
        /// filled in place.
        /// </summary>
        public AudioOutputStatistics DeepClone(AudioOutputStatistics obj)
        {
            obj.Duration = this.Duration;
            obj.SamplesDecoded = this.SamplesDecoded;
            obj.BytesDecoded = this.BytesDecoded;
            // A null AudioGlitches stays null; otherwise the copy owns a separate glitch object.
            obj.AudioGlitches = this.AudioGlitches?.DeepClone() as AudioGlitchesStatistics;
            return obj;
        }

        public virtual object DeepClone()
        {
            // Virtual so that a derived type can return a copy of its own type.
            return DeepClone(new AudioOutputStatistics());
        }

        #endregion

        #region Framework Methods

        /// <summary>
        /// Convert this object into displayable text.
        /// </summary>
        /// <returns>Displayable text.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            const string LINE_PADDING = "    ";

            sb.AppendLine($"[AudioOutputStatistics]");
            sb.AppendLine($"{LINE_PADDING}{nameof(Duration)} = {Duration} us");
            sb.AppendLine($"{LINE_PADDING}{nameof(SamplesDecoded)} = {SamplesDecoded} samples");
            sb.AppendLine($"{LINE_PADDING}{nameof(BytesDecoded)} = {BytesDecoded} bytes");
            if (AudioGlitches != null)
            {
                // Indents every line of the nested text, not just the first.
                sb.AppendLine(LINE_PADDING + AudioGlitches.ToString().Replace("\n", "\n" + LINE_PADDING));
            }

            return sb.ToString();
        }

        internal string ToCsvHeaderString()
        {
            // NoGlitch keeps the glitch header columns present even when AudioGlitches is null, so
            // header and rows stay aligned.
            return "Audio|Duration (us)|SamplesDecoded|BytesDecoded|" + (AudioGlitches ?? AudioGlitchesStatistics.NoGlitch).ToCsvHeaderString();
        }

        internal string ToCsvString()
        {
            // The leading "|" leaves the "Audio" column empty in data rows.
            return $"|{Duration}|{SamplesDecoded}|{BytesDecoded}|{(AudioGlitches ?? AudioGlitchesStatistics.NoGlitch).ToCsvString()}";
        }

        #endregion
    }
}
