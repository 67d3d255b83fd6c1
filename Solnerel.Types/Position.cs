/*
 * Mutable integer point with value equality, a shift-and-add hash, a deep copy and a
 * culture-invariant "(X, Y)" text form; == and Equals(object) both defer to the typed Equals.
 */
namespace Solnerel.Types
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using ServiceStack;

    /// <summary>
    /// Integer position in 2-dimensional space.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("Integer position in 2-dimensional space.")]
    public class Position : IEquatable<Position>, IDeepCloneable
    {
        #region Constructors

        public Position()
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Position on the X axis.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "X", Description = "Position on the X axis.", IsRequired = true)]
        public int X { get; set; }

        /// <summary>
        /// Position on the Y axis.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Y", Description = "Position on the Y axis.", IsRequired = true)]
        public int Y { get; set; }

        #endregion

        #region Public operators

        /// <summary>
        /// Same reference or two nulls are equal; exactly one null is unequal; otherwise X and Y
        /// decide through Equals.
        /// </summary>
        public static bool operator ==(Position left, Position right)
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

        public static bool operator !=(Position left, Position right)
        {
            return !(left == right);
        }

        #endregion

        #region Overrides of Object

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Position);
        }

        #endregion

        #region Implementation of IEquatable<Position>

        public bool Equals(Position other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Runtime types must match exactly, so a derived-class instance never equals a plain
            // Position.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return this.X == other.X && this.Y == other.Y;
        }

        /// <summary>
        /// Shifts X's hash left by two, ORs in X shifted right by 30 and adds Y's hash; for X 1 and
        /// Y 2 that is 4 plus 2, giving 6.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = this.X.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.Y.GetHashCode();
            return hash;
        }

        #endregion

        #region Implementation of IDeepCloneable

        /// <summary>
        /// Both fields are ints, so copying them gives a fully independent object.
        /// </summary>
        public virtual object DeepClone()
        {
            return new Position()
            {
                X = this.X,
                Y = this.Y,
            };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Invariant culture keeps the text the same across locales, e.g. X 3 and Y -4 give "(3,
        /// -4)".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", this.X, this.Y);
        }

        #endregion
    }
}
