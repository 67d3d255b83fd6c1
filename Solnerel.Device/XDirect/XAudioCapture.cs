using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device.XDirect
{
	/// <summary>
	/// solneRel UAC stereo / 5.1 speaker audio capture module
	/// </summary>
	/// <remarks>
	/// This module is currently implemented in an incomplete and limited way
	/// which might cause headaches for developers in the future. The module
	/// currently fulfils the requirements of app layer, so it will stay that way
	/// until otherwise requested. These are its shortcomings:
	///
	/// Gain canot be used effectively when the 5.1 speaker source is present
	/// and what it says about gain when the source is not present is unknown.
	/// So the setting on this module will have no affect, known at the time
	/// this was being written.
	/// </remarks>
	public class XAudioCapture : XModuleBase<NativeMethods.Xmsl_AudioCaptureParam>, IXStartable, IXAudio
	{
		private readonly static LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

		public XAudioCapture(XSession session)
			: base(session)
		{
			Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_AudioCapture;
		}

		/// <summary>
		/// On success the native call writes the new handle into the handle field.
		/// </summary>
		public override LowLevelReturnCode Create()
		{
			using (var watch = new IntervalWatch(ExtendedName, XSession.EnableTimingLogging))
			{
				var rc = NativeMethods.Xmsl_CreateModule(Session.Handle, ref Parameters, out handle);
				LogOutcomeOfCreateModule(rc);
				return rc;
			}
		}

		/// <inheritdoc />
		public LowLevelReturnCode SetGain(int gain)
		{
			using (var watch = new IntervalWatch($"{ExtendedName}, {nameof(gain)}={gain}", XSession.EnableTimingLogging))
				return NativeMethods.Xmsl_SetAudioVolume(Session.Handle, true, Parameters.m_uiPortIndex, (uint)gain);
		}

		/// <summary>
		/// Mute is applied through the session and port index rather than through the module
		/// handle.
		/// </summary>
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
