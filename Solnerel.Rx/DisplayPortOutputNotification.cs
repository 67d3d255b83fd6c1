/*
 * Display output flags split into a low-nibble state group and a high-nibble notification group,
 * each with a mask covering its four bits.
 */
using System;

namespace Solnerel.Rx
{
	[Flags]
	public enum DisplayPortOutputNotification
	{
		None = 0,
		IsGuest = 0x01,
		CanConnectUsb = 0x02,
		IsMaster = 0x04,
		UpdateStateMask = 0x0F,
		UsesFrameSizeMismatch = 0x10,
		UsesFrameRateMismatch = 0x20,
		UpdateNotificationMask = 0xF0,
	}
}
