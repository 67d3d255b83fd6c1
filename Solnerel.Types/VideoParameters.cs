using System;
using System.Runtime.Serialization;
using ServiceStack;


namespace Solnerel.Types
{
#region Video parameters
/// <summary>
/// Description of video timings
/// </summary>
[DataContract, Serializable]
[Api("Detailed video parameters.")]
public class VideoParameters : IEquatable<VideoParameters>, IDeepCloneable
{
    #region Properties
    /// <summary>
    /// Video mode associated to these parameters. .
    /// </summary>
    [DataMember, ApiMember(Name="Mode", Description="Video mode.", IsRequired=true)]
    public VideoMode Mode { get; set; }

    /// <summary>
    /// Pixel clock (frequency of the video clock) in kHz.
    /// </summary>
    [DataMember, ApiMember(Name="PixelClock", Description="Pixel clock (in kHz).", IsRequired=true)]
    public Int32 PixelClock { get; set; }

    /// <summary>
    /// Horizontal front porch in pixels.
    /// </summary>
    [DataMember, ApiMember(Name="HorizontalFrontPorch", Description="Horizontal front porch (in pixels).", IsRequired=true)]
    public Int32 HorizontalFrontPorch { get; set; }

    /// <summary>
    /// Horizontal back porch in pixels.
    /// </summary>
    [DataMember, ApiMember(Name="HorizontalBackPorch", Description="horizontal back porch (in pixels).", IsRequired=true)]
    public Int32 HorizontalBackPorch { get; set; }

    /// <summary>
    /// Horizontal synchronisation in pixels.
    /// </summary>
    [DataMember, ApiMember(Name="HorizontalSync", Description="Horizontal sync (in pixels).", IsRequired=true)]
    public Int32 HorizontalSync { get; set; }

    /// <summary>
    /// Vertical front porch in lines.
    /// </summary>
    [DataMember, ApiMember(Name="VerticalFrontPorch", Description="Vertical front porch (in lines).", IsRequired=true)]
    public Int32 VerticalFrontPorch { get; set; }

    /// <summary>
    /// Vertical back porch in lines.
    /// </summary>
    [DataMember, ApiMember(Name="VerticalBackPorch", Description="Vertical back porch (in lines).", IsRequired=true)]
    public Int32 VerticalBackPorch { get; set; }

    /// <summary>
    /// Vertical synchronisation in lines.
    /// </summary>
    [DataMember, ApiMember(Name="VerticalSync", Description="Vertical sync (in lines).", IsRequired=true)]
    public Int32 VerticalSync { get; set; }

    /// <summary>
    /// True if the video has a positive horizontal synchronisation.
    /// </summary>
    [DataMember, ApiMember(Name="HorizontalSyncPolarity", Description="Indicates whether the horizontal sync polarity is positive.", IsRequired=true)]
    public Boolean HorizontalSyncPolarity { get; set; }

    /// <summary>
    /// True if the video has a positive vertical synchronisation.
    /// </summary>
    [DataMember, ApiMember(Name="VerticalSyncPolarity", Description="Indicates whether the vertical sync polarity is positive.", IsRequired=true)]
    public Boolean VerticalSyncPolarity { get; set; }
    #endregion // Properties

    #region Operators
    /// <summary>
    /// Overrides the equality operator.
    /// </summary>
    /// <param name="left">Left hand operand.</param>
    /// <param name="right">Right hand operand.</param>
    /// <returns>True if objects are well identical.</returns>
    public static bool operator == (VideoParameters left, VideoParameters right)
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
    public static bool operator != (VideoParameters left, VideoParameters right)
    {
      return !(left == right);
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
      return Equals(obj as VideoParameters);
    }

    /// <summary>
    /// Checks to see if VideoParameters object is equal to this instance.
    /// </summary>
    /// <param name="other">VideoParameters object being compared to this instance.</param>
    /// <returns>True if VideoParameters object is equal to this instance, false otherwise.</returns>
    public bool Equals (VideoParameters other)
    {
      if ((object) other == null) return false;

      if (ReferenceEquals(this, other)) return true;

      if ( GetType() != other.GetType() ) return false;


      // Mode is compared with its own == operator, so two null modes are equal and the rest of the
      // timings decide.
      return Mode == other.Mode &&
             PixelClock == other.PixelClock &&
             HorizontalFrontPorch == other.HorizontalFrontPorch &&
             HorizontalBackPorch == other.HorizontalBackPorch &&
             HorizontalSync == other.HorizontalSync &&
             VerticalFrontPorch == other.VerticalFrontPorch &&
             VerticalBackPorch == other.VerticalBackPorch &&
             VerticalSync == other.VerticalSync &&
             HorizontalSyncPolarity == other.HorizontalSyncPolarity &&
             VerticalSyncPolarity == other.VerticalSyncPolarity;
    }

    /// <summary>
    /// Returns the hashcode for this instance.
    /// </summary>
    /// <returns>The hashcode for this instance</returns>
    public override Int32 GetHashCode ()
    {
      // Each member is rotated in by two bits, in the same order as Equals. Keep this list in step
      // with Equals whenever a timing field is added.
      var returnValue = Mode?.GetHashCode() ?? 0;
      unchecked
      {
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + PixelClock.GetHashCode();
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + HorizontalFrontPorch.GetHashCode();
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + HorizontalBackPorch.GetHashCode();
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + HorizontalSync.GetHashCode();
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + VerticalFrontPorch.GetHashCode();
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + VerticalBackPorch.GetHashCode();
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + VerticalSync.GetHashCode();
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + HorizontalSyncPolarity.GetHashCode();
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + VerticalSyncPolarity.GetHashCode();
      }
      return returnValue;
    }

    /// <summary>
    /// Returns a human readable representation of the video parameters.
    /// </summary>
    /// <returns>The human readable representation.</returns>
    public override string ToString()
    {
      // Polarities print as "positive" or "negative" rather than as true or false.
      return "Mode = " + (Mode?.ToString() ?? "missing!") + 
          ", PixelClock = " + PixelClock + 
          ", " + string.Format("Horizontal front porch = {0}, Horizontal back porch = {1}, Horizontal sync = {2}, ", HorizontalFrontPorch, HorizontalBackPorch, HorizontalSync) +
          string.Format("Vertical front porch = {0}, Vertical back porch = {1}, Vertical sync = {2}, ", VerticalFrontPorch, VerticalBackPorch, VerticalSync) +
          "Horizontal Sync Polarity = " + (HorizontalSyncPolarity ? "positive" : "negative") +
          ", Vertical Sync Polarity = " + (VerticalSyncPolarity ? "positive" : "negative");
    }

    /// <summary>
    /// Performs a deep copy of a VideoParameters. This method is added to clone API context not retaining reference
    /// through internal references. Any child added to this type shall be cloned.
    /// </summary>
    /// <returns>A new object exactly identical to the reference one.</returns>
    public virtual object DeepClone()
    {
      // Mode is cloned deeply. The other members are value types and are copied as they are.
      return new VideoParameters
      {
        Mode = Mode?.DeepClone() as VideoMode,
        PixelClock = PixelClock,
        HorizontalFrontPorch = HorizontalFrontPorch,
        HorizontalBackPorch = HorizontalBackPorch,
        HorizontalSync = HorizontalSync,
        VerticalFrontPorch = VerticalFrontPorch,
        VerticalBackPorch = VerticalBackPorch,
        VerticalSync = VerticalSync,
        HorizontalSyncPolarity = HorizontalSyncPolarity,
        VerticalSyncPolarity = VerticalSyncPolarity,
      };
    }
    #endregion // Methods
}
#endregion // Video parameters
}
