using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ServiceStack;
using System.Globalization;

namespace Solnerel.Types
{
    /// <summary>
    /// Defines a video mode.
    /// </summary>
    [Api(Description = "Video mode basic characteristics.")]
    [DataContract]
    public class VideoMode : IEquatable<VideoMode>, IDeepCloneable
    {
        #region Data members

        /// <summary>
        /// Frame size.
        /// </summary>
        [ApiMember(Description = "Video frame size in pixels.", IsRequired = true, Name = "FrameSize")]
        [DataMember]
        public Size FrameSize { get; set; }

        /// <summary>
        /// Frame rate.
        /// </summary>
        [ApiMember(Description = "Video frame rate in frames per second.", IsRequired = true, Name = "FrameRate")]
        [DataMember]
        public FrameRate FrameRate { get; set; }

        /// <summary>
        /// Indicates whether it is interlaced.
        /// </summary>
        [ApiMember(Description = "Indicates whether the video is interlaced.", IsRequired = true, Name = "IsInterlaced")]
        [DataMember]
        public bool IsInterlaced { get; set; }

        #endregion

        #region Operator overloads

        /// <summary>
        /// Overload for == operator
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

            // Only one side can be null here, and checking it first keeps left.Equals from running
            // on null.
            if ((ReferenceEquals(left, null)) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// overload of != operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(VideoMode left, VideoMode right)
        {
            return !(left == right);
        }

        /// <summary>
        /// overload of &lt; operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator <(VideoMode left, VideoMode right)
        {
            // Orders by width, then height, then frame rate. 1280x720 at 60 sorts before 1920x1080
            // at 30 because width decides first.
            if (left.FrameSize.Width == right.FrameSize.Width)
            {
                if (left.FrameSize.Height == right.FrameSize.Height)
                {
                    // Frame rates are compared only when both dimensions match, using FrameRate's
                    // value comparison.
                    return left.FrameRate < right.FrameRate;
                }
                else
                {
                    return left.FrameSize.Height < right.FrameSize.Height;
                }
            }
            else
            {
                return left.FrameSize.Width < right.FrameSize.Width;
            }
        }

        /// <summary>
        /// Overlaod to &gt; operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator >(VideoMode left, VideoMode right)
        {
            // Mirrors the < operator with the same precedence of width, height, then frame rate.
            if (left.FrameSize.Width == right.FrameSize.Width)
            {
                if (left.FrameSize.Height == right.FrameSize.Height)
                {
                    return left.FrameRate > right.FrameRate;
                }
                else
                {
                    return left.FrameSize.Height > right.FrameSize.Height;
                }
            }
            else
            {
                return left.FrameSize.Width > right.FrameSize.Width;
            }
        }

        #endregion

        #region IEquatable implementation

        /// <summary>
        /// Comparison equal override
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as VideoMode);
        }

        /// <summary>
        /// check if two object are equal
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(VideoMode other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Sizes and frame rates are compared with their == operators, so two null members
            // count as equal here; interlacing must match too.
            return (this.FrameSize == other.FrameSize) &&
                   (this.FrameRate == other.FrameRate) &&
                   (this.IsInterlaced == other.IsInterlaced);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // A null member contributes 0, so a mode with missing parts can still be hashed.
            int h = (this.FrameSize != null) ? this.FrameSize.GetHashCode() : 0;
            h = ((h << 2) | (h >> 30)) + ((this.FrameRate != null) ? this.FrameRate.GetHashCode() : 0);
            h = ((h << 2) | (h >> 30)) + this.IsInterlaced.GetHashCode();

            return h;
        }

        #endregion

        #region Class overrides

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // "missing!" stands in for a null frame size or frame rate, so printing never
            // dereferences null.
            return string.Format(CultureInfo.InvariantCulture, "Frame size = {0}, Frame rate = {1} interlaced = {2}",
                                 (this.FrameSize != null) ? this.FrameSize.ToString() : "missing!", (this.FrameRate != null) ? this.FrameRate.ToString() : "missing!", this.IsInterlaced);
        }

        #endregion

        #region IDeepCloneable implementation

        /// <summary>
        /// Instanciate a deep clone of the object
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            // Null members stay null in the copy, and the other members are cloned so the copy
            // shares no member objects with this one.
            return new VideoMode
            {
                FrameSize = (this.FrameSize != null) ? this.FrameSize.DeepClone() as Size : null,
                FrameRate = (this.FrameRate != null) ? this.FrameRate.DeepClone() as FrameRate : null,
                IsInterlaced = this.IsInterlaced
            };
        }

        #endregion

        #region Misc

        /// <summary>
        /// Returns true if other is equal to this without considering the frame rate precision.
        /// For example one videomode is 1280x720p 50Hz while the other is 1280x720p 49.95Hz.
        /// The Equals method will return false while this one will return True 
        /// </summary>
        /// <param name="other">Object to compare to</param>
        /// <returns></returns>
        public bool IsLooselyEqualTo(VideoMode other)
        {
            // Uses VideoMode's == operator, which tests for null without calling Equals.
            if (other == null)
            {
                return false;
            }

            // A missing size or rate counts as 0. Rates are rounded to whole numbers with
            // Math.Round's default round-half-to-even rule, so 49.95 and 50 both give 50 and 59.94
            // gives 60. However, 24.5 gives 24 and 25.5 gives 26, so those two rates do not match.
            return (this.FrameSize?.Width ?? 0) == (other?.FrameSize?.Width ?? 0) &&
                   (this.FrameSize?.Height ?? 0) == (other?.FrameSize?.Height ?? 0) &&
                   (int)Math.Round(this.FrameRate?.AsDouble() ?? 0) == (int)Math.Round(other?.FrameRate?.AsDouble() ?? 0) &&
                   this.IsInterlaced == other.IsInterlaced;
        }

        #endregion
    }
}
