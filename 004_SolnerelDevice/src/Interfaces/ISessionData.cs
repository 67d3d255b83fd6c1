/*
 * Exposes read-only per-session data: low-level front-end data and common information. The
 * front-end part gives the device index, session, device and CPU information, which audio ports
 * exist and their indices, supported capture formats, gain and volume ranges and defaults, and
 * HDCP state.
 */
using Solnerel.Types;

namespace Solnerel.Device.Interfaces
{
    public interface ISessionData
    {
        ILowLevelFrontEndSessionData LowLevelFrontEndSessionData { get; }

        IConstantCommonInformation CommonInformationSessionData { get; }
    }

    public interface ILowLevelFrontEndSessionData
    {
        int DeviceIndex { get; }

        XDirect.XSession Session { get; }

        NativeMethods.Xmsl_DeviceInfo DeviceInformation { get; }

        CPUConfiguration CPUConfiguration { get; }

        // Analog audio i/o
        bool HasAnalogAudioInputs { get; }

        bool HasAnalogAudioOutputs { get; }

        int[] AnalogAudioInputPortIndices { get; }

        int[] AnalogAudioOutputPortIndices { get; }

        int TxDisplayPortAudioOutputPortIndex { get; }

        NativeMethods.Xmsl_AudioFormat[] SupportedAnalogInputCaptureFormats { get; }

        // Microphone and headphone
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
        /// Keyed by input port index; each value holds an integer minimum and maximum together with
        /// the double minimum and maximum in Db.
        /// </summary>
        System.Collections.Generic.Dictionary<int, (
            int gainMin,
            int gainMax,
            double gainMinDb,
            double gainMaxDb)>
            GainRangesByInputPortIndex
        { get; }

        /// <summary>
        /// The tuple elements are unnamed, so callers read them as Item1 (int), Item2 (double) and
        /// Item3 (bool), as with DefaultVolumeByOutputPortIndex.
        /// </summary>
        System.Collections.Generic.Dictionary<int, (int, double, bool)> DefaultGainByInputPortIndex { get; }

        System.Collections.Generic.Dictionary<int, (
            int volumeMin,
            int volumeMax,
            double volumeMinDb,
            double volumeMaxDb)>
            VolumeRangesByOutputPortIndex
        { get; }

        System.Collections.Generic.Dictionary<int, (int, double, bool)> DefaultVolumeByOutputPortIndex { get; }

        // HDCP
        bool IsHdcpCapable { get; }

        bool IsHdcpEnabled { get; }
    }
}
