namespace Utilities.Device
{
  /// <summary>
  /// Layout enum type.
  /// </summary>
  public enum Layout
  {
    /// <summary>
    /// Unknown layout
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// DualMask layout.
    /// </summary>
    L1x2 = 2,
    /// <summary>
    /// DualMask layout.
    /// </summary>
    L2x1 = 4,
    /// <summary>
    /// DualMask layout.
    /// </summary>
    DualMask = 15,
    /// <summary>
    /// TripleMask layout.
    /// </summary>
    L3x1 = 16,
    /// <summary>
    /// QuadMask layout.
    /// </summary>
    L2x2 = 32,
    /// <summary>
    /// The values are bit-like; DualMask 15 and QuadMask 240 are the OR of groups of values.
    /// </summary>
    L4x1 = 128,
    QuadMask = 240,
    /// <summary>
    /// There's no mask setup. 
    /// It must be the last value in the enum because it's used 
    /// for the comparisons in some argument checks.
    /// </summary>
    NoMask = 255
  }
}
