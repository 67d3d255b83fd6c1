namespace Solnerel.Types
{
	/// <summary>
	/// Detailed device type extensions
	/// </summary>
	public static class DetailedDeviceTypeExtensions
	{
		/// <summary>
		/// Indicates whether the device is a receiver.
		/// </summary>
		/// <param name="deviceType">The current device type.</param>
		/// <returns>True if the device is a receiver; false otherwise.</returns>
		public static bool IsReceiver(this DetailedDeviceType deviceType)
		{
			// Only the role bits are compared; format and capacity bits are ignored.
			return (deviceType & DetailedDeviceType.RoleMask) == DetailedDeviceType.ReceiverRole;
		}

		/// <summary>
		/// Indicates whether the device is a transmitter.
		/// </summary>
		/// <param name="deviceType">The current device type.</param>
		/// <returns>True if the device is a transmitter; false otherwise.</returns>
		public static bool IsTransmitter(this DetailedDeviceType deviceType)
		{
			return (deviceType & DetailedDeviceType.RoleMask) == DetailedDeviceType.TransmitterRole;
		}

		/// <summary>
		/// Indicates whether the device is an appliance.
		/// </summary>
		/// <param name="deviceType">The current device type.</param>
		/// <returns>True if the device is an appliance; false otherwise (ex.: board).</returns>
		public static bool IsAppliance(this DetailedDeviceType deviceType)
		{
			// Only the format bits are compared, so this and IsBoard can never both be true.
			return (deviceType & DetailedDeviceType.FormatMask) == DetailedDeviceType.ApplianceFormat;
		}

		/// <summary>
		/// Indicates whether the device is a board.
		/// </summary>
		/// <param name="deviceType">The current device type.</param>
		/// <returns>True if the device is a board; false otherwise.</returns>
		public static bool IsBoard(this DetailedDeviceType deviceType)
		{
			return (deviceType & DetailedDeviceType.FormatMask) == DetailedDeviceType.BoardFormat;
		}

		/// <summary>
		/// Indicates whether the device is a quad.
		/// </summary>
		/// <param name="deviceType">The current device type.</param>
		/// <returns>True if the device is a quad; false otherwise.</returns>
		public static bool IsQuad(this DetailedDeviceType deviceType)
		{
			// Only the capacity bits are compared, independent of role and format.
			return (deviceType & DetailedDeviceType.CapacityMask) == DetailedDeviceType.QuadCapacity;
		}

		/// <summary>
		/// Indicates whether the device is a dual.
		/// </summary>
		/// <param name="deviceType">The current device type.</param>
		/// <returns>True if the device is a dual; false otherwise.</returns>
		public static bool IsDual(this DetailedDeviceType deviceType)
		{
			return (deviceType & DetailedDeviceType.CapacityMask) == DetailedDeviceType.DualCapacity;
		}

		/// <summary>
		/// Indicates the number of HDMI port per the current device.
		/// </summary>
		/// <param name="deviceType">The current device type.</param>
		/// <returns>The number of input/output for the device.</returns>
		public static int VideoIOCount(this DetailedDeviceType deviceType)
		{
			// Devices that are neither dual nor quad report zero ports.
			if (IsDual(deviceType))
				return 2;
			if (IsQuad(deviceType))
				return 4;
			return 0;
		}
	}
}
