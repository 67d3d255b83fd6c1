using System;
using System.Globalization;
using System.Runtime.Serialization;

using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Frame rate fractional representation in frames per second.
    /// </summary>
    [DataContract]
    [Api(Description = "Frame rate fractional representation in frames per second.")]
    public class FrameRate : IEquatable<FrameRate>, IDeepCloneable
    {
        public FrameRate()
        {
            // The default is 0/1, a zero rate with a non-zero denominator, so AsDouble and
            // ToString give 0 rather than dividing by zero.
            Numerator = 0;
            Denominator = 1;
        }

        /// <summary>
        /// Numerator part of the frame rate.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Numerator", Description = "Numerator part of the frame rate.", IsRequired = true)]
        public int Numerator { get; set; } // numerator part of the frame rate

        /// <summary>
        /// Denominator part of the frame rate.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Denominator", Description = "Denominator part of the frame rate.", IsRequired = true)]
        public int Denominator { get; set; } // denominator part of the frame rate

        /// <summary>
        /// Operator ==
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
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }
            return left.Equals(right);
        }

        /// <summary>
        /// Operator !=
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(FrameRate left, FrameRate right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Operator &lt;
        /// 
        /// Return whether the left FrameRate is &lt; than the right FrameRate.
        /// 
        /// Note that the comparison is done using doubles.
        /// </summary>
        /// <param name="left">The left side of the operator.</param>
        /// <param name="right">The right side of the operator.</param>
        /// <returns>Return whether the left FrameRate is &lt; than the right FrameRate.</returns>
        public static bool operator <(FrameRate left, FrameRate right)
        {
            // A zero denominator counts as larger than any rate, so it is never less than the
            // right side. Two zero-denominator rates are neither less nor greater than each other.
            if (left.Denominator == 0)
            {
                return false;
            }
            // A right side with a zero denominator counts as larger, so any valid left rate is
            // less than it.
            if (right.Denominator == 0)
            {
                return true;
            }
            // Compares as doubles, so 30000/1001 (29.97) is less than 30/1. Fractions that only
            // differ past double precision would compare as neither less nor greater.
            return (double)left.Numerator / (double)left.Denominator < (double)right.Numerator / (double)right.Denominator;
        }

        /// <summary>
        /// Operator &gt;
        /// 
        /// Return whether the left FrameRate is &gt; than the right FrameRate.
        /// 
        /// Note that the comparison is done using doubles.
        /// </summary>
        /// <param name="left">The left side of the operator.</param>
        /// <param name="right">The right side of the operator.</param>
        /// <returns>Return whether the left FrameRate is &gt; than the right FrameRate.</returns>
        public static bool operator >(FrameRate left, FrameRate right)
        {
            // Mirrors operator <: a zero denominator on the left counts as the larger rate.
            if (left.Denominator == 0)
            {
                return true;
            }
            if (right.Denominator == 0)
            {
                return false;
            }
            return (double)left.Numerator / (double)left.Denominator > (double)right.Numerator / (double)right.Denominator;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FrameRate);
        }

        public bool Equals(FrameRate other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }
            // Compares the raw fields, so 60/2 and 30/1 are unequal here even though they are the
            // same rate.
            return Numerator == other.Numerator &&
                   Denominator == other.Denominator;
        }

        public override int GetHashCode()
        {
            var hash = Numerator.GetHashCode();
            // Rotates the numerator hash left by two bits, then adds the denominator hash.
            hash = ((hash << 2) | (hash >> (32 - 2))) + Denominator.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            // With a zero denominator the raw fraction is shown, because the division would give
            // infinity or NaN.
            if (Denominator == 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", Numerator, Denominator);
            }
            // Two decimals: 30000/1001 prints as 29.97.
            return string.Format(CultureInfo.InvariantCulture, "{0:N2}", Numerator / (double) Denominator);
        }

        public virtual object DeepClone()
        {
            return new FrameRate
            {
                Numerator = Numerator,
                Denominator = Denominator
            };
        }

        /// <summary>
        /// This does not guard the denominator. 0/0 gives NaN, and n/0 gives infinity.
        /// </summary>
        public double AsDouble()
        {
            return Numerator / (double)Denominator;
        }
    }
}
