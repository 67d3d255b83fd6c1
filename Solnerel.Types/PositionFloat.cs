/*
 * Represents a point in 2D space with float coordinates and compares points within a tolerance,
 * not exactly. The == operator, Equals(object) and Equals(PositionFloat) all end in the
 * two-argument Equals using DefaultTolerance. ToString formats with the invariant culture, and
 * DeepClone copies both coordinates into a new instance.
 */
using ServiceStack;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
    [Serializable]
    [DataContract]
    [Api("Position in 2-dimensional space using floating point numbers.")]
    public class PositionFloat : IEquatable<PositionFloat>, IDeepCloneable
    {
        /// <summary>
        /// Default tolerance for comparing positions with values in the [0,1] interval:
        /// 2^-16 (about 1.5258789E-05).
        /// </summary>
        public static float DefaultTolerance { get; } = 1.5258789E-05f;

        [DataMember]
        [ApiMember(Name = "X", Description = "Position on the X axis.", IsRequired = true)]
        public float X { get; set; }

        [DataMember]
        [ApiMember(Name = "Y", Description = "Position on the Y axis.", IsRequired = true)]
        public float Y { get; set; }

        public static bool operator ==(PositionFloat left, PositionFloat right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(PositionFloat left, PositionFloat right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as PositionFloat);
        }

        public bool Equals(PositionFloat? other)
        {
            return Equals(other, DefaultTolerance);
        }

        /// <summary>
        /// Each axis must differ by strictly less than the tolerance. With the default, 0.5 against
        /// 0.50001 differs by about 1E-05 and is equal, while 0.5 against 0.5001 differs by 1E-04
        /// and is not. A NaN coordinate makes the comparison false, except against the same
        /// instance, which returns true earlier.
        /// </summary>
        public bool Equals(PositionFloat? other, float tolerance)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            return (Math.Abs(X - other.X) < tolerance &&
                Math.Abs(Y - other.Y) < tolerance);
        }

        public override int GetHashCode()
        {
            // The hash uses each coordinate's own float hash, shifting X left two bits before
            // adding Y.
            int hash = X.GetHashCode();
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += Y.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            // The invariant culture always writes a period as the decimal separator, for example
            // "(0.25, 0.75)".
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
        }

        public virtual object DeepClone()
        {
            return new PositionFloat()
            {
                X = X,
                Y = Y
            };
        }
    }
}
