namespace Solnerel.Device
{
	using System;
	using System.Linq;
	using System.Runtime.InteropServices;
    using AppAndDevice;

	public partial class NativeMethods
	{
		public enum Xmsl_Event : int {
			XmslEvent_StoppedOnFailure = 0,
			XmslEvent_StoppedOnEos,
			XmslEvent_NetServerReady,
			XmslEvent_WrFileClosed,
			XmslEvent_VideoInModeChanged,
			XmslEvent_EndTransitIn,
			XmslEvent_EndTransitOut,
			XmslEvent_NetClientSkipFrame,
			XmslEvent_AudioInModeChanged,
			XmslEvent_LatencyStat,
			XmslEvent_WrFileOpened,
			XmslEvent_ButtonStateChanged,
			XmslEvent_LcdScrollLooped,
			XmslEvent_EncQpMaxSaturated,
			XmslEvent_MonitorHotPlugDetected,
			XmslEvent_NewContentKey,
			XmslEvent_AudioGlitch,
			XmslEvent_FrameSkipped,
			XmslEvent_FileFragmentSkipped,
			XmslEvent_NewContentKeyIPv6,
			XmslEvent_InvalidateContentKey,
			XmslEvent_UserMessage,
			XmslEvent_FirstFrameReady,
			XmslEvent_SelectUsbFocus,
			XmslEvent_ReceiveUsbHotkey,
			XmslEvent_UsbHostConnected,
			XmslEvent_VinCableDetected,
			XmslEvent_AnalogAoutCableDetected,
			XmslEvent_NetServerReadyLongUrl,
			XmslEvent_NetClientInvalidConfig,
			XmslEvent_CannotSyncWithGroup,
			XmslEvent_CanSyncWithGroup,
			XmslEvent_VoutBlanked,
			XmslEvent_VoutUnblanked,
			XmslEvent_UsbDigitizerTouched,
			XmslEvent_FrameRateModeration,
			XmslEvent_PassthroughMode,
			XmslEvent_TooManyUsbDevices,
			XmslEvent_NetClientConnected,
			XmslEvent_NetClientConnectFailed,
			XmslEvent_NetClientDisconnected,
			XmslEvent_FixedLatencyStatus,
			XmslEvent_NetClientCountChanged,
			XmslEvent_RefusedKsvLink,
			XmslEvent_AddLocalUsbDevice,
			XmslEvent_RemoveLocalUsbDevice,
			XmslEvent_GpioStateChanged,
			XmslEvent_NetClientParsingDone,
			XmslEvent_NetServerRTMPMessage,
			XmslEvent_HardwareMalfunction,
			XmslEvent_SrtStatistics,
			XmslEvent_VirtualUsbDeviceIdle,
			XmslEvent_RxUsbFocusSelected,
			XmslEvent_CreateModuleAsyncDone,
			XmslEvent_NetServerRedoConnection,
			XmslEvent_AncInModeChanged,
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void Xmsl_EventNotifyCb(IntPtr hSession,
			Xmsl_Event eEventID,
			IntPtr poEventData,
			IntPtr pvUserData);

		public enum Xmsl_Flip : int {
			XmslFlip_None = 0,
			XmslFlip_Horizontal,
			XmslFlip_Vertical,
			XmslFlip_BothAxis
		}

		public enum Xmsl_FontStyle : int {
			XmslFontStyle_Regular = 0,
			XmslFontStyle_Bold,
			XmslFontStyle_Italic,
			XmslFontStyle_BoldItalic
		}

		public enum Xmsl_ImageFileFormat : int {
			XmslImgFmt_PNG = 0, // lossless PNG
			XmslImgFmt_JPEG, // lossy JPG
			XmslImgFmt_Text,    // text
			XmslImgFmt_Terminal,// text based terminal
			XmslImgFmt_Unknown = -1
		}

		public enum Xmsl_IoInfoType : int {
			XmslIoInfoType_AudioIn = 0,
			XmslIoInfoType_AudioOut,
		}

		public enum Xmsl_MediaType : int {
			XmslMediaType_Audio = 0,
			XmslMediaType_Video = 1,
			XmslMediaType_AncillaryData = 2,
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct Xmsl_ModLinkParamHdr {
			public Xmsl_MediaType m_eType;
		};

