using System;
using System.Runtime.InteropServices;
using System.Text;
using Solnerel.Device.Xml.Serializers;
using Solnerel.ServiceInterface;




namespace Solnerel.Device {
	public partial class NativeMethods {
		#region "Specific Media Params with structures"

		/// <summary>
		/// Audio capture params extended structure (with type).
		/// </summary>
		/// <remarks>
		/// Structure compatibility C <-> C#:
		/// This structure is used by AppLib for API function "XMSL_ADMIN_Params_Get_Ex()",
		/// but it has a fixed data size and not large enough to hold any new future parameters if required.
		/// So, by having this custom C# structure definition, we need to create compatibility between
		/// C# and C-type struct, special attention should be paid to structure alignment setting,
		/// because it can make a difference in memory allocation and marshalling between managed
		/// and unmanaged code.
		/// It can be done in 2 ways:
		/// 1) Add attribute [StructLayout(LayoutKind.Sequential, Pack = 1)] to the struct
		/// 2) Remove "XMSL_PACK" (defined as "#pragma pack(1)") in the header file "XmslTypes.h"
		/// The effect of these 2 ways is basically the same, as long as the structure does not
		/// contain other structures which may have a different aligment setting (that will likely
		/// cause problem in "AppLib").
		/// </remarks>
		public partial struct Xmsl_AudioCaptureParamExTyped {
			/// <summary>
			/// Output has the form "Type = &lt;module type&gt;, [&lt;nested params&gt;]", with the
			/// nested struct's own ToString inside the brackets.
			/// </summary>
			public override string ToString() {
				return String.Format(
					"Type = {0}, [{1}]",
					m_eType,
					m_oAudioCaptureParamEx
				);
			}
		} //~Xmsl_AudioCaptureParamExTyped
		
		/// <summary>
		/// Audio playback params extended structure (with type).
		/// </summary>
		/// <remarks>
		/// Refer to <see cref="Xmsl_AudioCaptureParamExTyped"/> for more information about how
		/// this structure is used and how to make compatible with C-type struct.
		/// </remarks> 
		public struct Xmsl_AudioPlaybackParamExTyped {
			/// <summary>
			/// The type tag comes before the payload. Both fields take part in equality, hashing
			/// and text output.
			/// </summary>
			public Xmsl_ModuleType m_eType;
			public Xmsl_AudioPlaybackParamEx m_oAudioPlaybackParamEx;

			/// <summary>
			/// Passing the structs to Equals(object) boxes both sides. != is defined as the
			/// negation of == so the two can never disagree.
			/// </summary>
			public static bool operator ==(
				Xmsl_AudioPlaybackParamExTyped value1,
				Xmsl_AudioPlaybackParamExTyped value2
			) {
				return value1.Equals(value2);
			}

			public static bool operator !=(
				Xmsl_AudioPlaybackParamExTyped value1,
				Xmsl_AudioPlaybackParamExTyped value2
			) {
				return !(value1 == value2);
			}

			public override bool Equals(object obj) {
				// A null object never equals a value type, so it returns false before any type
				// test.
				if (obj == null) return false;

				// This rejects boxes of other types before the unboxing cast below, so that cast
				// cannot throw.
				if (GetType() != obj.GetType()) return false;

				Xmsl_AudioPlaybackParamExTyped other = (Xmsl_AudioPlaybackParamExTyped)obj;
				return (m_eType == other.m_eType) &&
					(m_oAudioPlaybackParamEx == other.m_oAudioPlaybackParamEx);
			} //~Equals

			public override int GetHashCode() {
				int hashCode = m_eType.GetHashCode();
				// This is a rotate-and-add combine. For a non-negative hash the shift pair moves
				// the bits two places left and wraps the top two round: 0x40000001 becomes
				// 0x00000005 before the next hash is added. The addition wraps silently in the
				// default unchecked context. Reordering the steps changes every hash value.
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oAudioPlaybackParamEx.GetHashCode();

				return hashCode;
			} //~GetHashCode

			public override string ToString() {
				return String.Format(
					"Type = {0}, [{1}]",
					m_eType,
					m_oAudioPlaybackParamEx
				);
			}
		} //~Xmsl_AudioPlaybackParamExTyped
		
		/// <summary>
		/// Net client params extended structure (with type).
		/// </summary>
		/// <remarks>
		/// Refer to <see cref="Xmsl_AudioCaptureParamExTyped"/> for more information about how
		/// this structure is used and how to make compatible with C-type struct.
		/// </remarks>
		public struct Xmsl_NetClientParamExTyped {
			public Xmsl_ModuleType m_eType;
			public Xmsl_NetClientParamEx m_oNetClientParamEx;

			public static bool operator ==(
				Xmsl_NetClientParamExTyped value1,
				Xmsl_NetClientParamExTyped value2
			) {
				return value1.Equals(value2);
			}

			public static bool operator !=(
				Xmsl_NetClientParamExTyped value1,
				Xmsl_NetClientParamExTyped value2
			) {
				return !(value1 == value2);
			}

			public override bool Equals(object obj) {
				if (obj == null) return false;

				if (GetType() != obj.GetType()) return false;

				Xmsl_NetClientParamExTyped other = (Xmsl_NetClientParamExTyped)obj;
				return (m_eType == other.m_eType) &&
					(m_oNetClientParamEx == other.m_oNetClientParamEx);
			} //~Equals

