/*
 * Holds a mutable width and height as floats. Equality goes through a tolerance check, while < and
 * > order sizes by their exact area with no tolerance.
 */
namespace Solnerel.Types
{
    using System.Runtime.Serialization;
    using System;
    using ServiceStack;

    /// <summary>
    /// Stores an ordered pair of floating-point numbers,
    /// typically the width and height of an object.
    /// </summary>
    [DataContract]
    [Api("Size in 2-dimensional space using floating point numbers.")]
    public class SizeFloat : IEquatable<SizeFloat>, IDeepCloneable
    {
        /// <summary>
        /// 2^-16, about 0.0000153; the parameterless Equals and the == operator use it.
        /// </summary>
        public static float DefaultTolerance { get; } = 1.0f / 65536;

        /// <summary>
        /// Every read returns the same zero-sized instance, and its setters are public, so writing
        /// to it changes what every later reader gets.
        /// </summary>
        public static SizeFloat Empty { get; } = new SizeFloat();

        #region Members

        [DataMember]
        [ApiMember(Name = "Width", Description = "Width of the area.", IsRequired = true)]
        public float Width { get; set; }

        [DataMember]
        [ApiMember(Name = "Height", Description = "Height of the area.", IsRequired = true)]
        public float Height { get; set; }

        #endregion
        #region IEquatable
        public static bool operator ==(SizeFloat left, SizeFloat right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(SizeFloat left, SizeFloat right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Both operands must be non-null, or this throws NullReferenceException. Sizes of equal
        /// area are neither less nor greater: 2 x 3 and 3 x 2 both give 6, yet Equals treats them
        /// as different.
        /// </summary>
        public static bool operator <(SizeFloat left, SizeFloat right)
        {
            return (left.Width * left.Height) < (right.Width * right.Height);
        }

        /// <summary>
        /// Two negative sides give a positive area, so -2 x -3 compares as 6.
        /// </summary>
        public static bool operator >(SizeFloat left, SizeFloat right)
        {
            return (left.Width * left.Height) > (right.Width * right.Height);
        }

        public override bool Equals(object obj)
        {
            // Check for null and compare run-time types.
            return this.Equals(obj as SizeFloat);
        }

        public bool Equals(SizeFloat other)
        {
            return Equals(other, DefaultTolerance);
        }

        public bool Equals(SizeFloat other, float tolerance)
        {
            if ((object)other == null)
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

            // Each side must differ by strictly less than the tolerance, and a NaN side never
            // matches.
            return System.Math.Abs(Height - other.Height) < tolerance &&
                System.Math.Abs(Width - other.Width) < tolerance;
        }

        public override int GetHashCode()
        {
            // Hashes the exact values, Height first, shifting its hash left two bits, ORing in the
            // same hash shifted right 30 and adding Width's hash.
            int hash = Height.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + Width.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            // Uses invariant culture with width first, e.g. "1920 x 1080".
            return System.String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} x {1}", Width, Height);
        }
        #endregion

        #region IDeepCloneable
        public virtual object DeepClone()
        {
            return new SizeFloat()
            {
                Width = this.Width,
                Height = this.Height,
            };
        }
        #endregion
    }
}
