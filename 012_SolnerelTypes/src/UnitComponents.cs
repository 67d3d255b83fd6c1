using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
	/// <summary>
	/// A list of components that must show up as hardware in the system before we enable the feature.
	/// </summary>
	[DataContract]
	[Flags]
	public enum UnitComponents
	{
		/// <summary>
		/// No components
		/// </summary>
		[EnumMemberAttribute()]
		Unknown	=0,
		/// <summary>
		/// The unit has a power switch that can put it into standby
		/// </summary>
		[EnumMemberAttribute()]
		HasPowerButton =1,
		/// <summary>
		/// The unit has an LCD display on it
		/// </summary>
		[EnumMemberAttribute()]
		HasLcdDisplay = 2,
		/// <summary>
		/// The unit has a chip that can support Wake on LAN
		/// </summary>
		[EnumMemberAttribute()]
		HasWakeOnLanHardware = 4,
		/// <summary>
		/// This unit has physical buttons on the unit that allow it to determine which source is 
		/// active on a Tx, etc.
		/// </summary>
		[EnumMemberAttribute()]
		HasPhysicalButtons = 8,
		/// <summary>
		/// This unit can act as a Tx (the video source)
		/// </summary>
		[EnumMemberAttribute()]
		HasTransmitterHardware = 16,
		/// <summary>
		/// This unit can act as an Rx (the monitor end point)
		/// </summary>
		[EnumMemberAttribute()]
		HasReceiverHardware = 32,
		/// <summary>
		/// This unit has the ability to stop Hdcp from working in certain situations, or even force it
		/// on if it is normally off to allow it to work with certain types of monitors.
		/// </summary>
		[EnumMemberAttribute()]
		HasHdcpCapacity = 64
	}
}
