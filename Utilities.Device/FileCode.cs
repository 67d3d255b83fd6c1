/*
 * Gives each file kind a fixed integer code, 0 through 13; explicit values keep every code
 * unchanged if members are reordered.
 */
namespace Utilities.Device
{
  /// <summary>
  /// File code enum
  /// </summary>
  public enum FileCode
  {
    AutoLogin                           = 0,
    Users                               = 1,
    ResetOnLan                          = 2,
    BootMark                            = 3,
    RS232                               = 4,
    RS232_Status                        = 5,
    Environment                         = 6,
    KeyboardLayouts                     = 7,
    VolatileLoginUser                   = 8,
    Secrets                             = 9,
    NetworkBandwidthTestResults         = 10,
    WpaSupplicantConf                   = 11,
    WpaSupplicantCertIdentity           = 12,
    /// <summary>
    /// Highest code is 13; a duplicate number would alias an existing member.
    /// </summary>
    SiblingsUuids                       = 13,
  }
}
