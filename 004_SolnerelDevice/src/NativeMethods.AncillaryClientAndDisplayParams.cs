namespace Solnerel.Device
{
	using System;
	using System.Drawing;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Text;
	using AppAndDevice;
	using ServiceStack;
	using ServiceStack.Logging;
	using ServiceStack.Text;
	using NLog;
	
	
	/// <summary>
	/// This is partial class declaration for the NativeMethods class (wrapper for the internal native methods)
	/// </summary>
	public partial class NativeMethods
	{
		/// <summary>
		/// Define parameters for the ancillary data playback module.
		/// </summary>
		public partial struct Xmsl_AncPlaybackParam
		{
			/// <summary>
			/// This is ToString implement for the <see cref="Xmsl_AncPlaybackParam"/> struct.
			/// It returns a string, representing the content of the struct.
			/// </summary>
			/// <returns><see cref="string"/> representing the content of the Xmsl_AncPlaybackParam instance.</returns>
			public override string ToString()
			{
				return "Header = [" + this.m_oParamHdr + "], Port index = " + this.m_uiPortIndex + ", " +
					"Vertical ancillary = " + this.m_bEnableVanc + ", " +
					"Horizontal ancillary = " + this.m_bEnableVanc + ", " +
					"Vertical ancillary (3GB) = " + this.m_bEnableVanc3GB + ", " +
					"Force video parameters = " + this.m_bForceVideoParams + (this.m_bForceVideoParams ? "(Video Parameter = " + this.m_oVideoParams + ")" : String.Empty);
			}
		}
		
		/// <summary>
		/// Defines the extended parameters for the ancillary data playback module.
		/// </summary>
		public struct Xmsl_AncPlaybackParamEx
		{
			/// <summary>
			/// Indicate which parmeters are set
			/// </summary>
			public AncPlaybackParamExActiveParamFlag m_oActiveParams;
			
			/// <summary>
			/// Video sync group
			/// </summary>
			public UInt32 m_uiVideoSyncGroupId;
			
			/// <summary>
			/// Address of the synchronization group to participate in.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
			public string m_szSyncGroupIpAddr;
			
			/// <summary>
			/// This is implement of operator == for the <see cref="Xmsl_AncPlaybackParamEx"/> struct.
			/// </summary>
			/// <returns>true if incoming parameter have the same inner state.</returns>
			public static Boolean operator==(Xmsl_AncPlaybackParamEx value1, Xmsl_AncPlaybackParamEx value2)
			{
				// This goes through the overridden Equals, so the flag-gated field rules apply to
				// operator use too.
				return value1.Equals(value2);
			}
			
			/// <summary>
			/// This is implement of operator != for the <see cref="Xmsl_AncPlaybackParamEx"/> struct which returns negative of == operator.
			/// </summary>
			/// <returns>true if incoming parameter don't have the same inner state.</returns>
			public static Boolean operator!=(Xmsl_AncPlaybackParamEx value1, Xmsl_AncPlaybackParamEx value2)
			{
				// Inequality is defined through == so that the two operators can never disagree.
				return !(value1 == value2);
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.Equals(Object)"/> method for the <see cref="Xmsl_AncPlaybackParamEx"/> class.
			/// </summary>
			/// <param name="obj">Incoming instance to compare</param>
			/// <returns>true if incoming instance have the same inner state.</returns>
			public override Boolean Equals(Object obj)
			{
				// this section is common
				if (Object.ReferenceEquals(obj, null))
				{
					// A boxed struct is never null, so this only happens when null itself is
					// passed.
					return false;
				}

				// also common
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
					
				// The type check above guarantees that this unboxing cast cannot fail.
				Xmsl_AncPlaybackParamEx instance = (Xmsl_AncPlaybackParamEx)obj;
				
				// specific for this instance   
				Boolean result = this.m_oActiveParams == instance.m_oActiveParams;
				
				// Fields outside the active flags may hold leftover values, so each optional field
				// is compared only when its flag is set. Because the flag sets were already found
				// equal, checking this instance's flags is enough to know the other side has the
				// same flag.
				if (result && this.m_oActiveParams.HasFlag(AncPlaybackParamExActiveParamFlag.m_bVideoSyncGroupId))
				{
					result = this.m_uiVideoSyncGroupId == instance.m_uiVideoSyncGroupId;
				}
				
				if (result && this.m_oActiveParams.HasFlag(AncPlaybackParamExActiveParamFlag.m_bSyncGroupIpAddr))
				{
					result = (this.m_szSyncGroupIpAddr == instance.m_szSyncGroupIpAddr);
				}
							
				return result;
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.GetHashCode()"/> method for the <see cref="Xmsl_AncPlaybackParamEx"/> class.
			/// </summary>
			/// <returns>HashCode which represents instance of the <see cref="Xmsl_AncPlaybackParamEx"/> class.</returns>
			public override Int32 GetHashCode()
			{
				// The hash follows the same flag rule as Equals: a field whose flag is clear adds
				// nothing, so two values that compare equal also hash equal.
				Int32 retval = this.m_oActiveParams.GetHashCode();
				if (this.m_oActiveParams.HasFlag(AncPlaybackParamExActiveParamFlag.m_bVideoSyncGroupId))
				{
					// Each step shifts the running value left by two and ORs in its top two bits
					// before adding the next field. For example, 5 becomes 20, and 0x40000000
					// becomes 1.
					retval = (retval << 2 | retval >> 30) + m_uiVideoSyncGroupId.GetHashCode();
				}
				else
				{
					// The shift still happens when the flag is clear, so the next field lands at
					// the same position whether or not this one is active.
					retval = (retval << 2 | retval >> 30);
				}
				
				if (this.m_oActiveParams.HasFlag(AncPlaybackParamExActiveParamFlag.m_bSyncGroupIpAddr))
				{
					retval = (retval << 2 | retval >> 30) + (m_szSyncGroupIpAddr?.GetHashCode() ?? 0);
				}
				else
				{
					// This shift keeps the step count fixed at two whatever flags are set.
					retval = (retval << 2 | retval >> 30);
				}
				
				return retval;
			}
			
			/// <summary>
			/// This is ToString implement for the <see cref="Xmsl_AncPlaybackParamEx"/> struct.
			/// It returns a string, representing the content of the struct.
			/// </summary>
			/// <returns><see cref="string"/> representing the content of the Xmsl_AncPlaybackParamEx instance.</returns>
			public override string ToString()
			{
				// Optional fields are printed only when their flag is set, so inactive values
				// never show up in logs.
				return "Active Parameters = " + this.m_oActiveParams + (this.m_oActiveParams.HasFlag(AncPlaybackParamExActiveParamFlag.m_bVideoSyncGroupId) ? ", Video sync group = " + this.m_uiVideoSyncGroupId : String.Empty) + (this.m_oActiveParams.HasFlag(AncPlaybackParamExActiveParamFlag.m_bSyncGroupIpAddr) ? ", Sync group IP address = " + this.m_szSyncGroupIpAddr : String.Empty);
			}
		}
		
		/// <summary>
		/// Defines the typed extended parameters for the ancillary data playback module.
		/// </summary>
		public struct Xmsl_AncPlaybackParamExTyped
		{
			/// <summary>
			/// Type of the additional params following this set.
			/// </summary>
			public Xmsl_ModuleType m_eType; 
			
			/// <summary>
			/// See description of type Xmsl_AncPlaybackParamEx
			/// </summary>
			public Xmsl_AncPlaybackParamEx m_oAncPlaybackParamEx;
			
			/// <summary>
			/// This is implement of operator == for the <see cref="Xmsl_AncPlaybackParamExTyped"/> struct.
			/// </summary>
			/// <returns>true if incoming parameter have the same inner state.</returns>
			public static Boolean operator==(Xmsl_AncPlaybackParamExTyped value1, Xmsl_AncPlaybackParamExTyped value2)
			{
				return value1.Equals(value2);
			}
			
			/// <summary>
			/// This is implement of operator != for the <see cref="Xmsl_AncPlaybackParamExTyped"/> struct which returns negative of == operator.
			/// </summary>
			/// <returns>true if incoming parameter don't have the same inner state.</returns>
			public static Boolean operator!=(Xmsl_AncPlaybackParamExTyped value1, Xmsl_AncPlaybackParamExTyped value2)
			{
				return !(value1 == value2);
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.Equals(Object)"/> method for the <see cref="Xmsl_AncPlaybackParamExTyped"/> class.
			/// </summary>
			/// <param name="obj">Incoming instance to compare</param>
			/// <returns>true if incoming instance have the same inner state.</returns>
			public override Boolean Equals(Object obj)
			{

				// this section is common
				if (Object.ReferenceEquals(obj, null))
				{
					return false;
				}

				// also common
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
					
				Xmsl_AncPlaybackParamExTyped instance = (Xmsl_AncPlaybackParamExTyped)obj;
				
				// specific for this instance
				return this.m_eType == instance.m_eType && this.m_oAncPlaybackParamEx == instance.m_oAncPlaybackParamEx;
			}

			/// <summary>
			/// This is overrided implementation of <see cref="Object.GetHashCode()"/> method for the <see cref="Xmsl_AncPlaybackParamExTyped"/> class.
			/// </summary>
			/// <returns>HashCode which represents instance of the <see cref="Xmsl_AncPlaybackParamExTyped"/> class.</returns>
			public override Int32 GetHashCode()
			{
				Int32 retval = this.m_eType.GetHashCode();
				// The nested hash is already flag-aware, which keeps this hash consistent with the
				// Equals above.
				retval = (retval << 2 | retval >> 30) + this.m_oAncPlaybackParamEx.GetHashCode();
				return retval;
			}
			
			/// <summary>
			/// This is ToString implement for the <see cref="Xmsl_AncPlaybackParamExTyped"/> struct.
			/// It returns a string, representing the content of the struct.
			/// </summary>
			/// <returns><see cref="string"/> representing the content of the Xmsl_AncPlaybackParamExTyped instance.</returns>
			public override string ToString()
			{
				// The nested struct's own ToString supplies the bracketed part, so only its active
				// fields appear.
				return "Type = " + this.m_eType + ", [" + this.m_oAncPlaybackParamEx + "]";
			}
		}

		/// <summary>
		/// Describe a Xmsl Attribute header.
		/// </summary>
		public struct Xmsl_AttributeHdr
		{
			/// <summary>
			/// Type of the attribute
			/// </summary>
			public Xmsl_AttributeType m_eType;
			
			/// <summary>
			/// This is implement of operator == for the <see cref="Xmsl_AttributeHdr"/> struct.
			/// </summary>
			/// <returns>true if incoming parameter have the same inner state.</returns>
			public static Boolean operator==(Xmsl_AttributeHdr value1, Xmsl_AttributeHdr value2)
			{
				return value1.Equals(value2);
			}
			
			/// <summary>
			/// This is implement of operator != for the <see cref="Xmsl_AttributeHdr"/> struct which returns negative of == operator.
			/// </summary>
			/// <returns>true if incoming parameter don't have the same inner state.</returns>
			public static Boolean operator!=(Xmsl_AttributeHdr value1, Xmsl_AttributeHdr value2)
			{
				return !(value1 == value2);
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.Equals(Object)"/> method for the <see cref="Xmsl_AttributeHdr"/> class.
			/// </summary>
			/// <param name="obj">Incoming instance to compare</param>
			/// <returns>true if incoming instance have the same inner state.</returns>
			public override Boolean Equals(Object obj)
			{

				// this section is common
				if (Object.ReferenceEquals(obj, null))
				{
					return false;
				}

				// also common
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
					
				Xmsl_AttributeHdr instance = (Xmsl_AttributeHdr)obj;
				
				// specific for this instance
				return this.m_eType == instance.m_eType;
			}

			/// <summary>
			/// This is overrided implementation of <see cref="Object.GetHashCode()"/> method for the <see cref="Xmsl_AttributeHdr"/> class.
			/// </summary>
			/// <returns>HashCode which represents instance of the <see cref="Xmsl_AttributeHdr"/> class.</returns>
			public override Int32 GetHashCode()
			{
				// The hash is just the enum's hash, since the type is the only field.
				return this.m_eType.GetHashCode();
			}
			
			/// <summary>
			/// This is ToString implement for the <see cref="Xmsl_AttributeHdr"/> struct.
			/// It returns a string, representing the content of the struct.
			/// </summary>
			/// <returns><see cref="string"/> representing the content of the Xmsl_AttributeHdr instance.</returns>
			public override string ToString()
			{
				return "Attribute = " + this.m_eType;
			}
		}
		
		/// <summary>
		/// Describe a Xmsl Attributes SDP
		/// </summary>
		public struct Xmsl_AttributeSdp
		{
			/// <summary>
			/// Header of the attribute
			/// </summary>
			public Xmsl_AttributeHdr m_oHdr;
			
			/// <summary>
			/// Valid length of the SDP
			/// </summary>
			public UInt32 m_uiSdpLength;
			
			/// <summary>
			/// SDP
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=512)]
			public string m_acSdp;
			
			/// <summary>
			/// This is implement of operator == for the <see cref="Xmsl_AttributeSdp"/> struct.
			/// </summary>
			/// <returns>true if incoming parameter have the same inner state.</returns>
			public static Boolean operator==(Xmsl_AttributeSdp value1, Xmsl_AttributeSdp value2)
			{
				return value1.Equals(value2);
			}
			
			/// <summary>
			/// This is implement of operator != for the <see cref="Xmsl_AttributeSdp"/> struct which returns negative of == operator.
			/// </summary>
			/// <returns>true if incoming parameter don't have the same inner state.</returns>
			public static Boolean operator!=(Xmsl_AttributeSdp value1, Xmsl_AttributeSdp value2)
			{
				return !(value1 == value2);
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.Equals(Object)"/> method for the <see cref="Xmsl_AttributeSdp"/> class.
			/// </summary>
			/// <param name="obj">Incoming instance to compare</param>
			/// <returns>true if incoming instance have the same inner state.</returns>
			public override Boolean Equals(Object obj)
			{

				// this section is common
				if (Object.ReferenceEquals(obj, null))
				{
					return false;
				}

				// also common
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
					
				Xmsl_AttributeSdp instance = (Xmsl_AttributeSdp)obj;
				
				// specific for this instance
				return this.m_oHdr == instance.m_oHdr && this.m_uiSdpLength == instance.m_uiSdpLength && this.m_acSdp == instance.m_acSdp;
			}

			/// <summary>
			/// This is overrided implementation of <see cref="Object.GetHashCode()"/> method for the <see cref="Xmsl_AttributeSdp"/> class.
			/// </summary>
			/// <returns>HashCode which represents instance of the <see cref="Xmsl_AttributeSdp"/> class.</returns>
			public override Int32 GetHashCode()
			{
				Int32 retval = this.m_oHdr.GetHashCode();
				// The fields are mixed in the same order Equals checks them. The order matters for
				// the hash value but not for correctness.
				retval = (retval << 2 | retval >> 30) + this.m_uiSdpLength.GetHashCode();
				retval = (retval << 2 | retval >> 30) + (this.m_acSdp?.GetHashCode() ?? 0);
				return retval;
			}
			
			/// <summary>
			/// This is ToString implement for the <see cref="Xmsl_AttributeSdp"/> struct.
			/// It returns a string, representing the content of the struct.
			/// </summary>
			/// <returns><see cref="string"/> representing the content of the Xmsl_AttributeSdp instance.</returns>
			public override string ToString()
			{
				return "Header = " + this.m_oHdr + ", SDP length = " + this.m_uiSdpLength + ", SDP = " + this.m_acSdp;
			}
		}
				
		/// <summary>
		/// Define parameters for the audio playback module.
		/// </summary>
		public struct Xmsl_AudioPlaybackParam
		{
			/// <summary>
			/// Parameter header
			/// </summary>
			public Xmsl_ModuleParamHdr m_oParamHdr;
			
			/// <summary>
			/// Output port index that will playback the audio.
			/// </summary>
			public UInt32 m_uiPortIndex;
			
			/// <summary>
			/// This is implement of operator == for the <see cref="Xmsl_AudioPlaybackParam"/> struct.
			/// </summary>
			/// <returns>true if incoming parameter have the same inner state.</returns>
			public static Boolean operator==(Xmsl_AudioPlaybackParam value1, Xmsl_AudioPlaybackParam value2)
			{
				return value1.Equals(value2);
			}
			
			/// <summary>
			/// This is implement of operator != for the <see cref="Xmsl_AudioPlaybackParam"/> struct which returns negative of == operator.
			/// </summary>
			/// <returns>true if incoming parameter don't have the same inner state.</returns>
			public static Boolean operator!=(Xmsl_AudioPlaybackParam value1, Xmsl_AudioPlaybackParam value2)
			{
				return !(value1 == value2);
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.Equals(Object)"/> method for the <see cref="Xmsl_AudioPlaybackParam"/> class.
			/// </summary>
			/// <param name="obj">Incoming instance to compare</param>
			/// <returns>true if incoming instance have the same inner state.</returns>
			public override Boolean Equals(Object obj)
			{

				// this section is common
				if (Object.ReferenceEquals(obj, null))
				{
					return false;
				}

				// also common
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
					
				Xmsl_AudioPlaybackParam instance = (Xmsl_AudioPlaybackParam)obj;
				
				// specific for this instance
				return this.m_oParamHdr == instance.m_oParamHdr && this.m_uiPortIndex == instance.m_uiPortIndex;
			}

			/// <summary>
			/// This is overrided implementation of <see cref="Object.GetHashCode()"/> method for the <see cref="Xmsl_AudioPlaybackParam"/> class.
			/// </summary>
			/// <returns>HashCode which represents instance of the <see cref="Xmsl_AudioPlaybackParam"/> class.</returns>
			public override Int32 GetHashCode()
			{
				Int32 retval = this.m_oParamHdr.GetHashCode();
				// Same mixing step as elsewhere: 3 becomes 12 before the port index hash is added.
				retval = (retval << 2 | retval >> 30) + this.m_uiPortIndex.GetHashCode();
				return retval;
			}
			
			/// <summary>
			/// This is ToString implement for the <see cref="Xmsl_AudioPlaybackParam"/> struct.
			/// It returns a string, representing the content of the struct.
			/// </summary>
			/// <returns><see cref="string"/> representing the content of the Xmsl_AudioPlaybackParam instance.</returns>
			public override string ToString()
			{
				return "Header = [" + this.m_oParamHdr + "], Port index = " + this.m_uiPortIndex;
			}
		}
		
		/// <summary>
		/// Defines the parameters header for the XMSL networking client.
		///
		/// In this structure, 'port' always refers to a TCP or UDP port as specified by IETF Request
		/// For Comments (RFC). A port is a logical discriminator over and above the IP address. By default,
		/// RTP/RTSP recommends RTP to use an even-numbered UDP port and RTCP to use the next higher-numbered
		/// (odd) port. If this base port is set to an odd value, RTP/RTSP automatically converts this to
		/// an even value by incrementing the port number. A base port of 0 tells XMSL to use RTP/RTSP's
		/// recommended base UDP port for RTP (and +1 for RTCP).
		/// </summary>
		public struct Xmsl_NetClientParam
		{
			/// <summary>
			/// Parameter header
			/// </summary>
			public Xmsl_ModuleParamHdr m_oParamHdr;
			
			/// <summary>
			/// Protocol used for the client. 
			/// </summary>
			public Xmsl_NetProtocol m_eProtocol;
			
			/// <summary>
			/// String to represent the client connection URL. It can be either a multicast
			/// address or the URL of an RTSP server or a RTP/MPEG2-TS connection. If the
			/// protocol is set to Xmsl_Protocol_Unicast_Udp_Rtp or Xmsl_Protocol_Multicast_Udp_Rtp,
			/// it should be a multicast address in the format 239.0.0.1. If the protocol is set to Xmsl_NetProtocol_Rtsp,
			/// it should be an URL in the format RTSP://<server>[:port]/stream_name. If the protocol is set to Xmsl_NetProtocol_UdpTs,
			/// it should be a multicast address in the format 239.0.0.1 If the protocol is set to Xmsl_NetProtocol_SrtCaller
			/// it should be a direct destination IP address (no multicast) in the format 192.168.1.100". 
			///  If the protocol is set to Xmsl_NetProtocol_SrtListener it should be the "any"
			/// local IPv4 or IPv6 address of "0.0.0.0" or "::" respectively. If the protocol is set
			/// to Xmsl_NetProtocol_SrtRendezVous it should be a direct destination IP address (no multicast)
			/// in the format "192.168.1.100"
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string m_szUrl;
			
			/// <summary>
			/// UDP/RTP/RTSP base port. See comments above for how this field works. If the protocol is UDP,
			/// you must set a base port value.
			/// </summary>
			public UInt16 m_uiBasePort;
			
			/// <summary>
			/// Address of an IPv4 multicast group in network byte order (sin_addr). If set, this port
			/// will attempt to send its packets to an IPv4 multicast group. For example, in the IPv4 multicast
			/// address "239.1.2.3", this byte array stores byte 239 at byte index 0, byte 1 at byte index 1, and so on.
			/// In order to work, the protocol should be set to XmslProtocol_Multicast_Udp_Rtp or XmslProtocol_Udp_Ts.
			/// If the protocol is set to XmslProtocol_Unicast_Udp_Rtp or XmslProtocol_SrtCaller, all this byte
			/// array will be ignored. If the protocol is set to XmslProtocol_SrtListener or XmslProtocol_SrtRendezVous,
			/// this 16-bit array holds the IPv4 "any" local address in the bottom 4 bytes (indexes 0 to 3),
			/// and the IPv6 "any" local address in the top 12 bytes (indexes 4 to 64)
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
			public byte[] m_auiMcastAddr;
			
			/// <summary>
			/// The network interface to use (for instance, Eth0). If it is set to empty or null, the network
			/// module automatically selects one based upon its ability to reach the network destination.
			/// If the protocol is set to XmslProtocol_Multicast_Udp_Rtp, XmslProtocol_Udp_Ts or
			/// XmslProtocol_SrtCaller, the interface will be the transmitting (typically
			/// outbound Ethernet) interface, and if the protocol is XmslProtocol_Unicast_Udp_Rtp, the interface
			/// will be the recieving (typically inbound Ethernet) interface. When using a producer
			/// thread, the contents of this string must persist until the thread completes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string m_szNetInterface;
			
			/// <summary>
			/// Maximum kbps to use on m_szNetInterface ethernet interface. This is normally set in
			/// accordance with QoS managed servers/routers to provide predictable network bandwidth utilization.
			/// Xmsl produces RTP/UDP bitstreams with constant shaping (32 octets per time interval).
			/// For example, the maximum rate is 400kbps when the interval is set to 1ms, and 64kbps
			/// when the interval is set to 8ms. This maximum may be exceeded if too many bits
			/// need to be sent (for example, ancillary data appears at the same time as video data).
			/// </summary>
			public UInt32 m_uiMaxBitRate;
			
			/// <summary>
			/// In XmslMode_TsFile and XmslMode_KeepFile modes, this is the InGo client UDP Recieving port number of
			/// InGo client files and videos to stream. On the client side, RTP and RTCP packets recieved on this
			/// port will also be retransmitted to RTP clients. RTP packets retransmitted to RTP clients will use
			/// m_uiRtpAudioPort as the RTP source port and m_uiRtpAudioPort+1 as the RTCP source port. Also, if clients
			/// attempt to send RTP and RTCP to these ports the streaming server will retransmit these RTP and RTCP
			/// and RTCP to audio capturing clients. When the receiving port number == -1 then this feature is disabled.
			/// </summary>
			public UInt16 m_uiRtpAudioPort; 
			
			/// <summary>
			/// In XmslMode_NetChannel on client-side, mc/http/https destination port number of InGo files and videos to stream.
			/// </summary>
			public UInt16 m_uiNetChannelPort;
			
			/// <summary>
			/// In XmslMode_NetChannel on client-side, to instruct the distributor mc/http/https server
			/// to generate DASH or HLS adjustable stream for this destination URL.
			/// </summary>
			public NetChannelClientOptions m_uiNetChannelOptions;

			/// <summary>
			/// bool to indicate if SRT should be used or not. Only valid when m_eProtocol
			/// equals XmslProtocol_Ts and m_szMcastAddr is not multicast
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bEnableSrt;

			/// <summary>
			/// Latency in milliseconds to use for SRT. Only valid if m_bEnableSrt equals true and protocol is XmslProtocol_Ts
			/// </summary>
			public UInt32 m_uiSrtLatencyMsec;

			/// <summary>
			/// number of bytes in SRT encrypting key, which determines the size of AES used by SRT. This
			/// can only be values of 0, 16, 24 or 32. If set to 0, this effectively disables the use of
			/// encryption because 0 - byte encrypting key is invalid
			/// </summary>
			public UInt32 m_uiSrtKeyLength;

			/// <summary>
			/// Null-terminated passphrase to use as seed for encryption key. Only used in srt transmit/receive. 
			/// This pass phrase is vital for interoperability among equipment that uses encrypted srt streaming. If clients
			/// do not use the same random passphrase no meaningful IP audio/video can be achieved. This is because
			/// key length is specified in the packets sent via srt, and the srt recieving stream automatically pulls the key
			/// from the srt packets, but the pass phrase must be the same for obtaining the the key stored in the SRT packets.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string m_szSrtPassphrase;

			/// <summary>
			/// bool to differentiate between IPv4 and IPv6 addressing methods
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bUseIPv6;
			
			/// <summary>
			/// address of m_bUseIPv6 multicast group in network byte order (sin6_addr). Only valid when m_bUseIPv6
			/// is set to true. If set, this port will attempt to send its packets to an IPv6
			/// multicast group. In order to work, the protocol should be set to
			/// XmslProtocol_Multicast_Udp_Rtp or XmslProtocol_Udp_Ts.
			/// If the protocol is set to XmslProtocol_Unicast_Udp_Rtp or XmslProtocol_SrtCaller, all this
			/// byte array will be ignored. If the protocol is set to XmslProtocol_SrtListener
			/// or XmslProtocol_SrtRendezVous, this 16-bit array holds the IPv4 "any" local address in the
			/// bottom 4 bytes (indexes 0 to 3), and the IPv6 "any" local address in the top 12 bytes
			/// (indexes 4 to 64)
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=8, ArraySubType=UnmanagedType.U2)]
			public UInt16[] m_auiMcastAddrIPv6; 
						
			/// <summary>
			/// mode to use when streaming with SRT protocol. Only valid and required when m_eProtocol equals XmslProtocol_Ts.
			/// If m_eProtocol is not XmslProtocol_Ts, this value will be ignored. If the stream is a unicast - IP address that
			/// has no multicast components, this value will be ignored
			/// </summary>
			public Xmsl_SrtMode m_eSrtMode;
	
			/// <summary>
			/// The long media net URL when m_uiNetChannelOptions == XmslNetChannelClientOption_LongUrl.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=1024)]
			public string m_szLongUrl;
			
			/// <summary>
			/// Timeout in msec to attempt parsing an input media stream from media net until either 
			/// Streamdata is parsed from the first Packets received or this many milliseconds have elapsed.
			/// </summary>
			public UInt32 m_uiParseTimeoutMsec;
			
			/// <summary>
			/// The streaming library selection
			/// </summary>
			public Xmsl_NetLibrary m_eNetLibrary;
			
			/// <summary>
			/// m_eNetLibraryXmslNetLibrary_ExtIoSdk * Reserved Domain used for authentication.
			/// </summary>
			public UInt64 m_hDictionary;
			
			/// <summary>
			/// m_eNetLibraryXmslNetLibrary_ExtIoSdk readonly secure node password
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=96)]
			public string m_szSecureNodePassword;
			
			/// <summary>
			/// Stream ID for SRT.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=512)]
			public string m_szSRTStreamID;
			
			/// <summary>
			/// This is implement of operator == for the <see cref="Xmsl_NetClientParam"/> struct.
			/// </summary>
			/// <returns>true if incoming parameter have the same inner state.</returns>
			public static Boolean operator==(Xmsl_NetClientParam value1, Xmsl_NetClientParam value2)
			{
				return value1.Equals(value2);
			}
			
			/// <summary>
			/// This is implement of operator != for the <see cref="Xmsl_NetClientParam"/> struct which returns negative of == operator.
			/// </summary>
			/// <returns>true if incoming parameter don't have the same inner state.</returns>
			public static Boolean operator!=(Xmsl_NetClientParam value1, Xmsl_NetClientParam value2)
			{
				return !(value1 == value2);
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.Equals(Object)"/> method for the <see cref="Xmsl_NetClientParam"/> class.
			/// </summary>
			/// <param name="obj">Incoming instance to compare</param>
			/// <returns>true if incoming instance have the same inner state.</returns>
			public override Boolean Equals(Object obj)
			{

				// this section is common
				if (Object.ReferenceEquals(obj, null))
				{
					return false;
				}

				// also common
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
					
				Xmsl_NetClientParam instance = (Xmsl_NetClientParam)obj;
				
				// common section
				Boolean result =
					this.m_oParamHdr == instance.m_oParamHdr &&
					this.m_eProtocol == instance.m_eProtocol &&
					this.m_uiNetChannelOptions == instance.m_uiNetChannelOptions &&
					this.m_uiBasePort == instance.m_uiBasePort &&
					this.m_szNetInterface == instance.m_szNetInterface &&
					this.m_uiMaxBitRate == instance.m_uiMaxBitRate &&
					this.m_bUseIPv6 == instance.m_bUseIPv6 &&
					this.m_uiParseTimeoutMsec == instance.m_uiParseTimeoutMsec;
				
				// Only one of the two URL fields is meaningful at a time. The long-URL option flag
				// decides which one is compared, and the other may hold stale data.
				if (result)
				{
					if (this.m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bLongUrl))
					{
						result = this.m_szLongUrl == instance.m_szLongUrl;
					}
					else
					{
						result = this.m_szUrl == instance.m_szUrl;
					}
				}
				
				// Only the address array that matches the IPv6 setting is compared. The two arrays
				// have fixed marshalled sizes of 4 bytes and 8 UInt16 values.
				if (result)
				{
					if (this.m_bUseIPv6)
					{
						result = (this.m_auiMcastAddrIPv6 == instance.m_auiMcastAddrIPv6 || (this.m_auiMcastAddrIPv6 != null && instance.m_auiMcastAddrIPv6 != null && this.m_auiMcastAddrIPv6.Length == instance.m_auiMcastAddrIPv6.Length && this.m_auiMcastAddrIPv6.SequenceEqual(instance.m_auiMcastAddrIPv6)));
					}
					else
					{
						result = (this.m_auiMcastAddr == instance.m_auiMcastAddr || (this.m_auiMcastAddr != null && instance.m_auiMcastAddr != null && this.m_auiMcastAddr.Length == instance.m_auiMcastAddr.Length && this.m_auiMcastAddr.SequenceEqual(instance.m_auiMcastAddr)));
					}
				}
				
				// The SRT settings only matter for the TS protocol, and within it only when SRT is
				// enabled. For other protocols these fields are ignored.
				if (result && this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
				{
					result = this.m_bEnableSrt == instance.m_bEnableSrt;
					
					if (result && this.m_bEnableSrt)
					{
						result = this.m_uiSrtLatencyMsec == instance.m_uiSrtLatencyMsec && this.m_uiSrtKeyLength == instance.m_uiSrtKeyLength && this.m_eSrtMode == instance.m_eSrtMode;
						
						// A key length of 0 turns encryption off, so in that case the passphrase
						// plays no part in equality.
						if (result && this.m_uiSrtKeyLength != 0)
						{
							result = this.m_szSrtPassphrase == instance.m_szSrtPassphrase;
						}
						
						// The stream ID is compared only when its option flag is set.
						if (result && this.m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bSrtStreamID))
						{
							result = this.m_szSRTStreamID == instance.m_szSRTStreamID;
						}
					}
				}
				
				// The RTP audio port is only meaningful for the RTP protocol.
				if (result && this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtp)
				{
					result = this.m_uiRtpAudioPort == instance.m_uiRtpAudioPort;
				}
				
				// The secure node password counts only when its option flag is set.
				if (result && this.m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bSecureNodePassword))
				{
					result = this.m_szSecureNodePassword == instance.m_szSecureNodePassword;
				}
				
				return result;
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.GetHashCode()"/> method for the <see cref="Xmsl_NetClientParam"/> class.
			/// </summary>
			/// <returns>HashCode which represents instance of the <see cref="Xmsl_NetClientParam"/> class.</returns>
			public override Int32 GetHashCode()
			{
				// The hash must follow the same conditional rules as Equals. Each fixed field is
				// mixed in first, in a set order.
				Int32 retVal = this.m_oParamHdr.GetHashCode();
				retVal = (retVal << 2 | retVal >> 30) + this.m_eProtocol.GetHashCode();
				retVal = (retVal << 2 | retVal >> 30) + (this.m_szNetInterface?.GetHashCode() ?? 0);
				retVal = (retVal << 2 | retVal >> 30) + this.m_uiBasePort.GetHashCode();
				retVal = (retVal << 2 | retVal >> 30) + this.m_uiMaxBitRate.GetHashCode();
				retVal = (retVal << 2 | retVal >> 30) + this.m_bUseIPv6.GetHashCode();
				retVal = (retVal << 2 | retVal >> 30) + this.m_uiParseTimeoutMsec.GetHashCode();
				
				// The URL that is hashed is the same one Equals compares, chosen by the long-URL
				// flag.
				if (this.m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bLongUrl))
				{
					retVal = (retVal << 2 | retVal >> 30) + (this.m_szLongUrl?.GetHashCode() ?? 0);
				}
				else
				{
					retVal = (retVal << 2 | retVal >> 30) + (this.m_szUrl?.GetHashCode() ?? 0);
				}
				
				// The non-TS branch below does a bare shift, so the steps that follow keep a known
				// offset.
				if (this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
				{
					retVal = (retVal << 2 | retVal >> 30) + this.m_bEnableSrt.GetHashCode();
					if (this.m_bEnableSrt)
					{
						retVal = (retVal << 2 | retVal >> 30) + this.m_uiSrtLatencyMsec.GetHashCode();
						retVal = (retVal << 2 | retVal >> 30) + this.m_uiSrtKeyLength.GetHashCode();
						retVal = (retVal << 2 | retVal >> 30) + this.m_eSrtMode.GetHashCode();
						
						// This mirrors Equals: the passphrase contributes only when encryption is
						// on, that is, when the key length is not 0.
						if (this.m_uiSrtKeyLength != 0)
						{
							retVal = (retVal << 2 | retVal >> 30) + (this.m_szSrtPassphrase?.GetHashCode() ?? 0);
						}
						else
						{
							// When encryption is off there is nothing to add, but the shift still
							// runs so the stream ID step keeps its position.
							retVal = (retVal << 2 | retVal >> 30);
						}
							
						if (this.m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bSrtStreamID))
						{
							retVal = (retVal << 2 | retVal >> 30) + (this.m_szSRTStreamID?.GetHashCode() ?? 0);
						}
						else
						{
							retVal = (retVal << 2 | retVal >> 30);
						}
					}
				}
				else
				{
					retVal = (retVal << 2 | retVal >> 30);
				}

				// The RTP audio port is hashed only for RTP, matching the Equals check.
				if (this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtp)
				{
					retVal = (retVal << 2 | retVal >> 30) + this.m_uiRtpAudioPort.GetHashCode();
				}
				else
				{
					retVal = (retVal << 2 | retVal >> 30);
				}
				
				// Only the address array selected by the IPv6 flag is mixed in, one element per
				// step. That is 8 steps for IPv6 and 4 for IPv4.
				if (this.m_bUseIPv6)
				{
					foreach (UInt16 entity in this.m_auiMcastAddrIPv6 ?? new UInt16[0])
					{
						retVal = (retVal << 2 | retVal >> 30) + entity.GetHashCode();
					}
				}
				else
				{
					foreach (Byte entity in this.m_auiMcastAddr ?? new Byte[0])
					{
						retVal = (retVal << 2 | retVal >> 30) + entity.GetHashCode();
					}
				}
				
				return retVal;
			}
			
			/// <summary>
			/// This is ToString implement for the <see cref="Xmsl_NetClientParam"/> struct.
			/// It returns a string, representing the content of the struct.
			/// </summary>
			/// <returns><see cref="string"/> representing the content of the Xmsl_NetClientParam instance.</returns>
			public override string ToString()
			{
				// This builds a readable address from whichever array is active.
				StringBuilder multicastAddress = new StringBuilder();
				
				if (this.m_bUseIPv6)
				{
					foreach (UInt16 ipv6Addr in this.m_auiMcastAddrIPv6 ?? new UInt16[0])
					{
						// The separator goes in front of every element except the first, so the
						// text has no leading or trailing separator.
						if (multicastAddress.Length > 0)
						{
							multicastAddress.Append(":");
						}
						// Each IPv6 group is printed as lowercase hex without padding or zero
						// compression. For example, {0xff02, 0, 0, 0, 0, 0, 0, 1} prints as
						// "ff02:0:0:0:0:0:0:1".
						multicastAddress.Append(ipv6Addr.ToString("x"));
					}
				}
				else
				{
					foreach (Byte ipv4Addr in this.m_auiMcastAddr ?? new Byte[0])
					{
						if (multicastAddress.Length > 0)
						{
							multicastAddress.Append(".");
						}
						multicastAddress.Append(ipv4Addr.ToString("D"));
					}
				}
				
				String retVal = "Header = [" + this.m_oParamHdr + "], " +
					"Protocol = " + this.m_eProtocol + ", " +
					"Network interface = " + this.m_szNetInterface + ", " +
					"Base port = " + this.m_uiBasePort + ", " +
					"Multicast address = " + multicastAddress + ", " +
					"Maximum bitrate = " + this.m_uiMaxBitRate + ", " +
					"Parsing timeout = " + this.m_uiParseTimeoutMsec + " ";
				
				// Only the URL field selected by the long-URL flag is shown.
				if (this.m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bLongUrl))
				{
					retVal += ", Long network server address = " + this.m_szLongUrl;
				}
				else
				{
					retVal += ", Network server address = " + this.m_szUrl;
				}
				
				if (this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
				{
					retVal += ", Enable SRT = " + m_bEnableSrt.ToString();
					if (m_bEnableSrt)
					{
						retVal += ", SRT Latency = " + m_uiSrtLatencyMsec.ToString() + " ms";
						// Only whether encryption is on is printed. The passphrase text itself is
						// never written out.
						retVal += ", SRT Encryption enabled = " + (m_uiSrtKeyLength != 0).ToString();
						retVal += ", SRT Mode = " + m_eSrtMode.ToString();
						
						// The stream ID is printed only when its option flag is set, matching
						// Equals.
						if (this.m_uiNetChannelOptions.HasFlag(NetChannelClientOptions.m_bSrtStreamID))
						{
							retVal += ", SRT ID = " + m_szSRTStreamID;
						}
					}
				}

				// The RTP audio port appears only for the RTP protocol.
				if (this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtp)
				{
					retVal += ", RTP audio port = " + m_uiRtpAudioPort.ToString();
				}
				
				return retVal;
			}
		}
		
		/// <summary>
		/// Read file playback parameters.
		/// </summary>
		public struct Xmsl_ReadFileParam
		{
			/// <summary>
			/// Parameter header
			/// </summary>
			public Xmsl_ModuleParamHdr m_oParamHdr;
			
			/// <summary>
			/// The file name of the media to read.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=512)]
			public string m_szPath;
			
			/// <summary>
			/// true if the media must be read in loop, false otherwise.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bLoop;
			
			/// <summary>
			/// This is implement of operator == for the <see cref="Xmsl_ReadFileParam"/> struct.
			/// </summary>
			/// <returns>true if incoming parameter have the same inner state.</returns>
			public static Boolean operator==(Xmsl_ReadFileParam value1, Xmsl_ReadFileParam value2)
			{
				return value1.Equals(value2);
			}
			
			/// <summary>
			/// This is implement of operator != for the <see cref="Xmsl_ReadFileParam"/> struct which returns negative of == operator.
			/// </summary>
			/// <returns>true if incoming parameter don't have the same inner state.</returns>
			public static Boolean operator!=(Xmsl_ReadFileParam value1, Xmsl_ReadFileParam value2)
			{
				return !(value1 == value2);
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.Equals(Object)"/> method for the <see cref="Xmsl_ReadFileParam"/> class.
			/// </summary>
			/// <param name="obj">Incoming instance to compare</param>
			/// <returns>true if incoming instance have the same inner state.</returns>
			public override Boolean Equals(Object obj)
			{
				// this section is common
				if (Object.ReferenceEquals(obj, null))
				{
					return false;
				}

				// also common
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
					
				Xmsl_ReadFileParam instance = (Xmsl_ReadFileParam)obj;
				
				// specific for this instance
				return this.m_oParamHdr == instance.m_oParamHdr && this.m_bLoop == instance.m_bLoop && this.m_szPath == instance.m_szPath;
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.GetHashCode()"/> method for the <see cref="Xmsl_ReadFileParam"/> class.
			/// </summary>
			/// <returns>HashCode which represents instance of the <see cref="Xmsl_ReadFileParam"/> class.</returns>
			public override Int32 GetHashCode()
			{
				Int32 retval = this.m_oParamHdr.GetHashCode();
				// The loop flag is mixed in before the path. This order only affects the hash
				// value.
				retval = (retval << 2 | retval >> 30) + this.m_bLoop.GetHashCode();
				retval = (retval << 2 | retval >> 30) + this.m_szPath.GetHashCode();
				return retval;
			}
			
			/// <summary>
			/// This is ToString implement for the <see cref="Xmsl_ReadFileParam"/> struct.
			/// It returns a string, representing the content of the struct.
			/// </summary>
			/// <returns><see cref="string"/> representing the content of the Xmsl_ReadFileParam instance.</returns>
			public override string ToString()
			{
				return "Header = [" + this.m_oParamHdr + "], File path = '" + this.m_szPath + "', Play in loop = " + this.m_bLoop;
			}
		}
		
		/// <summary>
		/// Read file playback parameters.
		/// </summary>
		public struct Xmsl_ReadFileParamEx
		{
			/// <summary>
			/// Determine witch parameters are active
			/// </summary>
			public ReadFileParamExActiveParams m_uiActiveParams;
			
			/// <summary>
			/// This is implement of operator == for the <see cref="Xmsl_ReadFileParamEx"/> struct.
			/// </summary>
			/// <returns>true if incoming parameter have the same inner state.</returns>
			public static Boolean operator==(Xmsl_ReadFileParamEx value1, Xmsl_ReadFileParamEx value2)
			{
				return value1.Equals(value2);
			}
			
			/// <summary>
			/// This is implement of operator != for the <see cref="Xmsl_ReadFileParamEx"/> struct which returns negative of == operator.
			/// </summary>
			/// <returns>true if incoming parameter don't have the same inner state.</returns>
			public static Boolean operator!=(Xmsl_ReadFileParamEx value1, Xmsl_ReadFileParamEx value2)
			{
				return !(value1 == value2);
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.Equals(Object)"/> method for the <see cref="Xmsl_ReadFileParamEx"/> class.
			/// </summary>
			/// <param name="obj">Incoming instance to compare</param>
			/// <returns>true if incoming instance have the same inner state.</returns>
			public override Boolean Equals(Object obj)
			{
				// this section is common
				if (Object.ReferenceEquals(obj, null))
				{
					return false;
				}

				// also common
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
					
				Xmsl_ReadFileParamEx instance = (Xmsl_ReadFileParamEx)obj;
				
				// specific for this instance
				return this.m_uiActiveParams == instance.m_uiActiveParams;
			}

			/// <summary>
			/// This is overrided implementation of <see cref="Object.GetHashCode()"/> method for the <see cref="Xmsl_ReadFileParamEx"/> class.
			/// </summary>
			/// <returns>HashCode which represents instance of the <see cref="Xmsl_ReadFileParamEx"/> class.</returns>
			public override Int32 GetHashCode()
			{
				return this.m_uiActiveParams.GetHashCode();
			}
			
			/// <summary>
			/// This is ToString implement for the <see cref="Xmsl_ReadFileParamEx"/> struct.
			/// It returns a string, representing the content of the struct.
			/// </summary>
			/// <returns><see cref="string"/> representing the content of the Xmsl_ReadFileParamEx instance.</returns>
			public override string ToString()
			{
				return "Active Params = " + this.m_uiActiveParams;
			}
		}
		
		/// <summary>
		/// Define parameters for the drawing module.
		/// </summary>
		public struct Xmsl_DrawingParam
		{
			/// <summary>
			/// Parameter header
			/// </summary>
			public Xmsl_ModuleParamHdr m_oParamHdr;
			
			/// <summary>
			/// Size of each frame to generate
			/// </summary>
			public Xmsl_Size m_oFrameSize;
			
			/// <summary>
			/// Frame rate of the video frames.
			/// </summary>
			public Xmsl_FrameRate m_oFrameRate;
			
			/// <summary>
			/// This is implement of operator == for the <see cref="Xmsl_DrawingParam"/> struct.
			/// </summary>
			/// <returns>true if incoming parameter have the same inner state.</returns>
			public static Boolean operator==(Xmsl_DrawingParam value1, Xmsl_DrawingParam value2)
			{
				return value1.Equals(value2);
			}
			
			/// <summary>
			/// This is implement of operator != for the <see cref="Xmsl_DrawingParam"/> struct which returns negative of == operator.
			/// </summary>
			/// <returns>true if incoming parameter don't have the same inner state.</returns>
			public static Boolean operator!=(Xmsl_DrawingParam value1, Xmsl_DrawingParam value2)
			{
				return !(value1 == value2);
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.Equals(Object)"/> method for the <see cref="Xmsl_DrawingParam"/> class.
			/// </summary>
			/// <param name="obj">Incoming instance to compare</param>
			/// <returns>true if incoming instance have the same inner state.</returns>
			public override Boolean Equals(Object obj)
			{
				// this section is common
				if (Object.ReferenceEquals(obj, null))
				{
					return false;
				}

				// also common
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
					
				Xmsl_DrawingParam instance = (Xmsl_DrawingParam)obj;
				
				// specific for this instance
				return this.m_oParamHdr == instance.m_oParamHdr && this.m_oFrameSize == instance.m_oFrameSize && this.m_oFrameRate == instance.m_oFrameRate;
			}

			/// <summary>
			/// This is overrided implementation of <see cref="Object.GetHashCode()"/> method for the <see cref="Xmsl_DrawingParam"/> class.
			/// </summary>
			/// <returns>HashCode which represents instance of the <see cref="Xmsl_DrawingParam"/> class.</returns>
			public override Int32 GetHashCode()
			{
				Int32 retval = this.m_oParamHdr.GetHashCode();
				// Same mixing step: each nested hash is added after a shift of two.
				retval = (retval << 2 | retval >> 30) + this.m_oFrameSize.GetHashCode();
				retval = (retval << 2 | retval >> 30) + this.m_oFrameRate.GetHashCode();
				return retval;
			}
			
			/// <summary>
			/// This is ToString implement for the <see cref="Xmsl_DrawingParam"/> struct.
			/// It returns a string, representing the content of the struct.
			/// </summary>
			/// <returns><see cref="string"/> representing the content of the Xmsl_DrawingParam instance.</returns>
			public override string ToString()
			{
				return "Header = [" + this.m_oParamHdr + "], Frame Size = " + this.m_oFrameSize + ", Frame Rate = " + this.m_oFrameRate;
			}
		}
		
		/// <summary>
		/// Define parameters for the displaying module.
		/// </summary>
		public struct Xmsl_DisplayParam
		{
			/// <summary>
			/// Parameter header
			/// </summary>
			public Xmsl_ModuleParamHdr m_oParamHdr;
			
			/// <summary>
			/// Index of the input port on which to receive the video.
			/// </summary>
			public UInt32 m_uiPortIndex;
			
			/// <summary>
			/// true if the displaying module must force the specified video parameters,
			/// false if the it could adapt as input comes in.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bForceVideoParams;
			
			/// <summary>
			/// Expected video parameters if m_bForceVideoParams is true.
			/// </summary>
			public Xmsl_VideoParameters m_oVideoParams;
			
			/// <summary>
			/// Pixel format of the incoming video data (optional, can be
			/// Xmsl_PixelFormat_Unknown to deduce it or if not used by the employed GPU transform).
			/// some GPU transforms ignore this field and attempt to detect the incoming
			/// pixel format and subsequently perform the correct conversion to the output format.
			/// </summary>
			public Xmsl_PixelFormat m_eInPixelFormat;
			
			/// <summary>
			/// Pixel format of the output video (optional, set to Xmsl_PixelFormat_DX_B8G8RA8_UNORM
			/// by default). xmsl includes a pixel format conversion (xmsl_source_video)
			/// that supports 20 different pixel format outputs using BET BT.709 Matrix conversion.
			/// In addition, xmsl supports HDR10 Pixel Formats! All xmsl displays are fully
			/// tested and qualified for operation using all of these pixel formats.
			/// </summary>
			public Xmsl_PixelFormat m_eOutPixelFormat;
			
			/// <summary>
			/// True to use BT.709 full range RGB values for output video display (optional).
			/// Some GPU transforms ignore this field and use BT.709 YCbCr.
			/// XMSL uses BT.709 full range RGB in almost all use cases since the overwhelming
			/// display type used is RGB and cr/cb has a much smaller color gammut.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bFullRgbYuvBt709;
			
			/// <summary>
			/// Color space of the video - the colorimetrics (optional).
			/// </summary>
			public Xmsl_ColorSpace m_eColorSpace;
			
			/// <summary>
			/// Transfer function for input video as used with high dynamic range. (optional).
			/// This is a TV industry standard that uses a non-linear power function to encode
			/// colors for display on screens. It is also known as gamma or E′ and/or ST2084
			/// in the case of HDR10. XMSL supports automatic detection and configuration of all
			/// 4 HDR10 colorspace metadata values including this one. See XmslApp_HdrTransferFunction_Menu and
			/// XmslApp_HdrTransferFunction_Menu
			/// </summary>
			public Xmsl_TransferFunction m_eTransferFunction;
			
			/// <summary>
			/// This is implement of operator == for the <see cref="Xmsl_DisplayParam"/> struct.
			/// </summary>
			/// <returns>true if incoming parameter have the same inner state.</returns>
			public static Boolean operator==(Xmsl_DisplayParam value1, Xmsl_DisplayParam value2)
			{
				return value1.Equals(value2);
			}
			
			/// <summary>
			/// This is implement of operator != for the <see cref="Xmsl_DisplayParam"/> struct which returns negative of == operator.
			/// </summary>
			/// <returns>true if incoming parameter don't have the same inner state.</returns>
			public static Boolean operator!=(Xmsl_DisplayParam value1, Xmsl_DisplayParam value2)
			{
				return !(value1 == value2);
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.Equals(Object)"/> method for the <see cref="Xmsl_DisplayParam"/> class.
			/// </summary>
			/// <param name="obj">Incoming instance to compare</param>
			/// <returns>true if incoming instance have the same inner state.</returns>
			public override Boolean Equals(Object obj)
			{
				// this section is common
				if (Object.ReferenceEquals(obj, null))
				{
					return false;
				}

				// also common
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
					
				Xmsl_DisplayParam instance = (Xmsl_DisplayParam)obj;
				
				// specific for this instance
				return this.m_oParamHdr == instance.m_oParamHdr &&
					this.m_bForceVideoParams == instance.m_bForceVideoParams &&
					this.m_uiPortIndex == instance.m_uiPortIndex &&
					this.m_oVideoParams == instance.m_oVideoParams &&
					this.m_eInPixelFormat == instance.m_eInPixelFormat &&
					this.m_eOutPixelFormat == instance.m_eOutPixelFormat &&
					this.m_bFullRgbYuvBt709 == instance.m_bFullRgbYuvBt709;
			}

			/// <summary>
			/// This is overrided implementation of <see cref="Object.GetHashCode()"/> method for the <see cref="Xmsl_DisplayParam"/> class.
			/// </summary>
			/// <returns>HashCode which represents instance of the <see cref="Xmsl_DisplayParam"/> class.</returns>
			public override Int32 GetHashCode()
			{
				// The hash covers the same seven fields as Equals, so values that compare equal
				// hash equal.
				Int32 retval = this.m_oParamHdr.GetHashCode();
				retval = (retval << 2 | retval >> 30) + this.m_bForceVideoParams.GetHashCode();
				retval = (retval << 2 | retval >> 30) + this.m_oVideoParams.GetHashCode();
				retval = (retval << 2 | retval >> 30) + this.m_uiPortIndex.GetHashCode();
				retval = (retval << 2 | retval >> 30) + this.m_eInPixelFormat.GetHashCode();
				retval = (retval << 2 | retval >> 30) + this.m_eOutPixelFormat.GetHashCode();
				retval = (retval << 2 | retval >> 30) + this.m_bFullRgbYuvBt709.GetHashCode();
				return retval;
			}
			
			/// <summary>
			/// This is ToString implement for the <see cref="Xmsl_DisplayParam"/> struct.
			/// It returns a string, representing the content of the struct.
			/// </summary>
			/// <returns><see cref="string"/> representing the content of the Xmsl_DisplayParam instance.</returns>
			public override string ToString()
			{
				// The port index is printed between single quotes, and the video parameters are
				// always printed, even when forcing is off.
				return "Header = [" + this.m_oParamHdr + "], Port index = '" + this.m_uiPortIndex + "', " + "Force video parameters = " + this.m_bForceVideoParams + ", Video parameters = " + this.m_oVideoParams;
			}
		}
		
		/// <summary>
		/// Define parameters for the extended displaying module.
		/// </summary>
		public partial struct Xmsl_DisplayParamEx
		{
			/// <summary>
			/// determine witch parameters are valid
			/// </summary>
			public DisplayExActiveParams m_uiActiveParams;
			
			/// <summary>
			/// Resync display. XMSL generates a monotonically increasing timestamp based upon systemclock.
			/// The time stamp is derived from Xmsl_TimeStampFreq_90kHz as needded
			/// (dynamically on a per stream basis) when an output source volatile variable
			/// is set to TRUE . This variable is the m_oResyncDisplay member. This is an Output port source.
			/// The most recent systemclock time stamp is used as the displays base time coordinates when this
			/// condition occurs. This results in right time stamps in video displays to compensate for out of order frames.
			/// </summary>
			public Xmsl_DisplayParamEx_ResyncDisplay m_oResyncDisplay;
			
			/// <summary>
			/// Determine how long should be the fixed delay introcued by the video decoder/display.
			/// </summary>
			public UInt32 m_uiFixedLatencyUsec;
			
			/// <summary>
			/// Video synchronization group to partipate in.
			/// </summary>
			public UInt32 m_uiVideoSyncGroupId;
			
			/// <summary>
			/// Id of the synchronization group ip address to participate in.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
			public string m_szSyncGroupIpAddr;
			
			/// <summary>
			/// This is implement of operator == for the <see cref="Xmsl_DisplayParamEx"/> struct.
			/// </summary>
			/// <returns>true if incoming parameter have the same inner state.</returns>
			public static Boolean operator==(Xmsl_DisplayParamEx value1, Xmsl_DisplayParamEx value2)
			{
				return value1.Equals(value2);
			}
			
			/// <summary>
			/// This is implement of operator != for the <see cref="Xmsl_DisplayParamEx"/> struct which returns negative of == operator.
			/// </summary>
			/// <returns>true if incoming parameter don't have the same inner state.</returns>
			public static Boolean operator!=(Xmsl_DisplayParamEx value1, Xmsl_DisplayParamEx value2)
			{
				return !(value1 == value2);
			}
			
			/// <summary>
			/// This is overrided implementation of <see cref="Object.Equals(Object)"/> method for the <see cref="Xmsl_DisplayParamEx"/> class.
			/// </summary>
			/// <param name="obj">Incoming instance to compare</param>
			/// <returns>true if incoming instance have the same inner state.</returns>
			public override Boolean Equals(Object obj)
			{
				// this section is common
				if (Object.ReferenceEquals(obj, null))
				{
					return false;
				}

				// also common
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
					
				Xmsl_DisplayParamEx instance = (Xmsl_DisplayParamEx)obj;
				
				// specific for this instance
				Boolean result = this.m_uiActiveParams == instance.m_uiActiveParams;
				
				// Resync settings count only when the resync flag is active.
				if (result && this.m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bResyncDisplay))
				{
					result = this.m_oResyncDisplay == instance.m_oResyncDisplay;
				}
				
				// The fixed latency, in microseconds, counts only under its flag.
				if (result && this.m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bFixedLatency))
				{
					result = this.m_uiFixedLatencyUsec == instance.m_uiFixedLatencyUsec;
				}
				
				// The video sync group ID counts only under its flag.
				if (result && this.m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bVideoSyncGroupId))
				{
					result = this.m_uiVideoSyncGroupId == instance.m_uiVideoSyncGroupId;
				}
				
				// The sync group IP address string counts only under its flag.
				if (result && this.m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bSyncGroupIpAddr))
				{
					result = (this.m_szSyncGroupIpAddr == instance.m_szSyncGroupIpAddr);
				}
				
				return result;
			}
		}
	}
}
