using System;
using System.Globalization;
using System.Runtime.Serialization;

using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Video mode basic characteristics.
    /// </summary>
    [DataContract]
    [Api(Description = "Video mode basic characteristics.")]
    public class VideoMode : IEquatable<VideoMode>, IDeepCloneable
    {
        /// <summary>
        /// Video frame size in pixels.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FrameSize", Description = "Video frame size in pixels.", IsRequired = true)]
        public Size FrameSize { get; set; }

        /// <summary>
        /// Video frame rate in frames per second.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FrameRate", Description = "Video frame rate in frames per second.", IsRequired = true)]
        public FrameRate FrameRate { get; set; }

        /// <summary>
        /// Indicates whether the video is interlaced.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsInterlaced", Description = "Indicates whether the video is interlaced.", IsRequired = true)]
        public bool IsInterlaced { get; set; }

        /// <summary>
        /// Operator ==
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(VideoMode left, VideoMode right)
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

        /// <summary>
        /// Operator !=
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(VideoMode left, VideoMode right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Operator &lt;
        /// 
        /// Return whether the left VideoMode is &lt; than the right VideoMode. Note that the
        /// Interlaced mode is not compared.
        /// </summary>
        /// <param name="left">The left side of the operator.</param>
        /// <param name="right">The right side of the operator</param>
        /// <returns>Return whether the left VideoMode is &lt; than the right VideoMode.</returns>
        public static bool operator <(VideoMode left, VideoMode right)
        {
            // Orders by width, then height, then frame rate. A null FrameSize or FrameRate throws
            // here.
            if (left.FrameSize.Width == right.FrameSize.Width)
            {
                // Equal sizes fall through to the FrameRate comparison, where a zero denominator
                // counts as the highest rate.
                return left.FrameSize.Height == right.FrameSize.Height ? left.FrameRate < right.FrameRate : left.FrameSize.Height < right.FrameSize.Height;
            }
            return left.FrameSize.Width < right.FrameSize.Width;
        }

        /// <summary>
        /// Operator &gt;
        /// 
        /// Return whether the left VideoMode is &gt; than the right VideoMode. Note that the
        /// Interlaced mode is not compared.
        /// </summary>
        /// <param name="left">The left side of the operator.</param>
        /// <param name="right">The right side of the operator</param>
        /// <returns>Return whether the left VideoMode is &gt; than the right VideoMode.</returns>
        public static bool operator >(VideoMode left, VideoMode right)
        {
            if (left.FrameSize.Width == right.FrameSize.Width)
            {
                // Mirrors operator <: width, then height, then frame rate.
                return left.FrameSize.Height == right.FrameSize.Height ? left.FrameRate > right.FrameRate : left.FrameSize.Height > right.FrameSize.Height;
            }
            return left.FrameSize.Width > right.FrameSize.Width;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VideoMode);
        }

        public bool Equals(VideoMode other)
        {
            // This == resolves to the typed operator, which checks references before calling
            // Equals, so there is no recursion.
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
            // The static Equals call lets two null FrameRates count as equal. FrameSize goes
            // through Size's own == operator.
            return FrameSize == other.FrameSize &&
                   Equals(FrameRate, other.FrameRate) &&
                   IsInterlaced == other.IsInterlaced;
        }

        public override int GetHashCode()
        {
            // A null member hashes as 0, which matches Equals treating two nulls as equal.
            var hash = FrameSize?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> (32 - 2))) + (FrameRate?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + IsInterlaced.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Frame size = {0}, Frame rate = {1} interlaced = {2}",
                FrameSize?.ToString() ?? "missing!", FrameRate?.ToString() ?? "missing!", IsInterlaced);
        }

        public virtual object DeepClone()
        {
            return new VideoMode
            {
                FrameSize = FrameSize?.DeepClone() as Size,
                FrameRate = FrameRate?.DeepClone() as FrameRate,
                IsInterlaced = IsInterlaced
            };
        }

        /// <summary>
        /// Return whether this VideoMode instance is loosely equal to the incoming other
        /// instance of a VideoMode.
        /// 
        /// Two VideoMode instances are considered loosely equal if they have the same Frame Size, similarly
        /// rounded Frame Rates (e.g. 49.95 -> 50) and have the same interlaced attribute.
        /// 
        /// There are a few VideoModes, such as 49.95, which are not yet supported by the hardware, and consequently,
        /// any code that may want to use an incoming VideoMode, such as some code in the MITXRxDevice
        /// that needs to set the TX VideoMode based on an incoming RX VideoMode, would not consider
        /// the 49.95 as a supported VideoMode, even is the same VideoMode rounded up to 50 Hz is supported.
        /// Clearly, this isn't an ideal situation, therefore this method provides a way to consider the
        /// 49.95 RX VideoMode loosely equal to the "supported" equivalent TX VideoMode of 50 Hz.
        /// 
        /// Note that, this isn't a method that should be used for critical programming decisions. It should
        /// be only used when attempting to configure a device with an incoming VideoMode, such as to loosely
        /// configure TX to match RX VideoMode.
        /// </summary>
        /// <param name="other">The incoming other VideoMode that this VideoMode instance is to be compared against.</param>
        /// <returns>Return whether this VideoMode instance is loosely equal to the incoming other
        /// instance of a VideoMode as described above.</returns>
        public bool IsLooselyEqualTo(VideoMode other)
        {
            if (other == null)
            {
                return false;
            }
            // A null FrameSize is read as 0 by 0, so two modes that both lack a size compare as
            // equal in that part.
            var frameSizeWidth = FrameSize?.Width ?? 0;
            var frameSizeHeight = FrameSize?.Height ?? 0;
            // Rounds to the nearest whole rate, so 49.95 and 50/1 both give 50. Math.Round rounds
            // halves to even, so 59.5 gives 60 and 60.5 gives 60. Casting NaN from 0/0 to int
            // gives an unspecified value.
            var roundedFrameRate = (int) Math.Round(FrameRate?.AsDouble() ?? 0);
            var otherFrameSizeWidth = other.FrameSize?.Width ?? 0;
            var otherFrameSizeHeight = other.FrameSize?.Height ?? 0;
            var otherRoundedFrameRate = (int) Math.Round(other.FrameRate?.AsDouble() ?? 0);

            return frameSizeWidth == otherFrameSizeWidth &&
                frameSizeHeight == otherFrameSizeHeight &&
                roundedFrameRate == otherRoundedFrameRate &&
                IsInterlaced == other.IsInterlaced;
        }
    }
}
