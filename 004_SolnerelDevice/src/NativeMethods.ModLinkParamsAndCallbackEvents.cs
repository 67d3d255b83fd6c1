/*
 * Gives the callback payload structs value semantics so they can be compared, hashed and logged.
 * Most structs override Equals, GetHashCode and ToString, and most add == and != operators that
 * forward to Equals. Their sequential ANSI layout lets the marshaller copy native callback data
 * into them field by field. The video and ancillary parameter structs carry a flags mask, and
 * their equality and text look only at fields whose bit is set. The other event structs compare
 * every field they have and build hashes by shifting the running value left two bits, ORing in its
 * top bits shifted down and adding the next field's hash.
 */
using System;
using System.Runtime.InteropServices;
using Solnerel.Types;


namespace Solnerel.Device
{
    public partial class NativeMethods
    {
		#region Structures for callbacks

		#region KVM callbacks

        public partial struct Xmsl_ModLinkVideoParam
        {
            /// <summary>
            /// Equality for the video parameter block. The two active-parameter masks must match
            /// exactly, and then each optional field is compared only when its bit is set. Values
            /// left in fields whose bit is clear never make two instances unequal. Example: both
            /// masks hold only m_bFpsDivisor and both divisors are 2; differing source rects are
            /// ignored and the result is true.
            /// </summary>
            public override bool Equals(object obj)
            {
                // A null object can never equal this struct, and returning here keeps the unboxing
                // cast below from throwing.
                if (obj == null)
                    return false;

                // An exact type match is required because the unboxing cast below would throw
                // InvalidCastException for any other boxed type.
                if (GetType() != obj.GetType())
                    return false;

                var o = (Xmsl_ModLinkVideoParam)obj;

                // A mask mismatch ends the comparison here. After this point both masks are
                // identical, so each pair of checks below comes down to comparing the field
                // guarded by that bit.
                if (m_uiActiveParams != o.m_uiActiveParams)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect))
                    return false;

