/*
 * Classifies an attached USB device into one of five kinds as a uint-backed enum. The values are
 * sequential rather than bit flags, so a multi-function device gets its own Composite value
 * instead of Keyboard and Mouse being combined. DataContract and EnumMember make the values
 * serializable, and ApiMember supplies name and description metadata to ServiceStack.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
	/// <summary>
	/// Defines the current type of an attached device
	/// </summary>
	[DataContract]
	public enum USBDeviceType : uint
	{
		/// <summary>
		/// DeviceType_Other is zero, so a device that is not classified, or a field left unset,
		/// falls into this value.
		/// </summary>
		[ApiMember (Name = "DeviceType_Other", DataType = "UsbDeviceType", 
			Description="Not attached to host OS and not virtualized and not restricted at " +
			            "the unit level anymore.")]
		[ApiMember(Name="DeviceType_Other", DataType="UsbDeviceType", 
		           Description="Not attached to host OS and not virtualized and not restricted at " +
		            "the unit level anymore.")]
		[EnumMember]
		DeviceType_Other		= 0,

		[ApiMember (Name = "DeviceType_Keyboard", DataType = "UsbDeviceType", Description="Defines device as a keyboard type.")]
		[ApiMember(Name="DeviceType_Keyboard", DataType="UsbDeviceType", 
		           Description="Defines device as a keyboard type.")]
		[EnumMember]
		DeviceType_Keyboard		= 1,

		[ApiMember (Name = "DeviceType_Mouse", DataType = "UsbDeviceType", Description="Defines device as a mouse type.")]
		[ApiMember(Name="DeviceType_Mouse", DataType="UsbDeviceType", 
		           Description="Defines device as a mouse type.")]
		[EnumMember]
		DeviceType_Mouse		= 2,

		/// <summary>
		/// Composite covers one device that exposes several functions at once.
		/// </summary>
		[ApiMember (Name = "DeviceType_Composite", DataType = "UsbDeviceType", Description="Defines device as a composite multi-function device type.")]
		[ApiMember(Name="DeviceType_Composite", DataType="UsbDeviceType", 
		           Description="Defines device as a composite multi-function device type.")]
		[EnumMember]
		DeviceType_Composite	= 3,

		/// <summary>
		/// Digitizer, the highest value, is 4; any value above it has no named member.
		/// </summary>
		[ApiMember (Name = "DeviceType_Digitizer", DataType = "UsbDeviceType", Description="Defines device as a digitizer device type.")]
		[ApiMember(Name="DeviceType_Digitizer", DataType="UsbDeviceType", 
		           Description="Defines device as a digitizer device type.")]
		[EnumMember]
		DeviceType_Digitizer	= 4
	}
}
