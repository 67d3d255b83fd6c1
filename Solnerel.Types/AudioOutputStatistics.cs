/*
 * Holds cumulative counters for an audio decoding run (elapsed microseconds, samples, bytes) plus
 * a nested glitch record, serialized as a data contract. Its equality, hashing, cloning, text
 * report and CSV output follow the same rules as AudioInputStatistics, with the decoded counters
 * in place of the encoded ones.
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
    public class AudioOutputStatistics : IEquatable<AudioOutputStatistics>, IDeepCloneable
    {
        /// <summary>
        /// Gets a new <see cref="AudioOutputStatistics"/> corresponding to an idle audio output.
        /// </summary>
        public static AudioOutputStatistics Idle
        {
            // Builds a new zeroed instance on every read, so changes made to one result never show
            // up in another.
            get { return new AudioOutputStatistics(); }
        }

        /// <summary>
        /// Gets or sets the total time in microseconds since the audio decoding was started.
        /// </summary>
        [DataMember, ApiMember(Name = "Duration", Description = "Total time in microseconds since the audio decoding was started.", IsRequired = true)]
        public ulong Duration { get; set; }

        /// <summary>
        /// Gets or sets the total number of samples decoded since the audio decoding was started.
        /// </summary>
        [DataMember, ApiMember(Name = "SamplesDecoded", Description = "Total number of samples decoded since the audio decoding was started.", IsRequired = true)]
        public ulong SamplesDecoded { get; set; }

        /// <summary>
        /// Gets or sets the total number of bytes decoded since the audio decoding was started.
        /// </summary>
        [DataMember, ApiMember(Name = "BytesDecoded", Description = "Total number of bytes decoded since the audio decoding was started.", IsRequired = true)]
        public ulong BytesDecoded { get; set; }

        /// <summary>
        /// Only DataMember is applied here, so the glitch record is serialized but, unlike the
        /// counters, gets no ApiMember description.
        /// </summary>
        [DataMember]
        public AudioGlitchesStatistics AudioGlitches { get; set; } = new AudioGlitchesStatistics();

        public static bool operator ==(AudioOutputStatistics left, AudioOutputStatistics right)
        {
            // Handles the same instance and both-null together; after this check, a null on either
            // side means unequal.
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

        public static bool operator !=(AudioOutputStatistics left, AudioOutputStatistics right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public override bool Equals([AllowNull] object obj)
        {
            return Equals(obj as AudioOutputStatistics);
        }

        /// <inheritdoc/>
        public bool Equals([AllowNull] AudioOutputStatistics other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Requires the exact same runtime type, so a derived instance never equals a base one.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return
                Duration == other.Duration &&
                SamplesDecoded == other.SamplesDecoded &&
                BytesDecoded == other.BytesDecoded &&
                AudioGlitches == other.AudioGlitches;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hashCode = 0;

            // Worked through with Duration = 2, SamplesDecoded = 1 and BytesDecoded = 0: 0 + 2 =
            // 2, then (2 << 2) + 1 = 9, then 9 << 2 = 36, and the glitch step adds its hash to 36
            // << 2 = 144.
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + Duration.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + SamplesDecoded.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + BytesDecoded.GetHashCode();
            // If AudioGlitches is null, the lifted int? addition yields null and the result is 0,
            // whatever the counters are.
            hashCode = ((hashCode << 2 | hashCode >> (32 - 2)) + AudioGlitches?.GetHashCode()) ?? 0;

            return hashCode;
        }

        /// <summary>
        /// Deep copies a <see cref="AudioOutputStatistics"/>.
        /// </summary>
        /// <param name="obj">The object to be copied to.</param>
        /// <returns>A deep copy of the <see cref="AudioOutputStatistics"/>.</returns>
        public AudioOutputStatistics DeepClone(AudioOutputStatistics obj)
        {
            // Writes into obj, dereferencing it immediately, and returns that same instance; all
            // of the target's previous values are overwritten.
            obj.Duration = Duration;
            obj.SamplesDecoded = SamplesDecoded;
            obj.BytesDecoded = BytesDecoded;
            // The glitch record is cloned through its own DeepClone instead of being shared; null
            // stays null.
            obj.AudioGlitches = AudioGlitches?.DeepClone() as AudioGlitchesStatistics;
            return obj;
        }

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            return DeepClone(new AudioOutputStatistics());
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("[AudioOutputStatistics]");
            builder.AppendLine($"    {nameof(Duration)} = {Duration} us");
            builder.AppendLine($"    {nameof(SamplesDecoded)} = {SamplesDecoded} samples");
            builder.AppendLine($"    {nameof(BytesDecoded)} = {BytesDecoded} bytes");
            if (AudioGlitches != null)
            {
                // Each newline in the nested report gains four spaces, indenting it under this
                // header.
                builder.AppendLine("    " + AudioGlitches.ToString().Replace("\n", "\n    "));
            }

            return builder.ToString();
        }

        internal string ToCsvHeaderString()
        {
            // A null glitch record falls back to NoGlitch so its header columns are still written;
            // the Audio label sits over the empty first cell of the row.
            return $"Audio" +
                $"|{nameof(Duration)} (us)" +
                $"|{nameof(SamplesDecoded)}" +
                $"|{nameof(BytesDecoded)}" +
                $"|{(AudioGlitches ?? AudioGlitchesStatistics.NoGlitch).ToCsvHeaderString()}";
        }

        internal string ToCsvString()
        {
            // Every value carries a leading pipe, so a row begins with an empty cell; the same
            // NoGlitch fallback keeps the row's glitch columns in step with the header.
            var glitches = AudioGlitches ?? AudioGlitchesStatistics.NoGlitch;
            return $"|{Duration}" +
                $"|{SamplesDecoded}" +
                $"|{BytesDecoded}" +
                $"|{glitches.ToCsvString()}";
        }
    }
}
