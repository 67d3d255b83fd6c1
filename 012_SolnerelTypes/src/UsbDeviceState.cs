/*
 * Enumerates the use state of a USB device as sequential uint values, one state at a time,
 * serialized through DataContract and described for the ServiceStack API by ApiMember.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
	/// <summary>
	/// Defines the current 'use' state of a USB device
	/// </summary>
	[DataContract]
	public enum USBDeviceState : uint
	{
		/// <summary>
		/// Detached is zero, so a newly created or unset state field reads as detached.
		/// </summary>
		[ApiMember (Name = "Detached", DataType = "UsbDeviceState", Description="Not attached to host OS and not virtualized and not restricted at the unit level anymore.")]
		[ApiMember(Name="Detached", DataType="UsbDeviceState", 
		           Description="Not attached to host OS and not virtualized and not restricted at the unit level anymore.")]
		[EnumMember]
		Detached		= 0,

		[ApiMember (Name = "Attached", DataType = "UsbDeviceState", Description="Attached to host OS on this unit.")]
		[ApiMember(Name="Attached", DataType="UsbDeviceState", 
		           Description="Attached to host OS on this unit.")]
		[EnumMember]
		Attached		= 1,

		/// <summary>
		/// Virtualized differs from Attached in that the device serves a host OS on another unit
		/// instead of this one.
		/// </summary>
		[ApiMember (Name = "Virtualized", DataType = "UsbDeviceState", Description="Attach to some other unit running HOST OS so it will be used on some other Rx unit.")]
		[ApiMember(Name="Virtualized", DataType="UsbDeviceState", 
		           Description="Attach to some other unit running HOST OS so it will be used on some other Rx unit.")]
		[EnumMember]
		Virtualized		= 2,

		/// <summary>
		/// Removed means the device cannot be used here, while Detached leaves it present but
		/// unbound.
		/// </summary>
		[ApiMember (Name = "Removed", DataType = "UsbDeviceState", Description="Not availabe because it's physically removed.")]
		[ApiMember(Name="Removed", DataType="UsbDeviceState", 
		           Description="Not availabe because it's physically removed or restricted at the unit level.")]
		[EnumMember]
		Removed			= 3
	}
}
