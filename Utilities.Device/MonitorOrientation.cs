/*
 * Values are rotation angles in degrees, e.g. Reverse is 180.
 */
namespace Utilities.Device
{
  public enum MonitorOrientation
  {
    Normal = 0,
    Clockwise = 90,
    Reverse = 180,
    Counterclockwise = 270
  }
}
