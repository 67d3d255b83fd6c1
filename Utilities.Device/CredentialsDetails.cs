using System;

namespace Utilities.Device
{
  /// <summary>
  /// Classify a credentials based on its rights granted by the authentication
  /// server.
  /// </summary>
  [Flags]
  public enum CredentialsDetails : int
  {
    /// <summary>
    /// Not for use.
    /// </summary>
    None = 0,
    /// <summary>
    /// Not for use.
    /// </summary>
    Remote = 1,
    /// <summary>
    /// Not for use. Also used as a mask in some case, but not the really the flag.
    /// </summary>
    Authorized = 2,
    /// <summary>
    /// Not for use.
    /// </summary>
    Mimic = 4,
    /// <summary>
    /// Not for use.
    /// </summary>
    Sibling = 8,
    /// <summary>
    /// Not for use.
    /// In simulation mode, this is the flag that says the credentials is not valid anymore.
    /// </summary>
    NotValidAnymore = 16,
    /// <summary>
    /// Not for use.
    /// In simulation mode, this is the flag that says the credentials is not valid anymore because of 
    /// idle time exceeded.
    /// </summary>
    IdleLogout = 32,
    Crypted = 64,
    NoPassword = 128,
  }
}
