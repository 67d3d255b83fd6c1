using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;


namespace Solnerel.Types
{
#region Video mode
/// <summary>
/// Detailed timing settings of a video mode.
/// </summary>
[DataContract, Serializable]
[Api("Video mode basic characteristics.")]
public class VideoMode : IEquatable<VideoMode>, IDeepCloneable
{
    #region Properties
    /// <summary>
    /// Horizontal and vertical size in pixels of an active frame.
    /// </summary>
    [DataMember, ApiMember(Name="FrameSize", Description="Video frame size in pixels.", IsRequired=true)]
    public Size FrameSize { get; set; }

    /// <summary>
    /// Frame rate of the video stream.
    /// </summary>
    [DataMember, ApiMember(Name="FrameRate", Description="Video frame rate in frames per second.", IsRequired=true)]
    public FrameRate FrameRate { get; set; }

    /// <summary>
    /// True if the video stream is using interlaced encoding.
    /// </summary>
    [DataMember, ApiMember(Name="IsInterlaced", Description="Indicates whether the video is interlaced.", IsRequired=true)]
    public Boolean IsInterlaced { get; set; }
    #endregion // Properties

    #region Operators
    /// <summary>
    /// Overrides the equality operator.
    /// </summary>
    /// <param name="left">Left hand operand.</param>
    /// <param name="right">Right hand operand.</param>
    /// <returns>True if objects are well identical.</returns>
    public static bool operator == (VideoMode left, VideoMode right)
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
    public static bool operator != (VideoMode left, VideoMode right)
    {
      return !(left == right);
    }

    /// <summary>
    /// Overrides the 'lower than' operator.
    /// </summary>
    /// <param name="left">Left hand operand.</param>
    /// <param name="right">Right hand operand.</param>
    /// <returns>True if this object is smaller than the other.</returns>
    public static bool operator < (VideoMode left, VideoMode right)
    {
      // Orders by width, then height, then frame rate. A null FrameSize or FrameRate on either
      // side throws here.
      if (left.FrameSize.Width == right.FrameSize.Width)
      {
        if (left.FrameSize.Height == right.FrameSize.Height)
        {
          // same video frame size, compare on frame rate, the higher the better
          return left.FrameRate < right.FrameRate;
        }

        // same width but different height, compare on height, the higher the better
        return left.FrameSize.Height < right.FrameSize.Height;
      }

      // different width, compare on width the higher the better
      return left.FrameSize.Width < right.FrameSize.Width;
    }

    /// <summary>
    /// Overrides the 'greater than' operator.
    /// </summary>
    /// <param name="left">Left hand operand.</param>
    /// <param name="right">Right hand operand.</param>
    /// <returns>True if this object is greater than the other.</returns>
    public static bool operator > (VideoMode left, VideoMode right)
    {
      if (left.FrameSize.Width == right.FrameSize.Width)
      {
        if (left.FrameSize.Height == right.FrameSize.Height)
        {
          // same video frame size, compare on frame rate, the higher the better
          return left.FrameRate > right.FrameRate;
        }

        // same width but different height, compare on height, the higher the better
        return left.FrameSize.Height > right.FrameSize.Height;
      }

      // different width, compare on width the higher the better
      return left.FrameSize.Width > right.FrameSize.Width;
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
      return Equals(obj as VideoMode);
    }

    /// <summary>
    /// Checks to see if VideoMode object is equal to this instance.
    /// </summary>
    /// <param name="other">VideoMode object being compared to this instance.</param>
    /// <returns>True if VideoMode object is equal to this instance, false otherwise.</returns>
    public bool Equals (VideoMode other)
    {
      if ((object) other == null) return false;

      if (ReferenceEquals(this, other)) return true;

      if ( GetType() != other.GetType() ) return false;

      // Members are compared with their own == operators, so two null sizes or two null rates
      // count as equal.
      return FrameSize == other.FrameSize && 
             FrameRate == other.FrameRate && 
             IsInterlaced == other.IsInterlaced;
    }

    /// <summary>
    /// Returns the hashcode for this instance.
    /// </summary>
    /// <returns>The hashcode for this instance</returns>
    public override Int32 GetHashCode ()
    {
      // Null members hash as 0, so a mode with missing parts still hashes, matching the
      // null-tolerant equality above.
      var returnValue = FrameSize?.GetHashCode() ?? 0;
      unchecked
      {
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + (FrameRate?.GetHashCode() ?? 0);
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + IsInterlaced.GetHashCode();
      }
      return returnValue;
    }

    /// <summary>
    /// Returns a human readable representation of the video mode.
    /// </summary>
    /// <returns>The human readable representation.</returns>
    public override string ToString()
    {
      // Missing members print as "missing!" rather than throwing.
      return string.Format(CultureInfo.InvariantCulture, 
          "Frame size = {0}, Frame rate = {1} interlaced = {2}",
          FrameSize?.ToString() ?? "missing!",
          FrameRate?.ToString() ?? "missing!",
          IsInterlaced);
    }

    /// <summary>
    /// Performs a deep copy of a VideoMode. This method is added to clone API context not retaining reference
    /// through internal references. Any child added to this type shall be cloned.
    /// </summary>
    /// <returns>A new object exactly identical to the reference one.</returns>
    public virtual object DeepClone()
    {
      // Children are cloned, not shared, so changing the copy's size or rate leaves this instance
      // untouched.
      return new VideoMode
      {
        FrameSize = FrameSize?.DeepClone() as Size,
        FrameRate = FrameRate?.DeepClone() as FrameRate,
        IsInterlaced = IsInterlaced
      };
    }

    /// <summary>
    /// Verify loose equality between two video modes, comparing frame rates rounded to the nearest integer.
    /// </summary>
    /// <param name="other">Video mode to compare to.</param>
    /// <returns>True if frame sizes, rounded frame rates and interlacing are equal.</returns>
    public bool IsLooselyEqualTo(VideoMode other)
    {
      // Width, height and rate are each rounded to the nearest integer, so 59.94 and 60 match, and
      // so do 1000/1001 and 1. Missing parts count as 0.
      return other != null &&
             (int) Math.Round(FrameSize?.Width ?? 0.0) == (int)Math.Round(other?.FrameSize?.Width ?? 0.0) &&
             (int) Math.Round(FrameSize?.Height ?? 0.0) == (int)Math.Round(other?.FrameSize?.Height ?? 0.0) &&
             (int) Math.Round(FrameRate?.AsDouble() ?? 0.0) == (int)Math.Round(other?.FrameRate?.AsDouble() ?? 0.0) &&
             IsInterlaced == other.IsInterlaced;
    }
    #endregion // Methods
}
#endregion // Video mode
}
