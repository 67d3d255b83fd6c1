namespace Solnerel.Types
{
#region Extension
/// <summary>
/// Extension functions to detailed device type
/// </summary>
public static class DetailedDeviceTypeExtensions
{
    /// <summary>
    /// Checks to see if detailed device type object defines a receiver
    /// </summary>
    /// <returns>True if detailed device type defines a receiver, false otherwise.</returns>
    public static bool IsReceiver(this DetailedDeviceType deviceType)
    {
      // Only the role bits are tested, so format and capacity bits do not change the result.
      return ((deviceType & DetailedDeviceType.RoleMask) == DetailedDeviceType.ReceiverRole);
    }

    /// <summary>
    /// Checks to see if detailed device type object defines a transmitter
    /// </summary>
    /// <returns>True if detailed device type defines a transmitter, false otherwise.</returns>
    public static bool IsTransmitter(this DetailedDeviceType deviceType)
    {
      return ((deviceType & DetailedDeviceType.RoleMask) == DetailedDeviceType.TransmitterRole);
    }

    /// <summary>
    /// Checks to check if detailed device type object defines an appliance
    /// </summary>
    /// <returns>True if detailed device type defines an appliance, false otherwise.</returns>
    public static bool IsAppliance(this DetailedDeviceType deviceType)
    {
      // Only the format bits are tested, independent of the role.
      return ((deviceType & DetailedDeviceType.FormatMask) == DetailedDeviceType.ApplianceFormat);
    }

    /// <summary>
    /// Checks to see if detailed device type object defines a board
    /// </summary>
    /// <returns>True if detailed device type defines a board, false otherwise.</returns>
    public static bool IsBoard(this DetailedDeviceType deviceType)
    {
      return ((deviceType & DetailedDeviceType.FormatMask) == DetailedDeviceType.BoardFormat);
    }

    /// <summary>
    /// Checks to see if detailed device type object defines a quad
    /// </summary>
    /// <returns>True if detailed device type defines a quad, false otherwise.</returns>
    public static bool IsQuad(this DetailedDeviceType deviceType)
    {
      // Only the capacity bits are tested.
      return ((deviceType & DetailedDeviceType.CapacityMask) == DetailedDeviceType.QuadCapacity);
    }

    /// <summary>
    /// Checks to see if detailed device type object defines a dual
    /// </summary>
    /// <returns>True if detailed device type defines a dual, false otherwise.</returns>
    public static bool IsDual(this DetailedDeviceType deviceType)
    {
      return ((deviceType & DetailedDeviceType.CapacityMask) == DetailedDeviceType.DualCapacity);
    }

    /// <summary>
    /// Returns the number of VideoIO connectors of a appliance/board (TX or RX). 
    /// Returns zero if the object doesn't represent an existing hardware.
    /// </summary>
    public static int VideoIOCount(this DetailedDeviceType deviceType)
    {
      // Dual gives 2 and quad gives 4. Any other capacity gives 0.
      return IsDual(deviceType) ? 2 : (IsQuad(deviceType)) ? 4 : 0;
    }
}
#endregion // Extension
}
