using System;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
	/// <summary>
	/// Defines the USB Device Class for a USB device
	/// </summary>

	[DataContract (IsReference = false)]
	[Flags]
	public enum USBDeviceClass : uint
	{
		/// <summary>
		/// These are bit values, so a device may carry several classes ORed together, for example
		/// Audio | Hid = 0x000A. Zero means no class.
		/// </summary>
		[EnumMember] None		= 0,//Zero value is meaningless
		[EnumMember] Audio 	    = 0x0002,//USB_DEVICE_CLASS_AUDIO
		[EnumMember] Comm 	    = 0x0004,//USB_DEVICE_CLASS_COMMUNICATIONS
		[EnumMember] Hid 	    = 0x0008,//USB_DEVICE_CLASS_HUMAN_INTERFACE_DEVICE
		[EnumMember] Physical    = 0x0020,//USB_DEVICE_CLASS_PHYSICAL  
		[EnumMember] Still_Image = 0x0040,//USB_DEVICE_CLASS_STILL_IMAGE
		[EnumMember] Printer     = 0x0080,//USB_DEVICE_CLASS_PRINTER   
		[EnumMember] Mass_Storage= 0x0100,//USB_DEVICE_CLASS_MASS_STORAGE E.g.: USB Sticks
	}
}
