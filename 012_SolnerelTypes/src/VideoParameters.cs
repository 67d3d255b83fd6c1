/*
 * Holds the timing of one video signal: a VideoMode plus the pixel clock, horizontal and vertical
 * porch and sync widths, and the two sync polarities, as a data contract that ServiceStack can
 * serialize and describe. Equality is by value. The operators pass to Equals, which compares Mode
 * through VideoMode's own equality and then each integer and flag, and GetHashCode folds in the
 * same fields in the same order so that equal instances hash alike. DeepClone copies every field
 * and has Mode clone itself, so the copy does not share a VideoMode with its source.
 */
using System;
using System.Runtime.Serialization;

using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Detailed video parameters.
    /// </summary>
    [DataContract]
    [Api(Description = "Detailed video parameters.")]
    public class VideoParameters : IEquatable<VideoParameters>, IDeepCloneable
    {
        /// <summary>
        /// Video mode.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Mode", Description = "Video mode.", IsRequired = true)]
        public VideoMode Mode { get; set; }

        /// <summary>
        /// Pixel clock (in kHz).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PixelClock", Description = "Pixel clock (in kHz).", IsRequired = true)]
        public int PixelClock { get; set; }

        /// <summary>
        /// Horizontal front porch (in pixels).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "HorizontalFrontPorch", Description = "Horizontal front porch (in pixels).", IsRequired = true)]
        public int HorizontalFrontPorch { get; set; }

        /// <summary>
        /// horizontal back porch (in pixels).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "HorizontalBackPorch", Description = "horizontal back porch (in pixels).", IsRequired = true)]
        public int HorizontalBackPorch { get; set; }

        /// <summary>
        /// Horizontal sync (in pixels).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "HorizontalSync", Description = "Horizontal sync (in pixels).", IsRequired = true)]
        public int HorizontalSync { get; set; }

        /// <summary>
        /// Vertical front porch (in lines).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "VerticalFrontPorch", Description = "Vertical front porch (in lines).", IsRequired = true)]
        public int VerticalFrontPorch { get; set; }

        /// <summary>
        /// Vertical back porch (in lines).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "VerticalBackPorch", Description = "Vertical back porch (in lines).", IsRequired = true)]
        public int VerticalBackPorch { get; set; }

        /// <summary>
        /// Vertical sync (in lines).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "VerticalSync", Description = "Vertical sync (in lines).", IsRequired = true)]
        public int VerticalSync { get; set; }

        /// <summary>
        /// Indicates whether the horizontal sync polarity is positive.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "HorizontalSyncPolarity", Description = "Indicates whether the horizontal sync polarity is positive.", IsRequired = true)]
        public bool HorizontalSyncPolarity { get; set; }

        /// <summary>
        /// Indicates whether the vertical sync polarity is positive.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "VerticalSyncPolarity", Description = "Indicates whether the vertical sync polarity is positive.", IsRequired = true)]
        public bool VerticalSyncPolarity { get; set; }

        /// <summary>
        /// Two nulls or the same reference are equal, and a single null is unequal; only then does
        /// the comparison go to Equals(VideoParameters), so no method is ever called on a null left
        /// operand.
        /// </summary>
        public static bool operator ==(VideoParameters left, VideoParameters right)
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

        public static bool operator !=(VideoParameters left, VideoParameters right)
        {
            return !(left == right);
        }

        /// <summary>
        /// An argument that is not a VideoParameters becomes null through the as cast and so
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as VideoParameters);
        }

        public bool Equals(VideoParameters other)
        {
            // This == binds to the operator above, whose reference checks handle null without
            // calling back into Equals, so the test does not recurse.
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The runtime types must match exactly, so a derived instance never equals a base
            // instance even when the fields agree, which keeps Equals symmetric.
            if (GetType() != other.GetType())
            {
                return false;
            }
            // Mode is compared with VideoMode's == operator, so two null Modes match and one null
            // Mode does not. Otherwise frame size, frame rate and the interlaced flag must all
            // agree, with no rounding as in IsLooselyEqualTo, and FrameRate 50/1 and 100/2 differ
            // because numerator and denominator are compared separately.
            return Mode == other.Mode &&
                PixelClock == other.PixelClock &&
                HorizontalFrontPorch == other.HorizontalFrontPorch &&
                HorizontalBackPorch == other.HorizontalBackPorch &&
                HorizontalSync == other.HorizontalSync &&
                VerticalFrontPorch == other.VerticalFrontPorch &&
                VerticalBackPorch == other.VerticalBackPorch &&
                VerticalSync == other.VerticalSync &&
                HorizontalSyncPolarity == other.HorizontalSyncPolarity &&
                VerticalSyncPolarity == other.VerticalSyncPolarity;
        }

        /// <summary>
        /// Each step shifts the running hash left by two bits, ORs in the same value shifted right
        /// by 30, and adds the next field's hash. For hash 5 and PixelClock 148500 that gives (20 |
        /// 0) + 148500 = 148520. Every field that Equals compares is included, so equal instances
        /// give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            // A null Mode adds 0, which is consistent with two null Modes being equal.
            var hash = Mode?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> (32 - 2))) + PixelClock.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + HorizontalFrontPorch.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + HorizontalBackPorch.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + HorizontalSync.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + VerticalFrontPorch.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + VerticalBackPorch.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + VerticalSync.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + HorizontalSyncPolarity.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + VerticalSyncPolarity.GetHashCode();
            return hash;
        }

        /// <summary>
        /// No format provider is passed, so the numbers follow the current culture, unlike
        /// VideoMode's InvariantCulture. A null Mode prints as missing!, and each polarity flag
        /// prints as positive when true and negative when false.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                    "Mode = {0}, PixelClock = {1}, ",
                    Mode?.ToString() ?? "missing!", PixelClock) +
                   string.Format(
                       "Horizontal front porch = {0}, Horizontal back porch = {1}, Horizontal sync = {2}, ",
                       HorizontalFrontPorch, HorizontalBackPorch, HorizontalSync) +
                   string.Format("Vertical front porch = {0}, Vertical back porch = {1}, Vertical sync = {2}, ",
                       VerticalFrontPorch, VerticalBackPorch, VerticalSync) +
                   "Horizontal Sync Polarity = " + (HorizontalSyncPolarity ? "positive" : "negative") + ", " +
                   "Vertical Sync Polarity = " + (VerticalSyncPolarity ? "positive" : "negative");
        }

        /// <summary>
        /// Virtual, but this body always builds a plain VideoParameters. A subclass that does not
        /// override it therefore gets a base-type copy, which fails the exact-type check in Equals
        /// against its source.
        /// </summary>
        public virtual object DeepClone()
        {
            // Mode goes through VideoMode.DeepClone, so changing the copy's mode leaves the source
            // untouched, and a null Mode stays null; all other fields are value types and are
            // copied directly.
            return new VideoParameters
            {
                Mode = Mode?.DeepClone() as VideoMode,
                PixelClock = PixelClock,
                HorizontalFrontPorch = HorizontalFrontPorch,
                HorizontalBackPorch = HorizontalBackPorch,
                HorizontalSync = HorizontalSync,
                VerticalFrontPorch = VerticalFrontPorch,
                VerticalBackPorch = VerticalBackPorch,
                VerticalSync = VerticalSync,
                HorizontalSyncPolarity = HorizontalSyncPolarity,
                VerticalSyncPolarity = VerticalSyncPolarity
            };
        }
    }
}
