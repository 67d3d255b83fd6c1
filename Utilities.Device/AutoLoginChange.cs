namespace Utilities.Device
{
  /// <summary>
  /// Defines the supported user’s autologin states for a device.
  /// </summary>
  public enum AutoLoginChange
  {
    /// <summary>
    /// Returns an automatic login state that has never been set by the user.
    /// </summary>
    Uninitialized,
    /// <summary>
    /// Enables automatic login.
    /// </summary>
    Enabled,
    /// <summary>
    /// Disables automatic login.
    /// </summary>
    Disabled,
    /// <summary>
    /// Indicates the autologin was changed because a different user changed it.
    /// </summary>
    UserChanged
  }
}
