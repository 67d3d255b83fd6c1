/*
 * Holds one pixel colour as four byte channels and gives it value equality, a hash and a deep
 * copy, so pixels can be compared, used as keys and duplicated independently. A new pixel starts
 * as opaque black, and equality and hashing cover the same four channels.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Properties of a pixel.
    /// </summary>
    [DataContract]
    [Api(Description = "Properties of a pixel.")]
    public class ArgbPixel : IEquatable<ArgbPixel>, IDeepCloneable
    {
        ///<summary>
        /// Default ctor.
        /// </summary>
        public ArgbPixel()
        {
            // The colour channels start at 0 and Alpha at 0xFF, so a default pixel is fully opaque
            // black rather than transparent.
            Blue = Green = Red = 0;
            Alpha = 0xFF;
        }

        /// <summary>
        /// Equal references or two nulls are equal and one null is unequal; any other pair is
        /// decided by Equals(ArgbPixel).
        /// </summary>
        public static bool operator ==(ArgbPixel left, ArgbPixel right)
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

        public static bool operator !=(ArgbPixel left, ArgbPixel right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Red color component.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Red", Description = "Red color component.", IsRequired = true)]
        public byte Red { get; set; }

        /// <summary>
        /// Green color component.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Green", Description = "Green color component.", IsRequired = true)]
        public byte Green { get; set; }

        /// <summary>
        /// Blue color component.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Blue", Description = "Blue color component.", IsRequired = true)]
        public byte Blue { get; set; }

        /// <summary>
        /// Alpha transparency component. A value of 0 is fully transparent while
        /// a value of <c>255</c> is fully opaque.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Alpha", Description = "Alpha transparency component. A value of 0 is fully transparent while a value of <c>255</c> is fully opaque.", IsRequired = true)]
        public byte Alpha { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as ArgbPixel);
        }

        public bool Equals(ArgbPixel other)
        {
            // This == binds to the operator above, which settles null by reference checks, so the
            // test does not recurse.
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The runtime types must match exactly, so a subclass instance never equals a plain
            // ArgbPixel.
            if (GetType() != other.GetType())
            {
                return false;
            }
            return Blue == other.Blue &&
                   Green == other.Green &&
                   Red == other.Red &&
                   Alpha == other.Alpha;
        }

        /// <summary>
        /// Seeds with 17 and multiplies by 23 before adding each channel. The unchecked block lets
        /// the products wrap instead of throwing, even if the build enables overflow checking.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // A byte hashes to its own value, so for the default pixel the steps give 391,
                // 8993, 206839 and finally 4757297 + 255 = 4757552.
                var hash = 17 * 23 + Blue.GetHashCode();
                hash = hash * 23 + Green.GetHashCode();
                hash = hash * 23 + Red.GetHashCode();
                hash = hash * 23 + Alpha.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Prints the channels in alpha, red, green, blue order, matching the type name rather than
        /// the order in which the properties are declared.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "ArgbPixel = [{0}, {1}, {2}, {3}]",
                Alpha, Red, Green, Blue);
        }

        /// <summary>
        /// Every channel is a byte, so copying each field gives a fully independent pixel.
        /// </summary>
        public virtual object DeepClone()
        {
            return new ArgbPixel
            {
                Red = Red,
                Green = Green,
                Blue = Blue,
                Alpha = Alpha
            };
        }
    }
}
