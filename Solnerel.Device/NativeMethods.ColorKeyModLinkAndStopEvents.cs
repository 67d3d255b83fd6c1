/*
 * Gives the interop structures of a native media library value equality, hashing and readable
 * text. The structures cover colour-key ranges, audio and video link settings, engine load
 * figures, and stop and server-ready events. Each struct routes == and != through Equals, and
 * Equals rejects null and other runtime types before comparing fields. GetHashCode starts from one
 * field's hash and, for each further field, shifts the running value left two bits, ORs in the
 * value shifted right by 30, then adds the next hash. The audio and video link structs gate
 * comparison, hashing and text by an active-parameters flag set, so fields whose flag is clear are
 * ignored.
 */
using System;
using System.Runtime.InteropServices;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device
{
    // ReSharper disable InconsistentNaming
    // ReSharper disable MemberHidesStaticFromOuterClass

    /// <summary>
    /// Contains xmslib.dll external function prototypes.
    /// </summary>
    public partial class NativeMethods
    {
        public partial struct Xmsl_ColorKey
        {
            /// <summary>
            /// Mixes the four channel hashes in the order alpha, red, green, blue. For example,
            /// field hashes 1, 2, 3 and 4 give 1, then (4|0)+2 = 6, then (24|0)+3 = 27, then
            /// (108|0)+4 = 112.
            /// </summary>
            public override int GetHashCode()
            {
                var result = m_uiAlpha.GetHashCode();
                // For a non-negative value, the OR brings the top two bits back to the bottom, so
                // earlier fields stay spread through the result. The addition wraps on overflow in
                // the default unchecked context.
                result = ((result << 2) | (result >> 30)) + m_uiRed.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_uiGreen.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_uiBlue.GetHashCode();
                return result;
            }

            /// <summary>
            /// Each channel carries both an RGB and a YCbCr label because the same four fields hold
            /// either kind of component. The invariant culture keeps the numbers formatted the same
            /// on every machine locale.
            /// </summary>
            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture
                    , "Alpha = {0}, Red/Y = {1}, Green/Cb = {2}, Blue/Cr = {3}"
                    , m_uiAlpha, m_uiRed, m_uiGreen, m_uiBlue);
            }
        }

        /// <summary>
        /// Without an explicit layout attribute, a C# struct still defaults to sequential layout,
        /// so the field order here is the order in which the marshaler lays the fields out for the
        /// native call.
        /// </summary>
        public struct Xmsl_ColorKeyParam
        {
            /// <summary>
            /// Marshalled as a four-byte Win32 BOOL rather than a one-byte value, so the native
            /// side sees the width it expects.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] public bool m_b10Bits;
            public Xmsl_ColorKey m_oLowerColorKey;
            public Xmsl_ColorKey m_oUpperColorKey;
            public Xmsl_ColorKeyOperation m_eInOperation;
            public Xmsl_ColorKeyOperation m_eOutOperation;

            /// <summary>
            /// Delegates to Equals, which takes an object, so each comparison boxes the right-hand
            /// value.
            /// </summary>
            public static bool operator ==(Xmsl_ColorKeyParam value1, Xmsl_ColorKeyParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ColorKeyParam value1, Xmsl_ColorKeyParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// The GetType check turns down boxed values of any other struct, including ones with
            /// the same field layout, so the cast that follows cannot fail.
            /// </summary>
            public override bool Equals(Object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                Xmsl_ColorKeyParam oTarget = (Xmsl_ColorKeyParam)obj;
                return (m_b10Bits == oTarget.m_b10Bits) &&
                       (m_oLowerColorKey == oTarget.m_oLowerColorKey) &&
                       (m_oUpperColorKey == oTarget.m_oUpperColorKey) &&
                       (m_eInOperation == oTarget.m_eInOperation) &&
                       (m_eOutOperation == oTarget.m_eOutOperation);
            }

            /// <summary>
            /// Hashes exactly the fields that Equals compares, and in the same order, so two values
            /// that compare equal always produce the same hash.
            /// </summary>
            public override int GetHashCode()
            {
                var result = m_b10Bits.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_oLowerColorKey.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_oUpperColorKey.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_eInOperation.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_eOutOperation.GetHashCode();
                return result;
            }

            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture
                    , "Use 10-bit alpha = {0}, Lower color key = [{1}], Upper color key = [{2}], IN operation = {3}, OUT operation = {4}"
                    , m_b10Bits, m_oLowerColorKey, m_oUpperColorKey, m_eInOperation, m_eOutOperation);
            }
        }

        /// <summary>
        /// Each optional field counts only when its bit is set in m_uiActiveParams. m_oHdr is never
        /// compared, hashed or printed, so two values that differ only in their header are equal.
        /// </summary>
        public struct Xmsl_ModLinkAudioParam
        {
            public Xmsl_ModLinkParamHdr m_oHdr;
            public ModLinkAudioActiveParams m_uiActiveParams;
            public Xmsl_AudioEncodingParam m_oEncodingParam;
            public UInt32 m_uiSyncGroupId;
            public UInt32 m_uiLowLatencyVout;
            public Xmsl_AudioChannelMap m_oChannelMap;
            public UInt16 m_flDstActiveTracks;

            public static bool operator ==(Xmsl_ModLinkAudioParam value1, Xmsl_ModLinkAudioParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ModLinkAudioParam value1, Xmsl_ModLinkAudioParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(Object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                Xmsl_ModLinkAudioParam oTarget = (Xmsl_ModLinkAudioParam)obj;
                // The whole flag set must match first, so the checks below only need to test this
                // instance's flags to know which fields both sides consider active.
                if (m_uiActiveParams != oTarget.m_uiActiveParams)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bEncodingParam) && m_oEncodingParam != oTarget.m_oEncodingParam)
                    return false;
                // The low-latency output index takes precedence over the sync group. When both
                // flags are set, only m_uiLowLatencyVout is compared. For example, two values with
                // flags LowLatencyVout|SyncGroupId, the same output index and sync groups 1 and 2
                // are equal.
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout))
                {
                    if (m_uiLowLatencyVout != oTarget.m_uiLowLatencyVout)
                        return false;
                }
                else if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bSyncGroupId) && m_uiSyncGroupId != oTarget.m_uiSyncGroupId)
                    return false;
                // The channel map and the active-track mask are compared independently of the
                // precedence rule above.
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bChannelMap) && m_oChannelMap != oTarget.m_oChannelMap)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bDstActiveTracks) && m_flDstActiveTracks != oTarget.m_flDstActiveTracks)
                    return false;

                return true;
            }

            public override int GetHashCode()
            {
                // Mirrors the gating in Equals. A field whose flag is clear adds 0 but still takes
                // its shift, so each field always lands at a fixed position in the mixing
                // sequence.
                var result = m_uiActiveParams.GetHashCode();
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bEncodingParam) ? m_oEncodingParam.GetHashCode() : 0);
                // The sync group is mixed in only when the low-latency flag is clear, matching the
                // precedence in Equals. Otherwise the step only shifts, so values that differ only
                // in an ignored sync group still hash alike.
                result = (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bSyncGroupId) && !m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout))
                     ? ((result << 2) | (result >> 30)) + m_uiSyncGroupId.GetHashCode()
                     : ((result << 2) | (result >> 30));
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout) ? m_uiLowLatencyVout.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bChannelMap) ? m_oChannelMap.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bDstActiveTracks) ? m_flDstActiveTracks.GetHashCode() : 0);
                return result;
            }

            /// <summary>
            /// Builds a comma-separated list of only the active fields, inserting a separator only
            /// after something is already written. With no flags set, the result is an empty
            /// string.
            /// </summary>
            public override string ToString()
            {
                var result = string.Empty;
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bEncodingParam))
                    result = "Encoding params = [" + m_oEncodingParam + "]";
                // The sync group is shown under the same rule as in Equals: only when the
                // low-latency output flag is absent.
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bSyncGroupId) && !m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "Sync group ID = " + m_uiSyncGroupId + "]";
                }
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "Low-latency VOut port index = " + m_uiLowLatencyVout + "]";
                }
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bChannelMap))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "Channel map = " + m_oChannelMap.ToString() + "]";
                }
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bDstActiveTracks))
                {
                    if (result.Length > 0)
                        result += ", ";
                    // The X4 format prints the track mask as four uppercase hex digits. For
                    // example, a mask of 3 prints as 0003 and a mask of 0xA0 prints as 00A0.
                    result += "Active tracks = " + m_flDstActiveTracks.ToString("X4") + "]";
                }
                return result;
            }
        }

        /// <summary>
        /// Sequential layout fixes the native field order, so fields must not be reordered without
        /// matching the native definition.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_ModLinkVideoParam
        {
            public Xmsl_ModLinkParamHdr m_oHdr;
            /// <summary>
            /// Bit set naming which of the following fields are meaningful. Some bits, such as
            /// source transparency and no-transition-on-disconnect, have no field of their own and
            /// act only as switches.
            /// </summary>
            public ModLinkVideoActiveParams m_uiActiveParams;
            public Xmsl_Rect m_oSrcRect;
            public Xmsl_Rect m_oDstRect;
            public Xmsl_Rect m_oClipRect;
            public Xmsl_ScaleType m_eScaleType;
            public UInt32 m_uiFpsDivisor;
            public uint m_uiTransparency;
            public Xmsl_Pivot m_ePivot;
            public Xmsl_Flip m_eFlip;
            public Xmsl_EncodingParam m_oH264Encoding;
            public uint m_uiZOrder;
            public uint m_uiSyncGroupId;
            public Xmsl_ProcAmp m_oProcAmp;
            public Xmsl_ColorKeyParam m_oColorKeyParam;

            public static bool operator ==(Xmsl_ModLinkVideoParam value1, Xmsl_ModLinkVideoParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ModLinkVideoParam value1, Xmsl_ModLinkVideoParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(Object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                Xmsl_ModLinkVideoParam oTarget = (Xmsl_ModLinkVideoParam)obj;
                // With the flag sets equal, each pair below compares a field only when its bit is
                // active. Inactive fields may hold any leftover values without affecting equality.
                // m_oHdr is not compared.
                if (m_uiActiveParams != oTarget.m_uiActiveParams)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect) && m_oSrcRect != oTarget.m_oSrcRect)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect) && m_oDstRect != oTarget.m_oDstRect)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect) && m_oClipRect != oTarget.m_oClipRect)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType) && m_eScaleType != oTarget.m_eScaleType)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor) && m_uiFpsDivisor != oTarget.m_uiFpsDivisor)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency) && m_uiTransparency != oTarget.m_uiTransparency)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot) && m_ePivot != oTarget.m_ePivot)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip) && m_eFlip != oTarget.m_eFlip)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding) && m_oH264Encoding != oTarget.m_oH264Encoding)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder) && m_uiZOrder != oTarget.m_uiZOrder)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId) && m_uiSyncGroupId != oTarget.m_uiSyncGroupId)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bProcAmp) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bProcAmp))
                    return false;
                // ProcAmp takes part in equality here even though GetHashCode leaves it out. Equal
                // values still hash alike, and values that differ only in ProcAmp share a hash.
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bProcAmp) && m_oProcAmp != oTarget.m_oProcAmp)
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey) != oTarget.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey))
                    return false;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey) && m_oColorKeyParam != oTarget.m_oColorKeyParam)
                    return false;

                return true;
            }

            /// <summary>
            /// Each active field's hash is mixed in at a fixed position, and inactive fields add 0.
            /// Flag-only bits influence the result solely through the starting hash of
            /// m_uiActiveParams.
            /// </summary>
            public override int GetHashCode()
            {
                var result = m_uiActiveParams.GetHashCode();
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect) ? m_oSrcRect.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect) ? m_oDstRect.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect) ? m_oClipRect.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType) ? m_eScaleType.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor) ? m_uiFpsDivisor.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency) ? m_uiTransparency.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot) ? m_ePivot.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip) ? m_eFlip.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding) ? m_oH264Encoding.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder) ? m_uiZOrder.GetHashCode() : 0);
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId) ? m_uiSyncGroupId.GetHashCode() : 0);
                // The colour key is the last field mixed in. ProcAmp, though compared in Equals,
                // is not included.
                result = ((result << 2) | (result >> 30)) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey) ? m_oColorKeyParam.GetHashCode() : 0);
                return result;
            }

            /// <summary>
            /// Lists the active fields in a fixed order, separated by commas. The flag-only bits
            /// for source transparency and no-transition-on-disconnect appear as bare phrases
            /// because they carry no value. With no flags set, the result is empty.
            /// </summary>
            public override string ToString()
            {
                var result = string.Empty;
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect))
                    result = "Source rect = [" + m_oSrcRect + "]";
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "Dest rect = [" + m_oDstRect + "]";
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "Clip rect = [" + m_oClipRect + "]";
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType))
                {
                    if (result.Length > 0)
                        result += ", ";
                    // Enum values print by their member name. A value with no defined name prints
                    // as its number.
                    result += "Scaling type = " + m_eScaleType;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "FPS Divisor = " + m_uiFpsDivisor;
                }
                // This flag has no matching field, so it only adds a label. It still takes part in
                // equality and hashing through the whole flag set.
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcTransparency))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "Use source transparency";
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "Transparency = " + m_uiTransparency;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "Pivot = " + m_ePivot;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "Flip = " + m_eFlip;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "H264 Encoding = [" + m_oH264Encoding + "]";
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "Z Order = " + m_uiZOrder;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "Sync group = " + m_uiSyncGroupId;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey))
                {
                    if (result.Length > 0)
                        result += ", ";
                    // Appends the nested ToString of the colour-key parameters, which already
                    // includes both key ranges in brackets.
                    result += "Color key = " + m_oColorKeyParam;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bNoTransitOutOnDisconnect))
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += "No transition on disconnect";
                }
                return result;
            }
        }

        /// <summary>
        /// Five unsigned load counters, one per processing engine, copied as-is from the native
        /// structure in declaration order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_EngineLoad
        {
            public uint m_uiVpe;
            public uint m_uiVpc;
            public uint m_uiCe;
            public uint m_uiVc;
            public uint m_uiGpu;

            public static bool operator ==(Xmsl_EngineLoad value1, Xmsl_EngineLoad value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_EngineLoad value1, Xmsl_EngineLoad value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(Object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                Xmsl_EngineLoad oTarget = (Xmsl_EngineLoad)obj;
                // All five counters are compared. The order of the checks differs from the
                // declaration order, but that only changes which mismatch is found first.
                return (m_uiVpe == oTarget.m_uiVpe) &&
                       (m_uiVpc == oTarget.m_uiVpc) &&
                       (m_uiVc == oTarget.m_uiVc) &&
                       (m_uiCe == oTarget.m_uiCe) &&
                       (m_uiGpu == oTarget.m_uiGpu);
            }

            public override int GetHashCode()
            {
                // The mixing order is VPE, VPC, VC, CE, GPU, the same order Equals uses.
                // Reordering these steps would change the hash values but not their agreement with
                // Equals.
                int result = m_uiVpe.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_uiVpc.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_uiVc.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_uiCe.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_uiGpu.GetHashCode();
                return result;
            }

            public override string ToString()
            {
                // The printed order matches the hash order rather than the declaration order, so
                // VC appears before CE.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture
                    , "VPE = {0}, VPC = {1}, VC = {2}, CE = {3}, GPU = {4}"
                    , m_uiVpe, m_uiVpc, m_uiVc, m_uiCe, m_uiGpu);
            }
        }

        /// <summary>
        /// Event data carrying the 64-bit handle of the module that stopped and the error code it
        /// stopped with.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_StoppedOnFailureEvent
        {
            public UInt64 m_hModule;
            public LowLevelReturnCode m_eErrorCode;

            public static bool operator ==(Xmsl_StoppedOnFailureEvent value1, Xmsl_StoppedOnFailureEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_StoppedOnFailureEvent value1, Xmsl_StoppedOnFailureEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(Object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                Xmsl_StoppedOnFailureEvent oTarget = (Xmsl_StoppedOnFailureEvent)obj;
                // Both the handle and the error code must match for two events to be equal.
                return (m_hModule == oTarget.m_hModule) && (m_eErrorCode == oTarget.m_eErrorCode);
            }

            public override int GetHashCode()
            {
                // UInt64's hash combines its upper and lower 32 bits, so handles that differ only
                // in their high half still spread across hash values.
                int result = m_hModule.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_eErrorCode.GetHashCode();
                return result;
            }

            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture
                    , "Module handle = {0}, Error code = {1}"
                    , m_hModule, m_eErrorCode);
            }
        }

        /// <summary>
        /// Event data holding only the handle of the module that stopped at end of stream.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_StoppedOnEosEvent
        {
            public UInt64 m_hModule;

            public static bool operator ==(Xmsl_StoppedOnEosEvent value1, Xmsl_StoppedOnEosEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_StoppedOnEosEvent value1, Xmsl_StoppedOnEosEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(Object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                Xmsl_StoppedOnEosEvent oTarget = (Xmsl_StoppedOnEosEvent)obj;
                return (m_hModule == oTarget.m_hModule);
            }

            public override int GetHashCode()
            {
                // Equality uses only the handle, so the handle's own hash is enough to keep
                // hashing consistent with Equals.
                return m_hModule.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture
                    , "Module handle = {0}"
                    , m_hModule);
            }
        }

        /// <summary>
        /// Event data reporting whether a network server module is ready, with its URL and session
        /// description copied inline as fixed-size character buffers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_NetServerReadyEvent
        {
            public UInt64 m_hNetServerModule;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsReady;
            /// <summary>
            /// ByValTStr copies into a fixed inline buffer of SizeConst characters, one of which
            /// holds the terminator. A URL of up to 127 characters survives marshalling, and longer
            /// text is cut. With the default ANSI character set, each character takes one byte.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szUrl;
            /// <summary>
            /// Same inline rule as the URL: the session description buffer holds up to 511
            /// characters plus the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_szSdp;

            public static bool operator ==(Xmsl_NetServerReadyEvent value1, Xmsl_NetServerReadyEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_NetServerReadyEvent value1, Xmsl_NetServerReadyEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(Object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                Xmsl_NetServerReadyEvent oTarget = (Xmsl_NetServerReadyEvent)obj;
                // String == compares the text ordinally, character by character, so case and
                // culture are not taken into account.
                return (m_hNetServerModule == oTarget.m_hNetServerModule) &&
                       (m_bIsReady == oTarget.m_bIsReady) &&
                       (m_szUrl == oTarget.m_szUrl) &&
                       (m_szSdp == oTarget.m_szSdp);
            }

            public override int GetHashCode()
            {
                // Mixes the handle, the ready flag, the URL and the session description in the
                // same order Equals compares them.
                int result = m_hNetServerModule.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_bIsReady.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_szUrl.GetHashCode();
                result = ((result << 2) | (result >> 30)) + m_szSdp.GetHashCode();
                return result;
            }

            public override string ToString()
            {
                // String.Format prints a null string as empty text, so an event whose buffers were
                // never filled still formats.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture
                    , "Net server module = {0}, IsReady = {1}. URL = {2}, SDP = {3}"
                    , m_hNetServerModule, m_bIsReady, m_szUrl, m_szSdp);
            }
        }
    }
}
// ReSharper restore MemberHidesStaticFromOuterClass
// ReSharper restore InconsistentNaming
