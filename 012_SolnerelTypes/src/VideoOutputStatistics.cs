using System;
using System.Text;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Statistics from a video output.
    /// </summary>
    [DataContract]
    [Api(Description = "Statistics from a video output.")]
    public class VideoOutputStatistics : IEquatable<VideoOutputStatistics>, IDeepCloneable
    {
        /// <summary>
        /// Statistics for an output without video stream (zero for all parameters).
        /// </summary>
        public static VideoOutputStatistics Idle => new VideoOutputStatistics();

        /// <summary>
        /// Total time in microseconds since the video decoding was started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Duration", Description = "Total time in microseconds since the video decoding was started.", IsRequired = true)]
        public UInt64 Duration { get; set; }

        /// <summary>
        /// Total number of frame decoded since the video decoding was started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FramesDecoded", Description = "Total number of frame decoded since the video decoding was started.", IsRequired = true)]
        public UInt64 FramesDecoded { get; set; }

        /// <summary>
        /// Total number of bytes decoded since the video decoding was started.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BytesDecoded", Description = "Total number of bytes decoded since the video decoding was started.", IsRequired = true)]
        public UInt64 BytesDecoded { get; set; }

        /// <summary>
        /// Operator ==.
        /// </summary>
        /// <param name="left">left operand</param>
        /// <param name="right">right operand</param>
        /// <returns></returns>
        public static bool operator ==(VideoOutputStatistics left, VideoOutputStatistics right)
        {
            // The same reference, including both sides null, is equal without reading fields.
            if (ReferenceEquals(left, right))
                return true;

            // The casts to object keep this check from calling this operator again.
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
        public static bool operator !=(VideoOutputStatistics left, VideoOutputStatistics right)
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
            return Equals(obj as VideoOutputStatistics);
        }

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="other">other object</param>
        /// <returns></returns>
        public bool Equals(VideoOutputStatistics other)
        {
            if ((object)other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The exact runtime type must match, so a subclass never equals a base instance.
            if (GetType() != other.GetType())
                return false;

            // All three counters must match exactly. There is no tolerance, so any later sample of
            // a running decoder differs.
            return Duration == other.Duration
                && FramesDecoded == other.FramesDecoded
                && BytesDecoded == other.BytesDecoded;
        }

        /// <summary>
        /// GetHashCode.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int result = 0;
            // Each step rotates the running value left by 2 bits and adds the next field's hash,
            // so field order matters.
            result = ( result << 2 ) | ( result >> ( 32 - 2 ) ); result += Duration.GetHashCode();
            result = ( result << 2 ) | ( result >> ( 32 - 2 ) ); result += FramesDecoded.GetHashCode();
            result = ( result << 2 ) | ( result >> ( 32 - 2 ) ); result += BytesDecoded.GetHashCode();

            return result;
        }

        /// <summary>
        /// DeepClone.
        /// </summary>
        /// <param name="obj">Object to deep clone</param>
        /// <returns></returns>
        public VideoOutputStatistics DeepClone(VideoOutputStatistics obj)
        {
            // All fields are value types, so copying them gives a fully independent clone.
            obj.Duration = Duration;
            obj.FramesDecoded = FramesDecoded;
            obj.BytesDecoded = BytesDecoded;
            return obj;
        }

        /// <summary>
        /// DeepClone.
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            // A new instance starts at zero, like Idle, before the fields are copied in.
            return DeepClone(new VideoOutputStatistics());
        }

        /// <summary>
        /// Generates the header line for the CSV report (US English).
        /// </summary>
        /// <returns>CSV string</returns>
        internal string ToCsvHeaderString()
        {
            // The leading "Video" column labels the group. Its cell in ToCsvString is empty, so
            // the header has four names.
            return "Video|Duration (us)|FramesDecoded|BytesDecoded";
        }

        /// <summary>
        /// Generates a CSV report entry (US English). Must match the header.
        /// </summary>
        /// <returns>CSV string</returns>
        internal string ToCsvString()
        {
            // The leading pipe leaves the "Video" cell empty, so the three values line up under
            // their names. Duration 10, 5 frames and 100 bytes give "|10|5|100".
            return $"|{Duration}|{FramesDecoded}|{BytesDecoded}";
        }

        /// <summary>
        /// Converts this instance to a printable string.
        /// </summary>
        /// <returns>A printable string</returns>
        public override string ToString()
        {
            var result = new StringBuilder();
            result.AppendLine("[VideoOutputStatistics]");
            // Units are added in the text only. The stored values are plain counts in
            // microseconds, frames and bytes.
            result.AppendLine($"    {nameof(Duration)} = {Duration} us");
            result.AppendLine($"    {nameof(FramesDecoded)} = {FramesDecoded} frames");
            result.AppendLine($"    {nameof(BytesDecoded)} = {BytesDecoded} bytes");
            return result.ToString();
        }
    }
}
