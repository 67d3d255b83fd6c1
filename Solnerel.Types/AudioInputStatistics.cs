/*
 * Holds cumulative counters for an audio encoding run (elapsed microseconds, samples, bytes) plus
 * a nested glitch record, serialized as a data contract and described through ServiceStack API
 * attributes. Equality and hashing go by value over all four members, and the == operator reaches
 * Equals only after its reference and null checks. DeepClone copies into a target instance and
 * clones the glitch record instead of sharing it. ToString gives an indented multi-line report,
 * and the internal CSV pair emits a pipe-separated header and a row whose cells line up with it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using FrameworkHelper;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Statistics from an audio output.
    /// </summary>
    [Serializable, DataContract, Api(Description = "Statistics from an audio output.")]
    public class AudioInputStatistics : IEquatable<AudioInputStatistics>, IDeepCloneable
    {
        /// <summary>
        /// Gets a new <see cref="AudioInputStatistics"/> corresponding to an idle audio output.
        /// </summary>
        public static AudioInputStatistics Idle
        {
            // Returns a fresh instance on every read, so a caller that mutates the result cannot
            // change what the next caller gets; all counters are zero and AudioGlitches is a new
            // default record.
            get { return new AudioInputStatistics(); }
        }

        /// <summary>
        /// Gets or sets the total time in microseconds since the audio encoding was started.
        /// </summary>
        [DataMember, ApiMember(Name = "Duration", Description = "Total time in microseconds since the audio encoding was started.", IsRequired = true)]
        public ulong Duration { get; set; }

        /// <summary>
        /// Gets or sets the total number of samples encoded since the audio encoding was started.
        /// </summary>
        [DataMember, ApiMember(Name = "SamplesEncoded", Description = "Total number of samples encoded since the audio encoding was started.", IsRequired = true)]
        public ulong SamplesEncoded { get; set; }

        /// <summary>
        /// Gets or sets the total number of bytes encoded since the audio encoding was started.
        /// </summary>
        [DataMember, ApiMember(Name = "BytesEncoded", Description = "Total number of bytes encoded since the audio encoding was started.", IsRequired = true)]
        public ulong BytesEncoded { get; set; }

        /// <summary>
        /// Gets or sets audio glitches statistics.
        /// </summary>
        [DataMember, ApiMember(Name = "AudioGlitches", Description = "Audio glitches statistics.", IsRequired = true)]
        public AudioGlitchesStatistics AudioGlitches { get; set; } = new AudioGlitchesStatistics();

        public static bool operator ==(AudioInputStatistics left, AudioInputStatistics right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(AudioInputStatistics left, AudioInputStatistics right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public override bool Equals([AllowNull] object obj)
        {
            return Equals(obj as AudioInputStatistics);
        }

        /// <inheritdoc/>
        public bool Equals([AllowNull] AudioInputStatistics other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact runtime type must match, so an instance of a derived type never equals a
            // base instance even with identical counters, which keeps Equals symmetric.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // AudioGlitches is compared with its == operator, so two null glitch records count as
            // equal.
            return
                Duration == other.Duration &&
                SamplesEncoded == other.SamplesEncoded &&
                BytesEncoded == other.BytesEncoded &&
                AudioGlitches == other.AudioGlitches;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hashCode = 0;

            // Each step shifts the running value left by two bits, ORs in its top two bits moved
            // down by 30, then adds the next member's hash. With Duration = 5 and both other
            // counters 0 this gives 5, then 20, then 80 before the glitch record is mixed in.
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + Duration.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + SamplesEncoded.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + BytesEncoded.GetHashCode();
            // The null-conditional call makes the sum an int?, so a null AudioGlitches turns the
            // whole expression null and ?? 0 returns 0, discarding the counters mixed in above.
            hashCode = ((hashCode << 2 | hashCode >> (32 - 2)) + AudioGlitches?.GetHashCode()) ?? 0;

            return hashCode;
        }

        /// <summary>
        /// Deep copies a <see cref="AudioInputStatistics"/>.
        /// </summary>
        /// <param name="obj">The object to be copied to.</param>
        /// <returns>A deep copy of the <see cref="AudioInputStatistics"/>.</returns>
        public AudioInputStatistics DeepClone(AudioInputStatistics obj)
        {
            // obj is dereferenced at once, so a null target throws NullReferenceException; every
            // member is overwritten and the same instance is returned.
            obj.Duration = Duration;
            obj.SamplesEncoded = SamplesEncoded;
            obj.BytesEncoded = BytesEncoded;
            // The glitch record is cloned through its own DeepClone rather than shared by
            // reference; a null record stays null.
            obj.AudioGlitches = AudioGlitches?.DeepClone() as AudioGlitchesStatistics;
            return obj;
        }

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            return DeepClone(new AudioInputStatistics());
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("[AudioInputStatistics]");
            builder.AppendLine($"    {nameof(Duration)} = {Duration} us");
            builder.AppendLine($"    {nameof(SamplesEncoded)} = {SamplesEncoded} samples");
            builder.AppendLine($"    {nameof(BytesEncoded)} = {BytesEncoded} bytes");
            if (AudioGlitches != null)
            {
                // Inserts four spaces after each newline of the nested report so its lines sit one
                // level under this header.
                builder.AppendLine("    " + AudioGlitches.ToString().Replace("\n", "\n    "));
            }

            return builder.ToString();
        }

        internal string ToCsvHeaderString()
        {
            // The leading Audio label has no value of its own; it sits over the empty first cell
            // that ToCsvString's leading pipe produces. A null glitch record falls back to
            // NoGlitch so its header columns are still written.
            return $"Audio" +
                $"|{nameof(Duration)} (us)" +
                $"|{nameof(SamplesEncoded)}" +
                $"|{nameof(BytesEncoded)}" +
                $"|{(AudioGlitches ?? AudioGlitchesStatistics.NoGlitch).ToCsvHeaderString()}";
        }

        internal string ToCsvString()
        {
            // Every value is prefixed with a pipe, so a row such as |120000|5760|23040|... starts
            // with an empty cell under the Audio label and keeps the glitch columns aligned with
            // the header.
            var glitches = AudioGlitches ?? AudioGlitchesStatistics.NoGlitch;
            return $"|{Duration}" +
                $"|{SamplesEncoded}" +
                $"|{BytesEncoded}" +
                $"|{glitches.ToCsvString()}";
        }
    }
}
