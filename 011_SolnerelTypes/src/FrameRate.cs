using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ServiceStack;
using System.Globalization;

namespace Solnerel.Types
{
    /// <summary>
    /// Represents a frame rate as a fraction.
    /// </summary>
    [Api(Description = "Frame rate fractional representation in frames per second.")]
    [DataContract]
    public class FrameRate : IEquatable<FrameRate>, IDeepCloneable
    {
        #region Constructor/Destructor

        /// <summary>
        /// Constructor to initialize object
        /// </summary>
        public FrameRate()
        {
            // A new instance is 0/1, a zero rate, so AsDouble and ToString never see a zero
            // denominator on a fresh object.
            this.Numerator = 0;
            this.Denominator = 1;
        }

        #endregion

        #region Data members

        /// <summary>
        /// Numerator part of the frame rate
        /// </summary>
        [ApiMember(Description = "Numerator part of the frame rate.", IsRequired = true, Name = "Numerator")]
        [DataMember]
        public int Numerator { get; set; }

        /// <summary>
        /// Denominator part of the frame rate
        /// </summary>
        [ApiMember(Description = "Denominator part of the frame rate.", IsRequired = true, Name = "Denominator")]
        [DataMember]
        public int Denominator { get; set; }

        #endregion

        #region Operator overloads

        /// <summary>
        /// Overload for == operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(FrameRate left, FrameRate right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Only one side can be null here, and checking it first keeps left.Equals from running
            // on null.
            if ((ReferenceEquals(left, null)) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// overload of != operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(FrameRate left, FrameRate right)
        {
            return !(left == right);
        }

        /// <summary>
        /// overload of &lt; operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator <(FrameRate left, FrameRate right)
        {
            // A zero denominator ranks above every rate with a non-zero one. The left operand is
            // tested first, so two zero denominators give false here and true in the > operator.
            if (left.Denominator == 0)
            {
                return false;
            }

            if (right.Denominator == 0)
            {
                return true;
            }

            // Rates are compared by value, so 30000/1001 (about 29.97) is less than 30/1, and 60/2
            // is neither less nor greater than 30/1.
            double leftValue = (double)left.Numerator / (double)left.Denominator;
            double rightValue = (double)right.Numerator / (double)right.Denominator;

            return leftValue < rightValue;
        }

        /// <summary>
        /// overload of &gt; operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator >(FrameRate left, FrameRate right)
        {
            // Mirrors the < operator: a zero denominator on the left always ranks higher.
            if (left.Denominator == 0)
            {
                return true;
            }

            if (right.Denominator == 0)
            {
                return false;
            }

            double leftValue = (double)left.Numerator / (double)left.Denominator;
            double rightValue = (double)right.Numerator / (double)right.Denominator;

            return leftValue > rightValue;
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
            return Equals(obj as FrameRate);
        }

        /// <summary>
        /// check if two object are equal
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(FrameRate other)
        {
            if (ReferenceEquals(other, null))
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

            // Numerator and denominator are compared separately, not their quotient, so 60/2 and
            // 30/1 are unequal here even though neither ranks above the other.
            return (this.Numerator == other.Numerator) &&
                   (this.Denominator == other.Denominator);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            int h = Numerator.GetHashCode();
            // Uses the same shift-and-add mixing as the other types, so 30/1 hashes to 120+1=121.
            h = ((h << 2) | (h >> 30)) + this.Denominator.GetHashCode();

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
            // With a zero denominator the raw fraction is printed instead of dividing.
            if (this.Denominator == 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", this.Numerator, this.Denominator);
            }
            else
            {
                // Prints two decimals with invariant group separators: 30000/1001 prints "29.97"
                // and 60/1 prints "60.00".
                return string.Format(CultureInfo.InvariantCulture, "{0:N2}", (double)this.Numerator / (double)this.Denominator);
            }
        }

        #endregion

        #region IDeepCloneable implementation

        /// <summary>
        /// Instanciate a deep clone of the object
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            return new FrameRate
            {
                Numerator = this.Numerator,
                Denominator = this.Denominator
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the frame rate as a double value
        /// </summary>
        /// <returns></returns>
        public double AsDouble()
        {
            // Division in double never throws: a zero denominator yields infinity, or NaN for 0/0.
            return (double)this.Numerator / (double)this.Denominator;
        }

        #endregion
    }
}
