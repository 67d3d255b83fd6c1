using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;


namespace Solnerel.Types
{
#region Frame rate
/// <summary>
/// Frame rate of a video.
/// </summary>
[DataContract, Serializable]
[Api("Frame rate fractional representation in frames per second.")]
public class FrameRate : IEquatable<FrameRate>, IDeepCloneable
{
    #region Properties
    /// <summary>
    /// Numerator part of the frame rate.
    /// </summary>
    [DataMember, ApiMember(Name="Numerator", Description="Numerator part of the frame rate.", IsRequired=true)]
    public Int32 Numerator { get; set; }

    /// <summary>
    /// Denominator part of the frame rate.
    /// </summary>
    [DataMember, ApiMember(Name="Denominator", Description="Denominator part of the frame rate.", IsRequired=true)]
    public Int32 Denominator { get; set; }
    #endregion // Properties

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the FrameRate class.
    /// </summary>
    public FrameRate() {
      // Zero over one, so a new instance reads as a rate of 0 and AsDouble and ToString do not
      // divide by zero.
      Numerator = 0;
      Denominator = 1;
    }
    #endregion // Constructors

    #region Operators
    /// <summary>
    /// Overrides the equality operator.
    /// </summary>
    /// <param name="left">Left hand operand.</param>
    /// <param name="right">Right hand operand.</param>
    /// <returns>True if objects are well identical.</returns>
    public static bool operator == (FrameRate left, FrameRate right)
    {
      if (ReferenceEquals(left, right)) return true;

      if ((object) left == null || (object) right == null) return false;

      return left.Equals(right);
    }

    /// <summary>
    /// Overrides the different operator.
    /// </summary>
    /// <param name="left">Left hand operand.</param>
    /// <param name="right">Right hand operand.</param>
    /// <returns>True if objects are not identical.</returns>
    public static bool operator != (FrameRate left, FrameRate right)
    {
      return !(left == right);
    }

    /// <summary>
    /// Overrides the 'lower than' operator.
    /// </summary>
    /// <param name="left">Left hand operand.</param>
    /// <param name="right">Right hand operand.</param>
    /// <returns>True if this object is smaller than the other.</returns>
    public static bool operator < (FrameRate left, FrameRate right)
    {
      // A zero denominator counts as greater than any rate, so it is never lower, and it beats
      // every rate on the right side. Neither operand may be null.
      if (left.Denominator == 0)
      {
        return false;
      }
      if (right.Denominator == 0)
      {
        return true;
      }
      // Compared as doubles, so 30000/1001 (about 29.97) sorts below 30/1, while different
      // fractions with the same value are neither lower nor greater.
      return (double)left.Numerator / left.Denominator < (double)right.Numerator / right.Denominator;
    }

    /// <summary>
    /// Overrides the 'greater than' operator.
    /// </summary>
    /// <param name="left">Left hand operand.</param>
    /// <param name="right">Right hand operand.</param>
    /// <returns>True if this object is greater than the other.</returns>
    public static bool operator > (FrameRate left, FrameRate right)
    {
      // Mirrors the 'lower than' rule: a zero denominator on the left is always greater, even when
      // both sides have one.
      if (left.Denominator == 0)
      {
        return true;
      }
      if (right.Denominator == 0)
      {
        return false;
      }
      return (double)left.Numerator / left.Denominator > (double)right.Numerator / right.Denominator;
    }
    #endregion // Operators

    #region Methods
    /// <summary>
    /// Checks to see if object is equal to this instance.
    /// </summary>
    /// <param name="obj">Object being compared to this instance.</param>
    /// <returns> True if object is equal to this instance, false otherwise.</returns>
    public override bool Equals (object obj)
    {
      return Equals(obj as FrameRate);
    }

    /// <summary>
    /// Checks to see if FrameRate object is equal to this instance.
    /// </summary>
    /// <param name="other">FrameRate object being compared to this instance.</param>
    /// <returns>True if FrameRate object is equal to this instance, false otherwise.</returns>
    public bool Equals (FrameRate other)
    {
      if ((object) other == null) return false;

      if (ReferenceEquals(this, other)) return true;

      if ( GetType() != other.GetType() ) return false;

      // Members are compared as stored, so 60/1 and 120/2 are not equal even though they order as
      // the same rate.
      return Numerator == other.Numerator && Denominator == other.Denominator;
    }

    /// <summary>
    /// Returns the hashcode for this instance.
    /// </summary>
    /// <returns>The hashcode for this instance</returns>
    public override int GetHashCode ()
    {
      // Rotates the hash left by two bits before adding the next member, so swapped values such as
      // 1/2 and 2/1 usually hash apart.
      var returnValue = Numerator.GetHashCode();
      unchecked
      {
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + Denominator.GetHashCode();
      }
      return returnValue;
    }

    /// <summary>
    /// Returns a human readable representation of the frame rate.
    /// </summary>
    /// <returns>The human readable representation.</returns>
    public override string ToString()
    {
      // Only a zero denominator is printed as a raw fraction. Any other rate prints as a decimal
      // with two places, so 30000/1001 shows as "29.97".
      return (Denominator == 0) ? 
        string.Format(CultureInfo.InvariantCulture, "{0}/{1}", Numerator, Denominator) :
        string.Format(CultureInfo.InvariantCulture, "{0:N2}", ((double) Numerator / Denominator));
    }

    /// <summary>
    /// Performs a deep copy of a FrameRate. This method is added to clone API context not retaining reference
    /// through internal references. Any child added to this type shall be cloned.
    /// </summary>
    /// <returns>A new object exactly identical to the reference one.</returns>
    public virtual object DeepClone()
    {
      return new FrameRate
      {
        Numerator = Numerator,
        Denominator = Denominator
      };
    }

    /// <summary>
    /// Convert to a double number.
    /// </summary>
    /// <returns>Frame rate expressed as a double.</returns>
    public double AsDouble()
    {
      // A zero denominator gives infinity or NaN here rather than an exception, since the division
      // is done in double.
      return (double)Numerator / Denominator;
    }
    #endregion // Methods
}
#endregion // Frame rate
}
