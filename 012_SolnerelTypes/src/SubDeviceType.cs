namespace Solnerel.Types
{
	/// <summary>
	/// Represents the different types of devices resident on Solnerel products.
	/// </summary>
	public enum SubDeviceType
	{
		/// <summary>
		/// Invalid value for SubDeviceType.
		/// </summary>
		Invalid = 0x0,

		/// <summary>
		/// A SamuraiV2 chip is installed 
		/// </summary>
		Sv2Chip = 0x1,

		/// <summary>
		/// The Fpga chip is installed
		/// </summary>
		Fpga = 0x2,

		/// <summary>
		/// This device type isn't known.  It could be a low level
		///	i2c, spi, etc device.
		/// </summary>
		Unknown = 0x3
	}
}
