/*
 * Defines five ordered integer levels for USB event kinds, OSD at zero through NoInterest at four.
 */
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Utilities.Device;

namespace Solnerel.Rx
{
	internal enum USBPriority
	{
		OSD						= 0,
		SwitchHK				= 1,
		AddRemove				= 2,
		ShareUnshare			= 3,
		NoInterest				= 4
	}
}
