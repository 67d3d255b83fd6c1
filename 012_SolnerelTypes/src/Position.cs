/*
 * Holds an integer point and gives it value semantics. The == and != operators settle null and
 * same-reference cases, then defer to Equals, which requires the exact same runtime type and equal
 * X and Y. GetHashCode mixes the same two fields, so equal points hash alike. ToString prints the
 * point with invariant culture, and DeepClone returns a fresh Position with copied coordinates.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    [Api(Description = "Integer position in 2-dimensional space.")]
    [DataContract]
    public class Position : IEquatable<Position>, IDeepCloneable
    {
        #region Public Instance Properties

        [ApiMember(Name = "X", Description = "Position on the X axis.", IsRequired = true)]
        [DataMember]
        public int X { get; set; }

        [ApiMember(Name = "Y", Description = "Position on the Y axis.", IsRequired = true)]
        [DataMember]
        public int Y { get; set; }

        #endregion

        #region Operators

        [SuppressMessage(
            "Microsoft.Usage",
            "CA2225:OperatorOverloadsHaveNamedAlternates",
            Justification = "Equality overrides named correctly")]
        public static bool operator ==(Position left, Position right)
        {
            // The same reference, including two nulls, counts as equal without calling Equals.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // At this point at most one side can be null, so Equals is only reached with two
            // non-null operands.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        [SuppressMessage(
            "Microsoft.Usage",
            "CA2225:OperatorOverloadsHaveNamedAlternates",
            Justification = "Equality overrides named correctly")]
        public static bool operator !=(Position left, Position right)
        {
            // Defined through == so the two operators always agree.
            return !(left == right);
        }

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="Position"/> class.</summary>
        public Position()
        {
        }

        #endregion

        #region Public Instance Methods

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as Position);
        }

        /// <inheritdoc />
        public bool Equals(Position other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // An exact runtime type check: an instance of a type derived from Position never
            // equals a plain Position, even with the same X and Y.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return X == other.X &&
                Y == other.Y;
        }

        /// <inheritdoc />
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2303:DoNotHardcodeLocaleSpecificStrings",
            MessageId = "1",
            Justification = "Solnerel.Types is supposed to be language agnostic")]
        public override int GetHashCode()
        {
            int hash = X.GetHashCode();

            // Shifts the running hash left two bits, ORs in its value shifted right 30 bits, then
            // adds Y. For X = 3 and Y = 5 this gives 3 << 2 = 12 and 3 >> 30 = 0, so the hash is
            // 12 + 5 = 17.
            hash = (hash << 2 | hash >> 30) + Y.GetHashCode();

            return hash;
        }

        /// <inheritdoc />
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2303:DoNotHardcodeLocaleSpecificStrings",
            MessageId = "1",
            Justification = "Solnerel.Types is supposed to be language agnostic")]
        public override string ToString()
        {
            // Invariant culture keeps the text the same on every machine; X = -4 and Y = 7 give
            // "(-4, 7)".
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
        }

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            // Always builds a plain Position, so a derived type that does not override this gets a
            // base-type copy back.
            return new Position
            {
                X = X,
                Y = Y,
            };
        }
        #endregion
    }
}
