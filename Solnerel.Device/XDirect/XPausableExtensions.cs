/*
 * Pauses or un-pauses a module through Xmsl_PauseModule, and records the new paused state on the
 * module only when the native call succeeds.
 */
using System;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device.XDirect
{
	public static class XPausableExtensions
	{
		private readonly static LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
		public static LowLevelReturnCode Pause(this IXPausable module, bool enable)
		{
			using (var watch = new IntervalWatch(module.ExtendedName + ", " + (enable ? "Pausing" : "Un-pausing"), XSession.EnableTimingLogging))
			{
				// When module.Exists is false, success is returned without a native call or any
				// state change.
				if (!module.Exists)
					return LowLevelReturnCode.XMSL_RET_SUCCESS;

				// Only startable modules must be started first; a pausable module that is not
				// startable may be paused at any time.
				if (module is IXStartable
				 && !module.IsStarted)
				{
					var errMsg = "[XDirect] Module " + module.ExtendedName + " "
							   + String.Format("h{0} is not started - pausing is not allowed", module.Handle);
					Log.Warn(errMsg);
					throw new InvalidOperationException(errMsg);
				}

				var rc = NativeMethods.Xmsl_PauseModule(module.Handle, enable);
				if (rc == LowLevelReturnCode.XMSL_RET_SUCCESS)
				{
					Log.Info(String.Format("[XDirect] {0}: Xmsl_PauseModule(h{1}) succeeded", module.ExtendedName, module.Handle));
					module.SetInternalActiveState(module.IsStarted, enable);
				}
				else
				{
					Log.Warn("[XDirect] " + module.ExtendedName + ": "
						   + String.Format("Xmsl_PauseModule(h{0}) failed with return code {1}", module.Handle, rc));
				}
				return rc;
			}
		}
	}
}
