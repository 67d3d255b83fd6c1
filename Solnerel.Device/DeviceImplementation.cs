/*
 * Declares what a matched pair's linking property exposes, plus three internal priority
 * enumerations whose members take ascending values from zero in declaration order.
 */
using System.IO.Compression;
using System.Runtime;

using Utilities.Device;

using Solnerel.Device.XDirect;
using Solnerel.Types;

using NativeMethods = Solnerel.Device.NativeMethods;

namespace Solnerel.Device
{
    /// <summary>Used ONLY on a successful pair to link the two records that are related as a successful pair</summary>
    public interface IMatchProperty
    {
        string StringValue { get; }
        int    IntValue    { get; }

        bool KeepSpecificReferenceAfterMatch { get; set; }
        object SpecificReference { get; set; }
    }

    internal enum IpChangePriority
    {
        IpChanged = 0,
        /// <summary>
        /// NoInterest takes the value 1, right after IpChanged at 0.
        /// </summary>
        NoInterest,
    }

    internal enum RS232Priority
    {
        StopStart = 0,
        SetSettings,
    }

    internal enum LowLevelFrontEndPriority
    {
        FailSecureSession = 0,
        FailSecureLink,
        ContentKey,
        MonitorHotPlug,
        VinCableDetect,
        AudioOutCableDetect,
        SourceChanged,
        USB,
        Failure,
        LatencyStats,
        NetServerReady,
        FirstFrameReady,
        /// <summary>
        /// NoInterest is declared last, so it takes the highest value, 12, after the twelve members
        /// above it.
        /// </summary>
        NoInterest,
    }
}