		// DO NOT EDIT! This is a copy of denx SrcModuleType and DstModuleType
		public enum Xmsl_ModuleType : int {
			Src_Capture = 0,        /**< Capture module (source responsible for the video capture) */
			Src_NetClient = 1,      /**< NetClient module (source responsible for connecting to a Network Channel server) */
			Src_ReadFile = 2,       /**< ReadFile module (source responsible for reading mp4 files) */
			Src_Drawing = 3,        /**< Drawing module (source responsible for drawing images) */
			Dst_Display = 4,        /**< Display module (sink responsible for presenting a source to a display) */
			Dst_NetServer = 5,      /**< NetServer module (sink responsible for starting a Network Channel server) */
			Dst_WriteFile = 6,      /**< WriteFile module (sink responsible for writing an mp4 file) */

			Dst_External = 7,       /**< External module (sink responsible for linking with the xm_external SDK) */
			Compositor = 8,         /**< Compositor module (dual source, single sink) */

			Src_External = 9,       /**< External SRC module (source responsible for linking with the xm_external SDK) */
			Src_AudioCapture = 10,  /**< Capture module (source responsible for the audio capture) */
			Dst_AudioPlayback = 11, /**< Audio Playback module (sink responsible for presenting an audio source) */
			Dst_XWindow = 12,       /**< XWindow module (sink responsible for presenting a source using the X window system) */
			Src_XDisplay = 13,      /**< XDisplay module (source responsible for capturing using X11 off-screen backing store) */

			Src_ExternalAudio = 14, /**< External module (source responsible for linking with the xm_external SDK) */
			Dst_ExternalAudio = 15, /**< External module (sink responsible for linking with the xm_external SDK) */

			XmslModType_Src_AncCapture = 16,  /**< \xm1 \xm10C Capture module (source responsible for ancillary data capture) */
			XmslModType_Dst_AncPlayback = 17, /**< \xm1 \xm10C Playback module (sink responsible for ancillary data playback) */
		}


		public enum Xmsl_NetLibrary : int {
			XmslNetLib_Default = 0,
			XmslNetLib_Private,
			XmslNetLib_External,
		}

		public enum Xmsl_NetProtocol : int {
			XmslProtocol_Rtsp = 0,
			XmslProtocol_Rtmp,
			XmslProtocol_Rtp,
			XmslProtocol_Ts,
			XmslProtocol_RtspNetChannel,
			XmslProtocol_RtpNetChannel,
			XmslProtocol_Hls,
			XmslProtocol_TsNetChannel, /**<\xm1 \xm10Q \xm12 Hardware TS Network Channel */
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr Xmsl_NextBufferCb(IntPtr pvUserData,
			IntPtr hBuffer,
			IntPtr puiTsUsec,
			[MarshalAs(UnmanagedType.Bool)] bool bEos);

		public enum Xmsl_Pivot : int {
			XmslPivot_None = 0,
			XmslPivot_90 = 90,
			XmslPivot_180 = 180,
			XmslPivot_270 = 270,
		}

		public enum Xmsl_PixelFormat : int {
			Unknown = -1,
			XmslPixFmt_YUV420_8 = 0,   // planar Y,U,V
			XmslPixFmt_YUV422_8,       // non-planar U,Y,V,Y
			XmslPixFmt_YUV444_8,       // non-planar Y,U,V
			XmslPixFmt_YUV420_10,      // planar Y,U,V
			XmslPixFmt_YUV422_10,      // non-planar U,Y,V,Y
			XmslPixFmt_YUV444_10,      // non-planar Y,U,V
			XmslPixFmt_ARGB_8,         // non-planar A,R,G,B
			XmslPixFmt_ARGB_10,        // non-planar A,R,G,B
			XmslPixFmt_YUV400_8,       // non-planar Y
			XmslPixFmt_YUV400_10,      // non-planar Y
			XmslPixFmt_YUV444_8_2_Planes,  // planar (Y,U,V) (optional A or padding in surplus byte)
			XmslPixFmt_YUV444_10_2_Planes, // planar (Y,U,V) (optional A or padding in surplus byte)
			XmslPixFmt_YUV422_8_1_Plane,   // non-planar Y,Cb,Cr (optional A after each Y)
			XmslPixFmt_AYUV444_8_1_Plane,  // non-planar A,Y,Cb,Cr
			XmslPixFmt_RGB_8_3_Planes,     // planar R,G,B (optional A)
			XmslPixFmt_RGB_10_3_Planes,    // planar R,G,B (optional A)
			XmslPixFmt_ABGR_8,             // non-planar A,B,G,R
			XmslPixFmt_YUV422_10_Full,     // non-planar Y,Cb,Cr (optional A after each Y) 4:2:2 at 10 bit using a DNXHD full range formula
			XmslPixFmt_Unknown = -1
		}