			public override int GetHashCode() {
				int hashCode = m_eType.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oNetClientParamEx.GetHashCode();

				return hashCode;
			} //~GetHashCode

			public override string ToString() {
				return String.Format(
					"Type = {0}, [{1}]",
					m_eType,
					m_oNetClientParamEx
				);
			}
		} //~Xmsl_NetClientParamExTyped
		
		/// <summary>
		/// Read file params extended structure (with type).
		/// </summary>
		/// <remarks>
		/// Refer to <see cref="Xmsl_AudioCaptureParamExTyped"/> for more information about how
		/// this structure is used and how to make compatible with C-type struct.
		/// </remarks>
		public struct Xmsl_ReadFileParamExTyped {
			public Xmsl_ModuleType m_eType;
			public Xmsl_ReadFileParamEx m_oReadFileParamEx;

			public static bool operator ==(
				Xmsl_ReadFileParamExTyped value1,
				Xmsl_ReadFileParamExTyped value2
			) {
				return value1.Equals(value2);
			}

			public static bool operator !=(
				Xmsl_ReadFileParamExTyped value1,
				Xmsl_ReadFileParamExTyped value2
			) {
				return !(value1 == value2);
			}

			public override bool Equals(object obj) {
				if (obj == null) return false;

				if (GetType() != obj.GetType()) return false;

				Xmsl_ReadFileParamExTyped other = (Xmsl_ReadFileParamExTyped)obj;
				return (m_eType == other.m_eType) &&
					(m_oReadFileParamEx == other.m_oReadFileParamEx);
			} //~Equals
			
			public override int GetHashCode() {
				int hashCode = m_eType.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oReadFileParamEx.GetHashCode();

				return hashCode;
			} //~GetHashCode

			public override string ToString() {
				return String.Format(
					"Type = {0}, [{1}]",
					m_eType,
					m_oReadFileParamEx
				);
			}
		} //~Xmsl_ReadFileParamExTyped

		/// <summary>
		/// Video encoding parameters normally stored as Dynamic Module params (of VIDEO_ENCODER
		/// module type).
		/// </summary>
		/// <remarks>
		/// Structure compatibility C <-> C#:
		/// Special attention should be paid to structure alignment setting, because it can make
		/// a difference in memory allocation and marshalling between managed and unmanaged code.
		/// It can be done in 2 ways:
		/// 1) Add attribute [StructLayout(LayoutKind.Sequential, Pack = 1)] to the struct
		/// 2) Remove "XMSL_PACK" (defined as "#pragma pack(1)") in the header file "XmslTypes.h"
		/// The effect of these 2 ways is basically the same, as long as the structure does not
		/// contain other structures which may have a different aligment setting (that will likely
		/// cause problem in "AppLib").
		/// </remarks>
		public struct Xmsl_EncodingParam {
			//-----------------------------------------------------------------
			// NOTE: This structure has "xml serializer" implemented to work
			//       seamlessly with powerful mechanism of "Framework DynamicParams",
			//       it has to be reflected and tested for any structure changes.
			//-----------------------------------------------------------------

			// Video encoding module active parameters in use (VideoEncodingActiveParams defined in MediaParams_Enums.cs)
			public VideoEncodingActiveParams m_uiActiveParams;						// enable/disable flags for the following parameters

			/// <summary>
			/// Kilobits. With m_uiNetRateMultiplier in use, a target of 4000 and a multiplier of
			/// 1500 give an average rate of 4000 * 1500 / 1000 = 6000.
			/// </summary>
			public uint m_uiTargetBitRate;											// -kb to specify Target Bit rate if m_vRateCtl is CBR or VBR

			// Required for HXV
			public Xmsl_EncodeProfile m_eProfile;									// requested profile

			// GOP Structure used in H.264 encoding
			public GOP m_oGop;

			// Rate control parameters
			public RateControl m_oRateCtl;											// bitrate rate control

			// The minimum h.264 encoder level used to encode the stream.
			// The actual encoder level may be higher based on the bitrate or frame size.
			public Xmsl_EncodeLevel m_eMinimumLevel;								// level -eg. level 4.0 is 40

			// if m_bL3 of AtomModVidEncodingParams is set then the bitrate is adjusted per the following matrix for NET RATE. 
			public uint m_uiNetRateMultiplier;										// Multiplier for net rate, avg rate = (m_uiTargetBitRate*m_uiNetRateMultiplier/1000),

			#region "Equality and hashing code"

			public static bool operator ==(
				Xmsl_EncodingParam value1,
				Xmsl_EncodingParam value2
			) {
				return value1.Equals(value2);
			}

			public static bool operator !=(
				Xmsl_EncodingParam value1,
				Xmsl_EncodingParam value2
			) {
				return !(value1 == value2);
			}

			public override bool Equals(object obj) {
				if (obj == null) return false;

				if (GetType() != obj.GetType()) return false;

				Xmsl_EncodingParam other = (Xmsl_EncodingParam)obj;
				// The active flags must match exactly before anything else is compared. Flags
				// without a field of their own, such as m_bForceCavlc, are covered by this
				// comparison alone.
				bool equal = (m_uiActiveParams == other.m_uiActiveParams);

				// After the flags match, only fields whose flag is set take part, so leftover
				// values in disabled fields never make two params unequal.
				if (equal && (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bRateCtl))) {
					// The active flags are handed on so that the rate-control comparison works
					// against the same enabled set.
					equal = m_oRateCtl.Equals(other.m_oRateCtl, m_uiActiveParams);
				} //~if

