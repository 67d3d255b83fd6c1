namespace Utilities.Device
{
  public enum ProcessStartType
  {
    /// <summary>
    /// Launch is 0 and Wait is 1 by declaration order, so reordering changes stored values.
    /// </summary>
    Launch,
    Wait
  }
}