		public enum Xmsl_Positioning : uint {
			Origin = 0,
			LeftWithTopEdgeAligned = 1,
			LeftWithBottomEdgeAligned = 2,
			TopWithLeftEdgeAligned = 3,
			TopWithRightEdgeAligned = 4,
			RightWithTopEdgeAligned = 5,
			RightWithBottomEdgeAligned = 6,
			BottomWithLeftEdgeAligned = 7,
			BottomWithRightEdgeAligned = 8
		};

		public enum Xmsl_PowerState : int {
			XmslPowerState_On = 0,          // Power on with video on screen, audio on speakers
			XmslPowerState_Blanked,         // Power on with no video on screen, audio on speakers
			XmslPowerState_Standby,         // Power on with no video on screen, audio muted
			XmslPowerState_Suspend,         // Power off with memory contents saved, audio muted
			XmslPowerState_Off,             // Power off with memory contents not saved, audio muted
			XmslPowerState_Unknown = -1,    // Power state unknown => Please Debug
		}

		public enum Xmsl_ScaleType : int {
			XmslScType_NoScCorner = 0,
			XmslScType_NoScCenter,
			XmslScType_Fit,           // Keep aspect ratio and best fit
			XmslScType_Fill,          // Keep aspect ratio and fill all
			XmslScType_LetterBox,     // Can stretch
		}

		public enum Xmsl_SrtMode : int {
			XmslSrtMode_None = 0,
			XmslSrtMode_Listener,
			XmslSrtMode_Caller,
			XmslSrtMode_Rendezvous,
		}

		public enum Xmsl_SubDeviceType : int {
			XmslSubDevType_Invalid = 0,
			XmslSubDevType_Sv2Chip,       /**< QUALETRO or Radeon ASIC */
			XmslSubDevType_Fpga,          /**< Sv2Plus Support Fpga */
			XmslSubDevType_Unknown        /**< Fallback on non-QUALETRO HW, a Headless machine for instance */
		}

		public enum Xmsl_TransferFunction : int {
			XmslTransferFunction_SDR = 0,  // Aka BT.709-6
			XmslTransferFunction_HLG,      // Aka BT.2100-2, used for Hybrid Log-Gamma.
			XmslTransferFunction_PQ,       // Aka BT.2100-2, used for SMPTE-ST2084 as known as Perceptual Quantization
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void Xmsl_UsbDeviceNotifyCb([MarshalAs(UnmanagedType.LPStr)] string szBusId,
			Solnerel.Types.USBDeviceState eState,
			[MarshalAs(UnmanagedType.LPStr)] string pszAttachedAddr,
			Solnerel.Types.USBDeviceType eType,
			Solnerel.Types.USBDeviceClass uiClass,
			UInt32 uiDeviceId,
			[MarshalAs(UnmanagedType.LPStr)] string pszVendorName,
			[MarshalAs(UnmanagedType.LPStr)] string pszProductName,
			[MarshalAs(UnmanagedType.LPStr)] string pszSerialNumber,
			IntPtr pvUserData);

		public enum Xmsl_UserIoId : int {
			XmslUserIoId_Undefined = 0x0000,
			XmslUserIoId_ButtonLed0 = 0x0400,
			XmslUserIoId_ButtonLed1,
			XmslUserIoId_ButtonLed2,
			XmslUserIoId_ButtonLed3,
			XmslUserIoId_ButtonLed4,
			XmslUserIoId_ButtonLed5,
			XmslUserIoId_ButtonBackLight,
			XmslUserIoId_Button0 = 0x0800,
			XmslUserIoId_Button1,
			XmslUserIoId_Button2,
			XmslUserIoId_Button3,
			XmslUserIoId_Button4,
			XmslUserIoId_Button5,
			XmslUserIoId_Lcd0 = 0x0C00
		}

