using System;
using Solnerel.Types;
using KVM.Types;

namespace Solnerel.Device
{
    /// <summary>
    /// Class for computing H264 hardware encoder parameters from video resolution, frame rate and encoding quality level.
    /// </summary>
    public static class EncodingParamCalculator
    {
		// Reference bit rates
		private const double ReferenceBitRateLowResolution = 10.212418;
		private const double ReferenceBitRateHighResolution = 8.573388;

        /// <summary>
        /// Compute hardware encoder parameters.
        /// </summary>
        /// <param name="encodingParams">Encoder core structure to be updated.</param>
        /// <param name="quality">Desired encoding quality level.</param>
        /// <param name="frameSize">Resolution of input frames.</param>
        /// <param name="frameRate">Frame rate of input frames. Frame rate MUST NOT be zero.</param>
        /// <param name="maxBitRateScaleFactorLimit">
        /// Upper limit of the factor by which the target bit rate is multiplied to obtain the MaxBitRate value.
        /// 
        /// MaxBitRate scale factor must be specified when video is captured in form of desktop slices (when SliceHeight less than screen height) to
        /// prevent building and transfer of I-frames that would collide with different parts of an desktop and would result in data loss.
        /// </param>
        public static void UpdateEncodingParameters(ref NativeMethods.Xmsl_EncodingParam encodingParams, EncodingQualityLevel quality, NativeMethods.Xmsl_Size frameSize,
	        double frameRate, uint maxBitRateScaleFactorLimit = UInt32.MaxValue)
        {
            // Always enable target bit rate, group-of-picture control, rate control and max bit rate
            encodingParams.m_uiActiveParams = NativeMethods.VideoEncodingActiveParams.m_bTargetBitRate |
                                              NativeMethods.VideoEncodingActiveParams.m_bGop |
                                              NativeMethods.VideoEncodingActiveParams.m_bRateCtl |
                                              NativeMethods.VideoEncodingActiveParams.m_bMaxBitRate;

	        // How much macro blocks per second the hardware has to encode 
	        uint mbPerSec = ComputeMacroBlocksPerSecondFromVideoMode(frameSize.m_uiWidth, frameSize.m_uiHeight, frameRate);

	        // MaxBitRate needs to be scaled when many macro blocks need to be encoded
	        // Dynamically limit maximal scale factor between 1 and 4, inverse-proportionally to macro blocks count
	        // MaxBitRate for 1080p at 60fps will be multiplied by 4, bitRate 25 will yield 100
	        uint maxBitRateScaleFactor = Math.Min(4U, Math.Max(1U, 4U * ComputeMacroBlocksPerSecondFromVideoMode(1920, 1080, 60) / mbPerSec));

	        //
	        // Computation of Target bit rate and Minimum quantization value based on encoding quality
	        //
	        uint params25 = 0;

			// At 1080p60 the macro block rate is 120*68*3*60 = 1468800, below the threshold, so it
			// uses the low-resolution reference: 10.212418*1468800/1000 gives 14999.
			if (mbPerSec > lowResolutionMBPerSecondThreshold) 
			{
				// High resolution video has lower information content
				params25 = (uint)(ReferenceBitRateHighResolution * mbPerSec / 1000d);
			}
			else 
			{
				params25 = (uint)(ReferenceBitRateLowResolution * mbPerSec / 1000d);
			}

			// Higher quality doubles the target per step, while the max bit rate stays capped at
			// 400000 and at 700000 divided by the scale factor.
			switch (quality) 
			{
			case EncodingQualityLevel.Lowest:
				encodingParams.m_uiTargetBitRate = params25;
				// Lowest allows up to four times the target, further limited by the caller's scale
				// factor limit; a limit of 1 makes max equal target.
				encodingParams.m_oRateCtl.m_uiMaxBitRate = Math.Min(700000U / maxBitRateScaleFactor, 
					Math.Min(400000U, encodingParams.m_uiTargetBitRate * Math.Min(4, maxBitRateScaleFactorLimit)));
				encodingParams.m_oRateCtl.m_uiQpMin = 26;
				break;
			case EncodingQualityLevel.Lower:
				encodingParams.m_uiTargetBitRate = 2 * params25;
				encodingParams.m_oRateCtl.m_uiMaxBitRate = Math.Min(700000U / maxBitRateScaleFactor, 
					Math.Min(400000U, encodingParams.m_uiTargetBitRate * Math.Min(3, maxBitRateScaleFactorLimit)));
				encodingParams.m_oRateCtl.m_uiQpMin = 23;
				break;
			case EncodingQualityLevel.Higher:
				encodingParams.m_uiTargetBitRate = 4 * params25;
                encodingParams.m_oRateCtl.m_uiMaxBitRate = Math.Min(700000U / maxBitRateScaleFactor, 
					                                           Math.Min(400000U, encodingParams.m_uiTargetBitRate * Math.Min(2, maxBitRateScaleFactorLimit)));
				encodingParams.m_oRateCtl.m_uiQpMin = 20;
				break;
			case EncodingQualityLevel.Highest:
				encodingParams.m_uiTargetBitRate = 8 * params25;
				encodingParams.m_oRateCtl.m_uiMaxBitRate = Math.Min(700000U / maxBitRateScaleFactor, 
					Math.Min(400000U, encodingParams.m_uiTargetBitRate * Math.Min(2, maxBitRateScaleFactorLimit)));
				encodingParams.m_oRateCtl.m_uiQpMin = 20;
				break;
			default:
				// Any value outside the four known levels is rejected before the picture-group and
				// rate-control fields are written.
				throw new ArgumentOutOfRangeException("quality", quality, "Unknown encoding quality level");
			}
	        
            // Set group of picture control
            encodingParams.m_oGop.m_uiIFrameInterval = 180;
            // A P-frame interval of 1 means no B-frames; the I-frame interval of 180 is two to six
            // seconds at 30 to 90 fps.
            encodingParams.m_oGop.m_uiPFrameInterval = 1;

            // Enable rate control, enable skip frames, set maximum QP to 51, set maximum latency to 0
            encodingParams.m_oRateCtl.m_bSkipFrame = true;
            // Skipping frames with no latency budget keeps output inside the max bit rate instead
            // of queueing frames.
            encodingParams.m_oRateCtl.m_eMode = NativeMethods.Xmsl_EncodeMode.XmslEncMode_RateCtlDesktop;
            encodingParams.m_oRateCtl.m_uiMaxLatency = 0;
            encodingParams.m_oRateCtl.m_uiQpMax = 51;
        }