				if (equal && (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bTargetBitRate))) {
					equal = (m_uiTargetBitRate == other.m_uiTargetBitRate);
				} //~if

				if (equal && (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bProfile))) {
					equal = m_eProfile == other.m_eProfile;
				} //~if

				if (equal && (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bGop))) {
					equal = m_oGop == other.m_oGop;
				} //~if

				if (equal && (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bMinimumLevel))) {
					equal = m_eMinimumLevel == other.m_eMinimumLevel;
				} //~if

				if (equal && (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bNetRateMultiplier))) {
					equal = m_uiNetRateMultiplier == other.m_uiNetRateMultiplier;
				} //~if

				return equal;
			} //~Equals

			public override int GetHashCode() {
				// This hashes exactly the fields Equals compares, which keeps equal values hashing
				// equal. A disabled field leaves the hash untouched instead of adding zero.
				int hashCode = m_uiActiveParams.GetHashCode();

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bRateCtl)) {
					// The step order here (rate control, bitrate, GOP, profile, level, multiplier)
					// differs from Equals. That only affects the hash value, not consistency.
					hashCode = ((hashCode << 2) | (hashCode >> 30)) +
						m_oRateCtl.GetHashCode(m_uiActiveParams);
				} //~if

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bTargetBitRate)) {
					hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiTargetBitRate.GetHashCode();
				} //~if

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bGop)) {
					hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oGop.GetHashCode();
				} //~if

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bProfile)) {
					hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_eProfile.GetHashCode();
				} //~if

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bMinimumLevel)) {
					hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_eMinimumLevel.GetHashCode();
				} //~if

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bNetRateMultiplier)) {
					hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiNetRateMultiplier.GetHashCode();
				} //~if

				return hashCode;
			} //~GetHashCode

			public override string ToString() {
				// Items are joined with ", " only once something has already been written, so the
				// first enabled item has no leading separator.
				string s = String.Empty;

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bRateCtl)) {
					s = "Rate control = [" + m_oRateCtl.ToString(m_uiActiveParams) + "]";
				} //~if

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bTargetBitRate)) {
					if (s.Length > 0) s += ", ";
					s += "Target bitrate = " + m_uiTargetBitRate.ToString();
				} //~if

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bProfile)) {
					if (s.Length > 0) s += ", ";
					s += "Profile = " + m_eProfile.ToString();
				} //~if

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bGop)) {
					if (s.Length > 0) s += ", ";
					s += "GOP = [" + m_oGop.ToString() + "]";
				} //~if

				// Force CAVLC is appended on every call, whatever the flags, with a leading space
				// instead of ", ". If nothing before it is enabled, the text starts with that
				// space.
				s += " Force CAVLC = " + m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bForceCavlc);

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bMinimumLevel)) {
					if (s.Length > 0) s += ", ";
					s += "Minimum level = [" + m_eMinimumLevel.ToString() + "]";
				} //~if

				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bNetRateMultiplier)) {
					if (s.Length > 0) s += ", ";
					s += "Net Rate Multiplier = [" + m_uiNetRateMultiplier.ToString() + "]";
				} //~if

				return s;
			} //~ToString

			#endregion
		} //~Xmsl_EncodingParam

		/// <summary>
		/// Video encoding params can be updated dynamically for each encoded frame (normally stored
		/// as Dynamic Module params of VIDEO_ENCODER module type).
		/// </summary>
		/// <remarks>
		/// Structure compatibility C <-> C#:
		/// Special attention should be paid to structure alignment setting, because it can make
		/// a difference in memory allocation and marshalling between managed and unmanaged code.
		/// It can be done in 2 ways:
		/// 1) Add attribute [StructLayout(LayoutKind.Sequential, Pack = 1)] to the struct
		/// 2) Remove "XMSL_PACK" (defined as "#pragma pack(1)") in the header file "XmslTypes.h"
		/// The effect of these 2 ways is basically the same, as long as the structure does not
		/// contain other structures which may have a different aligment setting (that will likely
		/// cause problem in "AppLib").
		/// </remarks>
		public struct Xmsl_DynEncodingParam {
			//-----------------------------------------------------------------
			// NOTE: This structure has "xml serializer" implemented to work
			//       seamlessly with powerful mechanism of "Framework DynamicParams",
			//       it has to be reflected and tested for any structure changes.
			//-----------------------------------------------------------------

			// Dynamic video encoding module active parameters in use (DynEncodingActiveParams defined in MediaParams_Enums.cs)
			public DynEncodingActiveParams m_uiActiveParams;						// enable/disable flags for the following parameters

			/// <summary>
			/// Kilobits per second, as ToString labels it.
			/// </summary>
			public uint m_uiTargetBitRate;											// -kb to specify Target Bit rate if m_vRateCtl is CBR or VBR

			// GOP Structure used in H.264 encoding
			public GOP m_oGop;

			// Rate control parameters
			public DynamicRateControl m_oRateCtl;									// bitrate rate control

			#region "Equality and hashing code"
			
			public static bool operator ==(
				Xmsl_DynEncodingParam value1,
				Xmsl_DynEncodingParam value2
			) {
				return value1.Equals(value2);
			}

			public static bool operator !=(
				Xmsl_DynEncodingParam value1,
				Xmsl_DynEncodingParam value2
			) {
				return !(value1 == value2);
			}

			public override bool Equals(object obj) {
				if (obj == null) return false;

				if (GetType() != obj.GetType()) return false;

				Xmsl_DynEncodingParam other = (Xmsl_DynEncodingParam)obj;
				// The same flag-first rule as Xmsl_EncodingParam: GOP, rate control and bitrate
				// count only when their flag is set.
				bool equal = m_uiActiveParams == other.m_uiActiveParams;

				if (equal && (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bGop))) {
            		equal = m_oGop == other.m_oGop;
				} //~if

				if (equal && (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bRateCtl))) {
            		equal = m_oRateCtl == other.m_oRateCtl;
				} //~if

				if (equal && (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bTargetBitRate))) {
            		equal = m_uiTargetBitRate == other.m_uiTargetBitRate;
				} //~if

				return equal;
			} //~Equals

			public override int GetHashCode() {
				// Unlike Xmsl_EncodingParam, every step rotates even when its flag is clear and
				// then adds 0. Each field therefore keeps a fixed position in the mix, and
				// disabled fields still contribute nothing.
				int hashCode = m_uiActiveParams.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + (
					m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bGop) ?
						m_oGop.GetHashCode() :
						0
				);
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + (
					m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bRateCtl) ?
						m_oRateCtl.GetHashCode() :
						0
				);
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + (
					m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bTargetBitRate) ?
						m_uiTargetBitRate.GetHashCode() :
						0
				);

				return hashCode;
			} //~GetHashCode

			public override string ToString() {
				// The flags always lead, so the text is never empty and every later item can start
				// with ", ".
				string s = String.Format("Enabled flags = {0}", m_uiActiveParams);

				if (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bGop)) {
					s = s + ", GOP = [" + m_oGop.ToString() + "]";
				} //~if

				if (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bRateCtl)) {
					s = s + ", Rate control = [" + m_oRateCtl.ToString() + "]";
				} //~if

				if (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bTargetBitRate)) {
					s = s + ", Target bitrate = " + m_uiTargetBitRate.ToString() + " kb/s";
				} //~if

				return s;
			} //~ToString
			#endregion
		} //~Xmsl_DynEncodingParam

		/// <summary>
		/// This structure is like "Xmsl_EncodingParam" structure but does not have some 
		/// encoder settings that can only be set at initialization.
		/// Used when there are multiple encoders simultaneously running with different 
		/// encoding settings.
		/// Normally used with dynamic module type of VIDEO_ENCODER.
		/// </summary>
		/// <remarks>
		/// Structure compatibility C <-> C#:
		/// Special attention should be paid to structure alignment setting, because it can make
		/// a difference in memory allocation and marshalling between managed and unmanaged code.
		/// It can be done in 2 ways:
		/// 1) Add attribute [StructLayout(LayoutKind.Sequential, Pack = 1)] to the struct
		/// 2) Remove "XMSL_PACK" (defined as "#pragma pack(1)") in the header file "XmslTypes.h"
		/// The effect of these 2 ways is basically the same, as long as the structure does not
		/// contain other structures which may have a different aligment setting (that will likely
		/// cause problem in "AppLib").
		/// </remarks>
		public struct DynamicRateControl {
			/// <summary>
			/// Both bounds are compared and hashed unconditionally. The flag that enables this
			/// block lives in the enclosing Xmsl_DynEncodingParam.
			/// </summary>
			public uint m_uiQpMin;
			public uint m_uiQpMax;

			#region "Equality and hashing code"

			public static bool operator ==(
				DynamicRateControl value1,
				DynamicRateControl value2
			) {
				return value1.Equals(value2);
			}

			public static bool operator !=(
				DynamicRateControl value1,
				DynamicRateControl value2
			) {
				return !(value1 == value2);
			}

			public override bool Equals(object obj) {
				if (obj == null) return false;

				if (GetType() != obj.GetType()) return false;

				DynamicRateControl other = (DynamicRateControl)obj;
				return (m_uiQpMin == other.m_uiQpMin) &&
					(m_uiQpMax == other.m_uiQpMax);
			} //~Equals
			
			public override int GetHashCode() {
				int hashCode = m_uiQpMin.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiQpMax.GetHashCode();

				return hashCode;
			} //~GetHashCode

			public override string ToString() {
				return String.Format(
					"QP min = {0}, QP max = {1}",
					m_uiQpMin,
					m_uiQpMax
				);
			} //~ToString
			#endregion
		} //~DynamicRateControl

		/// <summary>
		/// Xmsl_ProcAmp.
		/// </summary>
		/// <remarks>
		/// Structure compatibility C <-> C#:
		/// Special attention should be paid to structure alignment setting, because it can make
		/// a difference in memory allocation and marshalling between managed and unmanaged code.
		/// It can be done in 2 ways:
		/// 1) Add attribute [StructLayout(LayoutKind.Sequential, Pack = 1)] to the struct
		/// 2) Remove "XMSL_PACK" (defined as "#pragma pack(1)") in the header file "XmslTypes.h"
		/// The effect of these 2 ways is basically the same, as long as the structure does not
		/// contain other structures which may have a different aligment setting (that will likely
		/// cause problem in "AppLib").
		/// </remarks>
		public struct Xmsl_ProcAmp {
			public uint m_uiBrightness;															// brightness value 0 .. 0xffffffff with 0x80000000 delmitting zero
			public uint m_uiContrast;															// contrast value 0 ... 0xffffffff with 0x80000000 delimiting unity
			public uint m_uiSaturation;															// saturation value 0 ... 0xffffffff with 0x80000000 delimiting unity
			public uint m_uiHue;																// hue value 0 ... 0xffffffff with 0 delimiting zero rotation

			#region "Equality and hashing code"

			public static bool operator ==(
				Xmsl_ProcAmp value1,
				Xmsl_ProcAmp value2
			) {
				return value1.Equals(value2);
			}

			public static bool operator !=(
				Xmsl_ProcAmp value1,
				Xmsl_ProcAmp value2
			) {
				return !(value1 == value2);
			}

			public override bool Equals(object obj) {
				if (obj == null) return false;

				if (GetType() != obj.GetType()) return false;

				Xmsl_ProcAmp other = (Xmsl_ProcAmp)obj;
				// All four values take part. Hue goes first here and in the hash but is printed
				// third by ToString; only the hash is order-sensitive.
				return (m_uiHue == other.m_uiHue) &&
					(m_uiBrightness == other.m_uiBrightness) &&
					(m_uiContrast == other.m_uiContrast) &&
					(m_uiSaturation == other.m_uiSaturation);
			} //~Equals

			public override int GetHashCode() {
				int hashCode = m_uiHue.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiBrightness.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiContrast.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiSaturation.GetHashCode();

				return hashCode;
			} //~GetHashCode

			/// <summary>
			/// The two Format calls concatenate into one line: "Brightness = .., Contrast = .., Hue
			/// = .., Saturation = ..".
			/// </summary>
			public override string ToString() {
				return String.Format(
					"Brightness = {0}, Contrast = {1}, Hue = {2}, ",
					m_uiBrightness,
					m_uiContrast,
					m_uiHue
				) + String.Format(
					"Saturation = {0}",
					m_uiSaturation
				);
			} //~ToString
			#endregion
		} //~Xmsl_ProcAmp

		/// <summary>
		/// Specifies a 64 bit pixel value where each component is 16 bits to allow for 6, 8, 10, or 
		/// 12 bit color components. You would normally use the 8 bit per component RGB members but 
		/// Y, Cb and Cr members can also be used as a convenience.
		/// If you are using 12 bit video input sources you can use these 16 bit fields to control the 
		/// DDA if you are no using 8 bit RGB to chroma key. This structure allows allows you to access 
		/// the fields directly or you can access them using the individual color component attributes.
		/// Input sources and outputs ports are typically 8. Set bits to 255 if you are not using those bits. 
		/// </summary>
		/// <remarks>
		/// Structure compatibility C <-> C#:
		/// Explicit layout is used to make provision for implicit union of 64 bit pixel value.
		/// Special attention should be paid to structure alignment setting, because it can make
		/// a difference in memory allocation and marshalling between managed and unmanaged code.
		/// It can be done in 2 ways:
		/// 1) Add attribute [StructLayout(LayoutKind.Sequential, Pack = 1)] to the struct
		/// 2) Remove "XMSL_PACK" (defined as "#pragma pack(1)") in the header file "XmslTypes.h"
		/// The effect of these 2 ways is basically the same, as long as the structure does not
		/// contain other structures which may have a different aligment setting (that will likely
		/// cause problem in "AppLib").
		/// </remarks>
		[StructLayout(LayoutKind.Explicit)]
		public struct Xmsl_ColorKey {
			#region "64-bit pixel value" cell

			/// <summary>
			/// Explicit offsets give an 8-byte cell in which Y, Cb and Cr alias Red, Green and
			/// Blue. Writing m_uiY overwrites m_uiRed and the reverse. Alpha alone occupies bytes
			/// 0-1.
			/// </summary>
			[FieldOffset(0)]
			public ushort m_uiAlpha;

			[FieldOffset(2)]
			public ushort m_uiRed;

			[FieldOffset(2)]
			public ushort m_uiY;

			[FieldOffset(4)]
			public ushort m_uiGreen;

			[FieldOffset(4)]
			public ushort m_uiCb;

			[FieldOffset(6)]
			public ushort m_uiBlue;

			[FieldOffset(6)]
			public ushort m_uiCr;
			#endregion

			#region "Equality and hashing code"

			public static bool operator ==(
				Xmsl_ColorKey value1,
				Xmsl_ColorKey value2
			) {
				return value1.Equals(value2);
			}

			public static bool operator !=(
				Xmsl_ColorKey value1,
				Xmsl_ColorKey value2
			) {
				return !(value1 == value2);
			}

			public override bool Equals(object obj) {
				if (obj == null) return false;

				if (GetType() != obj.GetType()) return false;

				Xmsl_ColorKey other = (Xmsl_ColorKey)obj;
				// Only the RGB names are compared, which still covers all eight bytes because the
				// YCbCr fields share their storage. Keys set through different names compare equal
				// when the bits match.
				return (m_uiAlpha == other.m_uiAlpha) &&
					(m_uiRed == other.m_uiRed) &&
					(m_uiGreen == other.m_uiGreen) &&
					(m_uiBlue == other.m_uiBlue);
			} //~Equals
			
			public override int GetHashCode() {
				// The same alias rule applies as in Equals: hashing the RGB names also hashes the
				// YCbCr values.
				int hashCode = m_uiAlpha.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiRed.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiGreen.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiBlue.GetHashCode();

				return hashCode;
			} //~GetHashCode

			/// <summary>
			/// The labels name both aliases because the same 16 bits print regardless of which name
			/// set them.
			/// </summary>
			public override string ToString() {
				return string.Format(
					"Alpha = {0}, Red/Y = {1}, Green/Cb = {2}, ",
					m_uiAlpha,
					m_uiRed,
					m_uiGreen
				) + string.Format(
					"Blue/Cr = {0}",
					m_uiBlue
				);
			} //~ToString
			#endregion
		} //~Xmsl_ColorKey

		/// <summary>
		/// Color key value and multiple alpha settings.
		/// This structure settings are same for both input and output (share single set of control registers).
		/// </summary>
		/// <remarks>
		/// Structure compatibility C <-> C#:
		/// Special attention should be paid to structure alignment setting, because it can make
		/// a difference in memory allocation and marshalling between managed and unmanaged code.
		/// It can be done in 2 ways:
		/// 1) Add attribute [StructLayout(LayoutKind.Sequential, Pack = 1)] to the struct
		/// 2) Remove "XMSL_PACK" (defined as "#pragma pack(1)") in the header file "XmslTypes.h"
		/// The effect of these 2 ways is basically the same, as long as the structure does not
		/// contain other structures which may have a different aligment setting (that will likely
		/// cause problem in "AppLib").
		/// </remarks>
		public struct Xmsl_ColorKeyParam {
			//-----------------------------------------------------------------
			// NOTE: This structure has "xml serializer" implemented to work
			//       seamlessly with powerful mechanism of "Framework DynamicParams",
			//       it has to be reflected and tested for any structure changes.
			//-----------------------------------------------------------------

			[MarshalAs(UnmanagedType.Bool)]
			public bool m_b10Bits;													// set to TRUE when using full range 10-bits alpha as key, RGB/Cr/Cb is ignored

			/// <summary>
			/// m_b10Bits above marshals as a 4-byte Win32 BOOL (UnmanagedType.Bool), so this key
			/// starts at byte 4, not byte 1.
			/// </summary>
			public Xmsl_ColorKey m_oLowerColorKey;
			public Xmsl_ColorKey m_oUpperColorKey;

			public Xmsl_ColorKeyOperation m_eInOperation;							// chromakey operation set to perform on input port

			public Xmsl_ColorKeyOperation m_eOutOperation;							// chromakey operation set to perform on output port
			
			#region "Equality and hashing code"

			public static bool operator ==(
				Xmsl_ColorKeyParam value1,
				Xmsl_ColorKeyParam value2
			) {
				return value1.Equals(value2);
			}

			public static bool operator !=(
				Xmsl_ColorKeyParam value1,
				Xmsl_ColorKeyParam value2
			) {
				return !(value1 == value2);
			}

			public override bool Equals(object obj) {
				if (obj == null) return false;

				if (GetType() != obj.GetType()) return false;

				Xmsl_ColorKeyParam other = (Xmsl_ColorKeyParam)obj;
				// Every field takes part, including the colour components that m_b10Bits makes the
				// hardware ignore. Two params differing only in those components compare unequal.
				return (m_b10Bits == other.m_b10Bits) &&
					(m_oLowerColorKey == other.m_oLowerColorKey) &&
					(m_oUpperColorKey == other.m_oUpperColorKey) &&
					(m_eInOperation == other.m_eInOperation) &&
					(m_eOutOperation == other.m_eOutOperation);
			} //~Equals
			
			public override int GetHashCode() {
				// The managed bool hashes the same for every true value. Only the marshalled form
				// is 4 bytes.
				int hashCode = m_b10Bits.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oLowerColorKey.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oUpperColorKey.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_eInOperation.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_eOutOperation.GetHashCode();

				return hashCode;
			} //~GetHashCode

			public override string ToString() {
				return string.Format(
					"Use 10-bit alpha = {0}, Lower color key = [{1}], ",
					m_b10Bits,
					m_oLowerColorKey
				) + string.Format(
					"Upper color key = [{0}], IN operation = {1}, ",
					m_oUpperColorKey,
					m_eInOperation
				) + string.Format(
					"OUT operation = {0}",
					m_eOutOperation
				);
			} //~ToString
			#endregion
		} //~Xmsl_ColorKeyParam

		/// <summary>
		/// "MODLINK_AUDIO" type provides borderless support for networking solutions, which can call 
		/// 'ModlinkAudioParam' for System Admin's soft reconfiguration of Audio Settings.
		/// Value present cannot be set with all the other parameters, at once. In the other words, 
		/// each of the parameter needs to be set/changed separately with the help of its parameter 
		/// flag raised.
		/// All the default values are present at the time same as SYNC. One important note is that
		/// the module links created using default values cannot be modified with this module, and
		/// needs to be destroyed using XMSL_Mod_Destroy and then re-created with NEW specifications.
		/// </summary>
		/// <remarks>
		/// Structure compatibility C <-> C#:
		/// Special attention should be paid to structure alignment setting, because it can make
		/// a difference in memory allocation and marshalling between managed and unmanaged code.
		/// It can be done in 2 ways:
		/// 1) Add attribute [StructLayout(LayoutKind.Sequential, Pack = 1)] to the struct
		/// 2) Remove "XMSL_PACK" (defined as "#pragma pack(1)") in the header file "XmslTypes.h"
		/// The effect of these 2 ways is basically the same, as long as the structure does not
		/// contain other structures which may have a different aligment setting (that will likely
		/// cause problem in "AppLib").
		/// </remarks>
		public struct Xmsl_ModLinkAudioParam {
			// Additional Audio params
			public Xmsl_ModLinkParamHdr m_oHdr;										// common header of ModLink param

			// Audio module link param
			public ModLinkAudioActiveParams m_uiActiveParams;						// enable/disable flags for the following parameters

			/// <summary>
			/// This nested struct is compared as a whole, but only while m_bEncodingParam is set.
			/// </summary>
			public Xmsl_AudioEncodingParam m_oEncodingParam;						// Audio Encoding params

			public uint m_uiSyncGroupId;											// sync group of link, effective only if m_bfEnableSync flag is set to FALSE, value range is 0-15 and default is 1

			public uint m_uiLowLatencyVout;											// channel index of low-latency VOut module link

			// Audio Channel map, arrangement of destination channels in mentioned arrangement of source channels
			// It is recommended that use M_MODLINK_AUDIO_PARAM_UPDATE_IN_BATCH(), M_MODLINK_AUDIO_PARAM_UPDATE_CHANNEL_MAP(),
			// and M_MODLINK_AUDIO_PARAM_GET_CHANNEL_NUM() macros to manipulate the following channel map.
			public Xmsl_AudioChannelMap m_oChannelMap;

			// Destination active tracks, where LSB(bit-0) determines Active track A1, bit-15 as A16
			public ushort m_flDstActiveTracks;

			#region "Equality and hashing code"

			public static bool operator ==(
				Xmsl_ModLinkAudioParam value1,
				Xmsl_ModLinkAudioParam value2
			) {
				return value1.Equals(value2);
			}

			public static bool operator !=(
				Xmsl_ModLinkAudioParam value1,
				Xmsl_ModLinkAudioParam value2
			) {
				return !(value1 == value2);
			}

			public override bool Equals(object obj) {
				if (obj == null) return false;

				if (GetType() != obj.GetType()) return false;

				Xmsl_ModLinkAudioParam other = (Xmsl_ModLinkAudioParam)obj;
				// The header m_oHdr takes no part in equality or hashing. The active flags must
				// match before any field is looked at.
				if (m_uiActiveParams != other.m_uiActiveParams) return false;

				if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bEncodingParam) &&
					m_oEncodingParam != other.m_oEncodingParam
				) {
					return false;
				} //~if

				// The low-latency VOut takes precedence: when its flag is set, the sync group id
				// is ignored even if its own flag is also set.
				if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout)) {
					if (m_uiLowLatencyVout != other.m_uiLowLatencyVout) return false;
				} //~if
				else if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bSyncGroupId) &&
					(m_uiSyncGroupId != other.m_uiSyncGroupId)
				) {
					return false;
				} //~else if

				if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bChannelMap) &&
					m_oChannelMap != other.m_oChannelMap
				) {
					return false;
				} //~if

				if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bDstActiveTracks) &&
					m_flDstActiveTracks != other.m_flDstActiveTracks
				) {
					return false;
				} //~if

				return true;
			} //~Equals

			public override int GetHashCode() {
				int hashCode = m_uiActiveParams.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + (
					m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bEncodingParam) ?
						m_oEncodingParam.GetHashCode() :
						0
				);
				// This mirrors the precedence in Equals. The rotate happens in both branches, so
				// later steps keep their position whether or not the id is mixed in.
				hashCode = (
					m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bSyncGroupId) &&
					!m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout)
				) ? ((hashCode << 2) | (hashCode >> 30)) + m_uiSyncGroupId.GetHashCode() : (
					(hashCode << 2) | (hashCode >> 30)
				);
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + (
					m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout) ?
						m_uiLowLatencyVout.GetHashCode() :
						0
				);
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + (
					m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bChannelMap) ?
						m_oChannelMap.GetHashCode() :
						0
				);
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + (
					m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bDstActiveTracks) ?
						m_flDstActiveTracks.GetHashCode() :
						0
				);

				return hashCode;
			} //~GetHashCode

			public override string ToString() {
				string s = string.Empty;

				if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bEncodingParam)) {
					s = "Encoding params = [" + m_oEncodingParam.ToString() + "]";
				} //~if

				// The same precedence as Equals applies: the sync group id is printed only when
				// the low-latency VOut flag is clear.
				if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bSyncGroupId) &&
					!m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout)
				) {
					if (s.Length > 0) s = s + ", ";
					s = s + "Sync group ID = " + m_uiSyncGroupId.ToString() + "]";
				} //~if

				if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout)) {
					if (s.Length > 0) s = s + ", ";
					s = s + "Low-latency VOut port index = " + m_uiLowLatencyVout.ToString() + "]";
				} //~if

				if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bChannelMap)) {
					if (s.Length > 0) s = s + ", ";
					s = s + "Channel map = " + m_oChannelMap.ToString() + "]";
				} //~if

				if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bDstActiveTracks)) {
					if (s.Length > 0) s = s + ", ";
					// "X4" gives four hex digits with bit 0 as A1. Tracks A1 and A3 give 0x0005,
					// printed "0005". All sixteen tracks give "FFFF".
					s = s + "Active tracks = " + m_flDstActiveTracks.ToString("X4") + "]";
				} //~if

				return s;
			} //~ToString
			#endregion
		} //~Xmsl_ModLinkAudioParam

		/// <summary>
		/// The "ModLinkVideoParam" module type object provides borderless support for networking 
		/// solutions, which can call 'ModLinkVideoParam' for System Admin's soft reconfiguration 
		/// of Video Settings. Value present cannot be set with all the other parameters, at once. 
		/// In the other words, each of the parameter needs to be set/changed separately with the 
		/// help of its parameter flag raised. All the default values are present at the time same 
		/// as SYNC.
		/// One important note is that the module links created using default values cannot be modified 
		/// with this module, and needs to be destroyed using XMSL_Mod_Destroy and then re-created with
		/// NEW specifications.
		/// </summary>
		/// <remarks>
		/// Structure compatibility C <-> C#:
		/// Special attention should be paid to structure alignment setting, because it can make
		/// a difference in memory allocation and marshalling between managed and unmanaged code.
		/// It can be done in 2 ways:
		/// 1) Add attribute [StructLayout(LayoutKind.Sequential, Pack = 1)] to the struct
		/// 2) Remove "XMSL_PACK" (defined as "#pragma pack(1)") in the header file "XmslTypes.h"
		/// The effect of these 2 ways is basically the same, as long as the structure does not
		/// contain other structures which may have a different aligment setting (that will likely
		/// cause problem in "AppLib").
		/// </remarks>
		public partial struct Xmsl_ModLinkVideoParam {
			// Additional video params
			public Xmsl_ModLinkParamHdr m_oHdr;										// common header of ModLink param

			// Video module link param
			public ModLinkVideoActiveParams m_uiActiveParams;						// enable/disable flags for the following parameters

			public Xmsl_Rect m_oSrcRect;											// Source frame portion to be chosen for the selected output port.

			public Xmsl_Rect m_oDstRect;											// Output frame portion to be chosen for the selected output port.

			// Specifies a clipping rectangle. The alpha value of video is ignored outside of the clip rectangle.
			public Xmsl_Rect m_oClipRect;

			public Xmsl_ScaleType m_eScaleType;										// Specifies algorithm used to convert/scale source data from source rectangle to destination rectangle.

			/// <summary>
			/// With a 60 fps source, a divisor of 2 renders 30 fps and a divisor of 4 renders 15
			/// fps.
			/// </summary>
			public uint m_uiFpsDivisor;												// Denominator used to scale down frame rate by specific power of two, clock rate of each source data image is divided by this value before rendering

			/// <summary>
			/// With a = 0.25, s1 = 200 and s2 = 100, the formula gives d = 200 * 0.25 + 100 * 0.75
			/// = 125.
			/// </summary>
			public uint m_uiTransparency;											// Specifies the transparency of the entire source boundary in 128-bit fixed point notation.
			// Transparency calculations use the following formula:
			// d = (s1 * a + s2 * (1 - a))
			// where d is destination pixel
			// s1 is source pixel,
			// s2 is surrounding pixel and 
			// a is alpha value.

			public Xmsl_Pivot m_ePivot;												// Specifies pivot about which to rotate source data before rendering.

			public Xmsl_Flip m_eFlip;												// Specifies how to flip the source image data before rendering.

			/// <summary>
			/// The nested encoding params carry their own active flags, so only the fields enabled
			/// there take part in their comparison and hash.
			/// </summary>
			public Xmsl_EncodingParam m_oH264Encoding;								// used only while VOut port transitions from one state to another and ModLink is created as deferred, so that these params can be used for future encoding

			public uint m_uiZOrder;													// Order in which this port is positioned in terms of depth compared to other ports within the same "VOut" module. 
			// Ports are layered so that those of highest Z-order appear at the top and those of lowest Z-Order appear at the bottom. 
			// This parameter is a programmable range of integer values from 0 to 31. The default is 0 indicating first layer (or the topmost layer of the ports).

			public uint m_uiSyncGroupId;											// used to set the SyncGroupId 0-15, value range is 0-15 and default is 15 means async module link. For any other value it  automatically becomes Sync Module link.

			public Xmsl_ProcAmp m_oProcAmp;											// if these procamp values are all set to zero then no procamp operations are done in the path

			public Xmsl_ColorKeyParam m_oColorKeyParam;								// used for chromakey operations

			#region "Equality and hashing code"

			/// <summary>
			/// Both operators defer to Equals(object), so they follow whatever field and flag rules
			/// this struct's Equals applies, and they box both values.
			/// </summary>
			public static bool operator ==(
				Xmsl_ModLinkVideoParam value1,
				Xmsl_ModLinkVideoParam value2
			) {
				return value1.Equals(value2);
			}

			public static bool operator !=(
				Xmsl_ModLinkVideoParam value1,
				Xmsl_ModLinkVideoParam value2
			) {
				return !(value1 == value2);
			}
			#endregion
		} //~Xmsl_ModLinkVideoParam
		#endregion
	}
}
