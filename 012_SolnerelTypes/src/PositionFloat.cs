/*
 * Holds a mutable 2D point as two floats, compared with a tolerance rather than exactly, and
 * printed and cloned field by field.
 */
namespace Solnerel.Types
{
    using System.Runtime.Serialization;
    using System;
    using ServiceStack;

    [DataContract]
    [Api("Position in 2-dimensional space using floating point numbers.")]
    public class PositionFloat : IEquatable<PositionFloat>, IDeepCloneable
    {
        /// <summary>
        /// 2^-16, about 0.0000153, exactly representable as a float; Equals(PositionFloat) and the
        /// == operator use it.
        /// </summary>
        public static float DefaultTolerance { get; } = 1.0f / 65536;

        #region Members

        [DataMember]
        [ApiMember(Name = "X", Description = "Position on the X axis.", IsRequired = true)]
        public float X { get; set; }

        [DataMember]
        [ApiMember(Name = "Y", Description = "Position on the Y axis.", IsRequired = true)]
        public float Y { get; set; }

        #endregion
        #region IEquatable
        public static bool operator ==(PositionFloat left, PositionFloat right)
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

        public static bool operator !=(PositionFloat left, PositionFloat right)
        {
            return !(left == right);
        }

        public override bool Equals(System.Object obj)
        {
            // Check for null and compare run-time types.
            return this.Equals(obj as PositionFloat);
        }

        public bool Equals(PositionFloat other)
        {
            return this.Equals(other, DefaultTolerance);
        }

        public bool Equals(PositionFloat other, float tolerance)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // A derived instance never equals a base instance with the same coordinates.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Both differences must be strictly below the tolerance: X 1.0 against 1.00001 differs
            // by about 0.00001 and matches, but 1.0001 does not. A NaN coordinate never matches.
            // The test is not transitive: a can match b and b can match c while a and c differ.
            return System.Math.Abs(X - other.X) < tolerance &&
                System.Math.Abs(Y - other.Y) < tolerance;
        }

        public override int GetHashCode()
        {
            // Hashes the exact X and Y values, shifting X's hash left two bits, ORing in the same
            // hash shifted right 30 and adding Y's hash.
            int hash = X.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + Y.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            // Invariant culture keeps a dot as the decimal separator whatever the thread culture,
            // e.g. "(1.5, -2)".
            return System.String.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
        }
        #endregion

        #region IDeepCloneable
        public virtual object DeepClone()
        {
            return new PositionFloat()
            {
                X = this.X,
                Y = this.Y,
            };
        }
        #endregion
    }
}