		/// <summary>
		/// Compute MB/s value from video mode parameters for resolution and frame rate.
		/// </summary>
		/// <param name="frameWidth"></param>
		/// <param name="frameHeight"></param>
		/// <param name="frameRate"></param>
		/// <returns></returns>
		private static uint ComputeMacroBlocksPerSecondFromVideoMode(uint frameWidth, uint frameHeight, double frameRate)
	    {
			// Dimension of macro blocks
			const uint macroBlockWidth = 16;
			const uint macroBlockHeight = 16;
			// Color channels
			const uint channels = 3;

			// Get frame size in macroblocks (16x16 pixels)
			uint frameWidthMB = (frameWidth + macroBlockWidth - 1) / macroBlockWidth;
			uint frameHeightMB = (frameHeight + macroBlockHeight - 1) / macroBlockHeight;

			// A 1920x1080 frame gives 120 by 68 blocks, since 1080/16 rounds up; times 3 channels
			// at 60 fps this is 1468800. Zero frame rate yields zero and makes the caller's
			// division fail.
			return (uint)((double)frameWidthMB * frameHeightMB * channels * frameRate);
		}

		/// <summary>
		/// Macro blocks per second threshold between low and high resolution video.
		/// </summary>
		private static int lowResolutionMBPerSecondThreshold = 1958400;
	}
}
