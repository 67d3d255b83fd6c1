using System;
using System.Text;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Audio/video statistics for an output.
    /// </summary>
    [DataContract]
    [Api(Description = "Audio/video statistics for an output.")]
    public class OutputStatistics : IEquatable<OutputStatistics>, IDeepCloneable
    {
        /// <summary>
        /// Statistics for an output without AV stream.
        /// </summary>
        public static OutputStatistics Idle => new OutputStatistics();

        /// <summary>
        /// Video statistics for this output.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Video", Description = "Video statistics for this output.", IsRequired = true)]
        public VideoOutputStatistics Video { get; set; } = VideoOutputStatistics.Idle;

        /// <summary>
        /// Audio statistics for this output.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Audio", Description = "Audio statistics for this output.", IsRequired = true)]
        public AudioOutputStatistics Audio { get; set; } = AudioOutputStatistics.Idle;

        /// <summary>
        /// Operator ==.
        /// </summary>
        /// <param name="left">left operand</param>
        /// <param name="right">right operand</param>
        /// <returns></returns>
        public static bool operator ==(OutputStatistics left, OutputStatistics right)
        {
            // The same reference, including both sides null, is equal without reading members.
            if (ReferenceEquals(left, right))
                return true;

            // The casts to object avoid calling this operator again during the null check.
            if (((object)left == null) || ((object)right == null))
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Operator !=.
        /// </summary>
        /// <param name="left">left operand</param>
        /// <param name="right">right operand</param>
        /// <returns></returns>
        public static bool operator !=(OutputStatistics left, OutputStatistics right)
        {
            // Defined through == so both operators stay consistent.
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified Object, is equal to this instance.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as OutputStatistics);
        }

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="other">other object</param>
        /// <returns></returns>
        public bool Equals(OutputStatistics other)
        {
            if ((object)other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The exact runtime type must match, so a subclass never equals a base instance.
            if (GetType() != other.GetType())
                return false;

            // Members are compared with their own == operators, so two null members count as
            // equal.
            return Video == other.Video && Audio == other.Audio;
        }

        /// <summary>
        /// GetHashCode.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Rotates left by 2 bits per member, so Video and Audio in swapped positions hash
            // differently.
            int result = 0;
            result = ( ( result << 2 ) | ( result >> ( 32 - 2 ) ) ) + (Video?.GetHashCode() ?? 0);
            result = ( ( result << 2 ) | ( result >> ( 32 - 2 ) ) ) + (Audio?.GetHashCode() ?? 0);

            return result;
        }

        /// <summary>
        /// DeepClone.
        /// </summary>
        /// <param name="obj">Object to deep clone</param>
        /// <returns></returns>
        public OutputStatistics DeepClone(OutputStatistics obj)
        {
            // Null members stay null. Others get independent copies.
            obj.Video = Video?.DeepClone() as VideoOutputStatistics;
            obj.Audio = Audio?.DeepClone() as AudioOutputStatistics;
            return obj;
        }

        /// <summary>
        /// DeepClone.
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            // A new instance starts with Idle members, but the overload replaces both.
            return DeepClone(new OutputStatistics());
        }

        /// <summary>
        /// Converts this instance to a printable string.
        /// </summary>
        /// <returns>A printable string</returns>
        public override string ToString()
        {
            var result = new StringBuilder();
            result.AppendLine("[OutputStatistics]");
            if (Video != null)
                result.AppendLine("    " + Video.ToString().Replace("\n", "\n    "));
            if (Audio != null)
                result.AppendLine("    " + Audio.ToString().Replace("\n", "\n    "));
            return result.ToString();
        }

        /// <summary>
        /// Generates the header line for the CSV report (US English).
        /// </summary>
        /// <returns>CSV string</returns>
        internal string ToCsvHeaderString()
        {
            // Video and Audio columns are joined by a pipe. The order must stay the same as in
            // ToCsvString, or rows shift against the header.
            return (Video ?? VideoOutputStatistics.Idle).ToCsvHeaderString() + "|" + (Audio ?? AudioOutputStatistics.Idle).ToCsvHeaderString();
        }

        /// <summary>
        /// Generates a CSV report entry (US English). Must match the header.
        /// </summary>
        /// <returns>CSV string</returns>
        internal string ToCsvString()
        {
            // A null member is written as Idle, with zero counters, so the row keeps the same
            // column count as the header.
            return (Video ?? VideoOutputStatistics.Idle).ToCsvString() + "|" + (Audio ?? AudioOutputStatistics.Idle).ToCsvString();
        }
    }
}
