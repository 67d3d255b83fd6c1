namespace Solnerel.Device.XDirect
{
	using Solnerel.Types;

	using NLog;

	using Utilities.Device;

	/// <summary>
	/// Wrapper for the network server destination module (a stream sent to receivers, or a net channel).
	/// </summary>
	public class XNetServer : XModuleBase<NativeMethods.Xmsl_NetServerParam>
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		public XNetServer(XSession session)
			: base(session)
		{
			Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_NetServer;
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
