using Solnerel.Types;
using AppAndDevice;
using Solnerel.Device.XDirect;

namespace Solnerel.Device
{
	public class AnalogCapture : CaptureBase
	{
		private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

		public AnalogCapture(XSession session, int inputPortIndex): base(session, inputPortIndex)
		{
		}

		/// <summary>
		/// Tears down the audio module whenever capture is off or no audio is detected, and
		/// rebuilds it when the detected parameters change.
		/// </summary>
		public override void ConformToState()
		{
			if (DoCapture)
			{
				//Audio
				if (DetectedSignals.HasFlag(AVCombination.Audio))
				{
					var createModuleNeeded = true;
					if (AudioCapture != null) //check if we need to destroy and recreate module (parameters changed)
					{
						createModuleNeeded = CurrentAudioParameters != DetectedAudioParameters;
						if (createModuleNeeded)
						{
							DestroyAudioCapture();
						}
					}

					// Start runs only after a successful create. Parameters are recorded only on
					// full success, so after a failure they still differ next call and the module
					// is rebuilt.
					if (createModuleNeeded && CreateAudioCaptureModule() == LowLevelReturnCode.Success && AudioCapture.Start() == LowLevelReturnCode.Success)
					{
						AudioCaptureHandle = AudioCapture.Handle;
						CurrentAudioParameters = DetectedAudioParameters;
					}
				}
				else
				{
					//stale module if detected signals has no audio but this module does exist
					if (AudioCapture?.Exists == true)
					{
						DestroyAudioCapture();
					}
				}
			}
			else
			{
				//stale module if signal is not ok or device does not even exist
				if (AudioCapture?.Exists == true)
				{
					DestroyAudioCapture();
				}
			}	
		}

		private LowLevelReturnCode CreateAudioCaptureModule()
		{
			//already exists
			if (AudioCapture?.Exists == true)
			{
				return LowLevelReturnCode.Success;
			}
			else
			{
				AudioCapture = new(Session) {Name = $"Capture{PortIndex}.AnalogAudioCapture"};
				AudioCapture.Parameters.m_uiPortIndex = (uint)PortIndex;
				AudioCapture.Parameters.m_bLowLatency = true;
				// The format is fixed here and is not taken from the detected parameters.
				AudioCapture.Parameters.m_eFormat = NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo48000Hz;
				return AudioCapture.Create();
			}
		}
	}
}
