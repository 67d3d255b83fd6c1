namespace Utilities.Device
{
  /// <summary>
  /// The reason a credentials got expired.
  /// </summary>
  public enum LogoutCause
  {
    /// <summary>
    /// Not for use.
    /// </summary>
    None,
    /// <summary>
    /// The authentication takes too much time.
    /// </summary>
    NotValidAnymore,
    /// <summary>
    /// The idle time exceeded the session duraction.
    /// </summary>
    Idle
  }
}
