/*
 * Wraps an external destination module. Create builds the native module, and WritePng asks it to
 * write its next frame to a PNG file. WaitForData can then block by polling the module statistics
 * until the buffer count is nonzero or the token is cancelled.
 */
namespace Solnerel.Device.XDirect
{
	using System.Threading;

	using Solnerel.Types;

	using static Solnerel.Device.NativeMethods;

	using NLog;

	using Utilities.Device;

	public class XExternal : XModuleBase<Xmsl_ExternalParam>
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		public XExternal(XSession session)
			: base(session)
		{
			Parameters.m_oParamHdr.m_eType = Xmsl_ModuleType.Dst_External;
		}

		public override LowLevelReturnCode Create()
		{
			using (new IntervalWatch(ExtendedName, XSession.EnableTimingLogging))
			{
				var result = NativeMethods.Xmsl_CreateModule(this.Session.Handle, ref this.Parameters, out this.handle);
				this.LogOutcomeOfCreateModule(result);
				return result;
			}
		}

		/// <param name="waitForData">
		/// Specifies whether this method should wait until 
		/// NativeMethods.Xmsl_ModuleStats.BufferCount is greater than 0 after having
		/// requested a PNG frame to be written
		/// </param>
		public LowLevelReturnCode WritePng(string filePath, bool waitForData = false, CancellationToken cancelToken = default(CancellationToken))
		{
			using (new IntervalWatch($"{ExtendedName}" +
				$",{" "}{nameof(filePath)}={filePath}, {nameof(waitForData)}={waitForData}",
				XSession.EnableTimingLogging))
			{
				ThrowIfModuleNotCreated(nameof(WritePng));
				// The return code decides whether waitForData is honoured at all; the request
				// itself does not block.
				var result = NativeMethods.Xmsl_WriteNextFrameToImageFile(this.handle, filePath, Xmsl_ImageFileFormat.XmslImgFmt_PNG, false);

				if (result == LowLevelReturnCode.Success)
				{
					Log.Info($"{LoggerPrefix} {this.GetType().Name} {this.Name ?? XSession.DefaultModuleName} #{this.ID}: " +
						$"Xmsl_WriteNextFrameToPngFile(h{this.handle}) succeeded");
					// Waiting happens only after a successful request; a failed request is logged
					// and returned at once.
					if (waitForData)
					{
						this.WaitForData(cancelToken);
					}
				}
				else
				{
					Log.Warn($"{LoggerPrefix} {this.GetType().Name} {this.Name ?? XSession.DefaultModuleName} #{this.ID}: " +
						$"Xmsl_WriteNextFrameToPngFile(h{this.handle}) failed with return code {result}");
				}

				return result;
			}
		}

		/// <summary>
		/// Wait until the buffer count is more than zero
		/// </summary>
		/// <see cref="WritePng(string, bool, CancellationToken)"/>
		public void WaitForData(CancellationToken cancelToken)
		{
			using (new IntervalWatch(this.ExtendedName, XSession.EnableTimingLogging))
			{
				// The loop ends on a failed stats call or a nonzero buffer count; without either,
				// and without cancellation, it keeps polling indefinitely.
				while (true)
				{
					var retCode = Xmsl_GetModuleStats(this.handle, out var moduleStats);
					if (retCode != LowLevelReturnCode.Success) break;
					if (moduleStats.m_uiBufferCount != 0) break;

					// WaitOne sleeps one sampling interval but returns true early once the token
					// is cancelled, and ThrowIfCancellationRequested then raises
					// OperationCanceledException; the default token never cancels.
					var canceled = cancelToken.WaitHandle.WaitOne(XSession.ModuleBufferCountSamplingInterval);
					if (canceled)
					{
						cancelToken.ThrowIfCancellationRequested();
					}
				}
			}
		}
	}
}
