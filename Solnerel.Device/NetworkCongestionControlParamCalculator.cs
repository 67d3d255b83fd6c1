/*
 * Fills the SRT fields of the native network client and server parameter structs from a congestion
 * control level. Both overloads write the same values: SRT is enabled for every level except Off,
 * the key length and passphrase are cleared, and the latency comes from
 * GetLatencyFromCongestionControl. The latency is doubled when the double_srt file exists. That
 * check runs only once, when the type is initialized, so creating or removing the file later has
 * no effect in a running process.
 */
using System;
using System.IO;
using Solnerel.Types;

namespace Solnerel.Device
{
   public static class NetworkCongestionControlParamCalculator
   {
      private static bool doubleSrt = File.Exists("/rw/config/double_srt");

      public static void UpdateNetworkCongestionControlParameters(ref NativeMethods.Xmsl_NetClientParam encodingParams, NetworkCongestionControlLevel congestionControl)
      {
         encodingParams.m_bEnableSrt = congestionControl != NetworkCongestionControlLevel.Off;
         encodingParams.m_uiSrtLatencyMsec = GetLatencyFromCongestionControl(congestionControl);
         encodingParams.m_uiSrtKeyLength = 0; // no encryption, we just don't have any endpoints supporting encryption, except the Paradise RX receiver
         encodingParams.m_szSrtPassphrase = string.Empty;
         encodingParams.m_eSrtMode = NativeMethods.Xmsl_SrtMode.XmslSrtMode_None;
      }

      public static void UpdateNetworkCongestionControlParameters(ref NativeMethods.Xmsl_NetServerParam encodingParams, NetworkCongestionControlLevel congestionControl)
      {
         encodingParams.m_bEnableSrt = congestionControl != NetworkCongestionControlLevel.Off;
         encodingParams.m_uiSrtLatencyMsec = GetLatencyFromCongestionControl(congestionControl);
         encodingParams.m_uiSrtKeyLength = 0; // no encryption, we just don't have any endpoints supporting encryption, except the Paradise RX receiver
         encodingParams.m_szSrtPassphrase = string.Empty;
         encodingParams.m_eSrtMode = NativeMethods.Xmsl_SrtMode.XmslSrtMode_None;
      }

      /// <summary>
      /// Maps Off, Low, Medium and High to 0, 20, 40 and 60 ms; for example, Medium with the
      /// double_srt file present gives 80 ms. Any other enum value throws
      /// ArgumentOutOfRangeException.
      /// </summary>
      private static uint GetLatencyFromCongestionControl(NetworkCongestionControlLevel congestionControl)
      {
         uint latencyBaseValueMillies;
         switch (congestionControl)
         {
            case NetworkCongestionControlLevel.Off:
               latencyBaseValueMillies = 0;
               break;
            case NetworkCongestionControlLevel.Low:
               latencyBaseValueMillies = 20;
               break;
            case NetworkCongestionControlLevel.Medium:
               latencyBaseValueMillies = 40;
               break;
            case NetworkCongestionControlLevel.High:
               latencyBaseValueMillies = 60;
               break;
            default:
               throw new ArgumentOutOfRangeException(nameof(congestionControl), congestionControl, "Unknown network congestion control level");
         }
         // Doubling also applies to Off, but 0 stays 0, so Off never gets a latency.
         if (doubleSrt)
            return latencyBaseValueMillies * 2;
         return latencyBaseValueMillies;
      }
   }
}
