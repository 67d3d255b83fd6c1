using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

// Disable warning for missing XML comments.
#pragma warning disable 1591

namespace Solnerel.Device
{
    public partial class NativeMethods
    {
        // Custom calling resource ID
        public enum LBoardCustomCallID
        {
            /// <summary>
            /// Values are the custom call IDs passed to the board; they are numbered in Get/Set
            /// pairs, so a new call should keep the pairing and must not reuse a number.
            /// </summary>
            GetWakeOnLanEnableState = 25,
            SetWakeOnLanEnableState = 26,
            GetPowerDownButtonEnableState = 27,
            SetPowerDownButtonEnableState = 28,
            GetAutoRestartBehaviorState = 29,
            SetAutoRestartBehaviorState = 30
        }

        // Power down button enable state
        public partial struct LBoard_CustomCall_PowerDownButtonEnableState
        {
            /// <summary>
            /// The format is fixed to the invariant culture so the text stays the same whatever
            /// locale the device runs under.
            /// </summary>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Enabled = {0}", m_bPowerDownButtonEnable);
            }
        }

        // Auto restart behavior
        [StructLayout(LayoutKind.Sequential)]
        public struct LBoard_CustomCall_AutoRestartBehaviorState
        {
            /// <summary>
            /// The only field, so the layout the native side reads is one enum-sized value; adding
            /// a field changes the struct size seen by the native call.
            /// </summary>
            public AutoRestartBehavior m_eAutoRestartBehavior;

