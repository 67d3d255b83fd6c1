using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
	// Net-client module initialization parameters.
	// To be passed to NativeMethods.Xmsl_Instantiate as the pszUri parameter
	// with uriType equal to Xmsl_ModuleUriType.XmslModUri_NetClient
		public partial struct Xmsl_NetClientParam
		{
			/// <summary>
			/// Delegates to Equals(object), which boxes both values, so == and Equals can never
			/// disagree.
			/// </summary>
			public static bool operator ==(Xmsl_NetClientParam value1, Xmsl_NetClientParam value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_NetClientParam value1, Xmsl_NetClientParam value2)
			{
				return !(value1 == value2);
			}

			/// <summary>
			/// The comparison is selective. It checks only the URL field, multicast array and
			/// protocol-specific fields that this instance's own flags and protocol make relevant.
			/// Values left over in inactive fields do not count as a change.
			/// </summary>
			public override bool Equals(object obj)
			{
				//Check for null and compare run-time types.
				if (obj == null)
				{
					return false;
				}

				// For a struct, equal run-time types means obj is a boxed Xmsl_NetClientParam, so
				// the unboxing cast below cannot fail.
				if (GetType() != obj.GetType())
				{
					return false;
				}

				Xmsl_NetClientParam param = (Xmsl_NetClientParam)obj;
				bool bRetVal = m_oParamHdr == param.m_oParamHdr
				               && m_eProtocol == param.m_eProtocol
				               && m_uiBasePort == param.m_uiBasePort
				               && m_szNetInterface == param.m_szNetInterface
				               && m_uiMaxBitRate == param.m_uiMaxBitRate
				               && m_bUseIPv6 == param.m_bUseIPv6
				               && m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bLongUrl) == param.m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bLongUrl);

				if (bRetVal)
				{
					// The long-URL option of this instance picks which address field is compared.
					// The other field may hold stale text without counting as a difference.
					if (m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bLongUrl))
					{
						bRetVal = m_szLongUrl == param.m_szLongUrl;
					}
					else
					{
						bRetVal = m_szUrl == param.m_szUrl;
					}
				}        

				if (bRetVal)
				{
					// Only the multicast array for the active address family is compared. A
					// leftover IPv4 address does not matter while IPv6 is in use, and the other
					// way round.
					if (m_bUseIPv6)
					{
						// The length check runs first, so arrays of different sizes are rejected
						// before SequenceEqual walks them.
						bRetVal = m_auiMcastAddrIPv6 == param.m_auiMcastAddrIPv6
						          || (m_auiMcastAddrIPv6 != null && param.m_auiMcastAddrIPv6 != null
						          && m_auiMcastAddrIPv6.Length == param.m_auiMcastAddrIPv6.Length
						          && m_auiMcastAddrIPv6.SequenceEqual(param.m_auiMcastAddrIPv6));
					}
					else
					{
						bRetVal = m_auiMcastAddr == param.m_auiMcastAddr
						          || (m_auiMcastAddr != null && param.m_auiMcastAddr != null
						          && m_auiMcastAddr.Length == param.m_auiMcastAddr.Length
						          && m_auiMcastAddr.SequenceEqual(param.m_auiMcastAddr));
					}
				}        

				// SRT settings matter only for the TS protocol. For any other protocol they are
				// ignored, even if they differ.
				if (bRetVal && (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts))
				// in case of IP/TS protocol, check also changes in its SRT-relates parameters
				{
					bRetVal = m_bEnableSrt == param.m_bEnableSrt;
					// The latency, key length and mode are compared only when SRT is enabled on
					// this instance.
					if (bRetVal && m_bEnableSrt)
					{
						bRetVal = m_uiSrtLatencyMsec == param.m_uiSrtLatencyMsec
						          && m_uiSrtKeyLength == param.m_uiSrtKeyLength
						          && m_eSrtMode == param.m_eSrtMode;

						// A key length of zero means encryption is off, so two settings that
						// differ only in passphrase compare equal.
						if (bRetVal && (m_uiSrtKeyLength != 0))
						// no need to check passphrase if there's no encryption at all
						{
							bRetVal = m_szSrtPassphrase == param.m_szSrtPassphrase;
						}
					}
				}

				// The audio port is part of the identity only when the protocol is RTP.
				if (bRetVal && (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtp))
				// in case of RTP protocol, check also changes in RTP Audio Port
				{
					bRetVal = m_uiRtpAudioPort == param.m_uiRtpAudioPort;
				}

				return bRetVal;
			}

			/// <summary>
			/// Covers the same fields, under the same flag and protocol conditions, that Equals
			/// compares.
			/// </summary>
			public override int GetHashCode()
			{
				int shashResult = m_oParamHdr.GetHashCode();
			
				// Each step shifts the running value left by two, ORs in its top bits, then adds
				// the next field's hash. For example, a running value of 0x40000001 becomes 4 | 1
				// = 5, and the next field's hash is added to that.
				shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_eProtocol.GetHashCode();
				shashResult = ((shashResult << 2) | (shashResult >> 30)) + (m_szNetInterface?.GetHashCode() ?? 0);
				shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_uiBasePort.GetHashCode();
				shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_uiMaxBitRate.GetHashCode();
				shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_bUseIPv6.GetHashCode();

				if (m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bLongUrl))
				{
					shashResult = ((shashResult << 2) | (shashResult >> 30)) + (m_szLongUrl?.GetHashCode() ?? 0);
				}
				else
				{
					shashResult = ((shashResult << 2) | (shashResult >> 30)) + (m_szUrl?.GetHashCode() ?? 0);
				}
				
				if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
				// in case of IP/TS protocol, check also changes in its SRT-relates parameters
				{
					shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_bEnableSrt.GetHashCode();
					if (m_bEnableSrt)
					{
						shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_uiSrtLatencyMsec.GetHashCode();
						shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_uiSrtKeyLength.GetHashCode();
						shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_eSrtMode.GetHashCode();

						if (m_uiSrtKeyLength != 0)
						// no need to check passphrase if there's no encryption at all
						{
							shashResult = ((shashResult << 2) | (shashResult >> 30))  + (m_szSrtPassphrase?.GetHashCode() ?? 0);
						}
						else
						{
							// Encryption is off here, so the passphrase is left out and only the
							// shift step runs.
							shashResult = ((shashResult << 2) | (shashResult >> 30));
						}
					}
				}
				else
				{
					// Non-TS protocols still take one mixing step here, so the fields hashed after
					// this point are shifted by a fixed amount.
					shashResult = ((shashResult << 2) | (shashResult >> 30));
				}

				if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtp)
				// in case of RTP protocol, check also changes in RTP Audio Port
				{
					shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_uiRtpAudioPort.GetHashCode();
				}
				else
				{
					shashResult = ((shashResult << 2) | (shashResult >> 30));
				}

				// As in Equals, only the array for the active address family feeds the hash.
				if (m_bUseIPv6)
				{
					foreach (ushort value in m_auiMcastAddrIPv6 ?? new ushort[0])
					{
						shashResult = ((shashResult << 2) | (shashResult >> 30)) + value.GetHashCode();
					}
				}
				else
				{
					foreach (byte value in m_auiMcastAddr ?? new byte[0])
					{
						shashResult = ((shashResult << 2) | (shashResult >> 30)) + value.GetHashCode();
					}
				}

				return shashResult;
			}

			/// <summary>
			/// Builds a log line. The SRT passphrase is never included; only whether a key length
			/// is set is printed.
			/// </summary>
			public override string ToString()
			{
				string strMcastAddr = string.Empty;
				// IPv6 groups are written as lowercase hex joined by ':' with no zero compression,
				// for example ff02:0:0:0:0:0:0:1. IPv4 bytes are written as dotted decimal, for
				// example 239.1.2.3.
				if (m_bUseIPv6)
				{
					foreach (ushort value in m_auiMcastAddrIPv6 ?? new ushort[0])
					{
						if (strMcastAddr.Length > 0)
						{
							strMcastAddr += ":";
						}
						strMcastAddr += value.ToString("x");
					}
				}
				else
				{
					foreach (byte value in m_auiMcastAddr ?? new byte[0])
					{
						if (strMcastAddr.Length > 0)
						{
							strMcastAddr += ".";
						}
						strMcastAddr += value.ToString("D");
					}      
				}

				string strRetVal = string.Format("Header = [{0}], ", m_oParamHdr)
				                   + string.Format("Protocol = {0}, ", m_eProtocol)
				                   + "Network interface = " + m_szNetInterface + ", "
				                   + string.Format("Base port = {0}, ", m_uiBasePort)
				                   + "Multicast address = " + strMcastAddr + ", "
				                   + string.Format("Maximum bitrate = {0}", m_uiMaxBitRate);

				// Prints only the URL field selected by the long-URL option, the same one Equals
				// compares.
				if (m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bLongUrl))
				{
					strRetVal += ", Long network server address = " + m_szLongUrl;
				}
				else
				{
					strRetVal += ", Network server address = " + m_szUrl;
				}

				// SRT details appear only for TS with SRT enabled, mirroring the fields Equals
				// checks.
				if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
				{
					strRetVal += ", Enable SRT = " + m_bEnableSrt;
					if (m_bEnableSrt)
					{
						strRetVal += ", SRT Latency = " + m_uiSrtLatencyMsec + " ms";
						strRetVal += ", SRT Encryption enabled = " + (m_uiSrtKeyLength != 0);
						strRetVal += ", SRT Mode = " + m_eSrtMode;
					}        
				}

				if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtp)
				{
					strRetVal += ", RTP audio port = " + m_uiRtpAudioPort;
				}

				return strRetVal;
			}
		}

	// File read module initialization parameters.
	// To be passed to NativeMethods.Xmsl_Instantiate as the pszUri parameter
	// with uriType equal to Xmsl_FileUriType.XmslFileUri_Read
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct Xmsl_ReadFileParam
		{
			/// <summary>
			/// Field order and marshalling attributes define the native layout, so fields must not
			/// be reordered, inserted or resized.
			/// </summary>
			public Xmsl_ModuleParamHdr m_oParamHdr;

			/// <summary>
			/// The marshaller copies at most 511 characters plus a terminating null into the fixed
			/// 512-byte buffer; longer paths are cut.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
			public string m_szPath;		      // file path
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bLoop;                // Play in a loop

			public static bool operator ==(Xmsl_ReadFileParam value1, Xmsl_ReadFileParam value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_ReadFileParam value1, Xmsl_ReadFileParam value2)
			{
				return !(value1 == value2);
			}

			public override bool Equals(object obj)
			{
				//Check for null and compare run-time types.
				if (obj == null)
				{
					return false;
				}

				if (GetType() != obj.GetType())
				{
					return false;
				}

				Xmsl_ReadFileParam param = (Xmsl_ReadFileParam)obj;
				return m_oParamHdr == param.m_oParamHdr && m_bLoop == param.m_bLoop && m_szPath == param.m_szPath;
			}

			/// <summary>
			/// Hashes the same three fields that Equals compares.
			/// </summary>
			public override int GetHashCode()
			{
				int hashResult = m_oParamHdr.GetHashCode();
				hashResult = ((hashResult << 2) | (hashResult >> 30)) + m_bLoop.GetHashCode();
				hashResult = ((hashResult << 2) | (hashResult >> 30)) + (m_szPath?.GetHashCode() ?? 0);
				return hashResult;
			}

			public override string ToString()
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture,
					"Header = [{0}], File path = '{1}', Play in loop = {2}", m_oParamHdr, m_szPath, m_bLoop);
			}
		}

	// Additional file read module initialization parameters.
	// To be passed to NativeMethods.Xmsl_ClientUpdate as the pvParam
	// with uriType equal to Xmsl_ModuleUriType.XmslModUri_ReadFile
	// and paramType equal to Xmsl_ParamType.XmslParamType_ReadFileEx.
	[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_ReadFileParamEx
		{
			/// <summary>
			/// Flags that mark which update this struct carries. Equality and hashing depend on
			/// this value alone.
			/// </summary>
			public ReadFileParamExActiveParams m_uiActiveParams;

			public static bool operator ==(Xmsl_ReadFileParamEx value1, Xmsl_ReadFileParamEx value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_ReadFileParamEx value1, Xmsl_ReadFileParamEx value2)
			{
				return !(value1 == value2);
			}

			public override bool Equals(object obj)
			{
				//Check for null and compare run-time types.
				if (obj == null)
				{
					return false;
				}

				if (GetType() != obj.GetType())
				{
					return false;
				}

				Xmsl_ReadFileParamEx param = (Xmsl_ReadFileParamEx)obj;
				return m_uiActiveParams == param.m_uiActiveParams;
			}

			public override int GetHashCode()
			{
				return m_uiActiveParams.GetHashCode();
			}

			/// <summary>
			/// Uses the invariant culture so the log text does not vary with the machine's locale.
			/// </summary>
			public override string ToString()
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture
					, "Active Params = {0}", m_uiActiveParams);
			}
		}

	// Drawing to file module initialization parameters.
	// To be passed to NativeMethods.Xmsl_Instantiate as the pszUri parameter
	// with uriType equal to Xmsl_ModuleUriType.XmslModUri_Drawing
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct Xmsl_DrawingParam
		{
			public Xmsl_ModuleParamHdr m_oParamHdr;

			public Xmsl_Size m_oFrameSize;      // resolution of display surface
			public Xmsl_FrameRate m_oFrameRate; // display surface frame-rate

			public static bool operator ==(Xmsl_DrawingParam value1, Xmsl_DrawingParam value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_DrawingParam value1, Xmsl_DrawingParam value2)
			{
				return !(value1 == value2);
			}

			public override bool Equals(object obj)
			{
				//Check for null and compare run-time types.
				if (obj == null)
				{
					return false;
				}

				if (GetType() != obj.GetType())
				{
					return false;
				}

				Xmsl_DrawingParam param = (Xmsl_DrawingParam)obj;
				return m_oParamHdr == param.m_oParamHdr
					&& m_oFrameSize == param.m_oFrameSize && m_oFrameRate == param.m_oFrameRate;
			}

			public override int GetHashCode()
			{
				// Uses the same shift-and-add mixing as the other parameter structs.
				int hashResult = m_oParamHdr.GetHashCode();
				hashResult = ((hashResult << 2) | (hashResult >> 30)) + m_oFrameSize.GetHashCode();
				hashResult = ((hashResult << 2) | (hashResult >> 30)) + m_oFrameRate.GetHashCode();
				return hashResult;
			}

			public override string ToString()
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture
					, "Header = [{0}], Frame Size = {1}, Frame Rate = {2}", m_oParamHdr, m_oFrameSize, m_oFrameRate);
			}
		}

	// Display module initialization parameters.
	// To be passed to NativeMethods.Xmsl_Instantiate as the pszUri parameter
	// with uriType equal to Xmsl_ModuleUriType.XmslModUri_Display
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct Xmsl_DisplayParam
		{
			public Xmsl_ModuleParamHdr m_oParamHdr;

			/// <summary>
			/// The field order here fixes the native layout.
			/// </summary>
			public UInt32 m_uiPortIndex; // Port index within device 

			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bForceVideoParams; // show (or do not show) Video Parameters panel

			public Xmsl_VideoParameters m_oVideoParams; // video signal configuration: resolution etc.

			public Xmsl_PixelFormat m_eInPixelFormat; // Format of input pixel (if any) sent from server;
			public Xmsl_PixelFormat m_eOutPixelFormat; // Format of output pixel sent to hardware device;

			/// <summary>
			/// Full range uses the 0-255 values rather than the reduced range.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bFullRgbYuvBt709; // use full RGB (and YUV BT.709) range 0-255 (instead of managed range 16-245)

			public static bool operator ==(Xmsl_DisplayParam value1, Xmsl_DisplayParam value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_DisplayParam value1, Xmsl_DisplayParam value2)
			{
				return !(value1 == value2);
			}

			public override bool Equals(object obj)
			{
				//Check for null and compare run-time types.
				if (obj == null)
				{
					return false;
				}

				if (GetType() != obj.GetType())
				{
					return false;
				}

				Xmsl_DisplayParam param = (Xmsl_DisplayParam)obj;
				// Compares the header, the force flag, the port index, the video parameters, the
				// pixel formats and the range.
				return m_oParamHdr == param.m_oParamHdr && 
					m_bForceVideoParams == param.m_bForceVideoParams && 
					m_uiPortIndex == param.m_uiPortIndex &&
					m_oVideoParams == param.m_oVideoParams &&
					m_eInPixelFormat == param.m_eInPixelFormat &&
					m_eOutPixelFormat == param.m_eOutPixelFormat &&
					m_bFullRgbYuvBt709 == param.m_bFullRgbYuvBt709;
			}

			public override int GetHashCode()
			{
				int hashResult = m_oParamHdr.GetHashCode();
				hashResult = ((hashResult << 2) | (hashResult >> 30)) + m_bForceVideoParams.GetHashCode();
				hashResult = ((hashResult << 2) | (hashResult >> 30)) + m_oVideoParams.GetHashCode();
				hashResult = ((hashResult << 2) | (hashResult >> 30)) + m_uiPortIndex.GetHashCode();
				hashResult = ((hashResult << 2) | (hashResult >> 30)) + m_eInPixelFormat.GetHashCode();
				hashResult = ((hashResult << 2) | (hashResult >> 30)) + m_eOutPixelFormat.GetHashCode();
				hashResult = ((hashResult << 2) | (hashResult >> 30)) + m_bFullRgbYuvBt709.GetHashCode();
				return hashResult;
			}

			public override string ToString()
			{
				return string.Format("Header = [{0}], Port index = '{1}', ", m_oParamHdr, m_uiPortIndex)
					+ string.Format("Force video parameters = {0}, Video parameters = {1}", m_bForceVideoParams, m_oVideoParams);
			}
		}

	// Additional display module initialization parameters.
	// To be passed to NativeMethods.Xmsl_ClientUpdate as the pvParam
	// with uriType equal to Xmsl_ModuleUriType.XmslModUri_Display
	// and paramType equal to Xmsl_ParamType.XmslParamType_DisplayEx.
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct Xmsl_DisplayParamEx
		{
			/// <summary>
			/// Each flag marks one of the fields below as meaningful. Equals, GetHashCode and
			/// ToString read only the flagged fields.
			/// </summary>
			public DisplayExActiveParams m_uiActiveParams;		// which part of this struct is up-to-date.

			public Xmsl_DisplayParamEx_ResyncDisplay m_oResyncDisplay; // re-synchronize display (i.e. send stream follower to seek point)

			/// <summary>
			/// A value of zero means playback is not delayed.
			/// </summary>
			public UInt32 m_uiFixedLatencyUsec; // Number of microseconds to delay play back. Zero means no delay.

			public UInt32 m_uiVideoSyncGroupId; // ID of output group within which streams should be kept in sync
			/// <summary>
			/// The marshaller truncates the address to 63 characters plus a terminating null.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string m_szSyncGroupIpAddr;    // Multicast address of synchronization sideband.

			public static bool operator ==(Xmsl_DisplayParamEx value1, Xmsl_DisplayParamEx value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_DisplayParamEx value1, Xmsl_DisplayParamEx value2)
			{
				return !(value1 == value2);
			}

			public override bool Equals(object obj)
			{
				//Check for null and compare run-time types.
				if (obj == null)
				{
					return false;
				}

				if (GetType() != obj.GetType())
				{
					return false;
				}

				Xmsl_DisplayParamEx param = (Xmsl_DisplayParamEx)obj;
				// The flag sets must match exactly before any flagged field is compared. Fields
				// whose flag is clear are never compared.
				bool bRetVal = m_uiActiveParams == param.m_uiActiveParams;

				if (bRetVal && m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bResyncDisplay))
				{
					bRetVal = m_oResyncDisplay == param.m_oResyncDisplay;
				}         

				if (bRetVal && m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bFixedLatency))
				{
					bRetVal = m_uiFixedLatencyUsec == param.m_uiFixedLatencyUsec;
				}         

				if (bRetVal && m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bVideoSyncGroupId))
				{
					bRetVal = m_uiVideoSyncGroupId == param.m_uiVideoSyncGroupId;
				}         

				if (bRetVal && m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bSyncGroupIpAddr))
				{
					bRetVal = m_szSyncGroupIpAddr == param.m_szSyncGroupIpAddr;
				}         

				return bRetVal;
			}

			public override int GetHashCode()
			{
				// Only the flagged fields are mixed in, so unflagged fields with different values
				// hash the same.
				int shashResult = m_uiActiveParams.GetHashCode();

				if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bResyncDisplay))
				{
					shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_oResyncDisplay.GetHashCode();
				}

				if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bFixedLatency))
				{
					shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_uiFixedLatencyUsec.GetHashCode();
				}     

				if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bVideoSyncGroupId))
				{
					shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_uiVideoSyncGroupId.GetHashCode();
				}    

                if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bSyncGroupIpAddr))
                {
                    shashResult = ((shashResult << 2) | (shashResult >> 30)) + (m_szSyncGroupIpAddr?.GetHashCode() ?? 0);
                }   
   
				return shashResult;
			}

			/// <summary>
			/// Returns an empty string when no flags are set. Each flagged part is separated from
			/// the previous one by ", ".
			/// </summary>
			public override string ToString()
			{
				string strRetVal = string.Empty;

				if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bResyncDisplay))
				{
					strRetVal += string.Format("Resync display = [{0}]", m_oResyncDisplay);  
				}

				if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bFixedLatency))
				{
					if (!string.IsNullOrWhiteSpace(strRetVal))
					{
						strRetVal += ", ";
					}
					strRetVal += string.Format("Fixed latency = [{0}us]", m_uiFixedLatencyUsec);  
				}

				if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bVideoSyncGroupId))
				{
					if (!string.IsNullOrWhiteSpace(strRetVal))
					{
						strRetVal += ", ";
					}
					strRetVal += string.Format("Video synchronization ID = [{0}]", m_uiVideoSyncGroupId);  
				}

				if (m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bSyncGroupIpAddr))
				{
					if (!string.IsNullOrWhiteSpace(strRetVal))
					{
						strRetVal += ", ";
					}
					strRetVal += "Synchronization group IP address = [" + m_szSyncGroupIpAddr + "]";
				}

				return strRetVal;
			}
		}

	// Re-synchronize Display to target point, using a specific target latency.
	// Use this mechanism to switch to a different end of the TS buffer (i.e. main/aux.)
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct Xmsl_DisplayParamEx_ResyncDisplay
		{
			public UInt32 m_uiTargetLatencyUsec;
			/// <summary>
			/// The message is truncated to 127 characters plus a terminating null when marshalled.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string m_szMessage;

			public static bool operator ==(Xmsl_DisplayParamEx_ResyncDisplay value1, Xmsl_DisplayParamEx_ResyncDisplay value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_DisplayParamEx_ResyncDisplay value1, Xmsl_DisplayParamEx_ResyncDisplay value2)
			{
				return !(value1 == value2);
			}

			public override bool Equals(object obj)
			{
				//Check for null and compare run-time types.
				if (obj == null)
				{
					return false;
				}

				if (GetType() != obj.GetType())
				{
					return false;
				}

				Xmsl_DisplayParamEx_ResyncDisplay param = (Xmsl_DisplayParamEx_ResyncDisplay)obj;
				return m_uiTargetLatencyUsec == param.m_uiTargetLatencyUsec && m_szMessage == param.m_szMessage;
			}

			public override int GetHashCode()
			{
				int shashResult = m_uiTargetLatencyUsec.GetHashCode();
				shashResult = ((shashResult << 2) | (shashResult >> 30)) + (m_szMessage?.GetHashCode() ?? 0);
				return shashResult;
			}

			/// <summary>
			/// A null message is shown as "(no message)" rather than an empty string.
			/// </summary>
			public override string ToString()
			{
				return string.Format("Target latency = {0}us, Message = {1}", m_uiTargetLatencyUsec,
					m_szMessage ?? "(no message)");
			}
		}

		/// <summary>
		/// X Window module parameters. The field order fixes the native layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct Xmsl_XWindowParam
		{
			public Xmsl_ModuleParamHdr m_oParamHdr;

			public UInt32 m_uiDisplayIndex;		// Index of X Window Display in the list of displays given by the X session.
			public UInt32 m_uiScreenIndex;		// Index of X Window Screen in the list of screens given by the specified display.
			public UInt32 m_uiZOrder;			// Stacking order of a window with respect to other windows.

			/// <summary>
			/// Only the window rectangle depends on these flags. The index and order fields are
			/// always compared.
			/// </summary>
			public XWindowActiveParam m_uiActiveParams; // Which other parameters are up-to-date in this structure.
			public Xmsl_Rect m_oWindowRect;					// Rectangle of window within screen.

			public static bool operator ==(Xmsl_XWindowParam value1, Xmsl_XWindowParam value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_XWindowParam value1, Xmsl_XWindowParam value2)
			{
				return !(value1 == value2);
			}

			public override bool Equals(object obj)
			{
				//Check for null and compare run-time types.
				if (obj == null)
				{
					return false;
				}

				if (GetType() != obj.GetType())
				{
					return false;
				}

				Xmsl_XWindowParam param = (Xmsl_XWindowParam)obj;

				// The flag sets must be equal before the rectangle is compared, so a change in
				// which parameters are active counts as a change.
				bool bRetVal = m_oParamHdr == param.m_oParamHdr
				               && m_uiDisplayIndex == param.m_uiDisplayIndex
				               && m_uiScreenIndex == param.m_uiScreenIndex
				               && m_uiZOrder == param.m_uiZOrder
				               && m_uiActiveParams == param.m_uiActiveParams;

				// The rectangle counts only when its flag is set. Otherwise any leftover rectangle
				// value is ignored.
				if (bRetVal && m_uiActiveParams.HasFlag(XWindowActiveParam.m_bWindowRect))
				{
					bRetVal = m_oWindowRect == param.m_oWindowRect;
				}         
	
				return bRetVal;
			}

			public override int GetHashCode()
			{
				int shashResult = m_oParamHdr.GetHashCode();
				shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_uiDisplayIndex.GetHashCode();
				shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_uiScreenIndex.GetHashCode();
				shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_uiZOrder.GetHashCode();
				shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_uiActiveParams.GetHashCode();

				if (m_uiActiveParams.HasFlag(XWindowActiveParam.m_bWindowRect))
				{
					shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_oWindowRect.GetHashCode();
				}

				return shashResult;
			}

			public override string ToString()
			{
				string strRetVal = string.Format(System.Globalization.CultureInfo.InvariantCulture
					, "Header = [{0}], Display Index = {1}, Screen Index = {2}, Z Order = {3}"
					, m_oParamHdr, m_uiDisplayIndex, m_uiScreenIndex, m_uiZOrder);

				// The rectangle is printed only when its flag marks it as active, matching Equals.
				if (m_uiActiveParams.HasFlag(XWindowActiveParam.m_bWindowRect))
				{
					strRetVal += ", Window rect = [" + m_oWindowRect + "]";
				}
	
				return strRetVal;
			}
		}

		/// <summary>
		/// X display module parameters. The field order fixes the native layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct Xmsl_XDisplayParam
		{
			public Xmsl_ModuleParamHdr m_oParamHdr;

			public Xmsl_FrameRate m_oFrameRate; // SDI output signals' frame-rate

			public static bool operator ==(Xmsl_XDisplayParam value1, Xmsl_XDisplayParam value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_XDisplayParam value1, Xmsl_XDisplayParam value2)
			{
				return !(value1 == value2);
			}

			public override bool Equals(object obj)
			{
				//Check for null and compare run-time types.
				if (obj == null)
				{
					return false;
				}

				if (GetType() != obj.GetType())
				{
					return false;
				}

				Xmsl_XDisplayParam param = (Xmsl_XDisplayParam)obj;

				// Two values are equal when the header and the frame rate match; no other field is
				// stored.
				return m_oParamHdr == param.m_oParamHdr && m_oFrameRate == param.m_oFrameRate;
			}

			public override int GetHashCode()
			{
				int shashResult = m_oParamHdr.GetHashCode();
				shashResult = ((shashResult << 2) | (shashResult >> 30)) + m_oFrameRate.GetHashCode();
				return shashResult;
			}

			public override string ToString()
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture
					, "Header = [{0}], Frame rate = {1}", m_oParamHdr, m_oFrameRate);
			}
		}

	// Net-server module initialization parameters.
	// To be passed to NativeMethods.Xmsl_Instantiate as the pszUri parameter
	// with uriType equal to Xmsl_ModuleUriType.XmslModUri_NetServer
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public partial struct Xmsl_NetServerParam
		{
			public Xmsl_ModuleParamHdr m_oParamHdr;

			public Xmsl_Size m_oFrameSize;
			public Xmsl_PixelFormat m_oPixFmt;

			public Xmsl_NetProtocol m_eProtocol;
			public UInt16 m_uiBasePort;
			public UInt16 m_uiRtspPort;
			/// <summary>
			/// Limited to 91 characters plus a null. m_szLongPath allows longer paths.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 92)]
			public string m_szPath; // Path appended to IP address in connection string
			/// <summary>
			/// The array must hold exactly 4 bytes when marshalled, because ByValArray copies a
			/// fixed count.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
			public byte[] m_auiMcastAddr; // (IPv4) multicast address
			public byte m_uiMcastTTL; // Multicast TTL
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string m_szNetInterface; // network interface

			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bEnableVideo;
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bEnableAudio;

			// NOTE: if any of the following (Rtmp, authentication) are present,
			// RTP will be disabled automatically.
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bEnableRtmpPush;
			/// <summary>
			/// At most 255 characters plus a terminating null are sent.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string m_szRtmpPushLocation; // host name or IP address of RTMP edge (only used if m_bEnableRtmpPush=true)

			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bEnableAuthentication;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string m_szUserName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string m_szPassword;

			// NOTE: added for version 3.1
			public UInt16 m_uiNetChannelPort; // NetChannel port to listen to.
			public NetChannelServerOptions m_uiNetChannelOptions; // For version 3.1 and above.

			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bEnableSrt; // enable/disable SRT operation
			public uint m_uiSrtLatencyMsec; // SRT latency in msec
			/// <summary>
			/// A key length of zero means no encryption, in which case the passphrase plays no
			/// role.
			/// </summary>
			public uint m_uiSrtKeyLength; // SRT key length (in bytes)
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string m_szSrtPassphrase; // SRT passphrase

			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bUseIPv6; // Use IPv6 (instead of IPv4)
			/// <summary>
			/// The array must hold exactly 8 UInt16 groups, each marshalled as U2.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U2)]
			public UInt16[] m_auiMcastAddrIPv6; // (IPv6) multicast address of server

			/// <summary>
			/// Marshalled into a fixed 304-byte buffer, so at most 303 characters plus a
			/// terminating null.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 304)]
			public string m_szLongPath; // Longer version of m_szPath, added for build 61556, 19 Mar 2017

			public Xmsl_SrtMode m_eSrtMode;

			/// <summary>
			/// Delegates to Equals(object), so == and Equals always agree.
			/// </summary>
			public static bool operator ==(Xmsl_NetServerParam value1, Xmsl_NetServerParam value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_NetServerParam value1, Xmsl_NetServerParam value2)
			{
				return !(value1 == value2);
			}
		}
	}
}
