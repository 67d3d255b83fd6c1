/*
 * Fills the SRT fields of the network client and server parameter structs from a congestion
 * control level. Both overloads write the same five fields in the same way, taking the latency
 * from one private mapping. That mapping doubles its result when a marker file existed at type
 * initialization. The file is checked once, in a static readonly field, so creating or deleting it
 * later has no effect until the process restarts.
 */
using Solnerel.Types;
using System;
using System.IO;

namespace Solnerel.Device
{
    public static class NetworkCongestionControlParamCalculator
    {
        /* Fields */
        private static readonly bool DoubleSrt = File.Exists("/rw/config/double_srt");

        /* Public Method */

        public static void UpdateNetworkCongestionControlParameters(ref NativeMethods.Xmsl_NetClientParam encodingParams, NetworkCongestionControlLevel congestionControl)
        {
            // SRT is enabled for every level except None. Key length, passphrase and mode are
            // always reset below, so any earlier values in the struct are overwritten.
            encodingParams.m_bEnableSrt = congestionControl != NetworkCongestionControlLevel.None;
            encodingParams.m_uiSrtLatencyMsec = GetLatencyFromCongestionControl(congestionControl);
            encodingParams.m_uiSrtKeyLength = 0;
            encodingParams.m_szSrtPassphrase = string.Empty;
            encodingParams.m_eSrtMode = NativeMethods.Xmsl_SrtMode.XmslSrtMode_None;
        }

        /// <summary>
        /// These are the same assignments as the client overload; change both together.
        /// </summary>
        public static void UpdateNetworkCongestionControlParameters(ref NativeMethods.Xmsl_NetServerParam encodingParams, NetworkCongestionControlLevel congestionControl)
        {
            encodingParams.m_bEnableSrt = congestionControl != NetworkCongestionControlLevel.None;
            encodingParams.m_uiSrtLatencyMsec = GetLatencyFromCongestionControl(congestionControl);
            encodingParams.m_uiSrtKeyLength = 0;
            encodingParams.m_szSrtPassphrase = string.Empty;
            encodingParams.m_eSrtMode = NativeMethods.Xmsl_SrtMode.XmslSrtMode_None;
        }

        /* Private Method */

        private static uint GetLatencyFromCongestionControl(NetworkCongestionControlLevel congestionControl)
        {
            uint latency;
            // The four named levels map to 0, 20, 40 and 60 before any doubling.
            switch (congestionControl)
            {
                case NetworkCongestionControlLevel.None:
                    latency = 0;
                    break;
                case NetworkCongestionControlLevel.Low:
                    latency = 20;
                    break;
                case NetworkCongestionControlLevel.Medium:
                    latency = 40;
                    break;
                case NetworkCongestionControlLevel.High:
                    latency = 60;
                    break;
                default:
                    // Any other value, such as an integer cast to the enum, throws here.
                    throw new ArgumentOutOfRangeException(nameof(congestionControl), congestionControl, "Unknown network congestion control level");
            }

            // With the marker file present, High gives 60 * 2 = 120, while None stays 0.
            return DoubleSrt ? latency * 2 : latency;
        }
    }
}