            /// <summary>
            /// Equality is by value through Equals, so two copies holding the same behavior compare
            /// equal.
            /// </summary>
            public static bool operator ==(LBoard_CustomCall_AutoRestartBehaviorState value1, LBoard_CustomCall_AutoRestartBehaviorState value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Defined as the negation of ==, so both operators always agree.
            /// </summary>
            public static bool operator !=(LBoard_CustomCall_AutoRestartBehaviorState value1, LBoard_CustomCall_AutoRestartBehaviorState value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Returns false for null or any other type, including a boxed AutoRestartBehavior,
            /// before the unboxing cast, so the cast never throws.
            /// </summary>
            public override Boolean Equals(Object obj)
            {
                if (obj == null)
                    return false;
                // The exact type check rejects any object that is not this struct, even one with
                // the same numeric value.
                if (this.GetType() != obj.GetType())
                    return false;
                var value = (LBoard_CustomCall_AutoRestartBehaviorState)obj;

                // Equal exactly when the single field is equal, which keeps Equals in step with
                // GetHashCode below.
                return (this.m_eAutoRestartBehavior == value.m_eAutoRestartBehavior);
            }

            public override int GetHashCode()
            {
                // Hashing only the field that Equals compares keeps equal values in the same hash
                // bucket.
                return m_eAutoRestartBehavior.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Auto restart behavior = {0}", m_eAutoRestartBehavior);
            }
        }

        // Auto restart behavior enumeration
        public enum AutoRestartBehavior
        {
            /// <summary>
            /// Explicit values because they are the numbers exchanged with the board; S5 and S0 are
            /// the ACPI soft-off and working states.
            /// </summary>
            StayInS5 = 0x0,
            GoToS0 = 0x1,
            GoToLastRecordedState = 0x2,
        }

        // Parameter update flags
        public enum SessionActiveParams
        {
            /// <summary>
            /// Each member is a single bit so several can be ORed into one mask; the enum has no
            /// [Flags], so ToString prints a combined value as a number.
            /// </summary>
            m_bEventCallback  = (1 << 0),
            m_bDisableVin     = (1 << 1),
            m_bDisableAin     = (1 << 2),
            m_bDisableVout    = (1 << 3),
            m_bDisableAout    = (1 << 4),
        };

        /// <summary>
        /// Native status codes: zero is success and failures are negative, so a caller can test for
        /// a value below OK.
        /// </summary>
        public enum LStatus
        {
            INVALID_PARAM = -2,
            FAIL = -1,
            OK = 0,
        };

        // Color depth
        public enum ColorDepth
        {
            /// <summary>
            /// Values are indexes, not bit counts: 2 means 12 bits per channel, not 2.
            /// </summary>
            Channel_8bits = 0,
            Channel_10bits = 1,
            Channel_12bits = 2,
            Channel_16bits = 3,
        };

        // Color space
        public enum ColorSpace
        {
            RGBFull = 0,
            RGBLimited = 1,
            YUV709 = 2,
            YUV601 = 3,
            YUV601FullSwing = 4,
            YUV2020 = 5,
        };

        // Chroma sub sampling
        public enum ChromaSubSampling
        {
            /// <summary>
            /// The order is 444, 420, 422, so the numbers do not rise with the sampling density.
            /// </summary>
            LCSSAMPLING_444 = 0,
            LCSSAMPLING_420 = 1,
            LCSSAMPLING_422 = 2,
        };



        // ModLink API
        /// <summary>
        /// Media type
        /// </summary>
        public enum Xmsl_MediaType
        {
            /// <summary>
            /// Audio
            /// </summary>
            XmslMediaType_Audio = 0,

            /// <summary>
            /// Video
            /// </summary>
            XmslMediaType_Video,
        };

        /// <summary>
        /// Module type
        /// </summary>
        public enum Xmsl_ModuleType
        {
            /// <summary>
            /// HDMI Video Input (captured from HDMI)
            /// </summary>
            Src_Capture = 0,

            /// <summary>
            /// Network Client Video Output (captured from network)
            /// </summary>
            Src_NetClient,

            /// <summary>
            /// Video File Reader
            /// </summary>
            Src_ReadFile,

            /// <summary>
            /// Image Drawer
            /// </summary>
            Src_Drawing,

            /// <summary>
            /// HDMI Video Output (Passthrough or Framebuffer)
            /// </summary>
            Dst_Display,

            /// <summary>
            /// Network Servier
            /// </summary>
            Dst_NetServer,

            /// <summary>
            /// Video File Writer
            /// </summary>
            Dst_WriteFile,

            /// <summary>
            /// User Registered Video Path
            /// </summary>
            Dst_External,
            /// <summary>
            /// These members take implicit values that follow Dst_External (7), so Compositor is 8
            /// and Dst_ExternalAudio is 15; inserting a member above shifts every later value sent
            /// to native code.
            /// </summary>
            Compositor,
            Src_External,
            Src_AudioCapture,
            Dst_AudioPlayback,
            Dst_XWindow,

            /// <summary>
            /// XNX display
            /// MacbookCapture on display
            /// </summary>
            Src_XDisplay,

            /// <summary>
            /// User Registered Audio Path
            /// </summary>
            Src_ExternalAudio,

            Dst_ExternalAudio
        };

        /// <summary>
        /// Scale type
        /// </summary>
        public enum Xmsl_ScaleType
        {
            /// <summary>
            /// No Expand corner align, Shrink (fit) center align
            /// </summary>
            XmslScType_NoScCorner = 0,

            /// <summary>
            /// No Expand center align, Shrink (fit) center align
            /// </summary>
            XmslScType_NoScCenter,

            /// <summary>
            /// Fit
            /// </summary>
            XmslScType_Fit,

            /// <summary>
            /// Fill
            /// </summary>
            XmslScType_Fill,

            /// <summary>
            /// Letter box
            /// </summary>
            XmslScType_LetterBox,

            Fit = XmslScType_Fit,
            Stretch = XmslScType_Fill,
        };

        /// <summary>
        /// Flip
        /// </summary>
        public enum Xmsl_Flip
        {
            /// <summary>
            /// None
            /// </summary>
            XmslFlip_None = 0,

            /// <summary>
            /// Horizontal
            /// </summary>
            XmslFlip_Horizontal,

            /// <summary>
            /// Vertical
            /// </summary>
            XmslFlip_Vertical,

            /// <summary>
            /// Both axis
            /// </summary>
            XmslFlip_BothAxis,
        };

        /// <summary>
        /// Pivot
        /// </summary>
        public enum Xmsl_Pivot
        {
            /// <summary>
            /// None
            /// </summary>
            XmslPivot_None = 0,

            /// <summary>
            /// 90 degree clock wise
            /// </summary>
            XmslPivot_90 = 90,

            /// <summary>
            /// 180 degree clock wise
            /// </summary>
            XmslPivot_180 = 180,

            /// <summary>
            /// 270 degree clock wise, (90 degree counter clock wise)
            /// </summary>
            XmslPivot_270 = 270,

            RealLandscape = XmslPivot_None,
            e0Deg = XmslPivot_None,
            Portrait90 = XmslPivot_90,
            e90Deg = XmslPivot_90,
            FlippedLandscape180 = XmslPivot_180,
            e180Deg = XmslPivot_180,
            FlippedPortrait270 = XmslPivot_270,
            e270Deg = XmslPivot_270,
        };

        /// <summary>
        /// Color key operation
        /// </summary>
        public enum Xmsl_ColorKeyOperation
        {
            /// <summary>
            /// Normal
            /// </summary>
            XmslColKeyOp_Normal = 0,

            /// <summary>
            /// Opaque
            /// </summary>
            XmslColKeyOp_Opaque,

            /// <summary>
            /// Invisible
            /// </summary>
            XmslColKeyOp_Invisible,
        };





        // ModLink parameter update flags
        [Flags]
        public enum ModLinkVideoActiveParams
        {
            /// <summary>
            /// Bit mask that marks which fields of a video link parameter block are set; each
            /// member is one bit, for example m_bSrcRect | m_bDstRect = 0x3.
            /// </summary>
            m_bSrcRect              = (1 << 0),
            m_bDstRect              = (1 << 1),
            m_bClipRect             = (1 << 2),
            m_bScaleType            = (1 << 3),
            m_bFpsDivisor           = (1 << 4),
            m_bTransparency         = (1 << 5),
            m_bPivot                = (1 << 6),
            m_bFlip                 = (1 << 7),
            m_bH264Encoding         = (1 << 8),
            m_bZOrder               = (1 << 9),
            m_bSyncGroupId          = (1 << 10),
            m_bProcAmp              = (1 << 11),
            m_bSrcTransparency      = (1 << 12),
            m_bColorKey             = (1 << 13),
            m_bLowLatency           = (1 << 14),
            m_bNoTransitOutOnDisconnect = (1 << 15),
            m_bMaster               = (1 << 16),
            m_bTimeSource           = (1 << 17),
            EnableDisabling         = (1 << 18),
            EnableAudioResyncBuffer = (1 << 19),
            active                  = (1 << 20),
            RateMode                = (1 << 21),

            sourceRectangle = m_bSrcRect,
            EnableCropping = m_bDstRect,
            EnableResizing = m_bScaleType,
            EnableFpsDivision = m_bFpsDivisor,
            UseFpsDivisor = m_bFpsDivisor,
            transparency = m_bTransparency,
            EnableTransparency = m_bTransparency,
            pivot = m_bPivot,
            EnablePivoting = m_bPivot,
            H264 = m_bH264Encoding,
            EnableZOrder = m_bZOrder,
            layerPosition = m_bZOrder,
            EnableSyncGroup = m_bSyncGroupId,
            EnableMasterMode = m_bMaster,
        };

        /// <summary>
        /// Same bit-mask scheme as the video flags, kept separate, so the same bit means a
        /// different field here.
        /// </summary>
        [Flags]
        public enum ModLinkAudioActiveParams
        {
            m_bEncodingParam        = (1 << 0),
            m_bSyncGroupId          = (1 << 1),
            m_bLowLatencyVout       = (1 << 2),
            m_bBypassEncoding       = (1 << 3),
            m_bChannelMap           = (1 << 4),
            m_bDstActiveTracks      = (1 << 5),
            DecoderIndex            = (1 << 6),

            Xmsl_MLAAP_SyncGroup = m_bSyncGroupId,
            Xmsl_MLAAP_LowLatencyVout = m_bLowLatencyVout,
        };

        // MonitorInfoEx flags
        [Flags]
        public enum MonitorInfoExFlags
        {
            /// <summary>
            /// Only bit 0 is defined; any other bit set in the value has no named meaning.
            /// </summary>
            m_bIsHdcp               = (1 << 0),
        };

        // VideoEncoding parameter update flags
        [Flags]
        public enum VideoEncodingActiveParams
        {
            /// <summary>
            /// Each member marks one encoder field as set; bits 0 to 16 are used, so the full mask
            /// is 0x1FFFF.
            /// </summary>
            m_bTargetBitRate                = (1 << 0),
            m_bGop                          = (1 << 1),
            m_bRateCtl                      = (1 << 2),
            m_bProfile                      = (1 << 3),
            m_bLossless                     = (1 << 4),
            m_bCbr                          = (1 << 5),
            m_bMaxBitRate                   = (1 << 6),
            m_bDoubleSlices                 = (1 << 7),
            m_bForceSingleSlice             = (1 << 8),
            m_bMaxLatency                   = (1 << 9),
            m_bUseAuxEncoder                = (1 << 10),
            m_bDisableForceIdr              = (1 << 11),
            m_bDisableAdaptativeScalingList = (1 << 12),
            m_bForceCavlc                   = (1 << 13),
            m_bMinimumLevel                 = (1 << 14),
            m_bAvoidNetBlocking             = (1 << 15),
            m_bSynchronizeForceIdr          = (1 << 16),
        };

        // AudioEncoding parameter update flags
        [Flags]
        public enum AudioEncodingActiveParams
        {
            /// <summary>
            /// Audio encoder fields use their own bit numbering, independent of the video encoding
            /// flags.
            /// </summary>
            m_bBitRate          = (1 << 0),
            m_bProfile          = (1 << 1),
            m_bStreamFormat     = (1 << 2),
            m_bQualityLevel     = (1 << 3),
            m_bUseTns           = (1 << 4),
            m_bMaxLatency       = (1 << 5),
        };

        // AudioPlaybackEx parameter update flags
        [Flags]
        public enum AudioPlaybackExActiveParams
        {
            /// <summary>
            /// A single flag, so the only useful values are 0 and 1.
            /// </summary>
            m_bLowLatency       = (1 << 0)
        };

        // AudioCapture parameter flags
        [Flags]
        public enum AudioCaptureParamFlags
        {
            /// <summary>
            /// Option bits for audio capture that combine with OR.
            /// </summary>
            m_bEnableAudioHistogram = (1 << 0),
            m_bForceFailsafeFormat  = (1 << 1)
        };

        // AudioCaptureEx active parameter flags
        [Flags]
        public enum AudioCaptureExActiveParams
        {
            /// <summary>
            /// One bit; a raw IEC 60958 stream is the standard digital-audio framing used on S/PDIF
            /// and HDMI audio.
            /// </summary>
            m_bRawIec60958      = (1 << 0)
        };

        // NetworkClientParamEx parameter update flags
        [Flags]
        public enum NetClientParamExActiveParams
        {
            /// <summary>
            /// The four flags are independent, so audio and video can be disabled at the stream
            /// level or only at the decoding level.
            /// </summary>
            m_bDisableAudioStream = (1 << 0),
            m_bDisableVideoStream = (1 << 1),
            m_bDisableAudioDecoding = (1 << 2),
            m_bDisableVideoDecoding = (1 << 3)
        };

        // NetworkClient options
        [Flags]
        public enum NetChannelClientOptions
        {
            /// <summary>
            /// Bits 3 to 15 are unused here; the SRT, source-filter and long-URL options start at
            /// bit 16 (0x10000).
            /// </summary>
            m_bEnableMaQoS      = (1 << 0),
            m_bGetLatencyStat   = (1 << 1),
            m_bNoStreaming      = (1 << 2),
            XNCOPT_FAILSECURE   = (1 << 3),
            m_bSrtMode          = (1 << 16),
            m_bSourceFilter     = (1 << 17),
            m_bLongUrl          = (1 << 18)
        };

        // Network create options
        [Flags]
        public enum NetChannelServerOptions
        {
            /// <summary>
            /// The SRT option is bit 16 here too, matching the client options, while the low bits
            /// differ between client and server.
            /// </summary>
            m_bEnableMaQoS          = (1 << 0),
            m_bEnableSecureNetwork  = (1 << 1),
            m_bNoStreaming          = (1 << 2),
            m_bNoAvEncryption       = (1 << 3),
            EnableAutoBandwidthSet  = (1 << 4),
            CenterSyncOnMcastLayer  = (1 << 5),
            NoSessionManagement     = (1 << 6),
            NoContentAuthentication = (1 << 7),
            m_bSrtMode              = (1 << 16),

            MaQosTransport = m_bEnableMaQoS,
            EncryptPayload = m_bEnableSecureNetwork,
        };

        //// NetworkServer parameter update flags
        [Flags]
        public enum NetServerExActiveParams
        {
            /// <summary>
            /// The HLS folder, duration, count and master flags take bits 3 to 6.
            /// </summary>
            m_bGetLatencyStat       = (1 << 0),
            m_bMulticastOnly        = (1 << 1),
            m_bRtmpTimeout          = (1 << 2),
            m_bHlsFolder            = (1 << 3),
            m_bHlsDuration          = (1 << 4),
            m_bHlsCount             = (1 << 5),
            m_bHlsMaster            = (1 << 6),
        };

        // File reader option flags
        [Flags]
        public enum ReadFileParamExActiveParams
        {
            /// <summary>
            /// Setting both bits disables both the audio and the video of the file reader.
            /// </summary>
            m_bDisableAudio         = (1 << 0),
            m_bDisableVideo         = (1 << 1)
        };

        // File writer option flags
        [Flags]
        public enum WriteFileParamFlags
        {
            /// <summary>
            /// Unlike the reader flags these enable rather than disable, so a value of zero enables
            /// neither video nor audio.
            /// </summary>
            m_bEnableVideo          = (1 << 0),
            m_bEnableAudio          = (1 << 1),
            m_bFragmentedMP4        = (1 << 2),
            m_bFMP4EmptyMOOV        = (1 << 3),
            m_bFMP4NonBlocking      = (1 << 4),
            /// <summary>
            /// Despite its m_ui name this is the single bit 0x20, like the other members.
            /// </summary>
            m_uiAtomsVersion        = (1 << 5),
        };

        // VideoContentInfo flags
        [Flags]
        public enum VideoContentInfoActiveParams
        {
            /// <summary>
            /// m_bAll below is the OR of these five bits, 0x1F; a new bit must be added there as
            /// well.
            /// </summary>
            m_bVideoPresent         = (1 << 0),
            m_bMode                 = (1 << 1),
            m_bPixelFormat          = (1 << 2),
            m_bEncrypted            = (1 << 3),
            m_bLowLatency           = (1 << 4),
            /// <summary>
            /// Equals 0x1F, all five bits above.
            /// </summary>
            m_bAll                  = (1 << 0) | (1 << 1)
                                    | (1 << 2) | (1 << 3) | (1 << 4)
        };

        // AudioContentInfo flags
        [Flags]
        public enum AudioContentInfoActiveParams
        {
            /// <summary>
            /// m_bAll below is the OR of these four bits, 0x0F.
            /// </summary>
            m_bAudioPresent     = (1 << 0),
            m_bParameters       = (1 << 1),
            m_bAacProfile       = (1 << 2),
            m_bEncrypted        = (1 << 3),
            /// <summary>
            /// Equals 0x0F, all four bits above.
            /// </summary>
            m_bAll              = (1 << 0) | (1 << 1)
                                | (1 << 2) | (1 << 3)
        };

        // Display monitor parameter update flags
        [Flags]
        public enum DisplayExActiveParams
        {
            /// <summary>
            /// Independent bits for the display fields that are updated, bits 0 to 4.
            /// </summary>
            m_bResyncDisplay        = (1 << 0),
            m_bAutoResync           = (1 << 1),
            m_bFixedLatency         = (1 << 2),
            m_bVideoSyncGroupId     = (1 << 3),
            m_bSyncGroupIpAddr      = (1 << 4),

            ResynchronizeDisplay = m_bResyncDisplay,
        };

        // XWindow active parameter flags
        [Flags]
        public enum XWindowActiveParam
        {
            /// <summary>
            /// Two bits, so every valid mask lies between 0 and 3.
            /// </summary>
            m_bWindowRect               = (1 << 0),
            m_bForceCtrlQOverflow       = (1 << 1),
        };

        // Compositor active parameter flags
        [Flags]
        public enum CompositorExActiveParams
        {
            /// <summary>
            /// Bits 0 to 2 mark the compositor fields that are set.
            /// </summary>
            m_bLowLatency           = (1 << 0),
            m_bSlaveMode            = (1 << 1),
            m_bFpsModeration        = (1 << 2),
            EnableSyncGroups        = (1 << 3),

            EnableLatencyMode = m_bLowLatency,
        };

        

        // Parameter update flags
        [Flags]
        public enum DynEncodingActiveParams
        {
            /// <summary>
            /// The same three low bits as in VideoEncodingActiveParams, so the values match there.
            /// </summary>
            m_bTargetBitRate        = (1 << 0),
            m_bGop                  = (1 << 1),
            m_bRateCtl              = (1 << 2)
        };

        // Audio encode profile
        public enum Xmsl_AacProfile
        {
            /// <summary>
            /// The Unknown value is -1 so it stays apart from the valid values, which start at 0.
            /// </summary>
            XmslAacProfile_Lc = 0,
            XmslAacProfile_Hev1,
            XmslAacProfile_Hev2,
            XmslAacProfile_Unknown = -1,
        };

        // Audio encode stream format
        public enum Xmsl_AacStreamFormat
        {
            /// <summary>
            /// -1 marks an unknown format, outside the valid range that starts at 0.
            /// </summary>
            XmslAacStreamFormat_Raw = 0,
            XmslAacStreamFormat_Adts,
            XmslAacStreamFormat_Unknown = -1,
        };

        // Audio encode quality level
        public enum Xmsl_AacQualityLevel
        {
            /// <summary>
            /// The numbers are the quality levels themselves; -1 stands for unknown.
            /// </summary>
            XmslAacQualityLevel_0 = 0,
            XmslAacQualityLevel_1 = 1,
            XmslAacQualityLevel_2 = 2,
            XmslAacQualityLevel_Unknown = -1,
        };

        /// <summary>
        /// Kind of glitch reported with the audio glitch event.
        /// </summary>
        public enum Xmsl_AudioGlitchType
        {
            /// <summary>
            /// Xrun
            /// </summary>
            XmslAudioGlitch_Xrun = 0,

            /// <summary>
            /// Samples dropped
            /// </summary>
            XmslAudioGlitch_SamplesDropped,

            Xrun = XmslAudioGlitch_Xrun,
            eAgt_xrun = XmslAudioGlitch_Xrun,
            SamplesDropped = XmslAudioGlitch_SamplesDropped,
            eAgt_SamplesDropped = XmslAudioGlitch_SamplesDropped,
        };

        // Audio IO type
        public enum Xmsl_AudioIoType
        {
            /// <summary>
            /// Digital
            /// </summary>
            XmslAudioIoType_Digital,

            /// <summary>
            /// Analog
            /// </summary>
            XmslAudioIoType_Analog,
        };

        // Audio format
        [Flags]
        public enum Xmsl_AudioFormat
        {
            /// <summary>
            /// None
            /// </summary>
            XmslAudioFormat_None = 0,

            /// <summary>
            /// 16-bit stereo 22050Hz
            /// </summary>
            XmslAudioFormat_16BitStereo22050Hz = (1 << 0),

            /// <summary>
            /// 16-bit stereo 24000Hz
            /// </summary>
            XmslAudioFormat_16BitStereo24000Hz = (1 << 1),

            /// <summary>
            /// 16-bit stereo 32000Hz
            /// </summary>
            XmslAudioFormat_16BitStereo32000Hz = (1 << 2),

            /// <summary>
            /// 16-bit stereo 44100Hz
            /// </summary>
            XmslAudioFormat_16BitStereo44100Hz = (1 << 3),

            /// <summary>
            /// 16-bit stereo 48000Hz
            /// </summary>
            XmslAudioFormat_16BitStereo48000Hz = (1 << 4),

            /// <summary>
            /// 16-bit stereo 88200Hz
            /// </summary>
            XmslAudioFormat_16BitStereo88200Hz = (1 << 5),

            /// <summary>
            /// 16-bit stereo 96000Hz
            /// </summary>
            XmslAudioFormat_16BitStereo96000Hz = (1 << 6),

            /// <summary>
            /// 16-bit stereo 176400Hz
            /// </summary>
            XmslAudioFormat_16BitStereo176400Hz = (1 << 7),

            /// <summary>
            /// 16-bit stereo 192000Hz
            /// </summary>
            XmslAudioFormat_16BitStereo192000Hz = (1 << 8),

            /// <summary>
            /// 16-bit 8-channel 48000Hz
            /// </summary>
            XmslAudioFormat_16Bit8Ch48000Hz = (1 << 9),

            /// <summary>
            /// 16-bit 16-channel 48000Hz
            /// </summary>
            XmslAudioFormat_16Bit16Ch48000Hz = (1 << 10),

            Xmsl_AF_8ChWave = XmslAudioFormat_16Bit8Ch48000Hz,
        };

        // Source subdevice type
        public enum Xmsl_SubDeviceType
        {
            /// <summary>
            /// Invalid
            /// </summary>
            XmslSubDevType_Invalid = 0,

            /// <summary>
            /// SiliconDAO Qualetro Chip
            /// </summary>
            XmslSubDevType_Sv2Chip,

            /// <summary>
            /// FPGA
            /// </summary>
            XmslSubDevType_Fpga,

            /// <summary>
            /// Unknown
            /// </summary>
            XmslSubDevType_Unknown,
        };


        // Netowrk protocol
        public enum Xmsl_NetProtocol
        {
            /// <summary>
            /// RTSP
            /// </summary>
            XmslProtocol_Rtsp = 0,
            /// <summary>
            /// RTMP
            /// </summary>
            XmslProtocol_Rtmp,
            /// <summary>
            /// RTP
            /// </summary>
            XmslProtocol_Rtp,
            /// <summary>
            /// TS
            /// </summary>
            XmslProtocol_Ts,
            /// <summary>
            /// RTSP with Net Channel
            /// </summary>
            XmslProtocol_RtspNetChannel,
            /// <summary>
            /// RTP with Net Channel
            /// </summary>
            XmslProtocol_RtpNetChannel,
            /// <summary>
            /// Http Live Streaming
            /// </summary>
            XmslProtocol_Hls,
            /// <summary>
            /// TS with Net Channel
            /// </summary>
            XmslProtocol_TsNetChannel,

            RTSP_TCP_Server = XmslProtocol_RtspNetChannel,
            eMLP_RTSP_RTP = XmslProtocol_RtspNetChannel,
            XNP_TCP = XmslProtocol_RtspNetChannel,
            Xmsl_RTP_Mcast = XmslProtocol_RtpNetChannel,
        };

        // SRT mode
        public enum Xmsl_SrtMode
        {
            /// <summary>
            /// Explicit 0 to 3; None (0) is the default value of a zeroed field.
            /// </summary>
            XmslSrtMode_None = 0,
            XmslSrtMode_Listener = 1,
            XmslSrtMode_Caller = 2,
            XmslSrtMode_Rendezvous = 3,
        };

        // encode mode
        public enum Xmsl_EncodeMode
        {
            /// <summary>
            /// Manual is 0, so a zeroed parameter block selects manual encoding.
            /// </summary>
            XmslEncMode_Manual = 0,
            XmslEncMode_RateCtlLowLatency,
            XmslEncMode_RateCtlDesktop,
            XmslEncMode_RateCtlHiQuality,
            ABR,
        };

        // encode profile
        public enum Xmsl_EncodeProfile
        {
            /// <summary>
            /// Implicit values 0 to 6 in the order shown; reordering changes what the native side
            /// receives.
            /// </summary>
            XmslEncProfile_Baseline = 0,
            XmslEncProfile_Main,
            XmslEncProfile_High,
            XmslEncProfile_High10,
            XmslEncProfile_High422,
            XmslEncProfile_High444,
            XmslEncProfile_Cavlc444Intra,
        };

        /// <summary>
        /// Each level is stored as its number times 100, so 4.1 is 410 and 1b is 101; -1 is
        /// invalid.
        /// </summary>
        public enum Xmsl_EncodeLevel
        {
            /// <summary>
            /// Example: level 3.1 is 310 and level 5 is 500.
            /// </summary>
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
            XmslEncLevel_5_2 = 520,
            XmslEncLevel_Invalid = -1,
        };

        // Video file writer format
        public enum Xmsl_VideoFileFormat
        {
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = -1,

            /// <summary>
            /// RAW
            /// </summary>
            XmslVidFileFmt_RAW = 0,

            /// <summary>
            /// MP4
            /// </summary>
            XmslVidFileFmt_MP4,

            /// <summary>
            /// MOV
            /// </summary>
            XmslVidFileFmt_MOV,
        };

        // Video transition effect
        public enum Xmsl_VideoTransitEffect
        {
            /// <summary>
            /// No transition
            /// </summary>
            XmslVte_None = 0,

            /// <summary>
            /// Fade
            /// </summary>
            XmslVte_Fade,

            /// <summary>
            /// Slide to right
            /// </summary>
            XmslVte_SlideRight,

            /// <summary>
            /// Slide to left
            /// </summary>
            XmslVte_SlideLeft,

            /// <summary>
            /// Slide to up
            /// </summary>
            XmslVte_SlideUp,

            /// <summary>
            /// Slide to down
            /// </summary>
            XmslVte_SlideDown,

            /// <summary>
            /// Slide to right and up
            /// </summary>
            XmslVte_SlideRightUp,

            /// <summary>
            /// Slide to right and down
            /// </summary>
            XmslVte_SlideRightDown,

            /// <summary>
            /// Slide to left and up
            /// </summary>
            XmslVte_SlideLeftUp,

            /// <summary>
            /// Slide to left and down
            /// </summary>
            XmslVte_SlideLeftDown,

            /// <summary>
            /// Wipe to right
            /// </summary>
            XmslVte_WipeRight,

            /// <summary>
            /// Wipe to left
            /// </summary>
            XmslVte_WipeLeft,

            /// <summary>
            /// Wipe to up
            /// </summary>
            XmslVte_WipeUp,

            /// <summary>
            /// Wipe to down
            /// </summary>
            XmslVte_WipeDown,

            /// <summary>
            /// Wipe to right and up
            /// </summary>
            XmslVte_WipeRightUp,

            /// <summary>
            /// Wipe to right and down
            /// </summary>
            XmslVte_WipeRightDown,

            /// <summary>
            /// Wipe to left and up
            /// </summary>
            XmslVte_WipeLeftUp,

            /// <summary>
            /// Wipe to left and down
            /// </summary>
            XmslVte_WipeLeftDown,

            /// <summary>
            /// Wipe into center
            /// </summary>
            XmslVte_WipeCenterIn,

            /// <summary>
            /// Wipe out to center
            /// </summary>
            XmslVte_WipeCenterOut,

            /// <summary>
            /// Split presious layer into 2 separated horizontal parts
            /// </summary>
            XmslVte_WipeSplitHorz,

            /// <summary>
            /// Split presious layer into 2 separated vertical parts
            /// </summary>
            XmslVte_WipeSplitVert,

            /// <summary>
            /// Split presious layer into 2 separated center parts
            /// </summary>
            XmslVte_WipeSplitCenter,

            /// <summary>
            /// Merge 2 parts of current layer from horizontal
            /// </summary>
            XmslVte_WipeMergeHorz,

            /// <summary>
            /// Merge 2 parts of current layer from vertical
            /// </summary>
            XmslVte_WipeMergeVert,

            /// <summary>
            /// Merge 2 parts of current layer from center
            /// </summary>
            XmslVte_WipeMergeCenter,

            /// <summary>
            /// Zooming from center
            /// </summary>
            XmslVte_ZoomCenter,

            /// <summary>
            /// Zooming from right and up
            /// </summary>
            XmslVte_ZoomRightUp,

            /// <summary>
            /// Zooming from right and down
            /// </summary>
            XmslVte_ZoomRightDown,

            /// <summary>
            /// Zooming from left and up
            /// </summary>
            XmslVte_ZoomLeftUp,

            /// <summary>
            /// Zooming from left and down
            /// </summary>
            XmslVte_ZoomLeftDown,
            slideCurtain,

            FadeIn = XmslVte_Fade,
            SlideLeftToRight = XmslVte_SlideRight,
        }

        // Video transition effect extension
        public enum Xmsl_VideoTransitEffectExt
        {
            /// <summary>
            /// None
            /// </summary>
            XmslVteExt_None = 0,

            /// <summary>
            /// Wipe multiple 2
            /// </summary>
            XmslVteExt_WipeMulti2,

            /// <summary>
            /// Wipe multiple 3
            /// </summary>
            XmslVteExt_WipeMulti3,

            /// <summary>
            /// Wipe multiple 4
            /// </summary>
            XmslVteExt_WipeMulti4
        };

        // Output type
        public enum Xmsl_VoutType
        {
            /// <summary>
            /// Display
            /// </summary>
            XmslVoutType_Display = 0,

            /// <summary>
            /// Vin passthrough
            /// </summary>
            XmslVoutType_VinPasstrough,

            /// <summary>
            /// Onboard
            /// </summary>
            XmslVoutType_OnBoard,
        };

        // Cursor position
        public enum Xmsl_CursorPos : uint
        {
            /// <summary>
            /// Backed by uint like Xmsl_Positioning, so no negative value exists.
            /// </summary>
            Default = 0,
            MiddleCenter = 1,
            BottomLeft = 2,
            BottomRight = 3,
            BottomMiddle = 4,
            RightTop = 5,
            RightMiddle = 6,
            Xmls_CursorPosInvisible = 7,
        }

        // Image file format
        public enum Xmsl_ImageFileFormat
        {
            /// <summary>
            /// PNG
            /// </summary>
            XmslImgFmt_PNG = 0,

            /// <summary>
            /// JPEG
            /// </summary>
            XmslImgFmt_JPEG,

            /// <summary>
            /// Unknown
            /// </summary>
            XmslImgFmt_Unknown = -1,

            Png = XmslImgFmt_PNG,
            IMG_PNG = XmslImgFmt_PNG,
            Xmsl_ImageFileFormat_PNG = XmslImgFmt_PNG,
        };

        // IO info type
        public enum Xmsl_IoInfoType
        {
            /// <summary>
            /// Zero selects audio input, one audio output.
            /// </summary>
            XmslIoInfoType_AudioIn = 0,
            XmslIoInfoType_AudioOut = 1,
        };

        // Positioning method
        public enum Xmsl_Positioning : uint
        {
            /// <summary>
            /// A uint-backed enum where zero means the origin, with no relative placement.
            /// </summary>
            Origin = 0,
            LeftWithTopEdgeAligned = 1,
            LeftWithBottomEdgeAligned = 2,
            TopWithLeftEdgeAligned = 3,
            TopWithRightEdgeAligned = 4,
            RightWithTopEdgeAligned = 5,
            RightWithBottomEdgeAligned = 6,
            BottomWithLeftEdgeAligned = 7,
            BottomWithRightEdgeAligned = 8,

            Xmsl_Positioning_NA = Origin,
            Xmsl_Positioning_SE = LeftWithTopEdgeAligned,
            Xmsl_Positioning_NE = LeftWithBottomEdgeAligned,
            Xmsl_Positioning_NW = TopWithLeftEdgeAligned,
            Xmsl_Positioning_SW = TopWithRightEdgeAligned,
            Xmsl_Positioning_S = RightWithTopEdgeAligned,
            Xmsl_Positioning_N = RightWithBottomEdgeAligned,
            Xmsl_Positioning_W = BottomWithLeftEdgeAligned,
            Xmsl_Positioning_C = BottomWithRightEdgeAligned,
        }

        // Pixel format
        public enum Xmsl_PixelFormat
        {
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = -1,

            /// <summary>
            /// 8-bit YUV420 pixel format
            /// </summary>
            XmslPixFmt_YUV420_8 = 0,

            /// <summary>
            /// 8-bit YUV422 pixel format
            /// </summary>
            XmslPixFmt_YUV422_8,

            /// <summary>
            /// 8-bit YUV444 pixel format
            /// </summary>
            XmslPixFmt_YUV444_8,

            /// <summary>
            /// 10-bit YUV420 pixel format
            /// </summary>
            XmslPixFmt_YUV420_10,

            /// <summary>
            /// 10-bit YUV422 pixel format
            /// </summary>
            XmslPixFmt_YUV422_10,

            /// <summary>
            /// 10-bit YUV444 pixel format
            /// </summary>
            XmslPixFmt_YUV444_10,

            /// <summary>
            /// 8-bit ARGB
            /// </summary>
            XmslPixFmt_ARGB_8,

            /// <summary>
            /// 10-bit ARGB
            /// </summary>
            XmslPixFmt_ARGB_10,

            /// <summary>
            /// 8-bit YUV400
            /// </summary>
            XmslPixFmt_YUV400_8,

            /// <summary>
            /// 10-bit YUV400
            /// </summary>
            XmslPixFmt_YUV400_10,

            /// <summary>
            /// 8-bit YUV444 - 2 Planes
            /// </summary>
            XmslPixFmt_YUV444_8_2_Planes,

            /// <summary>
            /// 10-bit YUV444 - 2 Planes
            /// </summary>
            XmslPixFmt_YUV444_10_2_Planes,

            /// <summary>
            /// 8-bit YUV422 - 1 Plane
            /// </summary>
            XmslPixFmt_YUV422_8_1_Plane,

            /// <summary>
            /// 8-bit YUV444 with alpha channel - 1 Plane
            /// </summary>
            XmslPixFmt_AYUV444_8_1_Plane,

            /// <summary>
            /// 8-bit RGB - 3 Planes
            /// </summary>
            XmslPixFmt_RGB_8_3_Planes,

            /// <summary>
            /// 10-bit RGB - 3 Planes
            /// </summary>
            XmslPixFmt_RGB_10_3_Planes,

            /// <summary>
            /// 8-bit ABGR - 1 Planes
            /// </summary>
            XmslPixFmt_ABGR_8,

            /// <summary>
            /// 10-bit YUV422 in 16 bits - 1 Plane
            /// </summary>
            XmslPixFmt_YUV422_10_Full,
            PXL_FMT_ORIGINAL,

            /// <summary>
            /// Unknown
            /// </summary>
            XmslPixFmt_Unknown = -1,

            NotSet = Unknown,
            NV12_Unsigned = XmslPixFmt_YUV420_8,
            Yuv422_8u = XmslPixFmt_YUV422_8,
        };

        /// <summary>
        /// The values are this enum's own indexes, not the (3,1) and (0,3) platform/encoding pairs
        /// given in the notes.
        /// </summary>
        public enum Xmsl_Charmap
        {
            /// <summary>
            /// Microsoft Unicode (3,1) format.
            /// </summary>
            XmslCharmap_MicrosoftUnicode = 0,	/* Microsoft Unicode */
            /// <summary>
            /// Apple Unicode version 2.0 or later (0,3).
            /// </summary>
            XmslCharmap_AppleUnicodeVer20,  /* Apple Unicode version 2.0 or later */
        };

        // Video in color space
        public enum Xmsl_ColorSpace
        {
            /// <summary>
            /// ITU-R BT.709
            /// </summary>
            XmslColSpace_Bt709 = 0,

            /// <summary>
            /// ITU-R BT.709 with full range
            /// </summary>
            XmslColSpace_Bt709FullRange,
        };

        // Font style
        public enum Xmsl_FontStyle
        {
            /// <summary>
            /// Bold and Italic act as bits, so BoldItalic = 1 | 2 = 3.
            /// </summary>
            XmslFontStyle_Regular = 0,
            XmslFontStyle_Bold = 1,
            XmslFontStyle_Italic = 2,
            XmslFontStyle_BoldItalic = 3,
        };

        // Xmsl version information
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Xmsl_Version
        {
            /// <summary>
            /// With Pack = 1 and this field order the struct is 4 bytes, build then minor then
            /// major; read as a little-endian uint32 that puts major in the top byte, so version
            /// 2.1.300 is 0x0201012C.
            /// </summary>
            public UInt16 m_uiBuild;    // Build
            public byte m_uiMinor;     // Minor
            public byte m_uiMajor;     // Major
        };

        /// <summary>
        /// The field order is the reverse of Xmsl_Version, major first, and there is no explicit
        /// layout attribute; the two structs are not interchangeable.
        /// </summary>
        public struct XtoEdid_Version
        {
            public byte m_uiMajor;     // Major
            public byte m_uiMinor;     // Minor
            public UInt16 m_uiBuild;    // Build
        };

        // Custom enum indicating which formatting mean return log entry's time
        public enum Xmsl_DateFormat
        {
            /// <summary>
            /// None is 0, the default value of a new field.
            /// </summary>
            XmslDateFmt_None = 0,
            XmslDateFmt_Base = 1,
            XmslDateFmt_CSharp = 2,
        }

        /// <summary>
        /// Modlink parameter header
        /// </summary>
        public struct Xmsl_ModLinkParamHdr
        {
            /// <summary>
            /// Media type
            /// </summary>
            public Xmsl_MediaType m_eType;
        }

        // Liquid user io info
        public enum Xmsl_UserIoType
        {
            /// <summary>
            /// Undefined
            /// </summary>
            XmslUserIoType_Undefined = 0x0,

            /// <summary>
            /// Button LED
            /// </summary>
            XmslUserIoType_Led = 0x0400,

            /// <summary>
            /// Button
            /// </summary>
            XmslUserIoType_Button = 0x0800,

            /// <summary>
            /// LCD
            /// </summary>
            XmslUserIoType_Lcd = 0x0C00,

            /// <summary>
            /// Mask
            /// </summary>
            XmslUserIoType_Mask = 0xFC00
        };

        // Liquid user io ID
        public enum Xmsl_UserIoId
        {
            /// <summary>
            /// Undefined
            /// </summary>
            XmslUserIoId_Undefined = 0,

            /// <summary>
            /// Button LED 0
            /// </summary>
            XmslUserIoId_ButtonLed0 = Xmsl_UserIoType.XmslUserIoType_Led + 0,

            /// <summary>
            /// Button LED 1
            /// </summary>
            XmslUserIoId_ButtonLed1 = Xmsl_UserIoType.XmslUserIoType_Led + 1,

            /// <summary>
            /// Button LED 2
            /// </summary>
            XmslUserIoId_ButtonLed2 = Xmsl_UserIoType.XmslUserIoType_Led + 2,

            /// <summary>
            /// Button LED 3
            /// </summary>
            XmslUserIoId_ButtonLed3 = Xmsl_UserIoType.XmslUserIoType_Led + 3,

            /// <summary>
            /// Button LED 4
            /// </summary>
            XmslUserIoId_ButtonLed4 = Xmsl_UserIoType.XmslUserIoType_Led + 4,

            /// <summary>
            /// Button LED 5
            /// </summary>
            XmslUserIoId_ButtonLed5 = Xmsl_UserIoType.XmslUserIoType_Led + 5,

            /// <summary>
            /// Button backlight
            /// </summary>
            XmslUserIoId_ButtonBackLight = Xmsl_UserIoType.XmslUserIoType_Led + 6,

            /// <summary>
            /// Button 0
            /// </summary>
            XmslUserIoId_Button0 = Xmsl_UserIoType.XmslUserIoType_Button + 0,

            /// <summary>
            /// Button 1
            /// </summary>
            XmslUserIoId_Button1 = Xmsl_UserIoType.XmslUserIoType_Button + 1,

            /// <summary>
            /// Button 2
            /// </summary>
            XmslUserIoId_Button2 = Xmsl_UserIoType.XmslUserIoType_Button + 2,

            /// <summary>
            /// Button 3
            /// </summary>
            XmslUserIoId_Button3 = Xmsl_UserIoType.XmslUserIoType_Button + 3,

            /// <summary>
            /// Button 4
            /// </summary>
            XmslUserIoId_Button4 = Xmsl_UserIoType.XmslUserIoType_Button + 4,

            /// <summary>
            /// Button 5
            /// </summary>
            XmslUserIoId_Button5 = Xmsl_UserIoType.XmslUserIoType_Button + 5,

            /// <summary>
            /// LCD 0
            /// </summary>
            XmslUserIoId_Lcd0 = Xmsl_UserIoType.XmslUserIoType_Lcd + 0
        };

        // Liquid Ecocsystem power state
        public enum Xmsl_PowerState
        {
            /// <summary>
            /// Unknown
            /// </summary>
            XmslPowerState_Unknown = -1,

            /// <summary>
            /// On
            /// </summary>
            XmslPowerState_On = 0,

            /// <summary>
            /// Blanked
            /// </summary>
            XmslPowerState_Blanked,

            /// <summary>
            /// Standby
            /// </summary>
            XmslPowerState_Standby,

            /// <summary>
            /// Suspend
            /// </summary>
            XmslPowerState_Suspend,

            /// <summary>
            /// Off
            /// </summary>
            XmslPowerState_Off,
        };

        // Server received event definition
        public enum Xmsl_Event
        {
            /// <summary>
            /// Numbers cross the native callback unchanged, so each value is fixed; append new
            /// events at the end.
            /// </summary>
            XmslEvent_StoppedOnFailure = 0,			// Stopped on failure
            XmslEvent_StoppedOnEos = 1,				// Stopped on EOS
            XmslEvent_NetServerReady = 2,			// Network server in ready state
            XmslEvent_WrFileClosed = 3,				// Video file writer closed
            XmslEvent_VideoInModeChanged = 4,		// Video in signal mode changed
            XmslEvent_EndTransitIn = 5,				// Transition end
            XmslEvent_EndTransitOut = 6,			// Transition end
            XmslEvent_NetClientSkipFrame = 7,       // Network client skip frame
            XmslEvent_AudioInModeChanged = 8,	    // Audio in signal mode changed
            XmslEvent_LatencyStat = 9,              // Latency measurement result
            XmslEvent_WrFileOpened = 10,			// Video file writer open
            XmslEvent_ButtonStateChanged = 11,      // Liquid button state changed
            XmslEvent_LcdScrollLooped = 12,         // Liquid LCD back loop
            XmslEvent_EncQpMaxSaturated = 13,       // If encoder cannot reach target bit rate due to QP max saturation
            XmslEvent_MonitorHotPlugDetected = 14,  // If monitor is unplugged or plugged in.
            XmslEvent_NewContentKey = 15,           // If new content key arrived in AES128 encryption IPv4
            XmslEvent_AudioGlitch = 16,             // Audio glitch detected
            XmslEvent_FrameSkipped = 17,            // capture device skipped frames to get A/V synchronized.
            XmslEvent_FileFragmentSkipped = 18,     // File fragment at 100ms boundary was corrupted on IO.
            XmslEvent_NewContentKeyIPv6 = 19,       // If new content key arrived in AES128 encryption IPv6
            XmslEvent_InvalidateContentKey = 20,    // If content key is invalidated
            XmslEvent_UserMessage = 21,             // User message.
            XmslEvent_FirstFrameReady = 22,         // If the first frame has been captured.
            XmslEvent_SelectUsbFocus = 23,          // If shortcut for USB focus setting used.
            XmslEvent_ReceiveUsbHotkey = 24,        // If shortcut for linking the USB HID device used.
            XmslEvent_UsbHostConnected = 25,        // If linked to the USB host
            XmslEvent_VinCableDetected = 26,        // If cable is connected or plugged in.
            XmslEvent_AnalogAoutCableDetected = 27, // If analog speakerphone cable connected or plugged in.
            XmslEvent_NetServerReadyLongUrl = 28,   // Notify server ready with long URL handler.
            XmslEvent_NetClientInvalidConfig = 29,  // Notify client receives invalid configuration.
            XmslEvent_CannotSyncWithGroup = 30,     // Display cannot sync frame output with monitors in group.
            XmslEvent_CanSyncWithGroup = 31,        // Display can sync frame output with monitors in group.
            XmslEvent_VoutBlanked = 32,             // Video is blanked due to group mismatch.
            XmslEvent_VoutUnblanked = 33,           // Video output resumed from group mismatch.
            XmslEvent_UsbDigitizerTouched = 34,     // user touch event
            XmslEvent_FrameRateModeration = 35,     // frame rate modration applied
            XmslEvent_PassthroughMode = 36,         // passthrough mode status
            XmslEvent_TooManyUsbDevices = 37,       // too many USB hardware is connected. pixart XJA only
            XmslEvent_NetClientConnected = 38,       // net client connected
            XmslEvent_NetClientConnectFailed = 39,   // net client connect failed
            /// <summary>
            /// Last value is 40; a new event takes 41.
            /// </summary>
            XmslEvent_NetClientDisconnected = 40
        };

        /// <summary>
        /// Cdecl must match the native caller. A delegate handed to native code must be kept
        /// referenced for as long as native code may call it, or the collector can free it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr Xmsl_NextBufferCb(IntPtr pvUserData, IntPtr hBuffer, IntPtr puiTsUsec, [MarshalAs(UnmanagedType.Bool)] bool bEos);
        /// <summary>
        /// The meaning of poEventData depends on eEventID.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Xmsl_EventNotifyCb(IntPtr hSession, Xmsl_Event eEventID, IntPtr poEventData, IntPtr pvUserData);
        /// <summary>
        /// The strings are marshalled as ANSI, null-terminated char pointers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Xmsl_UsbDeviceNotifyCb([MarshalAs(UnmanagedType.LPStr)] String szBusId, Types.USBDeviceState eState, [MarshalAs(UnmanagedType.LPStr)] string pszAttachedAddr,
                                                    Types.USBDeviceType eType, Types.USBDeviceClass uiClass, uint uiDeviceId, [MarshalAs(UnmanagedType.LPStr)] string pszVendorName,
                                                    [MarshalAs(UnmanagedType.LPStr)] string pszProductName, [MarshalAs(UnmanagedType.LPStr)] string pszSerialNumber, IntPtr pvUserData);
    }
}
