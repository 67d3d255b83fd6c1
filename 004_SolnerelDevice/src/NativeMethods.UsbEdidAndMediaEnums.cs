using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
    /// <summary>
    /// Structures used on Windows P/Invoke.
    /// </summary>
    public partial class NativeMethods
    {

        #region LEUNIG_BoardEvents
        /// <summary>
        /// LEUNIG_BoardEvents uses this event when too many USB devices are connected.
        /// </summary>
        public partial struct Xmsl_TooManyUsbDevicesEvent
        {
            public override int GetHashCode()
            {
                int hash = (m_szRxIpAddress == null ? 0 : m_szRxIpAddress.GetHashCode());
                // Rotates the running hash left by 2 bits before adding the next field, so
                // swapping the two strings changes the result. A null string contributes 0.
                hash = (hash << 2) | (hash >> (32 - 2)); hash += (m_szBusId == null ? 0 : m_szBusId.GetHashCode());
                return hash;
            }

            public override string ToString()
            {
                // The two fields are joined with no separator, so the bus ID text directly follows
                // the IP text.
                return "m_szRxIpAddress=" + m_szRxIpAddress + "m_szBusId=" + m_szBusId;
            }
        }

        /// <summary>
        /// LEUNIG_BoardEvents uses this event when the remote IdleTime Profile notifies that the
        /// remote virtual USB connection has been idle long enough to warrant disconnecting the
        /// console from the interface.
        /// </summary>
        public struct Xmsl_VirtualUsbDeviceIdleEvent
        {
            /// <summary>
            /// The time in seconds the remote device has been idle.
            /// </summary>
            public UInt32 m_uiIdleTimeSec;

            public static bool operator ==(Xmsl_VirtualUsbDeviceIdleEvent value1, Xmsl_VirtualUsbDeviceIdleEvent value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_VirtualUsbDeviceIdleEvent value1, Xmsl_VirtualUsbDeviceIdleEvent value2)
            {
                return !(value1.Equals(value2));
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                // The exact type check makes a boxed value of another struct unequal even when the
                // field values coincide.
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_VirtualUsbDeviceIdleEvent value = (Xmsl_VirtualUsbDeviceIdleEvent)obj;
                // m_uiIdleTimeSec is the only field, so equality and hash depend on it alone.
                return ((m_uiIdleTimeSec == value.m_uiIdleTimeSec));
            }

            public override int GetHashCode()
            {
                return (m_uiIdleTimeSec.GetHashCode());
            }

            public override string ToString()
            {
                return String.Format("{0}={1}", "m_uiIdleTimeSec", m_uiIdleTimeSec);
            }
        }

        /// <summary>
        /// LEUNIG_BoardEvents uses this event when the RX has been selected or deslected as the
        /// USB focus provider.
        /// </summary>
        public struct Xmsl_RxUsbFocusSelectedEvent
        {
            /// <summary>
            /// Indicates when the RX has been selected (true) or deselected (false) as the USB
            /// focus provider.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bSelected;

            public static bool operator ==(Xmsl_RxUsbFocusSelectedEvent value1, Xmsl_RxUsbFocusSelectedEvent value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_RxUsbFocusSelectedEvent value1, Xmsl_RxUsbFocusSelectedEvent value2)
            {
                return !(value1.Equals(value2));
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_RxUsbFocusSelectedEvent value = (Xmsl_RxUsbFocusSelectedEvent)obj;
                // m_bSelected is the only field, so equality and hash depend on it alone.
                return ((m_bSelected == value.m_bSelected));
            }

            public override int GetHashCode()
            {
                return (m_bSelected.GetHashCode());
            }

            public override string ToString()
            {
                return String.Format("{0}={1}", "m_bSelected", m_bSelected);
            }
        }

        /// <summary>
        /// LEUNIG_BoardEvents uses this event when the local USB device has been removed from the box.
        /// </summary>
        public struct Xmsl_LocalUsbDeviceEvent
        {
            /// <summary>
            /// USB type. The supported types are: Keyboard, Mouse, CDROM, HDD.
            /// </summary>
            public Solnerel.Types.USBDeviceType m_eType;
            /// <summary>
            /// BUS ID of the USB device that caused the event.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string m_szBusId;

            public static bool operator ==(Xmsl_LocalUsbDeviceEvent value1, Xmsl_LocalUsbDeviceEvent value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_LocalUsbDeviceEvent value1, Xmsl_LocalUsbDeviceEvent value2)
            {
                return !(value1.Equals(value2));
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_LocalUsbDeviceEvent value = (Xmsl_LocalUsbDeviceEvent)obj;
                // Two values are equal when both the USB type and the bus ID string match. Strings
                // use ordinal equality via ==.
                return ((m_eType == value.m_eType) && (m_szBusId == value.m_szBusId));
            }

            public override int GetHashCode()
            {
                int hash = m_eType.GetHashCode();
                // Same rotate-left-by-2 mix as the other events. Unlike
                // Xmsl_TooManyUsbDevicesEvent, m_szBusId is not null-checked here, so a
                // default-constructed value throws NullReferenceException.
                hash = (hash << 2) | (hash >> (32 - 2)); hash += m_szBusId.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                return String.Format("USB type = {0}, bus ID = {1}", m_eType, m_szBusId);
            }
        }
        #endregion

        #region XtoEdid
        public struct XtoEdid_EdidBuffer
        {
            /// <summary>    
            /// Buffer of 256 bytes that will be filled in by the call to evaluate the current EDID
            /// </summary>  
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] m_auiEdidData;

            /// <summary>
            /// Populates the struct with arrays of the correct length. This is required as the
            /// XtoEdid_XosLoadFromFile assumes the buffers are the correct length without checking
            /// their values.
            /// </summary>
            /// <returns>Edid buffer struct.</returns>
            public static XtoEdid_EdidBuffer Populate()
            {
                // The marshaller expects a ByValArray of exactly SizeConst (256) elements. A null
                // or shorter array fails or truncates when the struct is passed to native code, so
                // instances should come from Populate rather than default(T).
                return new XtoEdid_EdidBuffer()
                {
                    m_auiEdidData = new byte[256]
                };
            }
        }

        public struct XtoEdid_EdidData
        {
            /// <summary>    
            /// Indicates if a monitor is connected to the Connector 1    
            /// </summary>  
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsMonitorConnected0;
            /// <summary>    
            /// Indicates if the Connector 1 has a valid EDID programmed    
            /// </summary>  
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsEdidPresentOnConnector0;
            /// <summary>    
            /// Buffer of 256 bytes that will be filled in by the call to retrieve the Connector 
            /// 1 EDID    
            /// </summary>  
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] m_auiEdidDataConnector0;

            /// <summary>    
            /// Indicates if a monitor is connected to the Connector 2    
            /// </summary>  
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsMonitorConnected1;
            /// <summary>    
            /// Indicates if the Connector 2 has a valid EDID programmed    
            /// </summary>  
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsEdidPresentOnConnector1;
            /// <summary>    
            /// Buffer of 256 bytes that will be filled in by the call to retrieve the Connector 
            /// 2 EDID    
            /// </summary>  
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] m_auiEdidDataConnector1;

            /// <summary>    
            /// Indicates if a monitor is connected to the Connector 3    
            /// </summary>  
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsMonitorConnected2;
            /// <summary>    
            /// Indicates if the Connector 3 has a valid EDID programmed    
            /// </summary>  
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsEdidPresentOnConnector2;
            /// <summary>    
            /// Buffer of 256 bytes that will be filled in by the call to retrieve the Connector 
            /// 3 EDID    
            /// </summary>  
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] m_auiEdidDataConnector2;

            /// <summary>    
            /// Indicates if a monitor is connected to the Connector 4    
            /// </summary>  
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsMonitorConnected3;
            /// <summary>    
            /// Indicates if the Connector 4 has a valid EDID programmed    
            /// </summary>  
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsEdidPresentOnConnector3;
            /// <summary>    
            /// Buffer of 256 bytes that will be filled in by the call to retrieve the Connector 
            /// 4 EDID    
            /// </summary>  
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] m_auiEdidDataConnector3;

            /// <summary>
            /// Model 1 DRx decoder limit (1080P 60Hz).
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 m_uiDecoderLimit;

            public static bool operator ==(XtoEdid_EdidData value1, XtoEdid_EdidData value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(XtoEdid_EdidData value1, XtoEdid_EdidData value2)
            {
                return !(value1.Equals(value2));
            }

            /// <summary>
            /// Populates the struct with arrays of the correct length. This is required as the
            /// XtoEdid_XosLoadFromFile assumes the buffers are the correct length without checking
            /// their values.
            /// </summary>
            /// <returns>Edid data struct.</returns>
            public static XtoEdid_EdidData Populate()
            {
                // All four connector buffers are allocated at 256 bytes, matching SizeConst. A
                // default(XtoEdid_EdidData) leaves them null, and Equals, GetHashCode and ToString
                // then throw.
                return new XtoEdid_EdidData()
                {
                    m_auiEdidDataConnector0 = new byte[256],
                    m_auiEdidDataConnector1 = new byte[256],
                    m_auiEdidDataConnector2 = new byte[256],
                    m_auiEdidDataConnector3 = new byte[256],
                };
            }

            /// <summary>
            /// Compares every connector flag, all four EDID buffers byte by byte, and the decoder
            /// limit. Enumerable.SequenceEqual throws ArgumentNullException when either array is
            /// null.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                XtoEdid_EdidData value = (XtoEdid_EdidData)obj;
                return
                    //--> Boolean values

                    (m_bIsEdidPresentOnConnector0 == value.m_bIsEdidPresentOnConnector0
                    && m_bIsMonitorConnected0 == value.m_bIsMonitorConnected0
                    && m_bIsEdidPresentOnConnector1 == value.m_bIsEdidPresentOnConnector1
                    && m_bIsMonitorConnected1 == value.m_bIsMonitorConnected1
                    && m_bIsEdidPresentOnConnector2 == value.m_bIsEdidPresentOnConnector2
                    && m_bIsMonitorConnected2 == value.m_bIsMonitorConnected2
                    && m_bIsEdidPresentOnConnector3 == value.m_bIsEdidPresentOnConnector3
                    && m_bIsMonitorConnected3 == value.m_bIsMonitorConnected3

                    //--> Byte array values

                    && Enumerable.SequenceEqual(m_auiEdidDataConnector0, value.m_auiEdidDataConnector0)
                    && Enumerable.SequenceEqual(m_auiEdidDataConnector1, value.m_auiEdidDataConnector1)
                    && Enumerable.SequenceEqual(m_auiEdidDataConnector2, value.m_auiEdidDataConnector2)
                    && Enumerable.SequenceEqual(m_auiEdidDataConnector3, value.m_auiEdidDataConnector3)

                    //--> Uint32 values

                    && m_uiDecoderLimit == value.m_uiDecoderLimit);
            }

            /// <summary>
            /// Mixes fields in a fixed order: 8 flags, then the decoder limit, then 4 × 256 EDID
            /// bytes, rotating left by 2 bits before each add. Any field that takes part in Equals
            /// must also be mixed here, so equal values still hash equal.
            /// </summary>
            public override int GetHashCode()
            {
                //--> Boolean values

                int hash = m_bIsEdidPresentOnConnector0.GetHashCode();
                // The rotation is done on a signed int, so hash >> 30 is arithmetic. For negative
                // hashes it fills with 1s instead of rotating, but it stays deterministic, which
                // is all the hash needs.
                hash = (hash << 2) | (hash >> (32 - 2)); hash += m_bIsMonitorConnected0.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2)); hash += m_bIsEdidPresentOnConnector1.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2)); hash += m_bIsMonitorConnected1.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2)); hash += m_bIsEdidPresentOnConnector2.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2)); hash += m_bIsMonitorConnected2.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2)); hash += m_bIsEdidPresentOnConnector3.GetHashCode();
                hash = (hash << 2) | (hash >> (32 - 2)); hash += m_bIsMonitorConnected3.GetHashCode();

                //--> Uint32 values

                hash = (hash << 2) | (hash >> (32 - 2)); hash += m_uiDecoderLimit.GetHashCode();

                //--> Byte array values

                foreach (byte member in m_auiEdidDataConnector0)
                {
                    hash = (hash << 2) | (hash >> (32 - 2)); hash += member.GetHashCode();
                }
                foreach (byte member in m_auiEdidDataConnector1)
                {
                    hash = (hash << 2) | (hash >> (32 - 2)); hash += member.GetHashCode();
                }
                foreach (byte member in m_auiEdidDataConnector2)
                {
                    hash = (hash << 2) | (hash >> (32 - 2)); hash += member.GetHashCode();
                }
                foreach (byte member in m_auiEdidDataConnector3)
                {
                    hash = (hash << 2) | (hash >> (32 - 2)); hash += member.GetHashCode();
                }
                return hash;
            }

            public override string ToString()
            {
                // Each buffer becomes uppercase hex bytes joined by "-". A 256-byte buffer yields
                // 767 characters (for example "00-FF-..."). An empty array yields an empty string.
                string strEdid0 = string.Empty, strEdid1 = string.Empty, strEdid2 = string.Empty, strEdid3 = string.Empty;

                foreach (byte temp in m_auiEdidDataConnector0)
                {
                    // The separator is added only before the second and later bytes, so there is
                    // no leading dash.
                    if (strEdid0.Length > 0)
                    {
                        strEdid0 += "-";
                    }
                    strEdid0 += temp.ToString("X2");
                }

                foreach (byte temp in m_auiEdidDataConnector1)
                {
                    if (strEdid1.Length > 0)
                    {
                        strEdid1 += "-";
                    }
                    strEdid1 += temp.ToString("X2");
                }

                foreach (byte temp in m_auiEdidDataConnector2)
                {
                    if (strEdid2.Length > 0)
                    {
                        strEdid2 += "-";
                    }
                    strEdid2 += temp.ToString("X2");
                }

                foreach (byte temp in m_auiEdidDataConnector3)
                {
                    if (strEdid3.Length > 0)
                    {
                        strEdid3 += "-";
                    }
                    strEdid3 += temp.ToString("X2");
                }

                // Prints one line for the decoder limit, then one line per connector holding the
                // connected flag, the EDID-present flag and the hex dump.
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(String.Format("Decoder Limit = {0}", m_uiDecoderLimit));
                builder.AppendLine(String.Format("Monitor Connected 0 = {0}, Edid Present 0 = {1}, Edid 0 = {2}", m_bIsMonitorConnected0, m_bIsEdidPresentOnConnector0, strEdid0));
                builder.AppendLine(String.Format("Monitor Connected 1 = {0}, Edid Present 1 = {1}, Edid 1 = {2}", m_bIsMonitorConnected1, m_bIsEdidPresentOnConnector1, strEdid1));
                builder.AppendLine(String.Format("Monitor Connected 2 = {0}, Edid Present 2 = {1}, Edid 2 = {2}", m_bIsMonitorConnected2, m_bIsEdidPresentOnConnector2, strEdid2));
                builder.AppendLine(String.Format("Monitor Connected 3 = {0}, Edid Present 3 = {1}, Edid 3 = {2}", m_bIsMonitorConnected3, m_bIsEdidPresentOnConnector3, strEdid3));

                return builder.ToString();
            }
        }
        #endregion

        #region Media

        /// <summary>
        /// Status codes returned by native calls. Failures are negative and success is 0, so
        /// callers may test for &lt; 0.
        /// </summary>
        public enum LStatus
        {
            INVALID_PARAM = -2,    // Function was supplied with invalid parameter.
            FAIL = -1,    // General function failure.
            OK = 0,    // Function operated normally.
        };

        /// <summary>
        /// Custom call IDs start at 25 and then count up implicitly: Get/Set WakeOnLan are 25/26,
        /// PowerDownButton 27/28 and AutoRestartBehavior 29/30. Reordering the members changes the
        /// values the native side receives.
        /// </summary>
        public enum LBoardCustomCallID
        {
            GetWakeOnLanEnableState = 25,
            SetWakeOnLanEnableState,
            GetPowerDownButtonEnableState,
            SetPowerDownButtonEnableState,
            GetAutoRestartBehaviorState,
            SetAutoRestartBehaviorState,
        };

        /// <summary>
        /// Values are powers of two used as bits, but there is no [Flags] attribute, so combined
        /// values print as numbers in ToString.
        /// </summary>
        public enum SessionActiveParams  
        {    
            /// <summary>Specify events callback function.</summary>
            m_bEventCallback = 1,   
            /// <summary>Disable video input.</summary>
            m_bDisableVin = 2,   
            /// <summary>Disable audio input.</summary>
            m_bDisableAin = 4,   
            /// <summary>Disable video output.</summary>
            m_bDisableVout = 8,   
            /// <summary>Disable audio output.</summary>
            m_bDisableAout = 16,   
            /// <summary> Disable HDCP security check at connecting devices. </summary> 
            m_bNoHdcpCheck = 32   
        };

        /// <summary>
        /// The low options use bits 0..3 and the rest start at bit 16, so bits 4..15 are unused.
        /// These numbers are shared with native code and must not be renumbered.
        /// </summary>
        [Flags] 
        public enum NetChannelClientOptions   
        {    
            m_bEnableMaQoS = 1,   
            m_bGetLatencyStat = 2,   
            m_bNoStreaming = 4,   
            m_bSecureNodePassword = 8,
            m_bSrtMode = 0x00010000,
            m_bSourceFilter = 0x00020000,
            m_bLongUrl = 0x00040000,
            m_bParseTimeoutMsec = 0x00080000,
            m_bNetLibrary = 0x00100000,
            m_bDictionary = 0x00200000,
            m_bUseParsingThread = 0x00400000,
            m_bLowLatencyIfPossible = 0x00800000,
            m_bSkipDecoding = 0x01000000,
            m_bSrtStreamID = 0x02000000
        };

        /// <summary>
        /// Same split as the client options: bits 0..3, then bit 16 upward. Some names match client
        /// options but sit on different bits (m_bNetLibrary is 0x20000 here and 0x100000 on the
        /// client), so they are not interchangeable.
        /// </summary>
        [Flags] 
        public enum NetChannelServerOptions   
        {    
            m_bEnableMaQoS = 1,   
            m_bEnableSecureNetwork = 2,   
            m_bNoStreaming = 4,   
            m_bNoAvEncryption = 8,
            m_bSrtMode = 0x00010000,
            m_bNetLibrary = 0x00020000,
            m_bRtpTs = 0x00040000,
            m_bBypassTimeConvert = 0x00080000,
            m_bIpTos = 0x00100000,
            m_bInterlaced = 0x00200000,
            m_bSrtStreamID = 0x00400000
        };

        [Flags] 
        public enum WriteFileParamFlags   
        {    
            /// <summary>Enable video encoding.</summary>
            m_bEnableVideo = 1,
            /// <summary> Enable audio encoding.</summary> 
            m_bEnableAudio = 2,   
            /// <summary> Media file is mp4 format with fragments.</summary> 
            m_bFragmentedMP4 = 4,   
            /// <summary> Media file is mp4 format with empty initialization atom.</summary> 
            m_bFMP4EmptyMOOV = 8,   
            /// <summary> Media file is mp4 format without file writing buffer flushing.</summary> 
            m_bFMP4NonBlocking = 16,   
            /// <summary> MP4 file atoms structure version. </summary> 
            m_uiAtomsVersion = 32,   
            /// <summary> Enable interlaced to progressive conversion. Progressive only codec.</summary>  
            m_bInterlaced = 64
        };

        [Flags] 
        public enum ReadFileParamExActiveParams 
        {    
            m_bDisableAudio = 0x00000001,   
            m_bDisableVideo = 0x00000002,   
            m_bNotRealTime = 0x00000004 
        };

        [Flags] 
        public enum ModLinkVideoActiveParams 
        {    
            /// <summary>Source rectangle.</summary>
            m_bSrcRect = 1,   
            /// <summary>Destination rectangle.</summary>
            m_bDstRect = 2,   
            /// <summary>Clipping rectangle.</summary>
            m_bClipRect = 4,   
            /// <summary>Scaling type.</summary>
            m_bScaleType = 8,   
            /// <summary>Frame per second divisor for decimation.</summary>
            m_bFpsDivisor = 16,   
            /// <summary>Positional algorithm for input and output transparency.</summary>
            m_bTransparency = 32,   
            /// <summary>Pivot point rotation.</summary>
            m_bPivot = 64,   
            /// <summary>Flip image on X or Y axis.</summary>
            m_bFlip = 128,   
            /// <summary>Use H264 encoding.</summary>
            m_bH264Encoding = 256,   
            /// <summary>Z order position.</summary>
            m_bZOrder = 512,   
            /// <summary>Sync group Id.</summary>
            m_bSyncGroupId = 1024,   
            /// <summary>Video processing composition.</summary>
            m_bProcAmp = 2048,   
            /// <summary>Source transparency.</summary>
            m_bSrcTransparency = 4096,   
            /// <summary>Enable color key.</summary>
            m_bColorKey = 8192,   
            /// <summary>Enable Low Latency mode.</summary>
            m_bLowLatency = 16384,   
            /// <summary>Indicates that the circuit should remain open when the submodule is disconnected. </summary> 
            m_bNoTransitOutOnDisconnect = 32768,   
            /// <summary>Defines the module as master in the synchronization.</summary> 
            m_bMaster = 65536,   
            /// <summary>Define the time source of the window's node.</summary> 
            m_bTimeSource = 131072,   
            /// <summary> Tell the system to favor using the video processing engine if it exists.</summary> 
            m_bFavorVpe = 262144, 
            /// <summary> Prioritize speed over quality by using the fastest deinterlace method supplied by the driver. </summary> 
            m_bBypassDei = 524288,
        };

        [Flags] 
        public enum ModLinkAudioActiveParams   
        {    
            /// <summary>Encoding parameters.</summary>
            m_bEncodingParam = 1,   
            /// <summary>Sync group Id.</summary>
            m_bSyncGroupId = 2,   
            /// <summary>Enable Low Latency queue for output audio device (ASIO only).</summary>
            m_bLowLatencyVout = 4,   
            /// <summary>Bypass encoding of audio media.</summary>
            m_bBypassEncoding = 8,   
            /// <summary>Channel map.</summary>
            m_bChannelMap = 16,   
            /// <summary>Destination active track.</summary>
            m_bDstActiveTracks = 32 
        };

        [Flags] 
        public enum ModLinkAncillaryActiveParams   
        {    
            /// <summary>Sync group Id.</summary> 
            m_bSyncGroupId = 1  
        };

        /// <summary>
        /// Values 0..3 are implicit. They must fit the 2-bit ColorDepth slot in
        /// LVideo_VidParam.uiCombinedVideoDetails.
        /// </summary>
        public enum ColorDepth   
        {    
            /// <summary>8 bits per channel, total 24 bits.</summary>
            Channel_8bits,   
            /// <summary>10 bits per channel, total 30 bits.</summary>
            Channel_10bits,   
            /// <summary>12 bits per channel, total 36 bits.</summary>
            Channel_12bits,   
            /// <summary>16 bits per channel, total 48 bits.</summary> 
            Channel_16bits 
        };

        /// <summary>
        /// Values 0..5 are implicit. They must fit the 4-bit ColorSpace slot in
        /// LVideo_VidParam.uiCombinedVideoDetails.
        /// </summary>
        public enum ColorSpace   
        {    
            /// <summary>8 bits or more for each RGB component, channel range 0-255.</summary>
            RGBFull,   
            /// <summary>8 bits or more for each RGB component, channel range 16-240.</summary>
            RGBLimited,   
            YUV709,   
            YUV601,   
            YUV601FullSwing,   
            YUV2020 
        };

        /// <summary>
        /// Values 0..2 are implicit, in the order 444, 420, 422 rather than by ratio. They must fit
        /// the 2-bit slot in LVideo_VidParam.uiCombinedVideoDetails.
        /// </summary>
        public enum ChromaSubSampling   
        {    
            /// <summary>No subsampling, full RGB/YUV.</summary>
            LCSSAMPLING_444,   
            /// <summary>4:2:0 subsampling pattern.</summary>
            LCSSAMPLING_420,   
            /// <summary>4:2:2 subsampling pattern.</summary>
            LCSSAMPLING_422
        };

        [Flags] 
        public enum NetClientParamExActiveParams 
        {    
            /// <summary> Inhibit streaming of audio media content. </summary>
            m_bDisableAudioStream = 0x00000001,   
            /// <summary> Inhibit streaming of video media content. </summary> 
            m_bDisableVideoStream = 0x00000002, 
            /// <summary> Disable processing of received audio data. </summary> 
            m_bDisableAudioDecoding = 0x00000004, 
            /// <summary> Disable processing of received video data. </summary> 
            m_bDisableVideoDecoding = 0x00000008, 
            /// <summary> Inhibit streaming of metadata content. </summary>
            m_bDisableMetadataStream = 0x00000010,
            /// <summary> Disable processing of received metadata. </summary> 
            m_bDisableMetadataDecoding = 0x00000020,
        };

        [Flags] 
        public enum NetServerExActiveParams 
        {    
            /// <summary> Get latency statistic. </summary> 
            m_bGetLatencyStat = 0x00000001,  
            /// <summary> Allow connections only by multicast call. </summary> 
            m_bMulticastOnly = 0x00000002,  
            /// <summary> Set the timeout on RTMP operations (this includes the handshake). </summary>
            m_bRtmpTimeout = 0x00000004,  
            /// <summary> Output path for the HTTP Live Streaming segments and playlists. </summary>
            m_bHlsFolder = 0x00000008,  
            /// <summary> Target duration for the HTTP Live Streaming segments. </summary>
            m_bHlsDuration = 0x00000010,  
            /// <summary> Number of segments in the HTTP Live Streaming playlist. </summary>
            m_bHlsCount = 0x00000020,  
            /// <summary> Number of media segments in the HTTP Live Streaming tracks. </summary>
            m_bHlsMaster = 0x00000040  
        };

        [Flags] 
        public enum AudioCaptureParamFlags   
        {    
            /// <summary> Enable histogram calculation. </summary> 
            m_bEnableAudioHistogram = 0x00000001,   
            m_bForceFailsafeFormat = 0x00000002 
        };

        [Flags]
        public enum AudioCaptureExActiveParams
        {
            m_bRawIec60958 = 0x00000001
        };

        [Flags] 
        public enum AncCaptureParamFlags   
        {    
            /// <summary> Enable active HANC capture. </summary> 
            m_bEnableHancCapture = 0x00000001,   
            /// <summary> Enable active VANC capture. </summary> 
            m_bEnableVancCapture = 0x00000002,   
            /// <summary> Capture also odd fields when interlaced is enabled. </summary> 
            m_bEnableLevelB = 0x00000004 
        };

        [Flags]
        public enum AncPlaybackParamExActiveParamFlag
        {
            m_bVideoSyncGroupId = 0x00000001,
            m_bSyncGroupIpAddr = 0x00000002
        };

        /// <summary>
        /// These bits are not contiguous: HDCP is bit 0 and audio capability is bit 4.
        /// </summary>
        [Flags]
        public enum MonitorInfoExFlags
        {
            m_bIsHdcp = 0x00000001,
            m_bIsAudioCapable = 0x00000010
        };

        [Flags] 
        public enum CompositorExActiveParams   
        {    
            /// <summary> Enable Low Latency operation on the compositor. </summary> 
            m_bLowLatency = 0x00000001,  
            /// <summary> Enable Slave Mode operation on the compositor. </summary> 
            m_bSlaveMode = 0x00000002,  
            /// <summary> Enable FPS moderation mode.</summary> 
            m_bFpsModeration = 0x00000004  
        };

        [Flags] 
        public enum DisplayExActiveParams   
        {    
            /// <summary> Try to resynchronize and re-lock display window. </summary> 
            m_bResyncDisplay = 0x00000001,   
            /// <summary> Activate/deactivate automatic display re-synchronization. </summary> 
            m_bAutoResync = 0x00000002,   
            /// <summary> Set fixed latency to process an output frame. </summary> 
            m_bFixedLatency = 0x00000004, 
            /// <summary> Fix the video synchronization frame group ID. </summary>
            m_bVideoSyncGroupId = 0x00000008, 
            /// <summary> Fix the video synchronization IP group port. </summary>
            m_bSyncGroupIpAddr = 0x00000010
        };

        [Flags] 
        public enum XWindowActiveParam 
        {    
            /// <summary> Specify window position and size. </summary> 
            m_bWindowRect = 0x00000001,   
            /// <summary> Try to close window. </summary> 
            m_bForceCtrlQOverflow = 0x00000002  
        };

        /// <summary>
        /// StayInS5 is pinned to 0, and the following members are 1 and 2 by implicit increment.
        /// </summary>
        public enum AutoRestartBehavior
        {
            StayInS5 = 0,
            GoToS0,
            GoToLastRecordedState
        };
        #endregion


        #region LVideo_VidParam
        [Flags] 
        public enum VideoContentInfoActiveParams   
        {    
            /// <summary> Desired video format in ArgB parameter is present.</summary>
            m_bVideoPresent = 1,   
            /// <summary> Desired video mode is supported.</summary> 
            m_bMode = 2,   
            /// <summary> Desired video format is supported.</summary>
            m_bPixelFormat = 4,   
            /// <summary> Media content is HDCP encrypted.</summary>
            m_bEncrypted = 8,   
            /// <summary> Media content can use low latency buffers.</summary> 
            m_bLowLatency = 16,   
            /// <summary> Desired video transfer function (gamma) in eVideoTransferFunction parameter is present.</summary>
            m_bTransferFunc = 32,   
            /// <summary> Get all video parameters.</summary> 
            m_bAll = 63 
        };

        public struct LVideo_VidParam  
        {
            /// <summary>Horizontal active video display width.</summary>  
            public UInt32 uiHActive;
            /// <summary>Vertical active video display height.</summary>  
            public UInt32 uiVActive;
            /// <summary> Vertical frequency in Hz.</summary> 
            public UInt32 uiVRate_Hz;
            /// <summary> Horizontal frequency in kHz.</summary> 
            public UInt32 uiHRate_kHz;
            /// <summary> Pixel clock in kHz.</summary> 
            public UInt32 uiPixelClock_kHz;
            /// <summary> Horizontal front porch in pixels.</summary> 
            public UInt32 uiHFPorch;
            /// <summary> Horizontal sync duration in pixels.</summary> 
            public UInt32 uiHSync;
            /// <summary> Horizontal back porch in pixels.</summary> 
            public UInt32 uiHBPorch;
            /// <summary> Vertical front porch in lines.</summary> 
            public UInt32 uiVFPorch;
            /// <summary> Vertical sync duration in lines.</summary> 
            public UInt32 uiVSync;
            /// <summary> Vertical back porch in lines.</summary> 
            public UInt32 uiVBPorch;
            /// <summary> pixel interleaving.
            ///   bit0 - is Interlaced
            ///   bit1 - is Bottom-Field-First
            ///   bit2 - HSync polarity, 0 is Active Low, 1 is Active High
            ///   bit3 - VSync polarity, 0 is Active Low, 1 is Active High
            ///   bit4 - video is YUV
            ///   bit5..8 - ColorSpace
            ///   bit9..10 - ChromaSubSampling
            ///   bit11..12 - ColorDepth
            ///   bit13..31 - Reserved </summary>
            public UInt32 uiCombinedVideoDetails; 
            /// <summary> Reserved. </summary> 
            public UInt64 uiReserved2;

            /// <summary>
            /// Unpacks uiCombinedVideoDetails using the bit layout documented on the field. It is
            /// the exact inverse of WriteCombinedVideoDetails for bits 0..12, and bits 13..31 are
            /// ignored.
            /// </summary>
            public void ReadCombinedVideoDetails(out bool bInterlaced,
                                                 out bool bBottomFieldFirst, 
                                                 out bool bHorizontalSyncPositive,
                                                 out bool bVerticalSyncPositive,
                                                 out bool bIsYuv, 
                                                 out ColorSpace fColorSpace, 
                                                 out ChromaSubSampling fChromaSubSampling, 
                                                 out ColorDepth fColorDepth)
            {
                bInterlaced = ((uiCombinedVideoDetails & 1<<0) != 0);
                bBottomFieldFirst = ((uiCombinedVideoDetails & 1<<1) != 0);
                bHorizontalSyncPositive = ((uiCombinedVideoDetails & 1<<2) != 0);
                bVerticalSyncPositive = ((uiCombinedVideoDetails & 1<<3) != 0);
                bIsYuv = ((uiCombinedVideoDetails & 1<<4) != 0);
                // ColorSpace is read from bits 5..8 with a 4-bit mask, so values 6..15 come back
                // as enum values that have no name in ColorSpace rather than throwing.
                fColorSpace = (ColorSpace)((uiCombinedVideoDetails >> 5) & 0xF);
                // ChromaSubSampling is read from bits 9..10. The value 3 fits the mask but has no
                // named member.
                fChromaSubSampling = (ChromaSubSampling)((uiCombinedVideoDetails >> 9) & 0x3);
                // ColorDepth is read from bits 11..12. All four 2-bit values map to named members.
                fColorDepth = (ColorDepth)((uiCombinedVideoDetails >> 11) & 0x3);
            }

            /// <summary>
            /// Repacks bits 0..12 from the arguments. Any argument left out resets its bits to the
            /// default (progressive, top field first, active-low syncs, RGB full range, 4:4:4,
            /// 8-bit), so callers that change one field must pass the others back in.
            /// </summary>
            public void WriteCombinedVideoDetails(bool bInterlaced = false,
                                                  bool bBottomFieldFirst = false,
                                                  bool bHorizontalSyncPositive = false,
                                                  bool bVerticalSyncPositive = false,
                                                  bool bIsYuv = false,
                                                  ColorSpace fColorSpace = ColorSpace.RGBFull,
                                                  ChromaSubSampling fChromaSubSampling = ChromaSubSampling.LCSSAMPLING_444,
                                                  ColorDepth fColorDepth = ColorDepth.Channel_8bits)
            {
                // Clears only bits 0..12 and keeps the reserved bits 13..31 as they were, so a
                // write never disturbs reserved content. Each field below is OR-ed in without
                // masking; this relies on the enum values fitting their slots (ColorSpace in 4
                // bits, ChromaSubSampling and ColorDepth in 2 bits each).
                uiCombinedVideoDetails &= 0xFFFFE000;
                uiCombinedVideoDetails |= (bInterlaced ? (uint)1 : (uint)0);
                uiCombinedVideoDetails |= (((bBottomFieldFirst ? (uint)1 : (uint)0) << 1));
                uiCombinedVideoDetails |= (((bHorizontalSyncPositive ? (uint)1 : (uint)0) << 2));
                uiCombinedVideoDetails |= (((bVerticalSyncPositive ? (uint)1 : (uint)0) << 3));
                uiCombinedVideoDetails |= (((bIsYuv ? (uint)1 : (uint)0) << 4));
                // ColorSpace goes into bits 5..8, so a value above 15 would spill into the
                // ChromaSubSampling slot. Example: YUV601 (3) gives 3 << 5 = 0x60.
                uiCombinedVideoDetails |= ((uint)fColorSpace << 5);
                // ChromaSubSampling goes into bits 9..10. Example: LCSSAMPLING_422 (2) gives 2 <<
                // 9 = 0x400.
                uiCombinedVideoDetails |= ((uint)fChromaSubSampling << 9);
                // ColorDepth goes into bits 11..12. Example: Channel_10bits (1) gives 1 << 11 =
                // 0x800, so interlaced 10-bit YUV601 4:2:2 packs to 0x1 | 0x10 | 0x60 | 0x400 |
                // 0x800 = 0xC71.
                uiCombinedVideoDetails |= ((uint)fColorDepth << 11);
            }

            /// <summary>
            /// Decodes the packed details through ReadCombinedVideoDetails, so the text always
            /// matches what a reader of the field would see.
            /// </summary>
            public string CombinedVideoDetailsToString()
            {
                bool bInterlaced;
                bool bBottomFieldFirst; 
                bool bHorizontalSyncPositive;
                bool bVerticalSyncPositive;
                bool bIsYuv; 
                ColorSpace fColorSpace; 
                ChromaSubSampling fChromaSubSampling;
                ColorDepth fColorDepth;

                ReadCombinedVideoDetails(out bInterlaced, out bBottomFieldFirst,
                    out bHorizontalSyncPositive, out bVerticalSyncPositive, out bIsYuv,
                    out fColorSpace, out fChromaSubSampling, out fColorDepth);

                return String.Format("bInterlaced = {0}, bBottomFieldFirst = {1}, bHorizontalSyncPositive = {2}, bVerticalSyncPositive = {3}, bIsYuv = {4}, fColorSpace = {5}, fChromaSubSampling = {6}, fColorDepth = {7}", bInterlaced, bBottomFieldFirst, bHorizontalSyncPositive, bVerticalSyncPositive, bIsYuv, fColorSpace, fChromaSubSampling, fColorDepth);
            }

            /// <summary>
            /// Prints the packed details both as raw hex (X8) and decoded, so values that have no
            /// name in an enum are still visible in the hex.
            /// </summary>
            public override string ToString()
            {
                return
                    String.Format(
                    "uiHActive = {0}, uiVActive = {1}, uiVRate_Hz = {2}, ", uiHActive, uiVActive, uiVRate_Hz) +
                    String.Format(
                    "uiHRate_kHz = {0}, uiPixelClock_kHz = {1}, uiHFPorch = {2}, ", uiHRate_kHz, uiPixelClock_kHz, uiHFPorch) +
                    String.Format(
                    "uiHSync = {0}, uiHBPorch = {1}, uiVFPorch = {2}, ", uiHSync, uiHBPorch, uiVFPorch) +
                    String.Format(
                    "uiVSync = {0}, uiVBPorch = {1}, ", uiVSync, uiVBPorch) +
                    String.Format(
                    "uiCombinedVideoDetails = (0x{0:X8}) [{1}], ", uiCombinedVideoDetails, CombinedVideoDetailsToString()) +
                    String.Format(
                    "uiReserved2 = {0:X16}", uiReserved2);
            }
        };
        #endregion

        #region LAudio_AudParam
        [Flags]
        public enum AudioContentInfoActiveParams
        {
            /// <summary>Desired audio format in ArgB parameter is present</summary>
            m_bAudioPresent = 1,
            /// <summary>Get remainig media parameters.</summary>
            m_bParameters = 2,
            /// <summary>Return only AAC Profiles.</summary>
            m_bAacProfile = 4,
            /// <summary>Check for encryption.</summary>
            m_bEncrypted = 8,
            /// <summary>Get number of tracks.</summary>
            m_bNumberOfTracks = 16,
            /// <summary>Get title name.</summary>
            m_bTrackPid = 32,
            /// <summary>Get all audio parameters.</summary>
            m_bAll = (m_bAudioPresent | m_bParameters | m_bAacProfile | m_bEncrypted | m_bNumberOfTracks | m_bTrackPid)
        };
        #endregion

        #region LAudio_EncodingParam
        [Flags] 
        public enum AudioEncodingActiveParams   
        {   
            /// <summary>Audio encoding target bit rate.</summary> 
            m_bBitRate = 1,   
            /// <summary>Audio encoding profile.</summary>   
            m_bProfile = 2,   
            /// <summary>Audio stream format.</summary>   
            m_bStreamFormat = 4,   
            /// <summary>Audio encoding quality level.</summary>   
            m_bQualityLevel = 8,   
            /// <summary>Enables the use of "Temporal noise shaping".</summary>   
            m_bUseTns = 0x00000010,   
            /// <summary>Maximum latency in msec accepted by the encoder.</summary>   
            m_bMaxLatency = 0x00000020,
            /// <summary>Avoid blocking at network send call by packet dumping.</summary> 
            m_bAvoidNetBlocking = 0x00000040
        };

        public enum Xmsl_AudioIoType   
        {    
            /// <summary>Digital audio I/O.</summary>
            XmslAudioIoType_Digital,   
            /// <summary>Analog audio I/O.</summary>
            XmslAudioIoType_Analog  
        };

        /// <summary>
        /// Each format is a single bit, so several supported formats can be OR-ed into one mask.
        /// None (0) means unknown or wild card.
        /// </summary>
        [Flags] 
        public enum Xmsl_AudioFormat 
        {    
            /// <summary>Unknown or wild card type.</summary>
            XmslAudioFormat_None = 0x0000,   
            /// <summary>16 bit audio, stereo at 22050 Hz.</summary>
            XmslAudioFormat_16BitStereo22050Hz = 0x0001,   
            /// <summary>16 bit audio, stereo at 24000 Hz.</summary>
            XmslAudioFormat_16BitStereo24000Hz = 0x0002,   
            /// <summary>16 bit audio, stereo at 32000 Hz.</summary>
            XmslAudioFormat_16BitStereo32000Hz = 0x0004,   
            /// <summary>16 bit audio, stereo at 44100 Hz.</summary>
            XmslAudioFormat_16BitStereo44100Hz = 0x0008,   
            /// <summary>16 bit audio, stereo at 48000 Hz.</summary>
            XmslAudioFormat_16BitStereo48000Hz = 0x0010,   
            /// <summary>16 bit audio, stereo at 88200 Hz.</summary>
            XmslAudioFormat_16BitStereo88200Hz = 0x0020,   
            /// <summary>16 bit audio, stereo at 96000 Hz.</summary>
            XmslAudioFormat_16BitStereo96000Hz = 0x0040,   
            /// <summary>16 bit audio, stereo at 176400 Hz.</summary>
            XmslAudioFormat_16BitStereo176400Hz = 0x0080,   
            /// <summary>16 bit audio, stereo at 192000 Hz.</summary>
            XmslAudioFormat_16BitStereo192000Hz = 0x0100,   
            /// <summary>16 bit audio, 8 channels at 48000 Hz.</summary> 
            XmslAudioFormat_16Bit8Ch48000Hz = 0x0200,   
            /// <summary>16 bit audio, 16 channels at 48000 Hz.</summary> 
            XmslAudioFormat_16Bit16Ch48000Hz = 0x0400
        };

        public enum Xmsl_EncodeMode  
        {    
            XmslEncMode_Manual,   
            XmslEncMode_RateCtlLowLatency,   
            XmslEncMode_RateCtlDesktop,   
            XmslEncMode_RateCtlHiQuality,   
            XmslEncMode_RateCtlMedLatency 
        };

        public enum Xmsl_EncodeProfile  
        {    
            XmslEncProfile_Baseline,   
            XmslEncProfile_Main,   
            XmslEncProfile_High,   
            XmslEncProfile_High10,
            XmslEncProfile_High422,
            XmslEncProfile_High444,
            XmslEncProfile_Cavlc444Intra,
        };

        /// <summary>
        /// Level values are the H.264 level times 100, with level 1b as 101. Example: level 4.1 is
        /// 410. -1 marks an invalid level.
        /// </summary>
        public enum Xmsl_EncodeLevel  
        {    
            XmslEncLevel_Invalid = -1,   
            XmslEncLevel_1 = 100, 
            XmslEncLevel_1b = 101,
            XmslEncLevel_1_1 = 110,
            XmslEncLevel_1_2 = 120,
            XmslEncLevel_1_3 = 130,
            XmslEncLevel_2 = 200,
            XmslEncLevel_2_1 = 210,
            XmslEncLevel_2_2 = 220,
            XmslEncLevel_3 = 300,
            XmslEncLevel_3_1 = 310,
            XmslEncLevel_3_2 = 320,
            XmslEncLevel_4 = 400,
            XmslEncLevel_4_1 = 410,
            XmslEncLevel_4_2 = 420,
            XmslEncLevel_5 = 500,
            XmslEncLevel_5_1 = 510,
            XmslEncLevel_5_2 = 520 
        };

        public enum Xmsl_AacStreamFormat  
        {    
            /// <summary>Unknown or wild card type.</summary>
            XmslAacStreamFormat_Unknown = -1,   
            /// <summary>Raw data (default).</summary> 
            XmslAacStreamFormat_Raw,   
            /// <summary>Format with additional ADTS header (old style).</summary> 
            XmslAacStreamFormat_Adts
        };

        public enum Xmsl_AacQualityLevel 
        {    
            /// <summary>Unknown or wild card type.</summary>
            XmslAacQualityLevel_Unknown = -1,   
            /// <summary>Lowest level.</summary>
            XmslAacQualityLevel_0,   
            /// <summary>Default level.</summary>
            XmslAacQualityLevel_1,   
            /// <summary>Highest level.</summary>
            XmslAacQualityLevel_2
        };

        public enum Xmsl_AacProfile  
        {    
            /// <summary>
            /// -1 is the unknown value, so Lc is 0, Hev1 is 1 and Hev2 is 2.
            /// </summary>
            XmslAacProfile_Unknown = -1,   
            /// <summary>Low Complexity Profile.</summary>
            XmslAacProfile_Lc,   
            /// <summary>HE-AAC Hybrid Profile.</summary> 
            XmslAacProfile_Hev1,   
            /// <summary>HE-AAC Parametric mono-stereo Profile.</summary> 
            XmslAacProfile_Hev2 
        };
        #endregion

        #region LAudio_GeneralParams
        public enum Xmsl_AudioGlitchType 
        {   
            /// <summary>ALSA XRUN call.</summary>
            XmslAudioGlitch_Xrun,   
            /// <summary>Read/write samples dropped.</summary>
            XmslAudioGlitch_SamplesDropped   
        };

        [Flags] 
        public enum AudioPlaybackExActiveParams   
        {    
            /// <summary>Audio playback low latency option.</summary>
            m_bLowLatency = 1  
        };
        #endregion

        #region LAudio_XOS_Dep
        [Flags] 
        public enum ExternalParamEx 
        {    
            /// <summary>Direct object access.</summary>
            m_bDirectAccess = 1
        };
        #endregion

        #region LAudio_Miscellaneous
        /// <summary>
        /// Backed by uint to match the native field width. Default (0) means the position is not
        /// updated, and the rest number 1..6 in the order declared.
        /// </summary>
        public enum Xmsl_CursorPos : uint
        {   
            /// <summary>No update.</summary>
            Default=0,  
            MiddleCenter,  
            BottomLeft,  
            BottomRight,  
            BottomMiddle,  
            RightTop,  
            RightMiddle
        };

        public enum Xmsl_ColorKeyOperation
        {
            XmslColKeyOp_Normal,
            XmslColKeyOp_Opaque,
            XmslColKeyOp_Invisible
        };

        public enum Xmsl_ColorSpace
        {
            XmslColSpace_Bt709,
            XmslColSpace_Bt709FullRange,
            XmslColSpace_Bt2020
        };
        #endregion

        #region LAudio_Metadata
        public enum Xmsl_AttributeType 
        {    
            /// <summary>Unknown or wild card type.</summary>
            XmslAttrType_None,   
            /// <summary>SDP attribute.</summary>
            XmslAttrType_Sdp  
        };

        public enum Xmsl_DictionaryEntry
        {
            XmslDictEntry_None,
            XmslDictEntry_Sdp,
            XmslDictEntry_Last
        };

        public enum Xmsl_Charmap 
        {    
            /// <summary>Unicode character map on Windows.</summary>
            XmslCharmap_MicrosoftUnicode,   
            /// <summary>Unicode character map on Apple.</summary> 
            XmslCharmap_AppleUnicodeVer20 
        };

        public enum Xmsl_DateFormat   
        {    
            /// <summary>Unknown or wild card type.</summary>
            XmslDateFmt_None,   
            /// <summary>Base format.</summary>
            XmslDateFmt_Base,   
            /// <summary>C sharp format.</summary>
            XmslDateFmt_CSharp 
        };
        #endregion

        #region LAudio_UserMetadata
        [Flags] 
        public enum MetadataContentInfoActiveParams   
        {    
            /// <summary>Desired metadata format in ArgB parameter is present</summary>
            m_bMetadataPresent = 1 
        };

        [Flags] 
        public enum DynEncodingActiveParams   
        {    
            /// <summary>Requested target bit rate in ABit parameter.</summary>
            m_bTargetBitRate = 1,   
            /// <summary>Requested GOP value in AGop parameter.</summary>
            m_bGop = 2,   
            /// <summary>Requested rate control mode in AFlag parameter.</summary>
            m_bRateCtl=4  
        };
        #endregion

        #region LVideo_VideoParams
        [Flags]
        public enum VideoEncodingActiveParams
        {
            /// <summary>Video encoding target bit rate.</summary>
            m_bTargetBitRate = 1,
            /// <summary>Video encoding GOP structure.</summary>
            m_bGop = 2,
            /// <summary>Video encoding rate control.</summary>
            m_bRateCtl = 4,
            /// <summary>Video encoding profile.</summary>
            m_bProfile = 8,
            /// <summary>Conversion to lossless mode while standing still.</summary>
            m_bLossless = 0x00000010,
            /// <summary>Convert to CBR while standing still.</summary>
            m_bCbr = 0x00000020,
            /// <summary>Maximum bitrate in asynchronous mode.</summary>
            m_bMaxBitRate = 0x00000040,
            /// <summary>Double slices mode for high resolution encoding.</summary>
            m_bDoubleSlices = 0x00000080,
            /// <summary> Force section per frame. </summary> 
            m_bForceSingleSlice = 0x00000100,
            /// <summary> Maximum latency in msec accepted by the encoder. </summary> 
            m_bMaxLatency = 0x00000200,
            /// <summary> Force another encoding engine. 0x00000400</summary> 
            m_bUseAuxEncoder = 0x00000400,
            /// <summary> Do not encode IDR frame on synchronization messages. </summary> 
            m_bDisableForceIdr = 0x00000800,
            /// <summary> Force adaptative scaling list off. </summary>
            m_bDisableAdaptativeScalingList = 0x00001000,
            /// <summary> Force CAVLC context encoding. </summary>
            m_bForceCavlc = 0x00002000,
            /// <summary> Keep minimum level. </summary> 
            m_bMinimumLevel = 0x00004000,
            /// <summary> Avoid blocking at network send call by packet dumping. </summary> 
            m_bAvoidNetBlocking = 0x00008000,
            /// <summary> Synchronize Force encoder flag with neighbor encoders. </summary> 
            m_bSynchronizeForceIdr = 0x00010000,
            /// <summary> Network load multiplication factor on keep quality rate control mode. </summary>
            m_bNetRateMultiplier = 0x00020000,
            /// <summary> Use FFmpeg context for CBR encoding.</summary>
            m_bUseFfmpegCBR = 0x00040000 
        };
        #endregion
    }
}
