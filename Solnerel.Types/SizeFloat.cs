/*
 * A width and height pair that is compared with a tolerance. It also has area-based ordering
 * operators, an invariant-culture text form and a field-by-field clone.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Size in 2-dimensional space using floating point numbers.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Size in 2-dimensional space using floating point numbers.")]
    public class SizeFloat : IEquatable<SizeFloat>, IDeepCloneable
    {
        #region Statics
        public static SizeFloat Empty { get; } = new SizeFloat();
        /// <summary>
        /// Default absolute tolerance that Equals(SizeFloat) applies to each dimension.
        /// </summary>
        public static float DefaultTolerance { get; } = 1.5258789E-05F;
        #endregion
        /// <summary>
        /// Width of the area.
        /// </summary>
        [ApiMember(Name = "Width", Description = "Width of the area.", IsRequired = true)]
        [DataMember]
        public float Width { get; set; }

        /// <summary>
        /// Height of the area.
        /// </summary>
        [ApiMember(Name = "Height", Description = "Height of the area.", IsRequired = true)]
        [DataMember]
        public float Height { get; set; }

        #region Operators
        public static bool operator ==(SizeFloat left, SizeFloat right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if ((left is null) || (right is null))
                return false;
            return left.Equals(right);
        }

        public static bool operator !=(SizeFloat left, SizeFloat right)
            => !(left == right);

        /// <summary>
        /// Compares areas, so both sizes must be non-null. Example: 2 x 3 (area 6) &lt; 4 x 2 (area
        /// 8) is true. 2 x 3 and 3 x 2 are neither less nor greater than each other, yet == reports
        /// them unequal because it compares each dimension.
        /// </summary>
        public static bool operator <(SizeFloat left, SizeFloat right)
            => (left.Width * left.Height) < (right.Width * right.Height);

        public static bool operator >(SizeFloat left, SizeFloat right)
            => (left.Width * left.Height) > (right.Width * right.Height);
        #endregion
        #region Inherited Overrides
        public override bool Equals(object obj) => Equals(obj as SizeFloat);

        public bool Equals(SizeFloat other) => Equals(other, DefaultTolerance);

        public bool Equals(SizeFloat other, float tolerance)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (GetType() != other.GetType())
                return false;
            // Each dimension must differ by strictly less than tolerance. Example: widths 10 and
            // 10.00001 differ by about 0.00001, which is below the default, so they count as equal
            // if the heights also match.
            return  Math.Abs(Height - other.Height) < tolerance &&
                    Math.Abs(Width - other.Width) < tolerance;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the exact float hashes of Height and then Width, using the same shift,
                // OR and add mixing.
                var hash = Height.GetHashCode();
                hash = (hash << 2 | hash >> 30) + Width.GetHashCode();
                return hash;
            }
        }
        #endregion
        public override string ToString()
        {
            // InvariantCulture keeps a period as the decimal separator, as in '1.5 x 2'.
            return string.Format(CultureInfo.InvariantCulture, "{0} x {1}", Width, Height);
        }
        #region IDeepCloneable<T>
        public virtual object DeepClone()
        {
            return new SizeFloat
            {
                Width = Width,
                Height = Height,
            };
        }
        #endregion
    }
}
