using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
		/// <summary>
		/// Wrapper for xmsl_ModuleParamHdr.
		/// </summary>
		/// <remarks>
		/// The purpose of this structure is to provide a generic initialization method for modules.
		/// </remarks>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_ModuleParamHdr
		{
			/// <summary>
			/// Module parameter type.
			/// </summary>
			public Xmsl_ModuleType m_eType;

			/// <summary>
			/// Pointer to parameter.
			/// </summary>
			public IntPtr m_pvPrivateData;

			public static bool operator ==(Xmsl_ModuleParamHdr value1, Xmsl_ModuleParamHdr value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_ModuleParamHdr value1, Xmsl_ModuleParamHdr value2)
			{
				// Defined through == so the two operators always give opposite answers.
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				// A boxed value of any other type is rejected here, before the unboxing cast
				// below, which would otherwise throw InvalidCastException.
				if (this.GetType() != obj.GetType())
					return false;
				Xmsl_ModuleParamHdr obj2 = (Xmsl_ModuleParamHdr)obj;
				// Compares the pointer values, not the data they point to. Two headers pointing at
				// equal data in different places compare unequal.
				return (this.m_eType == obj2.m_eType && this.m_pvPrivateData == obj2.m_pvPrivateData);
			}

			public override int GetHashCode()
			{
				int result = this.m_eType.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_pvPrivateData.GetHashCode();
				return result;
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, Private data = {1}",
					this.m_eType, this.m_pvPrivateData);
			}
		}

		/// <summary>
		/// Group Of Pictures structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct GOP
		{
			/// <summary>
			/// I frame interval.
			/// </summary>
			public UInt32 m_uiIFrameInterval;

			/// <summary>
			/// P frame interval
			/// </summary>
			/// <remarks>
			/// Distance between I/P and P/P frames.
			/// </remarks>
			public UInt32 m_uiPFrameInterval;

			public static bool operator ==(GOP value1, GOP value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(GOP value1, GOP value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				if (this.GetType() != obj.GetType())
					return false;
				GOP obj2 = (GOP)obj;
				return (this.m_uiIFrameInterval == obj2.m_uiIFrameInterval && this.m_uiPFrameInterval == obj2.m_uiPFrameInterval);
			}

			public override int GetHashCode()
			{
				int result = this.m_uiIFrameInterval.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_uiPFrameInterval.GetHashCode();
				return result;
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "I frame interval = {0}, P frame interval = {1}",
					this.m_uiIFrameInterval, this.m_uiPFrameInterval);
			}
		}

		/// <summary>
		/// Rate control parameters.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RateControl
		{
			/// <summary>
			/// Rate control mode.
			/// </summary>
			public Xmsl_EncodeMode m_eMode;

			/// <summary>
			/// Minimum Quantization Parameter.
			/// </summary>
			/// <remarks>
			/// For constant quantizer (Xmsl_EncodeMode.XmslEncMode_RateCtlConstantQP) this is the QP value used for all frames.
			/// </remarks>
			public UInt32 m_uiQpMin;

			/// <summary>
			/// Maximum Quantization Parameter.
			/// </summary>
			public UInt32 m_uiQpMax;

			/// <summary>
			/// Set to enable frame skipping if this frame does not fit within
			/// m_uiMaxBitRate parameter.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public Boolean m_bSkipFrame;

			/// <summary>
			/// Maximum bitrate.
			/// </summary>
			/// <remarks>
			/// Multiply this value by 1000 for the effective bitrate in bits per second.
			/// </remarks>
			public UInt32 m_uiMaxBitRate;

			/// <summary>
			/// Queuing latency.
			/// </summary>
			/// <remarks>
			/// This parameter controls whether to use single channel Hi Quality rate control mode
			/// (m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlNoLookAhead) or to use dual channel
			/// Hi Quality rate control mode (m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality).
			///
			/// With dual channel Hi Quality rate control mode, the encoder actual max stream size will
			/// be about two times m_uiMaxBitRate*m_uiMaxLatency.
			///
			/// Valid ranges: 500 ms & 1000 ms
			/// Special setting: 0 to disable this parameter (use single channel Hi Quality rate control
			/// mode)
			/// </remarks>
			public UInt32 m_uiMaxLatency;

			public static bool operator ==(RateControl value1, RateControl value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(RateControl value1, RateControl value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				//Check for null and compare run-time types.
				if ((obj == null) || (this.GetType() != obj.GetType()))
					return false;

				RateControl comp = (RateControl)obj;

				bool result = (this.m_eMode == comp.m_eMode 
					&& this.m_uiQpMin == comp.m_uiQpMin
					&& this.m_uiQpMax == comp.m_uiQpMax
					&& this.m_bSkipFrame == comp.m_bSkipFrame
					&& this.m_uiMaxBitRate == comp.m_uiMaxBitRate);

				// Latency takes part only in Hi Quality mode. The mode is already known to be
				// equal, so both sides are in that mode here.
				if (result && this.m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality)
					result = this.m_uiMaxLatency == comp.m_uiMaxLatency;

				return result;
			}

			/// <summary>
			/// Compares only what the given flags mark active. Mode, QP bounds and skip flag are
			/// always compared; max bitrate and latency only under the conditions below. The
			/// override above ignores the flags and always compares max bitrate.
			/// </summary>
			public Boolean Equals(Object obj, VideoEncodingActiveParams encodingActiveParams)
			{
				//Check for null and compare run-time types.
				if ((obj == null) || (this.GetType() != obj.GetType()))
					return false;

				RateControl comp = (RateControl)obj;

				bool result = (this.m_eMode == comp.m_eMode
					&& this.m_uiQpMin == comp.m_uiQpMin
					&& this.m_uiQpMax == comp.m_uiQpMax
					&& this.m_bSkipFrame == comp.m_bSkipFrame);

				// Max bitrate counts only when its flag is active and CBR is not. With CBR set,
				// two structures that differ only in max bitrate compare equal.
				// GetHashCode(VideoEncodingActiveParams) and ToString(VideoEncodingActiveParams)
				// apply the same test and must stay in step with it.
				if (result && 
					encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxBitRate) &&
					!encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bCbr))
				{
					result = this.m_uiMaxBitRate == comp.m_uiMaxBitRate;
				}

				// Latency needs both Hi Quality mode and its own flag. For example, 10000 kb/s
				// with 500 ms gives 10000 × 500 = 5,000,000 bits, so the dual channel stream
				// reaches about 10,000,000 bits.
				if (result && this.m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality
					&& encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxLatency))
				{
					result = this.m_uiMaxLatency == comp.m_uiMaxLatency;
				}

				return result;
			}

			public override int GetHashCode()
			{
				int result = this.m_eMode.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_uiQpMin.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_uiQpMax.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_bSkipFrame.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_uiMaxBitRate.GetHashCode();

				// Keep this condition identical to the one in Equals; hashing latency in other
				// modes would give equal values different hashes.
				if (this.m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality)
					result = (result << 2 | result >> 30) + this.m_uiMaxLatency.GetHashCode();

				return result;
			}

			/// <summary>
			/// Hash counterpart of Equals(Object, VideoEncodingActiveParams). Call it with the same
			/// flags as the comparison, or values that compare equal may hash apart.
			/// </summary>
			public int GetHashCode(VideoEncodingActiveParams encodingActiveParams)
			{
				int result = this.m_eMode.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_uiQpMin.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_uiQpMax.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_bSkipFrame.GetHashCode();

				if (encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxBitRate) &&
					!encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bCbr))
				{
					result = (result << 2 | result >> 30) + this.m_uiMaxBitRate.GetHashCode();
				}

				if (this.m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality
					&& encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxLatency))
					result = (result << 2 | result >> 30) + this.m_uiMaxLatency.GetHashCode();

				return result;
			}

			public override string ToString()
			{
				// Max latency is never shown here, even in Hi Quality mode where Equals compares
				// it.
				return string.Format(CultureInfo.InvariantCulture, "Rate control mode = {0}, QP min = {1}, QP max = {2}, Skip frames = {3}, Max bitrate = {4}",
					this.m_eMode, this.m_uiQpMin, this.m_uiQpMax, this.m_bSkipFrame, this.m_uiMaxBitRate);
			}

			public String ToString(VideoEncodingActiveParams encodingActiveParams)
			{
				string result = string.Format(CultureInfo.InvariantCulture, "Rate control mode = {0}, QP min = {1}, QP max = {2}, Skip frames = {3}",
					this.m_eMode, this.m_uiQpMin, this.m_uiQpMax, this.m_bSkipFrame);

				if (encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxBitRate) &&
					!encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bCbr))
				{
					result += String.Format(", Max bitrate = {0}", this.m_uiMaxBitRate);
				}

				if (this.m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality
					&& encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxLatency))
				{
					result += String.Format(", Max latency = {0}", this.m_uiMaxLatency);
				}

				return result;
			}
		}

		/// <summary>
		/// Wrapper for xmsl_DisplayParamEx.
		/// </summary>
		/// <remarks>
		/// The purpose of this structure is to provide a generic initialization method for extended display parameters.
		/// </remarks>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_DisplayParamExTyped
		{
			/// <summary>
			/// Module parameter type.
			/// </summary>
			public Xmsl_ModuleType m_eType;

			/// <summary>
			/// Extended display parameter.
			/// </summary>
			public Xmsl_DisplayParamEx m_oDisplayParamEx;

			public static bool operator ==(Xmsl_DisplayParamExTyped value1, Xmsl_DisplayParamExTyped value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_DisplayParamExTyped value1, Xmsl_DisplayParamExTyped value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				if (this.GetType() != obj.GetType())
					return false;
				Xmsl_DisplayParamExTyped obj2 = (Xmsl_DisplayParamExTyped)obj;
				// The nested parameter is compared with its own == operator, so that type decides
				// what counts as equal for it.
				return (this.m_eType == obj2.m_eType && this.m_oDisplayParamEx == obj2.m_oDisplayParamEx);
			}

			public override int GetHashCode()
			{
				int result = this.m_eType.GetHashCode();
				// The nested hash comes from its own GetHashCode. This hash agrees with Equals
				// only while that type's hash agrees with its ==.
				result = (result << 2 | result >> 30) + this.m_oDisplayParamEx.GetHashCode();
				return result;
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, [{1}]",
					this.m_eType, this.m_oDisplayParamEx);
			}
		}

		/// <summary>
		/// Wrapper for xmsl_CompositorParamEx.
		/// </summary>
		/// <remarks>
		/// The purpose of this structure is to provide a generic initialization method for extended compositor parameters.
		/// </remarks>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_CompositorParamExTyped
		{
			/// <summary>
			/// Module parameter type.
			/// </summary>
			public Xmsl_ModuleType m_eType;

			/// <summary>
			/// Extended compositor parameter.
			/// </summary>
			public Xmsl_CompositorParamEx m_oCompositorParamEx;

			public static bool operator ==(Xmsl_CompositorParamExTyped value1, Xmsl_CompositorParamExTyped value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_CompositorParamExTyped value1, Xmsl_CompositorParamExTyped value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				if (this.GetType() != obj.GetType())
					return false;
				Xmsl_CompositorParamExTyped obj2 = (Xmsl_CompositorParamExTyped)obj;
				return (this.m_eType == obj2.m_eType && this.m_oCompositorParamEx == obj2.m_oCompositorParamEx);
			}

			public override int GetHashCode()
			{
				int result = this.m_eType.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_oCompositorParamEx.GetHashCode();
				return result;
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, [{1}]",
					this.m_eType, this.m_oCompositorParamEx);
			}
		}

		/// <summary>
		/// Wrapper for xmsl_NetServerParamEx.
		/// </summary>
		/// <remarks>
		/// The purpose of this structure is to provide a generic initialization method for extended network server parameters.
		/// </remarks>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_NetServerParamExTyped
		{
			/// <summary>
			/// Module parameter type.
			/// </summary>
			public Xmsl_ModuleType m_eType;

			/// <summary>
			/// Extended network server parameter.
			/// </summary>
			public Xmsl_NetServerParamEx m_oNetServerParamEx;

			public static bool operator ==(Xmsl_NetServerParamExTyped value1, Xmsl_NetServerParamExTyped value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_NetServerParamExTyped value1, Xmsl_NetServerParamExTyped value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				if (this.GetType() != obj.GetType())
					return false;
				Xmsl_NetServerParamExTyped obj2 = (Xmsl_NetServerParamExTyped)obj;
				return (this.m_eType == obj2.m_eType && this.m_oNetServerParamEx == obj2.m_oNetServerParamEx);
			}

			public override int GetHashCode()
			{
				int result = this.m_eType.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_oNetServerParamEx.GetHashCode();
				return result;
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, [{1}]",
					this.m_eType, this.m_oNetServerParamEx);
			}
		}

		/// <summary>
		/// Wrapper for xmsl_AudioCaptureParamEx.
		/// </summary>
		/// <remarks>
		/// The purpose of this structure is to provide a generic initialization method for extended audio capture parameters.
		/// </remarks>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_AudioCaptureParamExTyped
		{
			/// <summary>
			/// Module parameter type.
			/// </summary>
			public Xmsl_ModuleType m_eType;

			/// <summary>
			/// Extended audio capture parameter.
			/// </summary>
			public Xmsl_AudioCaptureParamEx m_oAudioCaptureParamEx;

			public static bool operator ==(Xmsl_AudioCaptureParamExTyped value1, Xmsl_AudioCaptureParamExTyped value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_AudioCaptureParamExTyped value1, Xmsl_AudioCaptureParamExTyped value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				if (this.GetType() != obj.GetType())
					return false;
				Xmsl_AudioCaptureParamExTyped obj2 = (Xmsl_AudioCaptureParamExTyped)obj;
				return (this.m_eType == obj2.m_eType && this.m_oAudioCaptureParamEx == obj2.m_oAudioCaptureParamEx);
			}

			public override int GetHashCode()
			{
				int result = this.m_eType.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_oAudioCaptureParamEx.GetHashCode();
				return result;
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, [{1}]",
					this.m_eType, this.m_oAudioCaptureParamEx);
			}
		}

		/// <summary>
		/// Wrapper for xmsl_AudioPlaybackParamEx.
		/// </summary>
		/// <remarks>
		/// The purpose of this structure is to provide a generic initialization method for extended audio playback parameters.
		/// </remarks>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_AudioPlaybackParamExTyped
		{
			/// <summary>
			/// Module parameter type.
			/// </summary>
			public Xmsl_ModuleType m_eType;

			/// <summary>
			/// Extended audio playback parameter.
			/// </summary>
			public Xmsl_AudioPlaybackParamEx m_oAudioPlaybackParamEx;

			public static bool operator ==(Xmsl_AudioPlaybackParamExTyped value1, Xmsl_AudioPlaybackParamExTyped value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_AudioPlaybackParamExTyped value1, Xmsl_AudioPlaybackParamExTyped value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				if (this.GetType() != obj.GetType())
					return false;
				Xmsl_AudioPlaybackParamExTyped obj2 = (Xmsl_AudioPlaybackParamExTyped)obj;
				return (this.m_eType == obj2.m_eType && this.m_oAudioPlaybackParamEx == obj2.m_oAudioPlaybackParamEx);
			}

			public override int GetHashCode()
			{
				int result = this.m_eType.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_oAudioPlaybackParamEx.GetHashCode();
				return result;
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, [{1}]",
					this.m_eType, this.m_oAudioPlaybackParamEx);
			}
		}

		/// <summary>
		/// Wrapper for xmsl_NetClientParamEx.
		/// </summary>
		/// <remarks>
		/// The purpose of this structure is to provide a generic initialization method for extended network client parameters.
		/// </remarks>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_NetClientParamExTyped
		{
			/// <summary>
			/// Module parameter type.
			/// </summary>
			public Xmsl_ModuleType m_eType;

			/// <summary>
			/// Extended network client parameter.
			/// </summary>
			public Xmsl_NetClientParamEx m_oNetClientParamEx;

			public static bool operator ==(Xmsl_NetClientParamExTyped value1, Xmsl_NetClientParamExTyped value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_NetClientParamExTyped value1, Xmsl_NetClientParamExTyped value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				if (this.GetType() != obj.GetType())
					return false;
				Xmsl_NetClientParamExTyped obj2 = (Xmsl_NetClientParamExTyped)obj;
				return (this.m_eType == obj2.m_eType && this.m_oNetClientParamEx == obj2.m_oNetClientParamEx);
			}

			public override int GetHashCode()
			{
				int result = this.m_eType.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_oNetClientParamEx.GetHashCode();
				return result;
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, [{1}]",
					this.m_eType, this.m_oNetClientParamEx);
			}
		}

		/// <summary>
		/// Wrapper for xmsl_ReadFileParamEx.
		/// </summary>
		/// <remarks>
		/// The purpose of this structure is to provide a generic initialization method for extended read file  parameters.
		/// </remarks>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_ReadFileParamExTyped
		{
			/// <summary>
			/// Module parameter type.
			/// </summary>
			public Xmsl_ModuleType m_eType;

			/// <summary>
			/// Extended read file parameter.
			/// </summary>
			public Xmsl_ReadFileParamEx m_oReadFileParamEx;

			public static bool operator ==(Xmsl_ReadFileParamExTyped value1, Xmsl_ReadFileParamExTyped value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_ReadFileParamExTyped value1, Xmsl_ReadFileParamExTyped value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				if (this.GetType() != obj.GetType())
					return false;
				Xmsl_ReadFileParamExTyped obj2 = (Xmsl_ReadFileParamExTyped)obj;
				return (this.m_eType == obj2.m_eType && this.m_oReadFileParamEx == obj2.m_oReadFileParamEx);
			}
			
			public override int GetHashCode()
			{
				int result = this.m_eType.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_oReadFileParamEx.GetHashCode();
				return result;
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, [{1}]",
					this.m_eType, this.m_oReadFileParamEx);
			}
		}

		/// <summary>
		/// Encode parameter structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_EncodingParam
		{
			/// <summary>
			/// Active settings.
			/// </summary>
			public VideoEncodingActiveParams m_uiActiveParams;

			/// <summary>
			/// Target bitrate for VBR.
			/// </summary>
			/// <remarks>
			/// Multiply this value by 1000 for the effective bitrate in bits per second.
			/// </remarks>
			public UInt32 m_uiTargetBitRate;

			/// <summary>
			/// Encoding profile.
			/// </summary>
			public Xmsl_EncodeProfile m_eProfile;

			/// <summary>
			/// Group of Pictures structure.
			/// </summary>
			public GOP m_oGop;

			/// <summary>
			/// Rate control.
			/// </summary>
			public RateControl m_oRateCtl;

			/// <summary>
			/// Minimum level.
			/// </summary>
			/// <remarks>
			/// Pass as zero (0) for automatic calculation based on resolution and bitrate.
			/// </remarks>
			public Xmsl_EncodeLevel m_eMinimumLevel;

			public static bool operator ==(Xmsl_EncodingParam value1, Xmsl_EncodingParam value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_EncodingParam value1, Xmsl_EncodingParam value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				//Check for null and compare run-time types.
				if ((obj == null) || (this.GetType() != obj.GetType()))
					return false;

				Xmsl_EncodingParam comp = (Xmsl_EncodingParam)obj;

				// The flag words are compared first, so every later test can read
				// this.m_uiActiveParams alone; past this point both sides share it. Force CAVLC
				// exists only as a flag, so it takes part in equality here and nowhere else.
				bool result = (this.m_uiActiveParams == comp.m_uiActiveParams);

				if (result && this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bRateCtl))
					result = this.m_oRateCtl.Equals(comp.m_oRateCtl, this.m_uiActiveParams);

				// Each remaining field counts only when its flag is set. An inactive field may
				// hold any value without affecting equality.
				if (result && this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bTargetBitRate))
					result = this.m_uiTargetBitRate == comp.m_uiTargetBitRate;

				if (result && this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bProfile))
					result = this.m_eProfile == comp.m_eProfile;

				if (result && this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bGop))
					result = this.m_oGop == comp.m_oGop;

				if (result && this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bMinimumLevel))
					result = this.m_eMinimumLevel == comp.m_eMinimumLevel;

				return result;
			}

			public override int GetHashCode()
			{
				// Hashes exactly the fields Equals compares. Values equal under Equals therefore
				// hash equal even when their inactive fields differ.
				int result = this.m_uiActiveParams.GetHashCode();

				if (this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bRateCtl))
					result = (result << 2 | result >> 30) + this.m_oRateCtl.GetHashCode(this.m_uiActiveParams);

				if (this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bTargetBitRate))
					result = (result << 2 | result >> 30) + this.m_uiTargetBitRate.GetHashCode();

				if (this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bGop))
					result = (result << 2 | result >> 30) + this.m_oGop.GetHashCode();

				if (this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bProfile))
					result = (result << 2 | result >> 30) + this.m_eProfile.GetHashCode();

				if (this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bMinimumLevel))
					result = (result << 2 | result >> 30) + this.m_eMinimumLevel.GetHashCode();

				return result;
			}

			public override string ToString()
			{
				string result = string.Empty;

				// The text starts with rate control only when it is active; each later part adds a
				// comma only when something precedes it.
				if (this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bRateCtl))
					result = String.Format("Rate control = [{0}]", this.m_oRateCtl.ToString(this.m_uiActiveParams));

				if (this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bTargetBitRate))
				{
					if (result.Length > 0)
						result += ", ";
					result += string.Format("Target bitrate = {0}", m_uiTargetBitRate);
				}

				if (this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bProfile))
				{
					if (result.Length > 0)
						result += ", ";
					result += string.Format("Profile = {0}", m_eProfile);
				}

				if (this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bGop))
				{
					if (result.Length > 0)
						result += ", ";
					result += String.Format("GOP = [{0}]", this.m_oGop);
				}

				// Always written as True or False, whatever other flags are set.
				result += " Force CAVLC = " + this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bForceCavlc).ToString();

				if (this.m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bMinimumLevel))
				{
					if (result.Length > 0)
						result += ", ";
					result += String.Format("Minimum level = [{0}]", this.m_eMinimumLevel);
				}

				return result;
			}
		}

		/// <summary>
		/// Encode module parameter structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_DynEncodingParam
		{
			/// <summary>
			/// Active settings.
			/// </summary>
			public DynEncodingActiveParams m_uiActiveParams;

			/// <summary>
			/// Target bitrate for VBR.
			/// </summary>
			/// <remarks>
			/// Multiply this value by 1000 for the effective bitrate in bits per second.
			/// </remarks>
			public UInt32 m_uiTargetBitRate;

			/// <summary>
			/// Group of Pictures structure.
			/// </summary>
			public GOP m_oGop;

			/// <summary>
			/// Rate control.
			/// </summary>
			public DynamicRateControl m_oRateCtl;

			public static bool operator ==(Xmsl_DynEncodingParam value1, Xmsl_DynEncodingParam value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_DynEncodingParam value1, Xmsl_DynEncodingParam value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				//Check for null and compare run-time types.
				if ((obj == null) || (this.GetType() != obj.GetType()))
					return false;

				Xmsl_DynEncodingParam comp = (Xmsl_DynEncodingParam)obj;

				// As in Xmsl_EncodingParam, equal flag words come first, so each later test can
				// read this side's flags alone.
				bool result = (this.m_uiActiveParams == comp.m_uiActiveParams);

				if (result && this.m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bGop))
					result = this.m_oGop == comp.m_oGop;

				if (result && this.m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bRateCtl))
					result = this.m_oRateCtl == comp.m_oRateCtl;

				if (result && this.m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bTargetBitRate))
					result = this.m_uiTargetBitRate == comp.m_uiTargetBitRate;

				return result;
			}

			public override int GetHashCode()
			{
				int result = this.m_uiActiveParams.GetHashCode();
				// An inactive field still shifts the running hash and then adds zero. Each field
				// keeps a fixed place in the mix, and values in inactive fields never change the
				// hash.
				result = (result << 2 | result >> 30) + (this.m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bGop) ? this.m_oGop.GetHashCode() : 0);
				result = (result << 2 | result >> 30) + (this.m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bRateCtl) ? this.m_oRateCtl.GetHashCode() : 0);
				result = (result << 2 | result >> 30) + (this.m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bTargetBitRate) ? this.m_uiTargetBitRate.GetHashCode() : 0);
				return result;
			}

			public override string ToString()
			{
				// The flag word is always printed first, so the text is never empty.
				string result = string.Format(CultureInfo.InvariantCulture, "Enabled flags = {0}", this.m_uiActiveParams);

				if (this.m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bGop))
					result += String.Format(", GOP = [{0}]", this.m_oGop);

				if (this.m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bRateCtl))
					result += String.Format(", Rate control = [{0}]", this.m_oRateCtl);

				// Printed as stored, in kb/s; 8000 here means 8,000,000 bits per second.
				if (this.m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bTargetBitRate))
					result += String.Format(", Target bitrate = {0} kb/s", m_uiTargetBitRate);

				return result;
			}
		}

		/// <summary>
		/// Holds only QP bounds. There is no mode, skip or bitrate field, so both bounds are always
		/// compared, hashed and printed.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct DynamicRateControl
		{
			/// <summary>
			/// Minimum Quantization Parameter.
			/// </summary>
			public UInt32 m_uiQpMin;

			/// <summary>
			/// Maximum Quantization Parameter.
			/// </summary>
			public UInt32 m_uiQpMax;

			public static bool operator ==(DynamicRateControl value1, DynamicRateControl value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(DynamicRateControl value1, DynamicRateControl value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				if (this.GetType() != obj.GetType())
					return false;
				DynamicRateControl obj2 = (DynamicRateControl)obj;
				return (this.m_uiQpMin == obj2.m_uiQpMin && this.m_uiQpMax == obj2.m_uiQpMax);
			}

			public override int GetHashCode()
			{
				int result = this.m_uiQpMin.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_uiQpMax.GetHashCode();
				return result;
			}
		
			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "QP min = {0}, QP max = {1}",
					this.m_uiQpMin, this.m_uiQpMax);
			}
		}

		/// <summary>
		/// Process amplifier structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_ProcAmp
		{
			/// <summary>
			/// Brightness.
			/// </summary>
			public UInt32 m_uiBrightness;

			/// <summary>
			/// Contrast.
			/// </summary>
			public UInt32 m_uiContrast;

			/// <summary>
			/// Saturation.
			/// </summary>
			public UInt32 m_uiSaturation;

			/// <summary>
			/// Hue.
			/// </summary>
			public UInt32 m_uiHue;

			public static bool operator ==(Xmsl_ProcAmp value1, Xmsl_ProcAmp value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_ProcAmp value1, Xmsl_ProcAmp value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				if (this.GetType() != obj.GetType())
					return false;
				Xmsl_ProcAmp obj2 = (Xmsl_ProcAmp)obj;
				bool result = (this.m_uiHue == obj2.m_uiHue && this.m_uiBrightness == obj2.m_uiBrightness
					&& this.m_uiContrast == obj2.m_uiContrast && this.m_uiSaturation == obj2.m_uiSaturation);

				return result;
			}

			public override int GetHashCode()
			{
				int result = this.m_uiHue.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_uiBrightness.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_uiContrast.GetHashCode();
				result = (result << 2 | result >> 30) + this.m_uiSaturation.GetHashCode();
				return result;
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Brightness = {0}, Contrast = {1}, Hue = {2}, Saturation = {3}",
					this.m_uiBrightness, this.m_uiContrast, this.m_uiHue, this.m_uiSaturation);
			}
		}

		/// <summary>
		/// Color key structure.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public partial struct Xmsl_ColorKey
		{
			/// <summary>
			/// Alpha (8-bit, masked even in packed formats).
			/// </summary>
			[FieldOffset(0)]
			public UInt16 m_uiAlpha;
			
			/// <summary>
			/// Red (8-bit, masked even in packed formats).
			/// </summary>
			[FieldOffset(2)]
			public UInt16 m_uiRed;

			/// <summary>
			/// Y (8-bit, masked even in packed formats, mapped to m_uiRed).
			/// </summary>
			[FieldOffset(2)]
			public UInt16 m_uiY;

			/// <summary>
			/// Green (8-bit, masked even in packed formats).
			/// </summary>
			[FieldOffset(4)]
			public UInt16 m_uiGreen;

			/// <summary>
			/// Cb (8-bit, masked even in packed formats, mapped to m_uiGreen).
			/// </summary>
			[FieldOffset(4)]
			public UInt16 m_uiCb;

			/// <summary>
			/// Blue (8-bit, masked even in packed formats).
			/// </summary>
			[FieldOffset(6)]
			public UInt16 m_uiBlue;

			/// <summary>
			/// Cr (8-bit, masked even in packed formats, mapped to m_uiBlue).
			/// </summary>
			[FieldOffset(6)]
			public UInt16 m_uiCr;

			public static bool operator ==(Xmsl_ColorKey value1, Xmsl_ColorKey value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_ColorKey value1, Xmsl_ColorKey value2)
			{
				return !(value1 == value2);
			}

			public override Boolean Equals(Object obj)
			{
				if (obj == null)
					return false;
				if (this.GetType() != obj.GetType())
					return false;
				Xmsl_ColorKey obj2 = (Xmsl_ColorKey)obj;
				// Y, Cb and Cr share offsets 2, 4 and 6 with Red, Green and Blue. Comparing the
				// colour fields therefore also compares the YCbCr view.
				return (this.m_uiAlpha == obj2.m_uiAlpha && this.m_uiRed == obj2.m_uiRed && this.m_uiGreen == obj2.m_uiGreen && this.m_uiBlue == obj2.m_uiBlue);
			}
		}
	}
}
