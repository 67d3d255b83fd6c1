/*
 * Checks the encoding and network congestion calculators. Each test fills new native parameter
 * objects through the calculators' ref-taking update methods, then reads back only the fields the
 * calculator is expected to set.
 */
using System;
using Solnerel.Device;
using Solnerel.Types;
using Xunit;

namespace Device.Tests
{
    public class CalculatorTests
    {
        /// <summary>
        /// Each row gives a video mode and quality, then the expected target bit rate, maximum bit
        /// rate and minimum QP, in that order.
        /// </summary>
        [Theory]
        // 1080p30 is a low resolution mode: its 734400 macroblocks per second weigh 10.212418 each.
        [InlineData(1920u, 1080u, 30.0, EncodingQualityLevel.LOWEST, 7499u, 29996u, 26u)]
        // 1080p60 at the highest quality: the maximum bit rate is capped by 700000 over the 4 encoders.
        [InlineData(1920u, 1080u, 60.0, EncodingQualityLevel.HIGH, 119992u, 175000u, 20u)]
        // 2160p30 is a high resolution mode (8.573388 per macroblock), with 2 encoders.
        [InlineData(3840u, 2160u, 30.0, EncodingQualityLevel.MEDIUM, 99996u, 199992u, 20u)]
        public void EncodingBitRatesFollowTheVideoModeAndQuality(uint width, uint height, double frameRate, EncodingQualityLevel quality,
                                                                 uint targetBitRate, uint maxBitRate, uint qpMin)
        {
            var encoding = new NativeMethods.Xmsl_EncodingParam();

            // The calculator writes into the variable passed by ref, so the asserts below read its
            // results from that same variable.
            EncodingParamCalculator.UpdateEncodingParameters(ref encoding, quality, new NativeMethods.Xmsl_Size(width, height), frameRate);

            Assert.Equal(targetBitRate, encoding.m_uiTargetBitRate);
            Assert.Equal(maxBitRate, encoding.m_oRateCtl.m_uiMaxBitRate);
            Assert.Equal(qpMin, encoding.m_oRateCtl.m_uiQpMin);
            // The I-frame interval is 180 in all three rows, so across these cases it doesn't
            // follow the frame rate or the quality.
            Assert.Equal(180u, encoding.m_oGop.m_uiIFrameInterval);
        }

        [Fact]
        public void EncodingRefusesAQualityWithoutARule()
        {
            var encoding = new NativeMethods.Xmsl_EncodingParam();

            // VeryHigh has no rule, so the call must throw ArgumentOutOfRangeException for an
            // ordinary 1080p60 mode.
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                EncodingParamCalculator.UpdateEncodingParameters(ref encoding, EncodingQualityLevel.VeryHigh, new NativeMethods.Xmsl_Size(1920, 1080), 60));
        }

        /// <summary>
        /// Off disables SRT with zero latency; each higher level enables SRT, with latency rising
        /// by 20 ms per level.
        /// </summary>
        [Theory]
        [InlineData(NetworkCongestionControlLevel.Off, false, 0u)]
        [InlineData(NetworkCongestionControlLevel.Low, true, 20u)]
        [InlineData(NetworkCongestionControlLevel.Mid, true, 40u)]
        [InlineData(NetworkCongestionControlLevel.High, true, 60u)]
        public void CongestionControlSetsSrtAndItsLatencyOnClientAndServer(NetworkCongestionControlLevel level, bool srtEnabled, uint latencyMsec)
        {
            var client = new NativeMethods.Xmsl_NetClientParam();
            var server = new NativeMethods.Xmsl_NetServerParam();

            NetworkCongestionControlParamCalculator.UpdateNetworkCongestionControlParameters(ref client, level);
            // The client and server overloads get the same level and must produce the same pair.
            NetworkCongestionControlParamCalculator.UpdateNetworkCongestionControlParameters(ref server, level);

            // Comparing both fields as one tuple reports the whole pair when either field is
            // wrong.
            Assert.Equal((srtEnabled, latencyMsec), (client.m_bEnableSrt, client.m_uiSrtLatencyMsec));
            Assert.Equal((srtEnabled, latencyMsec), (server.m_bEnableSrt, server.m_uiSrtLatencyMsec));
        }
    }
}