		public enum Xmsl_UserIoType : int {
			XmslUserIoType_Undefined = 0x0000,
			XmslUserIoType_Led = 0x0400,
			XmslUserIoType_Button = 0x0800,
			XmslUserIoType_Lcd = 0x0C00,
			XmslUserIoType_Mask = 0xFC00 // Mask to filter an id to its type
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct Xmsl_Version {
			public UInt16 m_uiBuild;		/* SMVN build number */
			public byte m_uiMinor;			/* ie. v2.09 <-- Minor = 09, SMVN_MINOR_MULTIPLIER = 10 */
			public byte m_uiMajor;			/* ie. v2.09 <-- Major = 2 */
		}

		public enum Xmsl_VideoFileFormat : int {
			Unknown = -1,
			XmslVidFileFmt_RAW = 0,	// Raw xio buffer
			XmslVidFileFmt_MP4,		// creates MPEG4
			XmslVidFileFmt_MOV,		// creates QuickTime
		}

		// Must be synchronized with AVTransitionEffect in include/xm/AVVideo.h
		public enum Xmsl_VideoTransitEffect : int {
			XmslVte_None = 0,
			XmslVte_Fade,				//video progressively fades
			XmslVte_SlideRight,			//video slides to the right
			XmslVte_SlideLeft,
			XmslVte_SlideUp,
			XmslVte_SlideDown,
			XmslVte_SlideRightUp,		//video slides right then up
			XmslVte_SlideRightDown,
			XmslVte_SlideLeftUp,
			XmslVte_SlideLeftDown,
			XmslVte_WipeRight,			//video progressively appears from left to right
			XmslVte_WipeLeft,
			XmslVte_WipeUp,
			XmslVte_WipeDown,
			XmslVte_WipeRightUp,		//video progressively appears from bottom-left to top-right
			XmslVte_WipeRightDown,		//video progressively appears from top-left to bottom-right
			XmslVte_WipeLeftUp,
			XmslVte_WipeLeftDown,
			XmslVte_WipeCenterIn,		//video progressively appears at the center and spreads to the edges
			XmslVte_WipeCenterOut,		//video progressively disappears toward the center and spreads to the edges
			XmslVte_WipeSplitHorz,		//video progressively appears horizontally appearing at the edges and meeting at the center
			XmslVte_WipeSplitVert,		//video progressively appears vertically appearing at top and bottom edges and meeting at the center
			XmslVte_WipeSplitCenter,	//smaller video progressively appears in the middle enlarging to occupy the full display area
			XmslVte_WipeMergeHorz,		//video progressively reduces horizontally from the edges to occupy the center area
			XmslVte_WipeMergeVert,		//video progressively reduces vertically from the edges to occupy the center area
			XmslVte_WipeMergeCenter,	//video progressively reduces toward the center area
			XmslVte_ZoomCenter,			//video zooms centered
			XmslVte_ZoomRightUp,		//video zooms in the right up corner
			XmslVte_ZoomRightDown,
			XmslVte_ZoomLeftUp,
			XmslVte_ZoomLeftDown,
		}

		public enum Xmsl_VideoTransitEffectExt : int {
			XmslVteExt_None = 0,
			XmslVteExt_WipeMulti2,		//transition video made by 2 squares
			XmslVteExt_WipeMulti3,		//transition video made by 3 squares
			XmslVteExt_WipeMulti4,		//transition video made by 4 squares
		}

		public enum Xmsl_VoutType : int {
			XmslVoutType_Display = 0,         // Standard display output
			XmslVoutType_VinPasstrough = 1,   // Redirect VIN to VOUT
			XmslVoutType_OnBoard = 2,         // OnBoard (without display)
		}

		public struct XtoEdid_Version {
			public byte m_uiMajor;			/* EDID language version */
			public byte m_uiMinor;
			public ushort m_uiBuild;		/* XTO build number; can be 0 or 0xFFFF if unspecified */
		}
	}
}
