using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Transmitter statistics.
    /// </summary>
    [DataContract]
    [Api(Description = "TxStatistics from a transmitter.")]
    public sealed class TxStatistics : DeviceStatistics, System.IEquatable<TxStatistics> , IDeepCloneable
    {
        #region Construction

        /// <summary>
        /// Creates an instance of TxStatistics.
        /// </summary>
        public TxStatistics()
        {
        }
        #endregion

        #region Operator
        /// <summary>
        /// Returns instance of left is equal to right.
        /// </summary>
        /// <param name="left">Instance of TxStatistics</param>
        /// <param name="right">Instance of TxStatistics</param>
        /// <returns>True if left is equal to right.</returns>
        public static bool operator ==(TxStatistics left, TxStatistics right)
        {
            // Two null references are reference-equal, so null == null yields true here.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // The casts to object keep this test from recursing into this operator.
            if (((object)left) == null || ((object)right) == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Returns instance of left is different from right.
        /// </summary>
        /// <param name="left">Instance of TxStatistics</param>
        /// <param name="right">Instance of TxStatistics</param>
        /// <returns>True if left is not equal to right.</returns>
        public static bool operator !=(TxStatistics left, TxStatistics right)
        {
            // Defined through == so the two operators always agree.
            return !(left == right);
        }
        #endregion

        #region Equality
        /// <summary>
        /// Checks whether that obj is of type TxStatistics and is then equal to that instance.
        /// </summary>
        /// <param name="obj">Another instance.</param>
        /// <returns>True if instances are the same.</returns>
        public override bool Equals(object obj)
        {
            // A null or a non-TxStatistics argument becomes null and compares unequal.
            return Equals(obj as TxStatistics);
        }

        /// <summary>
        /// Checks whether that instance is the same as this instance.
        /// </summary>
        /// <param name="other">Another instance of TxStatistics.</param>
        /// <returns>True if instances are the same.</returns>
        public bool Equals(TxStatistics other)
        {
            // This uses the overloaded == with a null right side, which returns false without
            // calling Equals again.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // TxStatistics is sealed, so this test only rejects instances whose runtime type
            // differs.
            if (GetType() != other.GetType())
                return false;

            // TxStatistics adds no data members, so equality rests entirely on the
            // DeviceStatistics members.
            return base.Equals(other);
        }

        /// <summary>
        /// Returns hash code of all data members of instance.
        /// </summary>
        /// <returns>Hash code of all data members of instance.</returns>
        public override int GetHashCode()
        {
            // This matches Equals, which also defers entirely to the base class, so equal
            // instances always hash the same.
            return base.GetHashCode();
        }
        #endregion

        #region Copy
        /// <summary>
        /// Copies values of data members of instance to obj.
        /// </summary>
        /// <param name="obj">Target instance.</param>
        /// <returns>Instance of obj containing cloned values.</returns>
        public TxStatistics DeepClone(TxStatistics obj)
        {
            // The result comes from the base copy cast back with as, so it is null if the base
            // returns an object of another type.
            return base.DeepClone(obj) as TxStatistics;
        }

        /// <summary>
        /// Creates a new instance of TxStatistics a copies values of data members of current instance.
        /// </summary>
        /// <returns>A copied instance of TxStatistics.</returns>
        public override object DeepClone()
        {
            return DeepClone(new TxStatistics());
        }
        #endregion

        #region Convert
        /// <summary>
        /// Converts enums to readable strings.
        /// </summary>
        /// <returns>String.</returns>
        public override string ToString()
        {
            return base.ToString();
        }
        #endregion
    }
}
