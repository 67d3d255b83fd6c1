/*
 * Wraps a native analog audio capture source. The constructor marks the parameter block as an
 * audio capture type, Create builds the native module from it, and the other calls adjust or read
 * its audio. Each native call runs inside an IntervalWatch scope whose logging follows
 * XSession.EnableTimingLogging.
 */
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device.XDirect
{
	/// <summary>
	/// Legacy analog speaker audio capture module
	/// </summary>
	/// <remarks>See <see cref="XAudioCapture"/> remarks for a known promoblem
	/// and some explanaion about "legacy".</remarks>
	public class XAnalogAudioCapture : XModuleBase<NativeMethods.Xmsl_AudioCaptureParam>, IXStartable, IXAudio
	{
		private readonly static LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

		public XAnalogAudioCapture(XSession session)
			: base(session)
		{
			// This is set before Create, since Xmsl_CreateModule is handed this parameter block
			// with the module type in its header.
			Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_AudioCapture;
		}

		public override LowLevelReturnCode Create()
		{
			using (var watch = new IntervalWatch(ExtendedName, XSession.EnableTimingLogging))
			{
				// Parameters is passed by ref, and the new native handle is written to the handle
				// field inherited from the base class.
				var rc = NativeMethods.Xmsl_CreateModule(Session.Handle, ref Parameters, out handle);
				LogOutcomeOfCreateModule(rc);
				return rc;
			}
		}

		/// <summary>
		/// Gain and mute reach the port through the session handle and Parameters.m_uiPortIndex,
		/// not through this module's own handle.
		/// </summary>
		public LowLevelReturnCode SetGain(int gain)
		{
			using (var watch = new IntervalWatch($"{ExtendedName}, {nameof(gain)}={gain}", XSession.EnableTimingLogging))
				return NativeMethods.Xmsl_SetAudioVolume(Session.Handle, true, Parameters.m_uiPortIndex, (uint)gain);
		}

		public LowLevelReturnCode Mute(bool muteState)
		{
			using (var watch = new IntervalWatch($"{ExtendedName}, {nameof(muteState)}={muteState}", XSession.EnableTimingLogging))
				return NativeMethods.Xmsl_MuteAudio(Session.Handle, true, Parameters.m_uiPortIndex, muteState);
		}

		/// <summary>
		/// Returns audio configuration of this module.
		/// </summary>
		public LowLevelReturnCode GetAudioParameters(out NativeMethods.Xmsl_AudioParameters audioParameters)
		{
			using (var watch = new IntervalWatch(ExtendedName, XSession.EnableTimingLogging))
				return NativeMethods.Xmsl_GetAudioParameters(Handle, out audioParameters);
		}
	}
}
