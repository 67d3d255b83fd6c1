using System;

namespace Solnerel.Device
{	/// <summary>Static class for calculation of encoding paramters from video mode (frameSize and frameRate) and quality level.</summary>
	/// <summary>
	/// All bit rates are integers derived from macroblock counts weighted by 3; see
	/// ComputeMacroBlocksPerSecondFromVideoMode.
	/// </summary>
	public static class EncodingParamCalculator
	{
		/// <summary>Reference bit rates obtained from measurements of number of BM (32x16 px) per second for a specific subjective picture quality.
		/// The low resolution is that of 720p30 and below.</summary>
		private const double ReferenceBitRateLowResolution = 10.212418;
		/// <summary>Reference bit rates obtained from measurements of number of BM (32x16 px) per second for a specific subjective picture quality.
		/// The high resolution is that of 720p60 / 1080p30.</summary>
		private const double ReferenceBitRateHighResolution = 8.573388;

		/// <summary>Threshold of number of BM (32x16 px) per second that separates low-res modes from high-res modes.</summary>
		private static int lowResolutionMBPerSecondThreshold = 1620000;

		/// <summary>Updates the xmsl encoding parameters according to the implemented rules.</summary>
		/// <param name="encodingParams">The encodingParams to be updated.</param>
		/// <param name="quality">The desired quality level.</param>
		/// <param name="frameSize">The size of the video input frames.</param>
		/// <param name="frameRate">The frame rate of the video.</param>
		/// <param name="maxBitRateScaleFactorLimit">Therecan be a explicit limit in addition to the one covered in the model.</param>
		public static void UpdateEncodingParameters(ref NativeMethods.Xmsl_EncodingParam encodingParams, Types.EncodingQualityLevel quality,
			NativeMethods.Xmsl_Size frameSize, double frameRate, uint maxBitRateScaleFactorLimit = uint.MaxValue)
		{
			encodingParams.m_uiActiveParams = NativeMethods.VideoEncodingActiveParams.m_bTargetBitRate | NativeMethods.VideoEncodingActiveParams.m_bGop | NativeMethods.VideoEncodingActiveParams.m_bRateCtl | NativeMethods.VideoEncodingActiveParams.m_bMaxBitRate;

			// A frame rate of zero gives zero here, and the division in the next line then throws
			// DivideByZeroException.
			uint totalNumberOfMBs = ComputeMacroBlocksPerSecondFromVideoMode(frameSize.m_uiWidth, frameSize.m_uiHeight, frameRate);
			// Number of encoders needed for this situation. From 1 to maximum 4.
			uint numberOfEncoders = Math.Min(4, Math.Max(1, 4 * ComputeMacroBlocksPerSecondFromVideoMode(1920, 1080, 60) / totalNumberOfMBs)); //limited to 4: 4 * 1080p60
			uint referenceBitRate = 0;

			// Example: 1920x1080 at 30 gives 120*68*3*30 = 734400, which is below 1620000, so the
			// low-resolution factor applies: 10.212418*734400/1000 = 7500.
			if (totalNumberOfMBs > lowResolutionMBPerSecondThreshold)
			{
				referenceBitRate = (uint)(ReferenceBitRateHighResolution * totalNumberOfMBs / 1000);
			}
			else
			{
				referenceBitRate = (uint)(ReferenceBitRateLowResolution * totalNumberOfMBs / 1000);
			}

			switch (quality)
			{
				case Types.EncodingQualityLevel.LOWEST:
					encodingParams.m_uiTargetBitRate = referenceBitRate;
					// The maximum bit rate is the smallest of 700000 divided by the encoder count,
					// the 400000 cap, and the target times min(4, limit); for 1080p30 that is
					// min(175000, 400000, 30000) = 30000.
					encodingParams.m_oRateCtl.m_uiMaxBitRate = Math.Min(700000 / numberOfEncoders, Math.Min(400000, encodingParams.m_uiTargetBitRate * Math.Min(4, maxBitRateScaleFactorLimit))); // 2.8Mbit
					encodingParams.m_oRateCtl.m_uiQpMin = 26;
					break;
				case Types.EncodingQualityLevel.LOW:
					encodingParams.m_uiTargetBitRate = referenceBitRate * 2;
					encodingParams.m_oRateCtl.m_uiMaxBitRate = Math.Min(700000 / numberOfEncoders, Math.Min(400000, encodingParams.m_uiTargetBitRate * Math.Min(3, maxBitRateScaleFactorLimit))); // 2.1Mbit
					encodingParams.m_oRateCtl.m_uiQpMin = 23;
					break;
				case Types.EncodingQualityLevel.MEDIUM:
					encodingParams.m_uiTargetBitRate = referenceBitRate * 4;
					encodingParams.m_oRateCtl.m_uiMaxBitRate = Math.Min(700000 / numberOfEncoders, Math.Min(400000, encodingParams.m_uiTargetBitRate * Math.Min(2, maxBitRateScaleFactorLimit))); // 1.6Mbit
					encodingParams.m_oRateCtl.m_uiQpMin = 20;
					break;
				case Types.EncodingQualityLevel.HIGH:
					encodingParams.m_uiTargetBitRate = referenceBitRate * 8;
					encodingParams.m_oRateCtl.m_uiMaxBitRate = Math.Min(700000 / numberOfEncoders, Math.Min(400000, encodingParams.m_uiTargetBitRate * Math.Min(2, maxBitRateScaleFactorLimit))); // 1.6 Mbit
					encodingParams.m_oRateCtl.m_uiQpMin = 20;
					break;
				default:
					// Any quality level other than the four listed throws, and encodingParams is
					// left with only the active flags changed.
					throw new ArgumentOutOfRangeException(nameof(quality), quality, "Unknown encoding quality level");
			}

			encodingParams.m_oGop.m_uiIFrameInterval = 180;
			encodingParams.m_oGop.m_uiPFrameInterval = 1;

			encodingParams.m_oRateCtl.m_bSkipFrame = true;
			encodingParams.m_oRateCtl.m_eMode = NativeMethods.Xmsl_EncodeMode.XmslEncMode_RateCtlDesktop;
			encodingParams.m_oRateCtl.m_uiMaxLatency = 0;
			// QpMax 51 is the top of the H.264 quantiser range; only QpMin varies with quality.
			encodingParams.m_oRateCtl.m_uiQpMax = 51;
		}

		/// <summary>Calculates the weighted number of 16x16 sized macro blocks in the input video signal per second.</summary>
		/// <param name="frameWidth">Width of the frame.</param>
		/// <param name="frameHeight">Height of the frame.</param>
		/// <param name="frameRate">The frame rate of the video.</param>
		private static uint ComputeMacroBlocksPerSecondFromVideoMode(uint frameWidth, uint frameHeight, double frameRate)
		{
			// Adding 15 and shifting right by 4 rounds each dimension up to whole 16-pixel blocks:
			// 1080 gives 68. The product is in double and then truncated to uint.
			return (uint)((double)((frameWidth + 15) >> 4) * ((frameHeight + 15) >> 4) * 3 * frameRate);
		}
	}
}
