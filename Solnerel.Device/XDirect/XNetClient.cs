namespace Solnerel.Device.XDirect
{
	using Solnerel.Types;

	using NLog;

	using Utilities.Device;

	/// <summary>
	/// Wrapper for the network client source module (a stream received from a transmitter, or a net
	/// channel).
	/// </summary>
	public class XNetClient : XModuleBase<NativeMethods.Xmsl_NetClientParam>, IXStartable
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		public XNetClient(XSession session)
			: base(session)
		{
			Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_NetClient;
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
