/*
 * Wraps a capture source module: the constructor tags the parameter header as a capture source,
 * and Create builds the native module and stores its handle. GetVideoFrameInfo reads the live
 * input's frame size, rate and pixel format through that handle, so it relies on Create having
 * succeeded.
 */
namespace Solnerel.Device.XDirect
{
	using Solnerel.Types;

	using NLog;

	using Utilities.Device;

	/// <inheritdoc cref="IXStartable" />
	/// <inheritdoc cref="IXModule" />
	public class XCapture : XModuleBase<NativeMethods.Xmsl_CaptureParam>, IXStartable
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		public XCapture(XSession session)
			: base(session)
		{
			Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_Capture;
		}

		public override LowLevelReturnCode Create()
		{
			using (new IntervalWatch(this.ExtendedName, XSession.EnableTimingLogging))
			{
				// The native call writes the handle straight into the base field; the return code
				// is logged and handed back unchanged rather than thrown.
				var result = NativeMethods.Xmsl_CreateModule(this.Session.Handle, ref this.Parameters, out this.handle);
				this.LogOutcomeOfCreateModule(result);
				return result;
			}
		}

		/// <summary>
		/// Request actual information about the current video input.
		/// </summary>
		/// <remarks>GetCaptureResolution in SVI API v1.x</remarks>
		public LowLevelReturnCode GetVideoFrameInfo(out NativeMethods.Xmsl_Size frameSize, out NativeMethods.Xmsl_FrameRate frameRate, out NativeMethods.Xmsl_PixelFormat pixelFormat)
		{
			using (new IntervalWatch(this.ExtendedName, XSession.EnableTimingLogging))
			{
				return NativeMethods.Xmsl_GetVideoFrameInfo(this.Handle, out frameSize, out frameRate, out pixelFormat);
			}
		}
	}
}
