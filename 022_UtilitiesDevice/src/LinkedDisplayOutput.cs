/*
 * Lists four display targets plus None; zero marks an unset value.
 */
namespace Utilities.Device
{
  public enum LinkedDisplayOutput
  {
    NotConfigured     = 0,
    None              = 1,
    Display0          = 2,
    Display1          = 3,
    Display2          = 4,
    Display3          = 5
  }
}
