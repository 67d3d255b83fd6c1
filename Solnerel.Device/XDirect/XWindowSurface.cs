namespace Solnerel.Device.XDirect
{
	using Solnerel.Types;

	using NLog;

	using Utilities.Device;

	/// <summary>
	/// Wrapper for the X display source module: the picture of the local X display (the on-screen
	/// display), as a video source for the compositors.
	/// </summary>
	public class XWindowSurface : XModuleBase<NativeMethods.Xmsl_XDisplayParam>, IXStartable
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		public XWindowSurface(XSession session)
			: base(session)
		{
			Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_XDisplay;
		}

		public override LowLevelReturnCode Create()
		{
			using (new IntervalWatch(this.ExtendedName, XSession.EnableTimingLogging))
			{
				var result = NativeMethods.Xmsl_CreateModule(this.Session.Handle, ref this.Parameters, out this.handle);
				this.LogOutcomeOfCreateModule(result);
				return result;
			}
		}
	}
}
