/*
 * Holds four audio glitch counters as a serializable data contract and gives them value semantics.
 * Equality, hashing and cloning each cover the same four fields, so any new counter has to be
 * added to all of them, and to the text and CSV output, to keep them consistent. The CSV header
 * and row methods are meant to be used as a pair: the row begins with an empty cell so its values
 * line up under the header's columns.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Statistics about audio glitches.
    /// </summary>
    [DataContract]
    [Api(Description = "Statistics about audio glitches.")]
    public class AudioGlitchesStatistics : IEquatable<AudioGlitchesStatistics>, IDeepCloneable
    {
        /// <summary>
        /// Builds a new all-zero instance on every access rather than handing out a shared object,
        /// so a caller that changes the returned counters never affects another caller's "no
        /// glitch" value.
        /// </summary>
        public static AudioGlitchesStatistics NoGlitch { get { return new AudioGlitchesStatistics(); } }

        /// <summary>
        /// Measured in microseconds, unlike the three counters below, which are plain event or
        /// sample counts.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TimeRunningAudio", Description = "Time, in microseconds, audio processing has been running.", IsRequired = true)]
        public ulong TimeRunningAudio { get; set; }
        /// <summary>
        /// Total number of times an underrun (for playback) or overrun (for capture) audio glitch event has occurred since the corresponding audio subsystem was created and started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "XrunGlitchCount", Description = "Total number of times an underrun (for playback) or overrun (for capture) audio glitch event has occurred since the corresponding audio subsystem was created and started.", IsRequired = true)]
        public ulong XrunGlitchCount { get; set; }

        /// <summary>
        /// Total number of times a dropped samples audio glitch event occurred since the corresponding audio subsystem was created and started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SamplesDroppedGlitchCount", Description = "Total number of times a 'dropped samples' audio glitch event occurred since the corresponding audio subsystem was created and started.", IsRequired = true)]
        public ulong SamplesDroppedGlitchCount { get; set; }

        /// <summary>
        /// Total number of dropped samples due to audio glitch events since the corresponding audio subsystem was created and started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TotalSamplesDroppedCount", Description = "Total number of dropped samples due to glitch events.", IsRequired = true)]
        public ulong TotalSamplesDroppedCount { get; set; }

        /// <summary>
        /// Both operands are cast to object before the null test so that the check does not call
        /// this operator again; two nulls are caught by the reference check and count as equal.
        /// </summary>
        public static bool operator ==(AudioGlitchesStatistics left, AudioGlitchesStatistics right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(AudioGlitchesStatistics left, AudioGlitchesStatistics right)
        {
            return !(left == right);
        }

        /// <summary>
        /// A non-matching type becomes null through the cast, which the typed overload then reports
        /// as unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as AudioGlitchesStatistics);
        }

        public bool Equals(AudioGlitchesStatistics other)
        {
            if ((object)other == null)
            {
                return false;
            }
            if (object.ReferenceEquals(this, other))
            {
                return true;
            }
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a base instance even when all four counters match.
            if (this.GetType() != other.GetType())
            {
                return false;
            }
            return TimeRunningAudio == other.TimeRunningAudio && XrunGlitchCount == other.XrunGlitchCount && SamplesDroppedGlitchCount == other.SamplesDroppedGlitchCount && TotalSamplesDroppedCount == other.TotalSamplesDroppedCount;
        }

        /// <summary>
        /// Starts from the first counter's hash, then for each later counter shifts the running
        /// value left by two, ORs in its top two bits moved down, and adds the next hash. With
        /// every counter at 1 the steps give 1, 5, 21, 85, and because field order matters,
        /// swapping two counters' values usually changes the result.
        /// </summary>
        public override int GetHashCode()
        {
            int hc = TimeRunningAudio.GetHashCode();
            hc = (hc << 2 | hc >> (32 - 2)) + XrunGlitchCount.GetHashCode();
            hc = (hc << 2 | hc >> (32 - 2)) + SamplesDroppedGlitchCount.GetHashCode();
            hc = (hc << 2 | hc >> (32 - 2)) + TotalSamplesDroppedCount.GetHashCode();
            return hc;
        }

        /// <summary>
        /// Copies the counters into an instance the caller supplies and returns that same instance,
        /// so obj must not be null; this lets a caller reuse an existing object or pass in a
        /// derived one.
        /// </summary>
        public AudioGlitchesStatistics DeepClone(AudioGlitchesStatistics obj)
        {
            obj.TimeRunningAudio = TimeRunningAudio;
            obj.XrunGlitchCount = XrunGlitchCount;
            obj.SamplesDroppedGlitchCount = SamplesDroppedGlitchCount;
            obj.TotalSamplesDroppedCount = TotalSamplesDroppedCount;
            return obj;
        }

        /// <summary>
        /// Always fills a new base-type instance, so a derived class must override this to get a
        /// clone of its own type.
        /// </summary>
        public virtual object DeepClone()
        {
            return this.DeepClone(new AudioGlitchesStatistics());
        }

        /// <summary>
        /// Produces one header line and then one "name=value" line per counter, each line ending
        /// with a newline.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("[AudioGlitchesStatistics]");
            sb.AppendLine(string.Format("    {0}={1}", nameof(TimeRunningAudio), TimeRunningAudio));
            sb.AppendLine(string.Format("    {0}={1}", nameof(XrunGlitchCount), XrunGlitchCount));
            sb.AppendLine(string.Format("    {0}={1}", nameof(SamplesDroppedGlitchCount), SamplesDroppedGlitchCount));
            sb.AppendLine(string.Format("        {0}={1}", nameof(TotalSamplesDroppedCount), TotalSamplesDroppedCount));

            return sb.ToString();
        }

        /// <summary>
        /// Five pipe-separated columns: a section label first, then one column for each counter.
        /// </summary>
        internal string ToCsvHeaderString()
        {
            return $"Audio Glitches|Audio run time|Over/Underruns|SamplesDroppedGlitchCount|TotalSamplesDroppedCount";
        }

        /// <summary>
        /// The leading pipe leaves the row's first cell empty under the section label, so the four
        /// values fall under the four counter headers.
        /// </summary>
        internal string ToCsvString()
        {
            return $"|{TimeRunningAudio}|{XrunGlitchCount}|{SamplesDroppedGlitchCount}|{TotalSamplesDroppedCount}";
        }
    }
}