                // Rects are compared with their own != operator, so what counts as an equal rect
                // is decided by that type.
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect) && m_oSrcRect != o.m_oSrcRect)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect) && m_oDstRect != o.m_oDstRect)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect) && m_oClipRect != o.m_oClipRect)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType) && m_eScaleType != o.m_eScaleType)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor) && m_uiFpsDivisor != o.m_uiFpsDivisor)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency) && m_uiTransparency != o.m_uiTransparency)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot) && m_ePivot != o.m_ePivot)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip) && m_eFlip != o.m_eFlip)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding) && m_oH264Encoding != o.m_oH264Encoding)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder) && m_uiZOrder != o.m_uiZOrder)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId) && m_uiSyncGroupId != o.m_uiSyncGroupId)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bProcAmp) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bProcAmp))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bProcAmp) && m_oProcAmp != o.m_oProcAmp)
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey) != o.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey))
                    return false;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey) && m_oColorKeyParam != o.m_oColorKeyParam)
                    return false;

                // Reached only when the masks match and every field guarded by a set bit matched.
                return true;
            }

            /// <summary>
            /// The hash starts from the mask, then walks a fixed sequence of flags. For each flag
            /// it shifts the running value left two bits, ORs in the value shifted right by thirty,
            /// and adds that field's hash when its bit is set, otherwise zero. Fields with clear
            /// bits therefore cannot change the result.
            /// </summary>
            public override int GetHashCode()
            {
                int h = m_uiActiveParams.GetHashCode();
                // Example: a mask hash of 1 becomes (1 << 2) | (1 >> 30) = 4 | 0 = 4 before the
                // source rect term is added. The shift runs even when a bit is clear, so each term
                // keeps its fixed position in the chain.
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect) ? m_oSrcRect.GetHashCode() : 0;
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect) ? m_oDstRect.GetHashCode() : 0;
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect) ? m_oClipRect.GetHashCode() : 0;
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType) ? m_eScaleType.GetHashCode() : 0;
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor) ? m_uiFpsDivisor.GetHashCode() : 0;
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency) ? m_uiTransparency.GetHashCode() : 0;
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot) ? m_ePivot.GetHashCode() : 0;
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip) ? m_eFlip.GetHashCode() : 0;
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding) ? m_oH264Encoding.GetHashCode() : 0;
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder) ? m_uiZOrder.GetHashCode() : 0;
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId) ? m_uiSyncGroupId.GetHashCode() : 0;
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey) ? m_oColorKeyParam.GetHashCode() : 0;

                return h;
            }

            /// <summary>
            /// Builds a comma-separated description in a fixed order, with one part for each bit it
            /// tests that is set. An empty mask gives an empty string. Example: with m_bSrcRect and
            /// m_bFpsDivisor set and a divisor of 2, the result is "Source rect = [&lt;rect
            /// text&gt;], FPS Divisor = 2".
            /// </summary>
            public override string ToString()
            {
                string r = string.Empty;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect))
                    r = "Source rect = [" + m_oSrcRect.ToString() + "]";

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect))
                {
                    // The separator is added only when r already holds text, so the first part
                    // present never gets a leading comma.
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "Dest rect = [" + m_oDstRect.ToString() + "]";
                }

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "Clip rect = [" + m_oClipRect.ToString() + "]";
                }

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "Scaling type = " + m_eScaleType.ToString();
                }

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "FPS Divisor = " + m_uiFpsDivisor.ToString();
                }

                // This bit and m_bNoTransitOutOnDisconnect have no value printed with them; only
                // their presence is written as fixed text.
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcTransparency))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r += "Use source transparency";
                }

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "Transparency = " + m_uiTransparency.ToString();
                }

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "Pivot = " + m_ePivot.ToString();
                }

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "Flip = " + m_eFlip.ToString();
                }

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "H264 Encoding = [" + m_oH264Encoding.ToString() + "]";
                }

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "Z Order = " + m_uiZOrder.ToString();
                }

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "Sync group = " + m_uiSyncGroupId.ToString();
                }

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "Color key = " + m_oColorKeyParam.ToString();
                }

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bNoTransitOutOnDisconnect))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "No transition on disconnect";
                }

                return r;
            }
        };

        /// <summary>
        /// Sequential layout with the header first. The field order here is the native layout, so
        /// reordering or inserting fields changes what the marshaller reads from callback data.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Xmsl_ModLinkAncillaryParam
        {
            public Xmsl_ModLinkParamHdr m_oHdr;
            /// <summary>
            /// The mask is typed with the video flags enum, and the members below cast it to other
            /// flag enums before testing bits.
            /// </summary>
            public ModLinkVideoActiveParams m_uiActiveParams;
            public uint m_uiSyncGroupId;

            /// <summary>
            /// Forwards to Equals, which boxes the right operand, so both operators share one
            /// definition of equality.
            /// </summary>
            public static bool operator ==(Xmsl_ModLinkAncillaryParam value1, Xmsl_ModLinkAncillaryParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ModLinkAncillaryParam value1, Xmsl_ModLinkAncillaryParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// The header m_oHdr takes no part in the comparison. Only the mask and, when the
            /// sync-group bit is set, the sync group id decide the result.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                var o = (Xmsl_ModLinkAncillaryParam)obj;

                // Different masks are unequal even when the sync group ids match.
                if (m_uiActiveParams != o.m_uiActiveParams)
                    return false;

                if (((ModLinkAncillaryActiveParams)m_uiActiveParams).HasFlag(ModLinkAncillaryActiveParams.m_bSyncGroupId) && m_uiSyncGroupId != o.m_uiSyncGroupId)
                    return false;

                return true;
            }

            /// <summary>
            /// Uses the same shift-and-add scheme as the other structs. The mask hash is shifted,
            /// and the sync group id is added only when the tested bit is set.
            /// </summary>
            public override int GetHashCode()
            {
                int h = m_uiActiveParams.GetHashCode();

                h = (h << 2) | (h >> (32 - 2));

                if (((ModLinkAudioActiveParams)m_uiActiveParams).HasFlag(ModLinkAudioActiveParams.m_bSyncGroupId))
                    h += m_uiSyncGroupId.GetHashCode();

                return h;
            }

            /// <summary>
            /// Returns an empty string unless the tested sync-group bit is set. The length check
            /// keeps the same shape as the longer ToString methods, even though r is always empty
            /// at that point.
            /// </summary>
            public override string ToString()
            {
                string r = string.Empty;

                if (((ModLinkAudioActiveParams)m_uiActiveParams).HasFlag(ModLinkAudioActiveParams.m_bSyncGroupId))
                {
                    if (r.Length > 0)
                        r += ", ";
                    r = r + "Sync group ID = " + m_uiSyncGroupId.ToString();
                }

                return r;
            }
        };

        #endregion

        #region VCP callbacks

        /// <summary>
        /// Five load counters marshalled in declaration order; equality requires all five to match.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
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

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                var o = (Xmsl_EngineLoad)obj;
                // The comparison order differs from declaration order, which does not change the
                // result of the && chain.
                return (m_uiVpe == o.m_uiVpe && m_uiVpc == o.m_uiVpc && m_uiVc == o.m_uiVc && m_uiCe == o.m_uiCe && m_uiGpu == o.m_uiGpu);
            }

            /// <summary>
            /// The hash folds Vpe, Vpc, Vc, Ce and Gpu in that order, so swapping the Vc and Ce
            /// values usually changes the hash. Example with values 1, 2, 3, 4, 5 (a uint hash is
            /// its value as an int): 1 shifts to 4, plus 2 is 6, shifts to 24, plus 3 is 27, shifts
            /// to 108, plus 4 is 112, shifts to 448, plus 5 gives 453.
            /// </summary>
            public override int GetHashCode()
            {
                int h = m_uiVpe.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiVpc.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiVc.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiCe.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiGpu.GetHashCode();

                return h;
            }

            /// <summary>
            /// Two Format calls are concatenated, and the first ends with ", " so the result reads
            /// as one list. Example: "VPE = 1, VPC = 2, VC = 3, CE = 4, GPU = 5".
            /// </summary>
            public override string ToString()
            {
                return string.Format("VPE = {0}, VPC = {1}, VC = {2}, CE = {3}, ", m_uiVpe, m_uiVpc, m_uiVc, m_uiCe) + 
                       string.Format("GPU = {0}", m_uiGpu);
            }
        };

        /// <summary>
        /// Latency status event: every field takes part in equality and hashing, in declaration
        /// order.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Xmsl_FixedLatencyStatusEvent
        {
            /// <summary>
            /// Stored as ulong rather than IntPtr, so the field keeps the same 8-byte width in both
            /// 32-bit and 64-bit processes.
            /// </summary>
            public ulong m_hModule;
            public LowLevelReturnCode m_eStatus;
            /// <summary>
            /// The fixed latency is in microseconds, as the ToString label states.
            /// </summary>
            public uint m_uiFixedLatencyUsec;
            public uint m_uiMinLatencyUsec;
            public uint m_uiMaxLatencyUsec;

            public static bool operator ==(Xmsl_FixedLatencyStatusEvent value1, Xmsl_FixedLatencyStatusEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_FixedLatencyStatusEvent value1, Xmsl_FixedLatencyStatusEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                var o = (Xmsl_FixedLatencyStatusEvent)obj;
                return (m_hModule == o.m_hModule && m_eStatus == o.m_eStatus && m_uiFixedLatencyUsec == o.m_uiFixedLatencyUsec && m_uiMinLatencyUsec == o.m_uiMinLatencyUsec && m_uiMaxLatencyUsec == o.m_uiMaxLatencyUsec);
            }

            public override int GetHashCode()
            {
                // A ulong hash combines both 32-bit halves into one int before the shift-and-add
                // chain continues.
                int h = m_hModule.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_eStatus.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiFixedLatencyUsec.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiMinLatencyUsec.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiMaxLatencyUsec.GetHashCode();

                return h;
            }

            public override string ToString()
            {
                // Only the fixed latency is labelled with its unit; min and max are printed as
                // bare numbers.
                return string.Format("Module handle = {0}, Error code = {1}, Fixed latency (usec) = {2}, ", m_hModule, m_eStatus, m_uiFixedLatencyUsec) + 
                       string.Format("Min latency = {0}, Max latency = {1}", m_uiMinLatencyUsec, m_uiMaxLatencyUsec);
            }
        };
        #endregion

        #region Long-haul callbacks

        /// <summary>
        /// Connection event carrying a server module handle and two fixed-size ANSI strings.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Xmsl_NetClientConnectionEvent
        {
            public ulong m_hNetServerModule;

            /// <summary>
            /// ByValTStr with SizeConst 64 stores the string inline as a 64-character ANSI buffer
            /// including its terminating null. Longer text is truncated when marshalled, and this
            /// constant is part of the struct's native size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szClientIpAddress;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szClientNodeName;

            public static bool operator ==(Xmsl_NetClientConnectionEvent value1, Xmsl_NetClientConnectionEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_NetClientConnectionEvent value1, Xmsl_NetClientConnectionEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                var o = (Xmsl_NetClientConnectionEvent)obj;
                // String == compares contents ordinally and treats two nulls as equal, so two
                // default instances compare equal here.
                return (m_hNetServerModule == o.m_hNetServerModule && m_szClientIpAddress == o.m_szClientIpAddress && m_szClientNodeName == o.m_szClientNodeName);
            }

            public override int GetHashCode()
            {
                int h = m_hNetServerModule.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_szClientIpAddress.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_szClientNodeName.GetHashCode();

                return h;
            }

            public override string ToString()
            {
                return string.Format("Module handle = {0}, ", m_hNetServerModule) + 
                       "client IP address = " + m_szClientIpAddress + ", " + 
                       "+client node name = " + m_szClientNodeName;
            }
        };

        /// <summary>
        /// Pairs a server module handle with a client count; both take part in equality and
        /// hashing.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Xmsl_NetClientCountChangedEvent
        {
            public ulong m_hNetServerModule;
            public uint m_uiNetClientCount;
            public static bool operator ==(Xmsl_NetClientCountChangedEvent value1, Xmsl_NetClientCountChangedEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_NetClientCountChangedEvent value1, Xmsl_NetClientCountChangedEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                var o = (Xmsl_NetClientCountChangedEvent)obj;
                // Equality needs both the handle and the count to match, so the same count on
                // another server is unequal.
                return (m_hNetServerModule == o.m_hNetServerModule && m_uiNetClientCount == o.m_uiNetClientCount);
            }

            public override int GetHashCode()
            {
                int h = m_hNetServerModule.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiNetClientCount.GetHashCode();

                return h;
            }

            public override string ToString()
            {
                return string.Format("Rx IP address = {0}, Bus ID = {1}", m_hNetServerModule, m_uiNetClientCount);
            }
        };

        #endregion

        #region Matrix server callbacks

        /// <summary>
        /// The string comes first, so its 64-character inline buffer precedes the port indices and
        /// error code in the native layout.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Xmsl_RefusedKsvLinkEvent
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szSrcIpAddress;
            public uint m_uiVinPortIndex;
            public uint m_uiVoutPortIndex;
            public LowLevelReturnCode m_eErrorCode;

            public static bool operator ==(Xmsl_RefusedKsvLinkEvent value1, Xmsl_RefusedKsvLinkEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_RefusedKsvLinkEvent value1, Xmsl_RefusedKsvLinkEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                var o = (Xmsl_RefusedKsvLinkEvent)obj;
                // All four fields must match, including the error code, so the same refused link
                // with a different code is unequal.
                return (m_szSrcIpAddress == o.m_szSrcIpAddress && m_uiVinPortIndex == o.m_uiVinPortIndex && m_uiVoutPortIndex == o.m_uiVoutPortIndex && m_eErrorCode == o.m_eErrorCode);
            }

            public override int GetHashCode()
            {
                int h = m_szSrcIpAddress.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiVinPortIndex.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_uiVoutPortIndex.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_eErrorCode.GetHashCode();

                return h;
            }

            public override string ToString()
            {
                return string.Format("Source IP address = {0}, Vin port = {1}, ", m_szSrcIpAddress, m_uiVinPortIndex) + 
                       string.Format("Vout port = {0}, Error code = {1}", m_uiVoutPortIndex, m_eErrorCode);
            }
        };

        #endregion

        #region Common (VCP and long-haul) callbacks

        /// <summary>
        /// Has no fields; its arrival is the only information it carries.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Xmsl_HardwareMalfunctionEvent
        {
            public static bool operator ==(Xmsl_HardwareMalfunctionEvent value1, Xmsl_HardwareMalfunctionEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_HardwareMalfunctionEvent value1, Xmsl_HardwareMalfunctionEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                // With no fields to compare, any two instances of this type are equal.
                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override string ToString()
            {
                // The text is constant because there is no data to print.
                return "Hardware malfunction";
            }
        };

        #endregion

        #region Envoy callbacks

        /// <summary>
        /// Failure event: a module handle plus the error code, both compared and hashed.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Xmsl_StoppedOnFailureEvent
        {
            /// <summary>
            /// 8-byte handle, with the same fixed width as in the other event structs.
            /// </summary>
            public ulong m_hModule;

            public LowLevelReturnCode m_eErrorCode;

            public static bool operator ==(Xmsl_StoppedOnFailureEvent value1, Xmsl_StoppedOnFailureEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_StoppedOnFailureEvent value1, Xmsl_StoppedOnFailureEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                var o = (Xmsl_StoppedOnFailureEvent)obj;
                return (m_hModule == o.m_hModule && m_eErrorCode == o.m_eErrorCode);
            }

            public override int GetHashCode()
            {
                int h = m_hModule.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_eErrorCode.GetHashCode();

                return h;
            }

            public override string ToString()
            {
                return string.Format("Module handle = {0}, Error code = {1}", m_hModule, m_eErrorCode);
            }
        };

        /// <summary>
        /// End-of-stream event carrying only a module handle.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Xmsl_StoppedOnEosEvent
        {
            public ulong m_hModule;

            public static bool operator ==(Xmsl_StoppedOnEosEvent value1, Xmsl_StoppedOnEosEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_StoppedOnEosEvent value1, Xmsl_StoppedOnEosEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                var o = (Xmsl_StoppedOnEosEvent)obj;
                return m_hModule == o.m_hModule;
            }

            public override int GetHashCode()
            {
                // The hash is just the handle's hash, which matches Equals comparing only the
                // handle.
                return m_hModule.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("Module handle = {0}", m_hModule);
            }
        };

        /// <summary>
        /// Readiness event with a handle, a flag and two inline ANSI string buffers of different
        /// sizes.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Xmsl_NetServerReadyEvent
        {
            public ulong m_hNetServerModule;

            /// <summary>
            /// UnmanagedType.Bool marshals as a 4-byte Win32 BOOL, where any nonzero value reads as
            /// true.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsReady;

            /// <summary>
            /// A 128-character inline buffer including the terminator; longer text is truncated
            /// when marshalled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szUrl;

            /// <summary>
            /// A 512-character inline buffer, the largest in this file, and it sets the struct's
            /// native size together with the URL buffer.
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

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (GetType() != obj.GetType())
                    return false;

                var o = (Xmsl_NetServerReadyEvent)obj;
                // All four fields must match. The strings are compared by content, so the same URL
                // text from two callbacks is equal.
                return (m_hNetServerModule == o.m_hNetServerModule && m_bIsReady == o.m_bIsReady && m_szUrl == o.m_szUrl && m_szSdp == o.m_szSdp);
            }

            public override int GetHashCode()
            {
                int h = m_hNetServerModule.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_bIsReady.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_szUrl.GetHashCode();
                h = (h << 2) | (h >> (32 - 2));
                h += m_szSdp.GetHashCode();

                return h;
            }

            public override string ToString()
            {
                return string.Format("Net server module = {0}, IsReady = {1}. ", m_hNetServerModule, m_bIsReady) + 
                       "URL = " + m_szUrl + ", SDP = " + m_szSdp;
            }
        };

        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public partial struct Xmsl_NetServerRTMPMessageEvent
        {
            /// <summary>
            /// 8-byte handle at the start of the sequential layout, ahead of the message buffer.
            /// </summary>
            public ulong m_hModule;

            /// <summary>
            /// A 252-character inline ANSI buffer including its terminator, so marshalled messages
            /// are cut to fit it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 252)]
            public string m_szMessage;
        };

        #endregion

	#endregion
	}

}
