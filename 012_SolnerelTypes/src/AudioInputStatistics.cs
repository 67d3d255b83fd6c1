using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProAV.Fision.FrameworkHelper;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// This class provides statistics from the host's audio encoder.
    /// </summary>
    [DataContract]
    [Api(Description = "Statistics from an audio output.")]
    public class AudioInputStatistics : IEquatable<AudioInputStatistics>, IDeepCloneable
    {
        /// <summary>
        /// An idle audio input.
        /// </summary>
        public static AudioInputStatistics Idle
        {
            get
            {
                // A new instance is built on every read, so callers may change the result without
                // affecting any other idle value. All counters start at zero and AudioGlitches
                // holds its own default instance.
                return new AudioInputStatistics();
            }
        }

        /// <summary>
        /// Total time in micro seconds since the audio encoding was started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Duration", Description = "Total time in microseconds since the audio encoding was started.", IsRequired = true)]
        public ulong Duration { get; set; }

        /// <summary>
        /// Total number of samples encoded since the audio encoding was started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SamplesEncoded", Description = "Total number of samples encoded since the audio encoding was started.", IsRequired = true)]
        public ulong SamplesEncoded { get; set; }

        /// <summary>
        /// Total number of bytes encoded since the audio encoding was started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BytesEncoded", Description = "Total number of bytes encoded since the audio encoding was started.", IsRequired = true)]
        public ulong BytesEncoded { get; set; }

        /// <summary>
        /// Audio glitches statistics.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "AudioGlitches", Description = "Audio glitches statistics.", IsRequired = true)]
        public AudioGlitchesStatistics AudioGlitches { get; set; } = new AudioGlitchesStatistics();

        #region IEquatable<AudioInputStatistics>
        /// <summary>
        /// Equal to operator.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>True if equal</returns>
        public static bool operator ==(AudioInputStatistics left, AudioInputStatistics right)
        {
            // This also covers both operands being null, so two null references compare equal.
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
        public static bool operator !=(AudioInputStatistics left, AudioInputStatistics right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Test for equality with another <see cref="AudioInputStatistics" /> object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public override bool Equals(object obj)
        {
            // An argument of any other type becomes null through "as", so it compares unequal.
            return Equals(obj as AudioInputStatistics);
        }

        /// <summary>
        /// Test for equality with another <see cref="AudioInputStatistics" /> object.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public bool Equals(AudioInputStatistics other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Requiring the exact same runtime type stops a derived instance from equalling a base
            // one, which keeps the comparison symmetric.
            if (this.GetType() != other.GetType())
                return false;

            // AudioGlitches is compared with its == operator, so this result depends on how
            // AudioGlitchesStatistics defines equality.
            return this.Duration == other.Duration &&
                   this.SamplesEncoded == other.SamplesEncoded &&
                   this.BytesEncoded == other.BytesEncoded &&
                   this.AudioGlitches == other.AudioGlitches;
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // Each step shifts the running value left by two bits, ORs in its top two bits and
            // adds the next field hash, so the order of the fields changes the result. Example: a
            // running value of 1 becomes 4 before the next hash is added.
            int hashCode = 0;
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + this.Duration.GetHashCode());
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + this.SamplesEncoded.GetHashCode());
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + this.BytesEncoded.GetHashCode());
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + (this.AudioGlitches?.GetHashCode() ?? 0));
            return hashCode;
        }

        /// <summary>
        /// Overwrites every field of the given target and returns it. This lets a caller fill an
        /// instance it already created, and the target's previous glitch object is replaced, not
        /// merged.
        /// </summary>
        public AudioInputStatistics DeepClone(AudioInputStatistics obj)
        {
            obj.Duration = this.Duration;
            obj.SamplesEncoded = this.SamplesEncoded;
            obj.BytesEncoded = this.BytesEncoded;
            // A null AudioGlitches stays null in the copy; otherwise the copy gets its own
            // separate object.
            obj.AudioGlitches = this.AudioGlitches?.DeepClone() as AudioGlitchesStatistics;
            return obj;
        }

        public virtual object DeepClone()
        {
            // Virtual so that a derived type can return a copy of its own type.
            return DeepClone(new AudioInputStatistics());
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

            sb.AppendLine($"[AudioInputStatistics]");
            sb.AppendLine($"{LINE_PADDING}{nameof(Duration)} = {Duration} us");
            sb.AppendLine($"{LINE_PADDING}{nameof(SamplesEncoded)} = {SamplesEncoded} samples");
            sb.AppendLine($"{LINE_PADDING}{nameof(BytesEncoded)} = {BytesEncoded} bytes");
            if (AudioGlitches != null)
            {
                // The Replace indents every line of the nested text, not only the first, so the
                // whole glitch block sits under this header.
                sb.AppendLine(LINE_PADDING + AudioGlitches.ToString().Replace("\n", "\n" + LINE_PADDING));
            }

            return sb.ToString();
        }

        internal string ToCsvHeaderString()
        {
            // When glitches are null, NoGlitch supplies the glitch columns, so the header keeps
            // the same column count as a record that has glitches.
            return "Audio|Duration (us)|SamplesEncoded|BytesEncoded|" + (AudioGlitches ?? AudioGlitchesStatistics.NoGlitch).ToCsvHeaderString();
        }

        internal string ToCsvString()
        {
            // The leading "|" leaves an empty cell under the "Audio" header column, so each value
            // lines up with its heading.
            return $"|{Duration}|{SamplesEncoded}|{BytesEncoded}|{(AudioGlitches ?? AudioGlitchesStatistics.NoGlitch).ToCsvString()}";
        }

        #endregion
    }
}
