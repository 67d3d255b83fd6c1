/*
 * Adds a timed query for the display video parameters of any IXDisplayInfo module, read through
 * the module's native handle.
 */
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device.XDirect
{
	public static class XDisplayInfoExtensions
	{
		public static LowLevelReturnCode GetDisplayVideoParameters(this IXDisplayInfo module, out NativeMethods.Xmsl_VideoParameters videoParameters)
		{
			using (var watch = new IntervalWatch(module.ExtendedName, XSession.EnableTimingLogging))
				return NativeMethods.Xmsl_GetDisplayVideoParameters(module.Handle, out videoParameters);
		}
	}
}
