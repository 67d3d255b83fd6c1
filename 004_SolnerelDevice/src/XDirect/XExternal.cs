/*
 * Wraps one native external module. The constructor sets its module type in the parameter header,
 * and Create registers the module with the session's native handle and stores the returned module
 * handle. WritePng asks the native layer to write the module's next frame as a PNG file and can
 * then poll the module's statistics until it reports buffered data. WritePng checks that the
 * module was created before it calls the native layer.
 */
using System.Threading;
using AppAndDevice;
using Utilities.Device;

namespace Solnerel.Device.XDirect
{
	public class XExternal : XModuleBase<NativeMethods.Xmsl_ExternalParam>
	{
		#region Private Data
		private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
		#endregion

		#region Constructor, Destructor, Dispose(bool)
		public XExternal(XSession session)
			: base(session)
		{
			// The type has to be set here because Create passes these Parameters by ref to the
			// native create call.
			Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_External;
		}
		#endregion

		#region Module Object Immediate Functions
		public override Solnerel.Types.LowLevelReturnCode Create()
		{
			using (new IntervalWatch(ExtendedName, XSession.EnableTimingLogging))
			{
				Solnerel.Types.LowLevelReturnCode retval = NativeMethods.Xmsl_CreateModule(Session.Handle, ref Parameters, out handle);
				LogOutcomeOfCreateModule(retval);
				return retval;
			}
		}

		/// <summary>
		/// capture the next frame from the DIGITAL OUTPUT operating mode into an image (png) file
		/// </summary>
		/// <param name="filePath">path for new image file</param>
		/// <param name="waitForData">block until the module reports buffered data, default to false</param>
		/// <param name="cancelToken">to terminate waitForData blocking</param>
		/// <returns>the Xmsl_ReturnCode from the original DLL</returns>
		public Solnerel.Types.LowLevelReturnCode WritePng(string filePath, bool waitForData = false, CancellationToken cancelToken = default(CancellationToken))
		{
			using (new IntervalWatch($"{ExtendedName},{$" {nameof(filePath)}={filePath}, {nameof(waitForData)}={waitForData}"}", XSession.EnableTimingLogging))
			{
				ThrowIfModuleNotCreated(nameof(WritePng));
				var retval = NativeMethods.Xmsl_WriteNextFrameToImageFile(handle, filePath, NativeMethods.Xmsl_ImageFileFormat.XmslImgFmt_PNG, false);
				if (retval == Solnerel.Types.LowLevelReturnCode.Inf_Successful)
				{
					Log.Info($"[XDirect] {GetType().Name} {Name ?? XSession.DefaultModuleName} #{ID}: " + $"Xmsl_WriteNextFrameToPngFile(h{handle}) succeeded");
					// Waiting happens only after the write request succeeds, so a failed request
					// returns its code at once.
					if (waitForData)
						WaitForData(cancelToken);
				}
				else
				{
					Log.Warn($"[XDirect] {GetType().Name} {Name ?? XSession.DefaultModuleName} #{ID}: " + $"Xmsl_WriteNextFrameToPngFile(h{handle}) failed with return code {retval}");
				}
				return retval;
			}
		}

		public void WaitForData(CancellationToken cancelToken)
		{
			using (new IntervalWatch(ExtendedName, XSession.EnableTimingLogging))
			{
				while (true)
				{
					NativeMethods.Xmsl_ModuleStats stats;
					// The loop also ends when the stats query itself fails, so the wait returns
					// without any error in that case.
					if (NativeMethods.Xmsl_GetModuleStats(handle, out stats) != Solnerel.Types.LowLevelReturnCode.Inf_Successful ||
					    stats.m_uiBufferCount != 0)
						break;
					// WaitOne returns true only when the token is cancelled, which throws
					// OperationCanceledException. Otherwise the loop sleeps for one sampling
					// interval and polls again.
					if (cancelToken.WaitHandle.WaitOne(XSession.ModuleBufferCountSamplingInterval))
						cancelToken.ThrowIfCancellationRequested();
				}
			}
		}
		#endregion
	}
}
