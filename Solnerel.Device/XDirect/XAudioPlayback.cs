namespace Solnerel.Device.XDirect
{
	using Solnerel.Types;

	using Utilities.Device;

	using NLog;

	/// <summary>
	/// Wrapper for the audio playback destination module; every native call is timed under the
	/// module's extended name when timing logging is enabled.
	/// </summary>
	public class XAudioPlayback : XModuleBase<NativeMethods.Xmsl_AudioPlaybackParam>
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		public XAudioPlayback(XSession session)
			: base(session)
		{
			Parameters.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_AudioPlayback;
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

		/// <summary>
		/// Sets the effective audio playback volume (also affecting the audio in serial digital interface outputs).
		/// </summary>
		/// <param name="volume">0-100</param>
		/// <returns>See <see cref="NativeMethods.Xmsl_LowLevelReturnCode"/></returns>
		/// <remarks>SetAudioPlaybackVolume in SVI API v1.x</remarks>
		public LowLevelReturnCode SetVolume(int volume)
		{
			using (new IntervalWatch(
				$"{this.ExtendedName}, {nameof(volume)}={volume}", 
				XSession.EnableTimingLogging))
			{
				// The volume is cast to uint without a range check, so a negative value wraps to a
				// large unsigned number before it reaches the native call. The port index comes
				// from Parameters, so it must be set before calling.
				return NativeMethods.Xmsl_SetAudioVolume(this.Session.Handle, false, this.Parameters.m_uiPortIndex, (uint)volume);
			}
		}

		/// <summary>
		/// Instructs the current audio playback module to mute the outgoing audio signals.
		/// The muting has no effect on the captured audio sources or serial digital interface outputs.
		/// </summary>
		/// <param name="muteState">true to mute the audio, false to unmute if previously muted</param>
		/// <returns>See <see cref="NativeMethods.Xmsl_LowLevelReturnCode"/></returns>
		/// <remarks> MuteAudio in SVI API v1.x</remarks>
		public LowLevelReturnCode Mute(bool muteState)
		{
			using (new IntervalWatch(
				$"{this.ExtendedName}, {nameof(muteState)}={muteState}",
				XSession.EnableTimingLogging))
			{
				// Uses the same port index as SetVolume, and the same false flag is passed ahead
				// of it.
				return NativeMethods.Xmsl_MuteAudio(this.Session.Handle, false, this.Parameters.m_uiPortIndex, muteState);
			}
		}
	}
}
