/*
 * Exposes read-only data for one front-end device session: its index, the XSession, native device
 * information and CPU configuration, audio port presence and port indices, supported capture
 * formats, per-port gain and volume ranges with their defaults, and HDCP capability and state.
 */
using System.Collections.Generic;
using Solnerel.Types;
using Solnerel.Device.XDirect;

namespace Solnerel.Device
{
    public interface ILowLevelFrontEndSessionData
    {
        int DeviceIndex { get; }
        XSession Session { get; }
        NativeMethods.Xmsl_DeviceInfo DeviceInformation { get; }
        CPUConfiguration CPUConfiguration { get; }
        bool HasAnalogAudioInputs { get; }
        bool HasAnalogAudioOutputs { get; }
        int[] AnalogAudioInputPortIndices { get; }
        int[] AnalogAudioOutputPortIndices { get; }
        int TxDisplayPortOutputPortIndex { get; }
        NativeMethods.Xmsl_AudioFormat[] SupportedAnalogInputCaptureFormats { get; }
        bool HasMicrophoneInput { get; }
        bool HasHeadphoneOutput { get; }
        int MicrophoneInputPortIndex { get; }
        int HeadphoneOutputPortIndex { get; }
        bool HasLineInInput { get; }
        bool HasLineOutOutput { get; }
        int LineInInputPortIndex { get; }
        int LineOutOutputPortIndex { get; }
        NativeMethods.Xmsl_AudioFormat[] SupportedMicrophoneCaptureFormats { get; }
        /// <summary>
        /// Keyed by input port index; each tuple gives the gain range in raw device units and in
        /// decibels.
        /// </summary>
        Dictionary<int, (int MinGain, int MaxGain, double MinGainInDb, double MaxGainInDb)> GainRangesByInputPortIndex { get; }
        /// <summary>
        /// Default gain per input port index, in raw units and decibels, with a mute flag.
        /// </summary>
        Dictionary<int, (int Gain, double GainInDb, bool Muted)> DefaultGainByInputPortIndex { get; }
        /// <summary>
        /// Output-side counterpart of the gain ranges, keyed by output port index.
        /// </summary>
        Dictionary<int, (int MinVolume, int MaxVolume, double MinVolumeInDb, double MaxVolumeInDb)> VolumeRangesByOutputPortIndex { get; }
        Dictionary<int, (int Volume, double VolumeInDb, bool Muted)> DefaultVolumeByOutputPortIndex { get; }
        /// <summary>
        /// HDCP capability and whether HDCP is enabled are reported as separate flags.
        /// </summary>
        bool IsHdcpCapable { get; }
        bool IsHdcpEnabled { get; }
    }
}
