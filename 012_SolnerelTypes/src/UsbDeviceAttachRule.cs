/*
 * Enumerates the rules for handling a USB device, backed by uint so each value fits an unsigned
 * 32-bit field. The values are sequential numbers, not bit flags, so one rule applies at a time.
 * DataContract and EnumMember let the values be serialized, and ApiMember supplies names and
 * descriptions to the ServiceStack API metadata.
 */
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
	/// <summary>
	/// Defines the rules for how to handle a device
	/// </summary>
	[DataContract]
	public enum USBDeviceAttachRule : uint
	{
		/// <summary>
		/// Default is zero, the value any unset field of this enum holds, so an unset rule means no
		/// change.
		/// </summary>
		[ApiMember (Name = "Default", DataType = "UsbDeviceAttachrule", Description = "Default rule value, will not change the rule.")]
		[ApiMember(Name="Default", DataType="UsbDeviceAttachrule", 
		           Description="Default rule value, will not change the rule.")]
		[EnumMember]
		Default			= 0,

		[ApiMember (Name = "Virtualize", DataType = "UsbDeviceAttachrule", Description="Virtualize the device.")]
		[ApiMember(Name="Virtualize", DataType="UsbDeviceAttachrule", 
		           Description="Virtualize the device.")]
		[EnumMember]
		Virtualize		= 1,

		[ApiMember (Name = "Attach", DataType = "UsbDeviceAttachrule", Description="Attach the device to its default driver.")]
		[ApiMember(Name="Attach", DataType="UsbDeviceAttachrule", 
		           Description="Attach the device to its default driver.")]
		[EnumMember]
		Attach			= 2,

		/// <summary>
		/// Follow ties the device to hotkey switching rather than to one fixed unit.
		/// </summary>
		[ApiMember (Name = "Follow", DataType = "UsbDeviceAttachrule", Description="Move the device wherever the hotkeys take it.")]
		[ApiMember(Name="Follow", DataType="UsbDeviceAttachrule", 
		           Description="Move the device wherever the hotkeys take it.")]
		[EnumMember]
		Follow			= 3,

		/// <summary>
		/// Detach is the only rule that also prepares the device for booting from it.
		/// </summary>
		[ApiMember (Name = "Detach", DataType = "UsbDeviceAttachrule", Description="Force the attached device to do a remote detach and then unbind it on this host OS if bound and put it in BUD mode so we can boot from it.")]
		[ApiMember(Name="Detach", DataType="UsbDeviceAttachrule", 
		           Description="Force the attached device to do a remote detach and then unbind it on this host OS if bound and put it in BUD mode so we can boot from it.")]
		[EnumMember]
		Detach			= 4
	}
}
