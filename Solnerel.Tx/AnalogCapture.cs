using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;

namespace Solnerel.Tx
{
    /// <summary>
    /// Represents a single audio-only capture at an analog input.
    /// </summary>
    internal class AnalogCapture : CaptureBase
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="AnalogCapture"/> class.
        /// </summary>
        /// <param name="session">Encoders XDirect session to be used.</param>
        /// <param name="inputPortIndex">Analog input index to be captured.</param>
        public AnalogCapture(XSession session, int inputPortIndex)
            : base(session, inputPortIndex)
        {
        }

        /// <summary>
        /// Updates the detected signal. An analog input carries audio only, so the video
        /// parameters are not kept.
        /// </summary>
        public override void UpdateDetectedSignal(AVCombination signalsDetected, AVCombination signalsChanged, VideoParameters videoParameters, AudioParameters audioParameters)
        {
            UpdateDetectedSignal(signalsDetected, signalsChanged, audioParameters);
        }

        /// <summary>
        /// Modifies the state of the audio module to the state of the signal detected.
        /// </summary>
        public override bool ConformToState(AVCombination signalChanged, out AVCombination captureModulesCreated, out AVCombination captureModulesDestroyed)
        {
            captureModulesCreated = captureModulesDestroyed = AVCombination.None;

            // A change of the audio signal destroys the module; it is recreated below with the new
            // parameters if audio is still detected.
            if (signalChanged.HasFlag(AVCombination.Audio) && AudioCapture?.Exists == true)
            {
                DestroyAudioCapture();
                captureModulesDestroyed |= AVCombination.Audio;
            }

            if (!DoCapture)
            {
                DestroyAudioCapture();
                return AudioCapture == null;
            }

            if (!DetectedSignals.HasFlag(AVCombination.Audio))
            {
                DestroyAudioCapture();
                return false;
            }

            if (AudioCapture == null)
            {
                if (CreateAudioCaptureModule() == LowLevelReturnCode.Ok && AudioCapture.Start() == LowLevelReturnCode.Ok)
                {
                    AudioCaptureHandle = AudioCapture.Handle;
                    captureModulesCreated |= AVCombination.Audio;
                }
                else
                {
                    DestroyAudioCapture();
                }
            }

            return AudioCapture?.IsStarted == true;
        }

        /// <summary>
        /// Checks the state of the audio module.
        /// </summary>
        public override bool IsConformToState()
        {
            if (DoCapture)
            {
                return !DetectedSignals.HasFlag(AVCombination.Audio) || AudioCapture?.IsStarted == true;
            }

            return AudioCapture == null;
        }

        private LowLevelReturnCode CreateAudioCaptureModule()
        {
            var audioCapture = new XAudioCapture(Session);
            audioCapture.Name = $"Capture{PortIndex}.AnalogAudioCapture";
            audioCapture.Parameters.m_uiPortIndex = (uint)PortIndex;
            audioCapture.Parameters.m_bLowLatency = true;
            audioCapture.Parameters.m_eFormat = NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo48000Hz;

            // Assigned before Create, so a module whose creation failed can still be destroyed.
            AudioCapture = audioCapture;
            return AudioCapture.Create();
        }
    }
}
