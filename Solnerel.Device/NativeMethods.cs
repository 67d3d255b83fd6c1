/*
 * Declares managed mirrors of native structures for video modes and timing, audio settings, USB
 * events and pixel data, laid out so the interop marshaller can copy them to and from native
 * memory. Bool fields marshal as 4-byte values and strings as fixed inline character buffers. Most
 * structs share one pattern: == forwards to Equals, != negates ==, Equals rejects null and other
 * runtime types before comparing every field, and GetHashCode folds field hashes with a
 * shift-and-add step. Composite types such as Xmsl_VideoParameters reuse the equality, ordering
 * and ToString of the structs they contain, so changing a small struct changes the larger ones
 * too. Two static helpers pack a pixel format and a colour space into one int and unpack them
 * again.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
    public partial class NativeMethods
    {
        /// <summary>
        /// This is used by native method Xmsl_RegisterServerEvents which is called by the KVMClient.dll
        /// to deal with server side usb and display mode events.
        /// These structures host the information received by the UsbEvents.
        /// We only need to define those that contain some data from the source.
        /// </summary>
        public struct NetServerUserData
        {
            /// <summary>
            /// The fields are laid out in declaration order, two 4-byte flags followed by the
            /// nested video parameters, so reordering them or changing a MarshalAs attribute moves
            /// the offsets the native side reads.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsAdvancedDisplayModeEnabled;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsFrameRateDecimationInEffect;
            public Xmsl_VideoParameters m_oVideoParameters;

            /// <summary>
            /// Joins the fields as name:value pairs separated by commas, and expands the nested
            /// parameters through Xmsl_VideoParameters.ToString. For example, the flags print as
            /// m_bIsAdvancedDisplayModeEnabled:True,m_bIsFrameRateDecimationInEffect:False,
            /// followed by m_oVideoParameters = Mode = ...
            /// </summary>
            public override string ToString()
            {
                var fields = string.Format("{0}:{1},", nameof(m_bIsAdvancedDisplayModeEnabled), m_bIsAdvancedDisplayModeEnabled) +
                    string.Format("{0}:{1},", nameof(m_bIsFrameRateDecimationInEffect), m_bIsFrameRateDecimationInEffect) +
                    string.Format(" {0} = {1}",nameof(m_oVideoParameters), m_oVideoParameters);
                return fields;
            }

        }

        /// <summary>
        /// Holds a rectangle as four float edges, not as a position plus a size like Xmsl_Rect
        /// below. Nothing here checks that right exceeds left or that bottom exceeds top.
        /// </summary>
        public struct Xmsl_FloatRect
        {
            public float m_fLeft;
            public float m_fTop;
            public float m_fRight;
            public float m_fBottom;

            /// <summary>
            /// == calls Equals(object), which boxes the right-hand value. Every struct below pairs
            /// its operators the same way.
            /// </summary>
            public static bool operator ==(Xmsl_FloatRect value1, Xmsl_FloatRect value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_FloatRect value1, Xmsl_FloatRect value2)
            {
                return ! (value1 == value2);
            }

            /// <summary>
            /// Edges are compared with float ==, so a rectangle with NaN in any edge is not equal
            /// even to itself, while 0 and -0 compare equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // The runtime type check turns away a boxed value of any other type, even one with
                // the same fields, before the unboxing cast below could throw.
                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_FloatRect) obj;
                return
                    m_fLeft == rhs.m_fLeft
                    && m_fTop == rhs.m_fTop
                    && m_fRight == rhs.m_fRight
                    && m_fBottom == rhs.m_fBottom;
            }

            /// <summary>
            /// Folds the four edge hashes in declaration order. Each step shifts the running value
            /// left by 2, ORs in the value shifted right by 30, and then adds the next hash, so
            /// swapping two edges usually changes the result.
            /// </summary>
            public override int GetHashCode()
            {
                var rval = m_fLeft.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_fTop.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_fRight.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_fBottom.GetHashCode();
                return rval;
            }

            /// <summary>
            /// No culture is passed, so N2 formats each edge with two decimals and group separators
            /// in the current culture, for example m_fLeft=0.25.
            /// </summary>
            public override string ToString()
            {
                var rval = string.Format("{0}={1:N2}, ", nameof(m_fLeft), m_fLeft);
                rval += string.Format("{0}={1:N2}, ", nameof(m_fTop), m_fTop);
                rval += string.Format("{0}={1:N2}, ", nameof(m_fRight), m_fRight);
                rval += string.Format("{0}={1:N2}", nameof(m_fBottom), m_fBottom);
                return rval;
            }
        }

        // This struct is used to broadcast changes in UsbFocus on the local machine to the micro controller.
        public struct Xmsl_SelectUsbFocusEvent
        {
            /// <summary>
            /// ByValTStr embeds the address as a fixed 64-character buffer inside the struct. A
            /// longer string is cut to fit, leaving room for the terminating null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szServerIpAddr;

            public static bool operator ==(Xmsl_SelectUsbFocusEvent value1, Xmsl_SelectUsbFocusEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_SelectUsbFocusEvent value1, Xmsl_SelectUsbFocusEvent value2)
            {
                return ! (value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                // String == compares content ordinally, and two null addresses count as equal.
                var rhs = (Xmsl_SelectUsbFocusEvent) obj;
                return
                    szServerIpAddr == rhs.szServerIpAddr;
            }

            public override int GetHashCode()
            {
                // A null address hashes to 0, which agrees with Equals treating two nulls as
                // equal.
                return (szServerIpAddr != null ? szServerIpAddr.GetHashCode() : 0);
            }

            public override string ToString()
            {
                // Printing (null) lets a missing address be told apart from an empty one, which
                // prints as szServerIpAddr= with nothing after it.
                return nameof(szServerIpAddr) + "=" + (szServerIpAddr ?? "(null)");
            }

        }
        /// <summary>
        /// Carries the hotkey as a raw 32-bit code. Equality, hashing and printing all work on that
        /// one number, and uint.GetHashCode returns the same bits, so a code of 5 hashes to 5.
        /// </summary>
        public struct Xmsl_ReceiveUsbHotkeyEvent
        {
            public uint m_uiHotkey;

            public static bool operator ==(Xmsl_ReceiveUsbHotkeyEvent value1, Xmsl_ReceiveUsbHotkeyEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ReceiveUsbHotkeyEvent value1, Xmsl_ReceiveUsbHotkeyEvent value2)
            {
                return ! (value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_ReceiveUsbHotkeyEvent) obj;
                return
                    m_uiHotkey == rhs.m_uiHotkey;
            }

            public override int GetHashCode()
            {
                return m_uiHotkey.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("{0}={1}", nameof(m_uiHotkey), m_uiHotkey);
            }

        }
        /// <summary>
        /// Carries a single flag marshalled as a 4-byte BOOL. ToString gives m_bConnected=True or
        /// m_bConnected=False.
        /// </summary>
        public struct Xmsl_UsbHostConnectedEvent
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bConnected;

            public static bool operator ==(Xmsl_UsbHostConnectedEvent value1, Xmsl_UsbHostConnectedEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_UsbHostConnectedEvent value1, Xmsl_UsbHostConnectedEvent value2)
            {
                return ! (value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_UsbHostConnectedEvent) obj;
                return
                    m_bConnected == rhs.m_bConnected;
            }

            public override int GetHashCode()
            {
                return m_bConnected.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("{0}={1}", nameof(m_bConnected), m_bConnected);
            }
        }
        /// <summary>
        /// Identifies the device by a bus id held in a fixed 32-character inline buffer. Unlike
        /// Xmsl_SelectUsbFocusEvent, a null id prints as nothing after the equals sign.
        /// </summary>
        public struct Xmsl_UsbDigitizerTouchedEvent
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string m_szBusId;

            public static bool operator ==(Xmsl_UsbDigitizerTouchedEvent value1, Xmsl_UsbDigitizerTouchedEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_UsbDigitizerTouchedEvent value1, Xmsl_UsbDigitizerTouchedEvent value2)
            {
                return ! (value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_UsbDigitizerTouchedEvent) obj;
                return
                    m_szBusId == rhs.m_szBusId;
            }

            public override int GetHashCode()
            {
                return (m_szBusId != null ? m_szBusId.GetHashCode() : 0);
            }

            public override string ToString()
            {
                return "m_szBusId=" + m_szBusId;
            }

        }
        /// <summary>
        /// Holds a 64-character buffer followed by a 32-character buffer, back to back in the
        /// native layout and in this order.
        /// </summary>
        public struct Xmsl_TooManyUsbDevicesEvent
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szRxIpAddress;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string m_szBusId;

            public static bool operator ==(Xmsl_TooManyUsbDevicesEvent value1, Xmsl_TooManyUsbDevicesEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_TooManyUsbDevicesEvent value1, Xmsl_TooManyUsbDevicesEvent value2)
            {
                return ! (value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_TooManyUsbDevicesEvent) obj;
                return
                    m_szRxIpAddress == rhs.m_szRxIpAddress
                    && m_szBusId == rhs.m_szBusId;
            }

            /// <summary>
            /// Each null string adds 0, so a value with both fields null hashes to (0 &lt;&lt; 2 |
            /// 0 &gt;&gt; 30) + 0 = 0.
            /// </summary>
            public override int GetHashCode()
            {
                var rval = (m_szRxIpAddress != null ? m_szRxIpAddress.GetHashCode() : 0);
                rval = (rval << 2 | rval >> 30) + (m_szBusId != null ? m_szBusId.GetHashCode() : 0);
                return rval;
            }

            public override string ToString()
            {
                // The two name=value pairs are joined with no separator between the first value
                // and the m_szBusId label.
                return "m_szRxIpAddress=" + m_szRxIpAddress + "m_szBusId=" + m_szBusId;
            }
        }
        /// <summary>
        /// Explicit offsets pin each channel to one byte of a 4-byte pixel, with Blue at the lowest
        /// address. Read as a little-endian 32-bit word, the pixel is 0xAARRGGBB, so Alpha 255 with
        /// Red 255 and the other channels 0 is 0xFFFF0000.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Xmsl_ArgbPixel
        {
            // bytes are little endian
            [FieldOffset(0)]
            public byte Blue;
            [FieldOffset(1)]
            public byte Green;
            [FieldOffset(2)]
            public byte Red;
            [FieldOffset(3)]
            public byte Alpha;

            public static bool operator ==(Xmsl_ArgbPixel value1, Xmsl_ArgbPixel value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ArgbPixel value1, Xmsl_ArgbPixel value2)
            {
                return ! (value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_ArgbPixel) obj;
                return
                    Blue == rhs.Blue
                    && Green == rhs.Green
                    && Red == rhs.Red
                    && Alpha == rhs.Alpha;
            }

            /// <summary>
            /// byte.GetHashCode returns the byte itself, so Blue 1, Green 2, Red 3, Alpha 4 give
            /// 4+2=6, 24+3=27, then 108+4=112. Values this small never reach the bits that the
            /// right shift by 30 brings down.
            /// </summary>
            public override int GetHashCode()
            {
                var rval = Blue.GetHashCode();
                rval = (rval << 2 | rval >> 30) + Green.GetHashCode();
                rval = (rval << 2 | rval >> 30) + Red.GetHashCode();
                rval = (rval << 2 | rval >> 30) + Alpha.GetHashCode();
                return rval;
            }

            public override string ToString()
            {
                // Prints the channels in A, R, G, B order, the reverse of their memory order,
                // using the invariant culture so the output does not vary by locale.
                return string.Format(CultureInfo.InvariantCulture,"ArgbPixel = [{0}, {1}, {2}, {3}]", Alpha, Red, Green, Blue);
            }
        }
        /// <summary>
        /// Position with signed coordinates, so X and Y may be negative. Equality and hashing use
        /// both coordinates.
        /// </summary>
        public struct Xmsl_Pos
        {
            public int m_iX;
            public int m_iY;

            public Xmsl_Pos(int x, int y)
            {
                m_iX = x;
                m_iY = y;
            }

            public static bool operator ==(Xmsl_Pos value1, Xmsl_Pos value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_Pos value1, Xmsl_Pos value2)
            {
                return ! (value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_Pos) obj;
                return
                    m_iX == rhs.m_iX
                    && m_iY == rhs.m_iY;
            }

            /// <summary>
            /// int.GetHashCode returns the value itself, so (3, 5) hashes to (3 &lt;&lt; 2 | 3
            /// &gt;&gt; 30) + 5 = 12 + 5 = 17.
            /// </summary>
            public override int GetHashCode()
            {
                var rval = m_iX.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_iY.GetHashCode();
                return rval;
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture,"({0}, {1})", m_iX, m_iY);
            }

        }
        public struct Xmsl_Size
        {
            public uint m_uiWidth;
            public uint m_uiHeight;

            public Xmsl_Size(uint width, uint height)
            {
                m_uiWidth = width;
                m_uiHeight = height;
            }

            /// <summary>
            /// Width times height is multiplied as uint and then widened to ulong. For example,
            /// 1920 x 1080 gives 2,073,600.
            /// </summary>
            public ulong PixelCount => m_uiWidth * m_uiHeight;

            public static bool operator ==(Xmsl_Size value1, Xmsl_Size value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_Size value1, Xmsl_Size value2)
            {
                return ! (value1 == value2);
            }

            /// <summary>
            /// Ordering compares area only. So 1920 x 1080 and 1080 x 1920 are neither less nor
            /// greater than each other, yet they are unequal under ==. No &lt;= or &gt;= is
            /// declared.
            /// </summary>
            public static bool operator <(Xmsl_Size value1, Xmsl_Size value2)
            {
                return value1.PixelCount < value2.PixelCount;
            }

            public static bool operator >(Xmsl_Size value1, Xmsl_Size value2)
            {
                return value1.PixelCount > value2.PixelCount;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                // Both dimensions must match here, unlike the area-based ordering. The comparison
                // checks height first, the same order the hash uses.
                var rhs = (Xmsl_Size) obj;
                return
                    m_uiHeight == rhs.m_uiHeight
                    && m_uiWidth == rhs.m_uiWidth;
            }

            public override int GetHashCode()
            {
                var rval = m_uiHeight.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_uiWidth.GetHashCode();
                return rval;
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture,"{0} x {1}", m_uiWidth, m_uiHeight);
            }
        }
        /// <summary>
        /// Nests position and size, so the native layout is X, Y, width, height in that order.
        /// Equality and hashing defer to the == and GetHashCode of Xmsl_Pos and Xmsl_Size.
        /// </summary>
        public struct Xmsl_Rect
        {
            public Xmsl_Pos m_oPos;
            public Xmsl_Size m_oSize;

            public static bool operator ==(Xmsl_Rect value1, Xmsl_Rect value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_Rect value1, Xmsl_Rect value2)
            {
                return ! (value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_Rect) obj;
                return
                    m_oPos == rhs.m_oPos
                    && m_oSize == rhs.m_oSize;
            }

            public override int GetHashCode()
            {
                var rval = m_oPos.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_oSize.GetHashCode();
                return rval;
            }

            public override string ToString()
            {
                // Prints size before position, for example 1920 x 1080 @ (0, 0).
                return string.Format(CultureInfo.InvariantCulture,"{0} @ {1}", m_oSize, m_oPos);
            }

        }
        /// <summary>
        /// Keeps a rate as a fraction, so 60000/1001 stays exact. == compares numerator and
        /// denominator separately, so 60/1 and 120/2 are unequal even though neither is less or
        /// greater than the other.
        /// </summary>
        public struct Xmsl_FrameRate
        {
            public uint m_uiNumerator;
            public uint m_uiDenominator;

            public Xmsl_FrameRate(uint numerator, uint denominator)
            {
                m_uiNumerator = numerator;
                m_uiDenominator = denominator;
            }

            public static bool operator ==(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                return value1.Equals( value2);
            }

            public static bool operator !=(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                return ! (value1 == value2);
            }

            /// <summary>
            /// A zero denominator ranks above every rate with a nonzero one: value1 with zero is
            /// never less, and value1 is less when only value2 has zero. Otherwise both fractions
            /// are divided as doubles, so 60000/1001 (about 59.94) is less than 60/1.
            /// </summary>
            public static bool operator <(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                if (value1.m_uiDenominator == 0) return false;
                if (value2.m_uiDenominator == 0) return true;

                return value1.m_uiNumerator / (double)value1.m_uiDenominator < value2.m_uiNumerator / (double)value2.m_uiDenominator;
            }

            /// <summary>
            /// Mirrors &lt;, with the side that has a zero denominator ranking greater. When both
            /// denominators are zero, this returns true while &lt; returns false.
            /// </summary>
            public static bool operator >(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                if (value1.m_uiDenominator == 0) return true;
                if (value2.m_uiDenominator == 0) return false;

                return value1.m_uiNumerator / (double)value1.m_uiDenominator > value2.m_uiNumerator / (double)value2.m_uiDenominator;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_FrameRate) obj;
                return
                    m_uiNumerator == rhs.m_uiNumerator
                    && m_uiDenominator == rhs.m_uiDenominator;
            }

            public override int GetHashCode()
            {
                var rval = m_uiNumerator.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_uiDenominator.GetHashCode();
                return rval;
            }

            /// <summary>
            /// Formats the quotient with two decimals in the invariant culture, so 60000/1001
            /// prints as 59.94. A zero denominator prints the text NaN without dividing.
            /// </summary>
            public override string ToString()
            {
                return m_uiDenominator != 0 ?
                    string.Format(CultureInfo.InvariantCulture,"{0:N2}", m_uiNumerator / (double)m_uiDenominator) :
                    "NaN";
            }
      
            /// <summary>
            /// Returns 0 for a zero denominator instead of NaN or infinity. Callers get a plain
            /// number, but 0 here cannot be told apart from a zero numerator.
            /// </summary>
            public double AsDouble()
            {
                return m_uiDenominator != 0 ?
                    m_uiNumerator / (double)m_uiDenominator :
                    0;
            }

            
        }
        /// <summary>
        /// Equals compares size, rate and the interlaced flag, but the ordering operators ignore
        /// the flag. So a progressive mode and an interlaced mode of the same size and rate are
        /// unequal, yet neither ranks above the other.
        /// </summary>
        public struct Xmsl_VideoMode
        {
            public Xmsl_Size m_oFrameSize;
            public Xmsl_FrameRate m_oFrameRate;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bInterlaced;

            public static bool operator ==(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
                return ! (value1 == value2);
            }

            /// <summary>
            /// Orders by width, then height, then frame rate. Without braces, each else binds to
            /// the nearest if, so the height test runs only when the widths match. With both
            /// denominators nonzero, rates are compared by truncating uint division: 60000/1001
            /// (59) is less than 60/1 (60), but it ties with 59/1. If either denominator is zero,
            /// the Xmsl_FrameRate operator decides.
            /// </summary>
            public static bool operator <(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
               if (value1.m_oFrameSize.m_uiWidth == value2.m_oFrameSize.m_uiWidth)
                    if (value1.m_oFrameSize.m_uiHeight == value2.m_oFrameSize.m_uiHeight)
                       return (value1.m_oFrameRate.m_uiDenominator == 0 || value2.m_oFrameRate.m_uiDenominator == 0) ? value1.m_oFrameRate < value2.m_oFrameRate : value1.m_oFrameRate.m_uiNumerator / value1.m_oFrameRate.m_uiDenominator < value2.m_oFrameRate.m_uiNumerator / value2.m_oFrameRate.m_uiDenominator;
                   else
                        return value1.m_oFrameSize.m_uiHeight < value2.m_oFrameSize.m_uiHeight;
                else
                    return value1.m_oFrameSize.m_uiWidth < value2.m_oFrameSize.m_uiWidth;
            }

            /// <summary>
            /// Follows the same width, height and rate chain as &lt;, with each comparison
            /// reversed, including the truncating division and the fallback to Xmsl_FrameRate.
            /// </summary>
            public static bool operator >(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
                if (value1.m_oFrameSize.m_uiWidth == value2.m_oFrameSize.m_uiWidth)
                    if (value1.m_oFrameSize.m_uiHeight == value2.m_oFrameSize.m_uiHeight)
                        return (value1.m_oFrameRate.m_uiDenominator == 0 || value2.m_oFrameRate.m_uiDenominator == 0) ? value1.m_oFrameRate > value2.m_oFrameRate : value1.m_oFrameRate.m_uiNumerator / value1.m_oFrameRate.m_uiDenominator > value2.m_oFrameRate.m_uiNumerator / value2.m_oFrameRate.m_uiDenominator;
                    else
                        return value1.m_oFrameSize.m_uiHeight > value2.m_oFrameSize.m_uiHeight;
                else
                    return value1.m_oFrameSize.m_uiWidth > value2.m_oFrameSize.m_uiWidth;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_VideoMode) obj;
                return
                    m_oFrameSize == rhs.m_oFrameSize
                    && m_oFrameRate == rhs.m_oFrameRate
                    && m_bInterlaced == rhs.m_bInterlaced;
            }

            public override int GetHashCode()
            {
                var rval = m_oFrameSize.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_oFrameRate.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_bInterlaced.GetHashCode();
                return rval;
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture,"Frame size = {0}, Frame rate = {1} interlaced = {2}",
                    m_oFrameSize, m_oFrameRate, m_bInterlaced);
            }

        }
        /// <summary>
        /// Full timing description: the mode, the pixel clock, front porch, back porch and sync
        /// widths for each direction, then the two polarity flags. The native side reads them in
        /// this declaration order.
        /// </summary>
        public struct Xmsl_VideoParameters
        {
            public Xmsl_VideoMode m_oMode;
            public uint m_uiPixelClock;
            public uint m_uiHorzFrontPorch;
            public uint m_uiHorzBackPorch;
            public uint m_uiHorzSync;
            public uint m_uiVertFrontPorch;
            public uint m_uiVertBackPorch;
            public uint m_uiVertSync;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bHorzSyncPolarity;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bVertSyncPolarity;

            public static bool operator ==(Xmsl_VideoParameters value1, Xmsl_VideoParameters value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_VideoParameters value1, Xmsl_VideoParameters value2)
            {
                return ! (value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_VideoParameters) obj;
                // All ten fields must match, so two parameter sets with the same mode but
                // different porch widths are unequal.
                return
                    m_oMode == rhs.m_oMode
                    && m_uiPixelClock == rhs.m_uiPixelClock
                    && m_uiHorzFrontPorch == rhs.m_uiHorzFrontPorch
                    && m_uiHorzBackPorch == rhs.m_uiHorzBackPorch
                    && m_uiHorzSync == rhs.m_uiHorzSync
                    && m_uiVertFrontPorch == rhs.m_uiVertFrontPorch
                    && m_uiVertBackPorch == rhs.m_uiVertBackPorch
                    && m_uiVertSync == rhs.m_uiVertSync
                    && m_bHorzSyncPolarity == rhs.m_bHorzSyncPolarity
                    && m_bVertSyncPolarity == rhs.m_bVertSyncPolarity;
            }

            /// <summary>
            /// Starts from the mode's own hash and folds in the remaining nine fields in
            /// declaration order, using the same shift-and-add step as the smaller structs.
            /// </summary>
            public override int GetHashCode()
            {
                var rval = m_oMode.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_uiPixelClock.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_uiHorzFrontPorch.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_uiHorzBackPorch.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_uiHorzSync.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_uiVertFrontPorch.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_uiVertBackPorch.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_uiVertSync.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_bHorzSyncPolarity.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_bVertSyncPolarity.GetHashCode();
                return rval;
            }

            public override string ToString()
            {
                // A true polarity prints as positive and false as negative. The pixel clock and
                // porch values print as raw numbers with no unit.
                var rval = "Mode = " + m_oMode + ", " + "PixelClock = " + m_uiPixelClock + "," +
                           "Horizontal front porch = " + m_uiHorzFrontPorch +
                           ", Horizontal back porch = " + m_uiHorzBackPorch + ", Horizontal sync = " + m_uiHorzSync +
                           ", " + "Vertical front porch = " + m_uiVertFrontPorch + ", Vertical back porch = " +
                           m_uiVertBackPorch + ", Vertical sync = " + m_uiVertSync + ", " +
                           "Horizontal Sync Polarity = " + (m_bHorzSyncPolarity ? "positive" : "negative") +
                           ", Vertical Sync Polarity = " + (m_bVertSyncPolarity ? "positive" : "negative");
                return rval;
            }

        }

        /// <summary>
        /// Serializable lets runtime serialization copy all four fields, in addition to interop
        /// marshalling.
        /// </summary>
        [Serializable]
        public struct Xmsl_AudioParameters
        {
            public uint m_uiSampleRate;
            public uint m_uiSampleSize;
            public uint m_uiNbChannels;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsPcm;

            public static bool operator ==(Xmsl_AudioParameters value1, Xmsl_AudioParameters value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AudioParameters value1, Xmsl_AudioParameters value2)
            {
                return ! (value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_AudioParameters) obj;
                return
                    m_uiSampleRate == rhs.m_uiSampleRate
                    && m_uiSampleSize == rhs.m_uiSampleSize
                    && m_uiNbChannels == rhs.m_uiNbChannels
                    && m_bIsPcm == rhs.m_bIsPcm;
            }

            public override int GetHashCode()
            {
                var rval = m_uiSampleRate.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_uiSampleSize.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_uiNbChannels.GetHashCode();
                rval = (rval << 2 | rval >> 30) + m_bIsPcm.GetHashCode();
                return rval;
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture,"Sample rate = {0}, Sample size = {1}, Number of channels = {2}, Is PCM = {3}",
                    m_uiSampleRate, m_uiSampleSize, m_uiNbChannels, m_bIsPcm);
            }

        }

        /// <summary>
        /// Packs two settings into one uint so the struct marshals as a single 32-bit value. Bits 0
        /// to 5 hold the input index (0 to 63) and bit 6 holds the m_uiMaster flag. Higher bits are
        /// kept but no property exposes them.
        /// </summary>
        public struct Xmsl_InParamOverwrite
        {
            /// <summary>
            /// This is the only stored field. Both properties below are views over its bits.
            /// </summary>
            uint rawValue;

            public uint m_uiInputIndex
            {
                get { return rawValue & 63u; }
                // Rejects indexes above 63 instead of letting them spill into bit 6. It then
                // clears bits 0 to 5 and ORs in the new index, leaving all other bits alone. For
                // example, index 5 with m_uiMaster set gives 5 | 64 = 69.
                set
                {
                    if (value > 63u) throw new ArgumentOutOfRangeException(nameof(m_uiInputIndex), "Value passed is greater than 63.");
                    rawValue = (rawValue & (~63u)) | (value & 63u);
                }
            }

            public bool m_uiMaster
            {
                get { return (rawValue & 64u) != 0; }
                // Sets or clears bit 6 only, so changing the flag never alters the index.
                set { rawValue = (rawValue & (~64u)) | (value ? 64u : 0); }
            }

            public static bool operator ==(Xmsl_InParamOverwrite value1, Xmsl_InParamOverwrite value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_InParamOverwrite value1, Xmsl_InParamOverwrite value2)
            {
                return ! (value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                var rhs = (Xmsl_InParamOverwrite) obj;
                // Compares the whole raw value, so bits above 6 also count even though no property
                // shows them.
                return
                    rawValue == rhs.rawValue;
            }

            public override int GetHashCode()
            {
                return rawValue.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("Input index = {0}, Master mode enable = {1}", m_uiInputIndex, m_uiMaster);
            }
        }

        [Serializable]
        public partial struct Xmsl_AudioEncodingParam
        {
            /// <summary>
            /// Fields follow the native layout in declaration order. The enum-typed fields marshal
            /// as their underlying integer type, and m_bUseTns as a 4-byte BOOL.
            /// </summary>
            public AudioEncodingActiveParams m_uiActiveParams;
            public uint m_uiBitRate;
            public Xmsl_AacProfile m_eProfile;
            public Xmsl_AacStreamFormat m_eStreamFormat;
            public Xmsl_AacQualityLevel m_eQualityLevel;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bUseTns;
            public uint m_uiMaxLatency;

            public static bool operator ==(Xmsl_AudioEncodingParam value1, Xmsl_AudioEncodingParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AudioEncodingParam value1, Xmsl_AudioEncodingParam value2)
            {
                return ! (value1 == value2);
            }
        }


        /// <summary>
        /// Puts the pixel format in the low 16 bits and the colour space from bit 16 up. Pixel
        /// format value 3 with colour space value 2 gives (2 &lt;&lt; 16) | 3 = 131075. Any pixel
        /// format bits above 15 are dropped.
        /// </summary>
        public static int CombinePixelFormatAndColorSpace(Xmsl_PixelFormat pixelFormat, Xmsl_ColorSpace colorSpace)
        {
            return ((int) pixelFormat & 0xFFFF) | ((int) colorSpace << 16);
        }

        /// <summary>
        /// Reverses CombinePixelFormatAndColorSpace: the mask recovers the low 16 bits and the
        /// shift recovers the rest, so 131075 yields 3 and 2 again. The shift is arithmetic, so a
        /// negative combined value gives a negative colour space.
        /// </summary>
        public static void ExtractPixelFormatAndColorSpaceFromCombined(int combined, out Xmsl_PixelFormat pixelFormat, out Xmsl_ColorSpace colorSpace)
        {
            pixelFormat = (Xmsl_PixelFormat) (combined & 0xFFFF);
            colorSpace = (Xmsl_ColorSpace) (combined >> 16);
        }
    }
}
