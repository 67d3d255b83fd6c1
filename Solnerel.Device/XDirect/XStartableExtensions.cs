/*
 * Starts and stops source modules and watches them for output. Start calls Xmsl_StartSource, marks
 * the module started and can then block in WaitForData. The wait and check methods poll the native
 * buffer count, overall or audio only, until it is nonzero. Stop un-pauses a paused module before
 * marking it stopped, so the paused flag does not outlive the start.
 */
using System;
using System.Threading;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device.XDirect
{
	public static class XStartableExtensions
	{
		private readonly static LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
		public static LowLevelReturnCode Start(this IXStartable module, bool waitForData = false, CancellationToken cancelToken = default(CancellationToken))
		{
			using (var watch = new IntervalWatch(module.ExtendedName + String.Format(", {0}={1}", nameof(waitForData), waitForData), XSession.EnableTimingLogging))
			{
				// Start has no Exists shortcut, unlike Stop and Pause.
				module.ThrowIfModuleNotCreated("Start");
				var rc = NativeMethods.Xmsl_StartSource(module.Handle);
				if (rc == LowLevelReturnCode.XMSL_RET_SUCCESS)
				{
					Log.Info("[XDirect] " + module.ExtendedName + ": "
						   + String.Format("Xmsl_StartSource(h{0}) succeeded", module.Handle));
					// The paused flag is kept as it was; only the started flag changes.
					module.SetInternalActiveState(true, module.IsPaused);

					// Waiting happens only after a successful start, which keeps the IsStarted
					// check in WaitForData from throwing.
					if (waitForData)
						WaitForData(module, cancelToken);
				}
				else
				{
					Log.Warn("[XDirect] " + module.ExtendedName + ": "
						   + String.Format("Xmsl_StartSource(h{0}) failed with return code {1}", module.Handle, rc));
				}
				return rc;
			}
		}

		/// <summary>
		/// Blocks until the module reports at least one buffer, or until the stats call fails,
		/// which also ends the wait without an error.
		/// </summary>
		public static void WaitForData(this IXStartable module, CancellationToken cancelToken)
		{
			using (var watch = new IntervalWatch(module.ExtendedName, XSession.EnableTimingLogging))
			{
				if (!module.IsStarted)
				{
					var errMsg = "[XDirect] Module " + module.ExtendedName + " "
							   + String.Format("h{0} is not started - waiting is not allowed", module.Handle);
					Log.Error(errMsg);
					throw new InvalidOperationException(errMsg);
				}
				if (module.IsPaused)
				{
					Log.Warn("[XDirect] Module " + module.ExtendedName + " "
						   + String.Format("h{0} is paused - waiting might take a long time", module.Handle));
				}

				while (true)
				{
					NativeMethods.Xmsl_ModuleStats stats;
					if (NativeMethods.Xmsl_GetModuleStats(module.Handle, out stats) != LowLevelReturnCode.XMSL_RET_SUCCESS
					 || stats.m_uiBufferCount != 0)
						break;

					// WaitOne returns true only when the token is cancelled, and
					// ThrowIfCancellationRequested then throws OperationCanceledException. A
					// timeout after ModuleBufferCountSamplingInterval loops back to sample again.
					// With the default token, only the buffer count or a failed stats call ends
					// the loop.
					if (cancelToken.WaitHandle.WaitOne(XSession.ModuleBufferCountSamplingInterval))
						cancelToken.ThrowIfCancellationRequested();
				}
			}
		}

		public static bool CheckForData(this IXStartable module)
		{
			// Timing logging is turned off for this check, whatever XSession.EnableTimingLogging
			// says.
			using (var watch = new IntervalWatch(module.ExtendedName, false))
			{
				if (!module.IsStarted)
				{
					Log.Warn("[XDirect] Module " + module.ExtendedName + " "
						   + String.Format("h{0} is not started - no data can come out", module.Handle));
					return false;
				}
				// A paused module only draws a warning; the stats are still read.
				if (module.IsPaused)
				{
					Log.Warn("[XDirect] Module " + module.ExtendedName + " "
						   + String.Format("h{0} is paused - no data can come out", module.Handle));
				}

				NativeMethods.Xmsl_ModuleStats stats;
				// Returns false when the stats call fails or no buffer has arrived yet.
				return NativeMethods.Xmsl_GetModuleStats(module.Handle, out stats) == LowLevelReturnCode.XMSL_RET_SUCCESS
					&& stats.m_uiBufferCount != 0;
			}
		}

		/// <summary>
		/// Uses the same loop as WaitForData, but reads the extended stats and looks only at the
		/// audio buffer count; the video stats are ignored.
		/// </summary>
		public static void WaitForAudioData(this IXStartable module, CancellationToken cancelToken)
		{
			using (var watch = new IntervalWatch(module.ExtendedName, XSession.EnableTimingLogging))
			{
				if (!module.IsStarted)
				{
					var errMsg = "[XDirect] Module " + module.ExtendedName + " "
							   + String.Format("h{0} is not started - waiting is not allowed", module.Handle);
					Log.Error(errMsg);
					throw new InvalidOperationException(errMsg);
				}
				if (module.IsPaused)
				{
					Log.Warn("[XDirect] Module " + module.ExtendedName + " "
						   + String.Format("h{0} is paused - waiting might take a long time", module.Handle));
				}

				while (true)
				{
					NativeMethods.Xmsl_ModuleStatsEx vidStats, audStats;
					if (NativeMethods.Xmsl_GetModuleStatsEx(module.Handle, out vidStats, out audStats) != LowLevelReturnCode.XMSL_RET_SUCCESS
					 || audStats.m_uiBufferCount != 0)
						break;

					if (cancelToken.WaitHandle.WaitOne(XSession.ModuleBufferCountSamplingInterval))
						cancelToken.ThrowIfCancellationRequested();
				}
			}
		}

		public static bool CheckForAudioData(this IXStartable module)
		{
			using (var watch = new IntervalWatch(module.ExtendedName, false))
			{
				if (!module.IsStarted)
				{
					Log.Warn("[XDirect] Module " + module.ExtendedName + " "
						   + String.Format("h{0} is not started - no data can come out", module.Handle));
					return false;
				}
				if (module.IsPaused)
				{
					Log.Warn("[XDirect] Module " + module.ExtendedName + " "
						   + String.Format("h{0} is paused - no data can come out", module.Handle));
				}

				NativeMethods.Xmsl_ModuleStatsEx vidStats, audStats;
				// A nonzero audio buffer count means true; video buffers do not count.
				return NativeMethods.Xmsl_GetModuleStatsEx(module.Handle, out vidStats, out audStats) == LowLevelReturnCode.XMSL_RET_SUCCESS
					&& audStats.m_uiBufferCount != 0;
			}
		}

		public static LowLevelReturnCode Stop(this IXStartable module)
		{
			using (var watch = new IntervalWatch(module.ExtendedName, XSession.EnableTimingLogging))
			{
				// A module with Exists false is left alone and reported as success.
				if (!module.Exists)
					return LowLevelReturnCode.XMSL_RET_SUCCESS;

				var rc = NativeMethods.Xmsl_StopSource(module.Handle);
				if (rc == LowLevelReturnCode.XMSL_RET_SUCCESS)
				{
					Log.Info("[XDirect] " + module.ExtendedName + ": "
						   + string.Format("Xmsl_StopSource(h{0}) succeeded", module.Handle));
					// A paused module is un-paused while still marked started, as Pause requires, so a
					// later start does not begin paused. The result of the un-pause is ignored; only a
					// pausable module can be paused.
					if (module.IsPaused)
						(module as IXPausable).Pause(false);

					// IsPaused is read again here. It is false after a successful un-pause and
					// still true if the un-pause failed, because Pause records state only on
					// success.
					module.SetInternalActiveState(false, module.IsPaused);
				}
				else
				{
					Log.Warn("[XDirect] " + module.ExtendedName + ": "
						   + string.Format("Xmsl_StopSource(h{0}) failed with return code {1}", module.Handle, rc));
				}
				return rc;
			}
		}
	}
}
