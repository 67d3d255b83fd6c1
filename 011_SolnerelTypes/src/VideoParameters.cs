/*
 * Describes a video signal's timing: a VideoMode (frame size, frame rate, interlace), a pixel
 * clock, horizontal porches and sync in pixels, vertical porches and sync in lines, and the two
 * sync polarities. Equality requires the same runtime type and a match on all ten fields, with
 * Mode compared through VideoMode's own operator and Equals. GetHashCode folds the same ten fields
 * in the same order, so objects that Equals accepts hash alike. DeepClone copies the scalars and
 * clones Mode, so the copy shares no VideoMode with the source.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Defines the tansport format parameters
    /// </summary>
    [Api(Description = "Detailed video parameters.")]
    [DataContract]
    public class VideoParameters : IEquatable<VideoParameters>, IDeepCloneable
    {
        #region Data members

        /// <summary>
        /// Video mode
        /// </summary>
        [ApiMember(Description = "Video mode.", IsRequired = true, Name = "Mode")]
        [DataMember]
        public VideoMode Mode { get; set; }

        /// <summary>
        /// Pixel clock in kHz
        /// </summary>
        [ApiMember(Description = "Pixel clock (in kHz).", IsRequired = true, Name = "PixelClock")]
        [DataMember]
        public int PixelClock { get; set; }

        /// <summary>
        /// Horizontal front porch
        /// </summary>
        [ApiMember(Description = "Horizontal front porch (in pixels).", IsRequired = true, Name = "HorizontalFrontPorch")]
        [DataMember]
        public int HorizontalFrontPorch { get; set; }

        /// <summary>
        /// Horizontal back porch
        /// </summary>
        [ApiMember(Description = "horizontal back porch (in pixels).", IsRequired = true, Name = "HorizontalBackPorch")]
        [DataMember]
        public int HorizontalBackPorch { get; set; }

        /// <summary>
        /// Horizontal sync
        /// </summary>
        [ApiMember(Description = "Horizontal sync (in pixels).", IsRequired = true, Name = "HorizontalSync")]
        [DataMember]
        public int HorizontalSync { get; set; }

        /// <summary>
        /// Vertical front porch
        /// </summary>
        [ApiMember(Description = "Vertical front porch (in lines).", IsRequired = true, Name = "VerticalFrontPorch")]
        [DataMember]
        public int VerticalFrontPorch { get; set; }

        /// <summary>
        /// Vertical back porch
        /// </summary>
        [ApiMember(Description = "Vertical back porch (in lines).", IsRequired = true, Name = "VerticalBackPorch")]
        [DataMember]
        public int VerticalBackPorch { get; set; }

        /// <summary>
        /// Vertical sync
        /// </summary>
        [ApiMember(Description = "Vertical sync (in lines).", IsRequired = true, Name = "VerticalSync")]
        [DataMember]
        public int VerticalSync { get; set; }

        /// <summary>
        /// Horizontal Sync polarity. true to indicate the positive level
        /// </summary>
        [ApiMember(Description = "Indicates whether the horizontal sync polarity is positive.", IsRequired = true, Name = "HorizontalSyncPolarity")]
        [DataMember]
        public bool HorizontalSyncPolarity { get; set; }

        /// <summary>
        /// Vertical Sync polarity. true to indicate the positive level
        /// </summary>
        [ApiMember(Description = "Indicates whether the vertical sync polarity is positive.", IsRequired = true, Name = "VerticalSyncPolarity")]
        [DataMember]
        public bool VerticalSyncPolarity { get; set; }

        #endregion

        #region Operator overloads

        /// <summary>
        /// Overload for == operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(VideoParameters left, VideoParameters right)
        {
            // The same reference, including two nulls, counts as equal. This test has to come
            // before the null check.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Only one side is null at this point. ReferenceEquals is used because == here would
            // call this operator again.
            if ((ReferenceEquals(left, null)) || ReferenceEquals(right, null))
            {
                return false;
            }

            // Both sides are non-null, so the typed Equals decides.
            return left.Equals(right);
        }

        /// <summary>
        /// overload of != operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(VideoParameters left, VideoParameters right)
        {
            // Negates ==, so the two operators always agree, null cases included.
            return !(left == right);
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
            // as turns a null or non-VideoParameters argument into null, which the typed Equals
            // rejects.
            return Equals(obj as VideoParameters);
        }

        /// <summary>
        /// check if two object are equal
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(VideoParameters other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Requiring identical runtime types keeps equality symmetric when a subclass instance
            // is compared with a base instance.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Mode uses VideoMode's ==. Two null modes match and null against non-null does not.
            // Otherwise the frame size, the exact frame rate numerator and denominator, and the
            // interlace flag must all be equal, so a 50 Hz mode and a 49.95 Hz mode differ here,
            // even though VideoMode.IsLooselyEqualTo would accept them. The remaining integers and
            // polarities are compared directly.
            return (this.Mode == other.Mode) &&
                   (this.PixelClock == other.PixelClock) &&
                   (this.HorizontalFrontPorch == other.HorizontalFrontPorch) &&
                   (this.HorizontalBackPorch == other.HorizontalBackPorch) &&
                   (this.HorizontalSync == other.HorizontalSync) &&
                   (this.VerticalFrontPorch == other.VerticalFrontPorch) &&
                   (this.VerticalBackPorch == other.VerticalBackPorch) &&
                   (this.VerticalSync == other.VerticalSync) &&
                   (this.HorizontalSyncPolarity == other.HorizontalSyncPolarity) && (this.VerticalSyncPolarity == other.VerticalSyncPolarity);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // A null Mode contributes 0 instead of throwing. Otherwise VideoMode's hash, built
            // from frame size, frame rate and interlace, seeds the value.
            int h = (this.Mode != null) ? this.Mode.GetHashCode() : 0;
            // Each step shifts the running hash left by two, ORs in its top two bits and adds the
            // next field's hash, and an int's hash is its own value. Example with a null Mode: h
            // starts at 0, PixelClock 148500 makes it 148500, and a front porch of 88 then gives
            // 148500 * 4 = 594000, plus 88 = 594088.
            h = ((h << 2) | (h >> 30)) + this.PixelClock.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.HorizontalFrontPorch.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.HorizontalBackPorch.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.HorizontalSync.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.VerticalFrontPorch.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.VerticalBackPorch.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.VerticalSync.GetHashCode();
            // A bool hashes to 1 for true and 0 for false, so each polarity adds at most 1 before
            // the next shift.
            h = ((h << 2) | (h >> 30)) + this.HorizontalSyncPolarity.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.VerticalSyncPolarity.GetHashCode();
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
            // A null Mode prints as "missing!" instead of throwing. Each polarity prints as
            // positive or negative rather than True or False.
            return "Mode = " + ((this.Mode != null) ? this.Mode.ToString() : "missing!") + ", PixelClock = " + this.PixelClock + ", " +
                            "Horizontal front porch = " + this.HorizontalFrontPorch + ", Horizontal back porch = " + this.HorizontalBackPorch + ", Horizontal sync = " + this.HorizontalSync + ", " +
                            "Vertical front porch = " + this.VerticalFrontPorch + ", Vertical back porch = " + this.VerticalBackPorch + ", Vertical sync = " + this.VerticalSync + ", " +
                            "Horizontal Sync Polarity = " + (this.HorizontalSyncPolarity ? "positive" : "negative") + ", Vertical Sync Polarity = " + (this.VerticalSyncPolarity ? "positive" : "negative");
        }

        #endregion

        #region IDeepCloneable implementation

        /// <summary>
        /// Instanciate a deep clone of the object
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            // Builds a new object. Mode is cloned through VideoMode.DeepClone, which also clones
            // FrameSize and FrameRate, and a null Mode stays null. The integer and bool fields are
            // copied by value. The result is typed object, so callers cast it back to
            // VideoParameters.
            return new VideoParameters
            {
                Mode = (this.Mode != null) ? this.Mode.DeepClone() as VideoMode : null,
                PixelClock = this.PixelClock,
                HorizontalFrontPorch = this.HorizontalFrontPorch,
                HorizontalBackPorch = this.HorizontalBackPorch,
                HorizontalSync = this.HorizontalSync,
                VerticalFrontPorch = this.VerticalFrontPorch,
                VerticalBackPorch = this.VerticalBackPorch,
                VerticalSync = this.VerticalSync,
                HorizontalSyncPolarity = this.HorizontalSyncPolarity,
                VerticalSyncPolarity = this.VerticalSyncPolarity
            };
        }

        #endregion
    }
}
