namespace Utilities.Device
{
  /// <summary>
  /// Defines an authentication type.
  /// </summary>
  public enum AuthenticationType : int
  {
    /// <summary>
    /// Unknown authentication type.
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// Authentication type based on the EAP protocol.
    /// </summary>
    Eap = 1,
    /// <summary>
    /// Authentication type based on the NTLM protocol.
    /// </summary>
    Ntlm = 2,
    /// <summary>
    /// Authentication type based on the XAUTH protocol.
    /// </summary>
    Xauth = 3,
    /// <summary>
    /// Authentication type based on the IKE protocol.
    /// </summary>
    Ike = 4,
    /// <summary>
    /// Authentication type based on a public/private keys type.
    /// </summary>
    PrivateKey = 5,
    /// <summary>
    /// Authentication type based on PKCS#12.
    /// </summary>
    Pkcs12 = 6,
  }
}
