using Solnerel.Types;
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
    public partial class NativeMethods
    {
        /// <summary>
        /// Used by N1SDI units.
        /// </summary>
        public struct LBoard_CustomCall_WakeOnLanEnableState
        {
            /// <summary>
            /// UnmanagedType.Bool marshals this field as a 4-byte value, matching the native
            /// struct's boolean size rather than a 1-byte bool.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool bWakeOnLanEnable;

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(LBoard_CustomCall_WakeOnLanEnableState value1,
                LBoard_CustomCall_WakeOnLanEnableState value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(LBoard_CustomCall_WakeOnLanEnableState value1,
                LBoard_CustomCall_WakeOnLanEnableState value2)
            {
                return value1.Equals(value2);
            }

            /// <see cref="object.Equals(object)"/>
            public override bool Equals(object obj)
            {
                // Boxed comparison: null or any other type is never equal. The == operator passes
                // a struct value, so it never takes the null branch.
                if (obj == null)
                {
                    return false;
                }
                if (GetType() != obj.GetType())
                {
                    return false;
                }
                LBoard_CustomCall_WakeOnLanEnableState other = (LBoard_CustomCall_WakeOnLanEnableState)obj;
                return (this.bWakeOnLanEnable == other.bWakeOnLanEnable);
            }

            /// <see cref="object.GetHashCode()"/>
            public override int GetHashCode()
            {
                return bWakeOnLanEnable.GetHashCode();
            }

            /// <see cref="object.ToString()"/>
            public override string ToString()
            {
                return string.Format("Enabled = {0}", bWakeOnLanEnable);
            }
        }

        /// <summary>
        /// Used by N1SDI units.
        /// </summary>
        public struct LBoard_CustomCall_PowerDownButtonEnableState
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bPowerDownButtonEnable;

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(LBoard_CustomCall_PowerDownButtonEnableState value1,
                LBoard_CustomCall_PowerDownButtonEnableState value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(LBoard_CustomCall_PowerDownButtonEnableState value1,
                LBoard_CustomCall_PowerDownButtonEnableState value2)
            {
                return value1.Equals(value2);
            }

            /// <see cref="object.Equals(object)"/>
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
                LBoard_CustomCall_PowerDownButtonEnableState other = (LBoard_CustomCall_PowerDownButtonEnableState)obj;
                return (this.m_bPowerDownButtonEnable == other.m_bPowerDownButtonEnable);
            }

            /// <see cref="object.GetHashCode()"/>
            public override int GetHashCode()
            {
                return m_bPowerDownButtonEnable.GetHashCode();
            }

            /// <see cref="object.ToString()"/>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Enabled = {0}",
                    m_bPowerDownButtonEnable
                );
            }
        }

        /// <summary>
        /// Used by N1SDI units.
        /// </summary>
        public struct LBoard_CustomCall_AutoRestartBehaviorState
        {
            public AutoRestartBehavior m_eAutoRestartBehavior;

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(LBoard_CustomCall_AutoRestartBehaviorState value1,
                LBoard_CustomCall_AutoRestartBehaviorState value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(LBoard_CustomCall_AutoRestartBehaviorState value1,
                LBoard_CustomCall_AutoRestartBehaviorState value2)
            {
                return value1.Equals(value2);
            }

            /// <see cref="object.Equals(object)"/>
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
                LBoard_CustomCall_AutoRestartBehaviorState other = (LBoard_CustomCall_AutoRestartBehaviorState)obj;
                return (m_eAutoRestartBehavior == other.m_eAutoRestartBehavior);
            }

            /// <see cref="object.GetHashCode()"/>
            public override int GetHashCode()
            {
                return m_eAutoRestartBehavior.GetHashCode();
            }

            /// <see cref="object.ToString()"/>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Auto restart behavior = {0}",
                    m_eAutoRestartBehavior
                );
            }
        }

        /// <summary>
        /// Used by N1SDI units.
        /// </summary>
        public struct NetServerUserData
        {
            /// <summary>
            /// Indicates whether advanced display mode is enabled on the unit's 7" display.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsAdvancedDisplayModeEnabled;

            /// <summary>
            /// Indicates whether the unit currently has the frame decimation behavior enabled.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsFrameRateDecimationInEffect;

            /// <summary>
            /// Represents the current parameters of the input video
            /// </summary>
            public Xmsl_VideoParameters m_oVideoParameters;

            public override string ToString()
            {
                // Uses the current culture's formatting, while the power-down and auto-restart
                // structs use InvariantCulture.
                return string.Format("{0}:{1},", nameof(m_bIsAdvancedDisplayModeEnabled), m_bIsAdvancedDisplayModeEnabled) +
                       string.Format("{0}:{1},", nameof(m_bIsFrameRateDecimationInEffect), m_bIsFrameRateDecimationInEffect) +
                       $" {nameof(m_oVideoParameters)} = {m_oVideoParameters}";
            }
        }

        /// <summary>
        /// Specifies the value of a pixel in ARGB format.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Xmsl_ArgbPixel
        {
            /// <summary>
            /// The blue color component of the pixel.
            /// </summary>
            [FieldOffset(0)]
            public byte Blue;
            /// <summary>
            /// The green color component of the pixel.
            /// </summary>
            [FieldOffset(1)]
            public byte Green;
            /// <summary>
            /// The red color component of the pixel.
            /// </summary>
            [FieldOffset(2)]
            public byte Red;
            /// <summary>
            /// The opacity level of the pixel, where 0 is completely transparent and 255 is completely opacs.
            /// </summary>
            [FieldOffset(3)]
            public byte Alpha;

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(Xmsl_ArgbPixel value1, Xmsl_ArgbPixel value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(Xmsl_ArgbPixel value1, Xmsl_ArgbPixel value2)
            {
                return value1.Equals(value2);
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
                Xmsl_ArgbPixel other = (Xmsl_ArgbPixel)obj;
                // Compares all four channels. Alpha counts, so pixels with the same color but
                // different opacity are unequal.
                return (this.Blue == other.Blue && this.Green == other.Green && this.Red == other.Red && this.Alpha == other.Alpha);
            }
            public override int GetHashCode()
            {
                int  hash = this.Blue.GetHashCode();
                // Rotates the hash left by 2 before adding the next field. This keeps field order
                // significant, so swapping green and red usually changes the hash.
                hash = (hash << 2 | hash >> 30) + this.Green.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.Red.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.Alpha.GetHashCode();
                return hash;
            }
            public override string ToString()
            {
                // Prints the channels in A, R, G, B order, the reverse of the memory order B, G,
                // R, A set by the field offsets.
                return string.Format("ArgbPixel = [{0}, {1}, {2}, {3}]", this.Alpha, this.Red, this.Green, this.Blue);
            }
        }

        /// <summary>
        /// Specifies a coordinate in a 2D space.
        /// </summary>
        public struct Xmsl_Pos
        {
            /// <summary>
            /// The coordinate on the X-Axis.
            /// </summary>
            public int m_iX;
            /// <summary>
            /// The coordinate on the Y-Axis.
            /// </summary>
            public int m_iY;
            /// <summary>
            /// Creates a new Xmsl_Pos.
            /// </summary>
            public Xmsl_Pos(int x, int y)
            {
                this.m_iX = x;
                this.m_iY = y;
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(Xmsl_Pos value1, Xmsl_Pos value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(Xmsl_Pos value1, Xmsl_Pos value2)
            {
                return value1.Equals(value2);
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
                Xmsl_Pos other = (Xmsl_Pos)obj;
                return this.m_iX == other.m_iX && this.m_iY == other.m_iY;
            }
            public override int GetHashCode()
            {
                int hash = this.m_iX.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_iY.GetHashCode();
                return hash;
            }
            public override string ToString()
            {
                return string.Format("({0}, {1})", this.m_iX, this.m_iY);
            }
        }

        /// <summary>
        /// Specifies a size in a 2D space.
        /// </summary>
        public struct Xmsl_Size
        {
            /// <summary>
            /// The total width.
            /// </summary>
            public uint m_uiWidth;
            /// <summary>
            /// The total height.
            /// </summary>
            public uint m_uiHeight;
            /// <summary>
            /// Creates a new Xmsl_Size.
            /// </summary>
            public Xmsl_Size(uint width, uint height)
            {
                this.m_uiWidth = width;
                this.m_uiHeight = height;
            }

            /// <summary>
            /// Returns the total number of pixels in the size.
            /// </summary>
            public ulong PixelCount
            {
                get
                {
                    // Both factors are uint, so the product is computed in 32 bits and wraps
                    // before it is widened to ulong. For example, 70000 x 70000 = 4.9e9 exceeds
                    // uint.MaxValue and wraps. Casting one factor to ulong first would keep the
                    // full value.
                    return this.m_uiWidth * this.m_uiHeight;
                }
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(Xmsl_Size value1, Xmsl_Size value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(Xmsl_Size value1, Xmsl_Size value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Less than operator.
            /// </summary>
            public static bool operator <(Xmsl_Size value1, Xmsl_Size value2)
            {
                // Sizes are ordered by area only, so 1920 x 1080 and 1080 x 1920 are neither less
                // nor greater, yet they are not equal.
                return value1.PixelCount < value2.PixelCount;
            }

            /// <summary>
            /// Greater than operator.
            /// </summary>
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
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_Size other = (Xmsl_Size)obj;
                return this.m_uiHeight == other.m_uiHeight && this.m_uiWidth == other.m_uiWidth;
            }
            public override int GetHashCode()
            {
                // Hashes height before width, the reverse of the order in the constructor. This is
                // consistent with Equals, which compares both fields.
                int hash = this.m_uiHeight.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiWidth.GetHashCode();
                return hash;
            }
            public override string ToString()
            {
                return string.Format("{0} x {1}", this.m_uiWidth, this.m_uiHeight);
            }
        }

        /// <summary>
        /// Specifies a rectangle in a 2D space.
        /// </summary>
        public struct Xmsl_Rect
        {
            /// <summary>
            /// The starting position of the rectangle.
            /// </summary>
            public Xmsl_Pos m_oPos;
            /// <summary>
            /// The size of the rectangle.
            /// </summary>
            public Xmsl_Size m_oSize;

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(Xmsl_Rect value1, Xmsl_Rect value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(Xmsl_Rect value1, Xmsl_Rect value2)
            {
                return value1.Equals(value2);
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
                Xmsl_Rect other = (Xmsl_Rect)obj;
                // Uses the == operators of Xmsl_Pos and Xmsl_Size, so a rectangle is equal only
                // when both its position and its size match exactly.
                return this.m_oPos == other.m_oPos && this.m_oSize == other.m_oSize;
            }
            public override int GetHashCode()
            {
                int hash = this.m_oPos.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_oSize.GetHashCode();
                return hash;
            }
            public override string ToString()
            {
                return string.Format("{0} @ {1}", this.m_oSize, this.m_oPos);
            }
        }

        /// <summary>
        /// Specifies the frame rate in a video mode.
        /// </summary>
        public struct Xmsl_FrameRate
        {
            /// <summary>
            /// The numerator of the video frame rate.
            /// </summary>
            public uint m_uiNumerator;
            /// <summary>
            /// The denominator of the video frame rate.
            /// </summary>
            public uint m_uiDenominator;
            /// <summary>
            /// Creates a new Xmsl_FrameRate.
            /// </summary>
            public Xmsl_FrameRate(uint numerator, uint denominator)
            {
                this.m_uiNumerator = numerator;
                this.m_uiDenominator = denominator;
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Less than operator.
            /// </summary>
            public static bool operator <(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                // A rate with a zero denominator is treated as larger than any valid rate. It is
                // never less than anything, and it is greater than any rate with a nonzero
                // denominator. When both denominators are zero, less-than is false.
                if (value1.m_uiDenominator == 0)
                {
                    return false;
                }
                if (value2.m_uiDenominator == 0)
                {
                    return true;
                }
                return ((double)value1.m_uiNumerator / value1.m_uiDenominator) < ((double)value2.m_uiNumerator / value2.m_uiDenominator);
            }

            /// <summary>
            /// Greater than operator.
            /// </summary>
            public static bool operator >(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                // Matches the less-than ordering: a zero denominator counts as the largest rate.
                // When both denominators are zero, greater-than returns true, so x > x holds for
                // such a value.
                if (value1.m_uiDenominator == 0)
                {
                    return true;
                }
                if (value2.m_uiDenominator == 0)
                {
                    return false;
                }
                return ((double)value1.m_uiNumerator / value1.m_uiDenominator) > ((double)value2.m_uiNumerator / value2.m_uiDenominator);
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
                Xmsl_FrameRate other = (Xmsl_FrameRate)obj;
                return this.m_uiNumerator == other.m_uiNumerator && this.m_uiDenominator == other.m_uiDenominator;
            }
            public override int GetHashCode()
            {
                int hash = this.m_uiNumerator.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiDenominator.GetHashCode();
                return hash;
            }
            public override string ToString()
            {
                // A zero denominator prints as "NaN" here, while AsDouble returns 0 for the same
                // value. The two disagree, so check which one a caller depends on.
                if (m_uiDenominator == 0)
                {
                    return "NaN";
                }
                // N2 uses the current culture and always shows two decimals. For example,
                // 60000/1001 prints as "59.94", or "59,94" under a culture that uses a comma as
                // the decimal separator.
                return string.Format("{0:N2}", (double)m_uiNumerator / m_uiDenominator);
            }

            /// <summary>
            /// Returns the FrameRate as a double value.
            /// </summary>
            public double AsDouble()
            {
                // Returns 0 instead of dividing by zero, so an unset rate reads as 0 fps.
                if (m_uiDenominator == 0)
                {
                    return 0;
                }
                return (double)m_uiNumerator / m_uiDenominator;
            }
        }

        /// <summary>
        /// Specifies the parameters of a video mode.
        /// </summary>
        public struct Xmsl_VideoMode
        {
            /// <summary>
            /// The size of the video frame.
            /// </summary>
            public Xmsl_Size m_oFrameSize;
            /// <summary>
            /// The frame rate of the video frame.
            /// </summary>
            public Xmsl_FrameRate m_oFrameRate;
            /// <summary>
            /// Miscellaneous flags packed in a bit field. Unused bits must be 0.
            /// </summary>
            public uint m_uiFlags;

            /// <summary>
            /// Indicates whether the video frame should be displayed interlaced.
            /// </summary>
            public bool m_bInterlaced
            {
                // Bit 0 of m_uiFlags is the interlaced flag.
                get { return (m_uiFlags & 0x1) != 0; }
                set
                {
                    if (value)
                        m_uiFlags |= 0x1;
                    else
                        m_uiFlags &= unchecked((uint)(~0x1));
                }
            }

            /// <summary>
            /// Indicates whether to use level B at 3G (unused at 6G and 12G).
            /// </summary>
            public bool m_bIs3GLevelB
            {
                // Bit 1 of m_uiFlags is the 3G level B flag.
                get { return (m_uiFlags & 0x2) != 0; }
                set
                {
                    if (value)
                        m_uiFlags |= 0x2;
                    else
                        m_uiFlags &= unchecked((uint)(~0x2));
                }
            }

            /// <summary>
            /// Specifies which transfer function to use.
            /// </summary>
            public Xmsl_TransferFunction m_eXferFunction
            {
                // Bits 2 and 3 of m_uiFlags hold the transfer function, so it can take the values
                // 0 to 3.
                get { return (Xmsl_TransferFunction)((m_uiFlags >> 2) & 0x3); }
                set
                {
                    // Clears bits 2 and 3 before writing. The mask on the next line discards any
                    // value bits above 3, so an out-of-range enum value is truncated rather than
                    // spilling into the color-space bits.
                    m_uiFlags &= unchecked((uint)~(0x3 << 2));
                    m_uiFlags |= (((uint)value) << 2) & (0x3 << 2);
                }
            }

            /// <summary>
            /// Specifies which color space to use.
            /// </summary>
            public Xmsl_ColorSpace m_eColorSpace
            {
                // Bits 4 and 5 of m_uiFlags hold the color space, so it can take the values 0 to
                // 3.
                get { return (Xmsl_ColorSpace)((m_uiFlags >> 4) & 0x3); }
                set
                {
                    // Clears bits 4 and 5, then writes only the low two bits of the value. Higher
                    // flag bits are left untouched.
                    m_uiFlags &= unchecked((uint)~(0x3 << 4));
                    m_uiFlags |= (((uint)value) << 4) & (0x3 << 4);
                }
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Less than operator.
            /// </summary>
            public static bool operator <(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
                // Modes are ordered by width first, then height, then the truncated integer frame
                // rate. The interlace, color-space and transfer flags are ignored, so two modes
                // can be unequal while neither is less than nor greater than the other.
                if (value1.m_oFrameSize.m_uiWidth == value2.m_oFrameSize.m_uiWidth)
                {
                    if (value1.m_oFrameSize.m_uiHeight == value2.m_oFrameSize.m_uiHeight)
                    {
                        // Integer division here truncates, so 30000/1001 (about 29.97) and 30/1
                        // (30) both give 29 and 30. But 60000/1001 and 59/1 both give 59, so
                        // neither mode is less than the other. As in Xmsl_FrameRate, a zero
                        // denominator counts as the largest rate.
                        if (value1.m_oFrameRate.m_uiDenominator == 0)
                        {
                            return false;
                        }
                        if (value2.m_oFrameRate.m_uiDenominator == 0)
                        {
                            return true;
                        }
                        return value1.m_oFrameRate.m_uiNumerator / value1.m_oFrameRate.m_uiDenominator <
                            value2.m_oFrameRate.m_uiNumerator / value2.m_oFrameRate.m_uiDenominator;
                    }
                    else
                    {
                        return value1.m_oFrameSize.m_uiHeight < value2.m_oFrameSize.m_uiHeight;
                    }
                }
                else
                {
                    return value1.m_oFrameSize.m_uiWidth < value2.m_oFrameSize.m_uiWidth;
                }
            }

            /// <summary>
            /// Greater than operator.
            /// </summary>
            public static bool operator >(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
                if (value1.m_oFrameSize.m_uiWidth == value2.m_oFrameSize.m_uiWidth)
                {
                    if (value1.m_oFrameSize.m_uiHeight == value2.m_oFrameSize.m_uiHeight)
                    {
                        // Uses the same truncated integer rate as the less-than operator, with the
                        // same handling of a zero denominator as the largest rate.
                        if (value2.m_oFrameRate.m_uiDenominator == 0)
                        {
                            return false;
                        }
                        if (value1.m_oFrameRate.m_uiDenominator == 0)
                        {
                            return true;
                        }
                        return value1.m_oFrameRate.m_uiNumerator / value1.m_oFrameRate.m_uiDenominator >
                            value2.m_oFrameRate.m_uiNumerator / value2.m_oFrameRate.m_uiDenominator;
                    }
                    else
                    {
                        return value1.m_oFrameSize.m_uiHeight > value2.m_oFrameSize.m_uiHeight;
                    }
                }
                else
                {
                    return value1.m_oFrameSize.m_uiWidth > value2.m_oFrameSize.m_uiWidth;
                }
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
                Xmsl_VideoMode other = (Xmsl_VideoMode)obj;
                // Compares the whole of m_uiFlags, so two modes that differ only in flag bits with
                // no property accessor here are still unequal.
                return this.m_oFrameSize == other.m_oFrameSize && this.m_oFrameRate == other.m_oFrameRate &&
                    this.m_uiFlags == other.m_uiFlags;
            }
            public override int GetHashCode()
            {
                int hash = this.m_oFrameSize.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_oFrameRate.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiFlags.GetHashCode();
                return hash;
            }
            public override string ToString()
            {
                return string.Format("Frame size = {0}, ", this.m_oFrameSize) +
                    string.Format("Frame rate = {0}, ", this.m_oFrameRate) +
                    string.Format("Interlaced = {0}, ", this.m_bInterlaced) +
                    string.Format("Is 3G Level B = {0}, ", this.m_bIs3GLevelB) +
                    string.Format("Color space = {0}, ", this.m_eColorSpace) +
                    string.Format("Transfer function = {0}", this.m_eXferFunction);
            }
        }

        /// <summary>
        /// Specifies the parameters of a video.
        /// </summary>
        public struct Xmsl_VideoParameters
        {
            /// <summary>
            /// The mode of the video signal.
            /// </summary>
            public Xmsl_VideoMode m_oMode;
            /// <summary>
            /// The pixel clock
            /// </summary>
            public uint m_uiPixelClock;
            /// <summary>
            /// The number of pixels on the horizontal front porch.
            /// </summary>
            public uint m_uiHorzFrontPorch;
            /// <summary>
            /// The number of pixels on the horizontal back porch.
            /// </summary>
            public uint m_uiHorzBackPorch;
            /// <summary>
            /// The number of pixels on the horizontal sync pulse.
            /// </summary>
            public uint m_uiHorzSync;
            /// <summary>
            /// The number of pixels on the vertical front porch.
            /// </summary>
            public uint m_uiVertFrontPorch;
            /// <summary>
            /// The number of pixels on the vertical back porch.
            /// </summary>
            public uint m_uiVertBackPorch;
            /// <summary>
            /// The number of pixels on the vertical sync pulse.
            /// </summary>
            public uint m_uiVertSync;
            /// <summary>
            /// Specifies whether the horizontal sync pulse is high.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bHorzSyncPolarity;
            /// <summary>
            /// Specifies whether the vertical sync pulse is high.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bVertSyncPolarity;

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(Xmsl_VideoParameters value1, Xmsl_VideoParameters value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(Xmsl_VideoParameters value1, Xmsl_VideoParameters value2)
            {
                return value1.Equals(value2);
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
                Xmsl_VideoParameters other = (Xmsl_VideoParameters)obj;
                return this.m_oMode == other.m_oMode && this.m_uiPixelClock == other.m_uiPixelClock &&
                    this.m_uiHorzFrontPorch == other.m_uiHorzFrontPorch && this.m_uiHorzBackPorch == other.m_uiHorzBackPorch &&
                    this.m_uiHorzSync == other.m_uiHorzSync && this.m_uiVertFrontPorch == other.m_uiVertFrontPorch &&
                    this.m_uiVertBackPorch == other.m_uiVertBackPorch && this.m_uiVertSync == other.m_uiVertSync &&
                    this.m_bHorzSyncPolarity == other.m_bHorzSyncPolarity && this.m_bVertSyncPolarity == other.m_bVertSyncPolarity;
            }
            public override int GetHashCode()
            {
                int hash = this.m_oMode.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiPixelClock.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiHorzFrontPorch.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiHorzBackPorch.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiHorzSync.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiVertFrontPorch.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiVertBackPorch.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiVertSync.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_bHorzSyncPolarity.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_bVertSyncPolarity.GetHashCode();
                return hash;
            }
            public override string ToString()
            {
                // The first fragment ends with "," and no space, so the text reads "PixelClock =
                // N,Horizontal...".
                return string.Format("Mode = {0}, PixelClock = {1},", this.m_oMode, this.m_uiPixelClock) +
                    string.Format("Horizontal front porch = {0}, Horizontal back porch = {1}, Horizontal sync = {2}, ",
                        this.m_uiHorzFrontPorch, this.m_uiHorzBackPorch, this.m_uiHorzSync) +
                    string.Format("Vertical front porch = {0}, Vertical back porch = {1}, Vertical sync = {2}, ",
                        this.m_uiVertFrontPorch, this.m_uiVertBackPorch, this.m_uiVertSync) +
                    "Horizontal Sync Polarity = " + (this.m_bHorzSyncPolarity ? "positive" : "negative") +
                    ", Vertical Sync Polarity = " + (this.m_bVertSyncPolarity ? "positive" : "negative");
            }
        }

        /// <summary>
        /// Specifies the audio parameters for input or output.
        /// Used by NS-HDSDIs units.
        /// </summary>
        [System.Serializable]
        public struct Xmsl_AudioParameters
        {
            /// <summary>
            /// The sample rate of the audio, in sample per second.
            /// </summary>
            public uint m_uiSampleRate;
            /// <summary>
            /// The size of one sample, in bytes.
            /// </summary>
            public uint m_uiSampleSize;
            /// <summary>
            /// The number of audio channels in the audio frame.
            /// </summary>
            public uint m_uiNbChannels;
            /// <summary>
            /// Indicates whether the audio is PCM or AES3.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsPcm;

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(Xmsl_AudioParameters value1, Xmsl_AudioParameters value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(Xmsl_AudioParameters value1, Xmsl_AudioParameters value2)
            {
                return value1.Equals(value2);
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
                Xmsl_AudioParameters other = (Xmsl_AudioParameters)obj;
                return this.m_uiSampleRate == other.m_uiSampleRate && this.m_uiSampleSize == other.m_uiSampleSize &&
                    this.m_uiNbChannels == other.m_uiNbChannels && this.m_bIsPcm == other.m_bIsPcm;
            }
            public override int GetHashCode()
            {
                int hash = m_uiSampleRate.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiSampleSize.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_uiNbChannels.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.m_bIsPcm.GetHashCode();
                return hash;
            }
            public override string ToString()
            {
                return string.Format("Sample rate = {0}, Sample size = {1}, ", this.m_uiSampleRate, this.m_uiSampleSize) +
                    string.Format("Number of channels = {0}, Is PCM = {1}", this.m_uiNbChannels, this.m_bIsPcm);
            }
        }

        /// <summary>
        /// Allows to configure audio and data overwrite of the selected input
        /// Used by NS-HDSDIs units.
        /// </summary>
        public struct Xmsl_InParamOverwrite
        {
            /// <summary>
            /// All state lives in this single packed uint, so the struct marshals to the native
            /// side as one 32-bit value. Equality and hashing use this raw value.
            /// </summary>
            uint rawValue;

            /// <summary>
            /// The required input index. If 0, it will be the Audio/Ancillary data of the clock provided input X2.
            /// If 1, it will be the Audio/Ancillary data VideoGenerator input X2.
            /// </summary>
            public uint m_uiInputIndex
            {
                // Bits 0 to 5 of rawValue hold the input index, so the index ranges from 0 to 63.
                get { return this.rawValue & 63u; }
                set
                {
                    // Values above 63 throw rather than being masked, so they cannot reach the
                    // master bit (bit 6).
                    if (value > 63u)
                        throw new ArgumentOutOfRangeException(nameof(this.m_uiInputIndex), "Value passed is greater than 63.");
                    rawValue &= ~63u;
                    rawValue |= value & 63u;
                }
            }

            /// <summary>
            /// Whether to select master mode on the input
            /// </summary>
            public bool m_uiMaster
            {
                // Bit 6 (value 64) of rawValue is the master flag.
                get { return (this.rawValue & 64u) != 0; }
                set
                {
                    if (value)
                        rawValue |= 64u;
                    else
                        rawValue &= ~64u;
                }
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(Xmsl_InParamOverwrite value1, Xmsl_InParamOverwrite value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(Xmsl_InParamOverwrite value1, Xmsl_InParamOverwrite value2)
            {
                return value1.Equals(value2);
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
                Xmsl_InParamOverwrite other = (Xmsl_InParamOverwrite)obj;
                // This is a double negation of the raw-value comparison, the same as testing
                // rawValue for equality.
                return !(this.rawValue != other.rawValue);
            }
            public override int GetHashCode()
            {
                return this.rawValue.GetHashCode();
            }
            public override string ToString()
            {
                return string.Format("Input index = {0}, Master mode enable = {1}", m_uiInputIndex, m_uiMaster);
            }
        }

        /// <summary>
        /// Specifies the parameters for AAC encoding, to pack in userdata with SetEncodingconfig.
        /// Used by NS-HDSDIs units.
        /// </summary>
        [System.Serializable]
        public partial struct Xmsl_AudioEncodingParam
        {
            /// <summary>
            /// Bitmask of the active parameters. Can be a combination of AudioEncodingActiveParams values.
            /// </summary>
            public AudioEncodingActiveParams m_uiActiveParams;
            /// <summary>
            /// Encoding rate, in bits per second.
            /// </summary>
            public uint m_uiBitRate;
            /// <summary>
            /// Encoding profile. Used by MPEG-AAC and MPEG-HEAAC.
            /// </summary>
            public Xmsl_AacProfile m_eProfile;
            /// <summary>
            /// Bit stream format. Used by all AAC.
            /// </summary>
            public Xmsl_AacStreamFormat m_eStreamFormat;
            /// <summary>
            /// Quality level. Used by CoreAudio-AAC.  MPEG-AAC uses this to determine m_bUseTns.
            /// </summary>
            public Xmsl_AacQualityLevel m_eQualityLevel;
            /// <summary>
            /// Use TNS to create sharper audio.  Used by MPEG-AAC.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bUseTns;
            /// <summary>
            /// Desired max latency.
            /// </summary>
            public uint m_uiMaxLatency;

            /// <summary>
            /// Inequality operator.
            /// </summary>
            public static bool operator !=(Xmsl_AudioEncodingParam value1, Xmsl_AudioEncodingParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equality operator.
            /// </summary>
            public static bool operator ==(Xmsl_AudioEncodingParam value1, Xmsl_AudioEncodingParam value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Any other active-params bits not checked below do not affect equality. No
            /// GetHashCode override is shown here, so the struct's hash may not follow this
            /// flag-aware equality.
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

                Xmsl_AudioEncodingParam other = (Xmsl_AudioEncodingParam)obj;

                // check if bitrate are different
                if ((this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate))
                    || (this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate) && this.m_uiBitRate != other.m_uiBitRate))
                {
                    return false;
                }

                // check if profile are different
                if ((this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile))
                    || (this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile) && this.m_eProfile != other.m_eProfile))
                {
                    return false;
                }

                // check if qualityLevels are different
                if ((this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel))
                    || (this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel) && this.m_eQualityLevel != other.m_eQualityLevel))
                {
                    return false;
                }

                // check if streamFormat are different
                if ((this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat))
                    || (this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat) && this.m_eStreamFormat != other.m_eStreamFormat))
                {
                    return false;
                }

                // check if useTNS are different
                if ((this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns))
                    || (this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns) && this.m_bUseTns != other.m_bUseTns))
                {
                    return false;
                }

                // check if maxlatency are different
                if ((this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency))
                    || (this.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency) && this.m_uiMaxLatency != other.m_uiMaxLatency))
                {
                    return false;
                }

                return true;
            }
        }

        public static int CombinePixelFormatAndColorSpace(Xmsl_PixelFormat pixelFormat, Xmsl_ColorSpace colorSpace)
        {
            // Packs the pixel format into the low 16 bits and the color space into the bits above
            // them. For example, format 3 with color space 2 gives 0x00020003 = 131075. Format
            // bits above 0xFFFF are dropped, so only formats that fit in 16 bits survive the round
            // trip.
            return ((int)pixelFormat & 0xFFFF) | ((int)colorSpace << 16);
        }
        public static void ExtractPixelFormatAndColorSpaceFromCombined(int combined, out Xmsl_PixelFormat pixelFormat, out Xmsl_ColorSpace colorSpace)
        {
            // Reverses CombinePixelFormatAndColorSpace: the low 16 bits are the format. For
            // 131075, the format is 3 and the color space is 2.
            pixelFormat = (Xmsl_PixelFormat)(combined & 0xFFFF);
            // This is an arithmetic shift on int, so a negative combined value gives a negative
            // color space. A value made by CombinePixelFormatAndColorSpace with a color space that
            // fits in 15 bits never has the sign bit set.
            colorSpace = (Xmsl_ColorSpace)(combined >> 16);
        }

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Xmsl_GetAudioInputHistograms")]
        static extern LowLevelReturnCode Xmsl_GetAudioInputHistogramsPrivate(IntPtr hSession, uint uiAinIndex, uint uiNbChannels, [MarshalAs(UnmanagedType.LPArray)] byte[] auiData);
        public static LowLevelReturnCode Xmsl_GetAudioInputHistograms(IntPtr hSession, uint uiAinIndex, uint uiNbChannels, byte[] auiData)
        {
            // Guards the native call: the library writes 100 entries per channel into the array,
            // so a shorter array would let it write past the end. For 2 channels the array must
            // hold exactly 200 entries. The check also throws when the array is longer, and a null
            // array throws NullReferenceException before the native call is made.
            if (auiData.Length != 100 * uiNbChannels) throw new ArgumentException($"The length of the Audio Histogram array must be equal to {100 * uiNbChannels} (100 * uiNbChannels).");
            return Xmsl_GetAudioInputHistogramsPrivate(hSession, uiAinIndex, uiNbChannels, auiData);
        }

        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Xmsl_GetAudioInputHistograms16")]
        static extern LowLevelReturnCode Xmsl_GetAudioInputHistograms16Private(IntPtr hSession, uint uiAinIndex, uint uiNbChannels, [MarshalAs(UnmanagedType.LPArray)] ushort[] auiData);
     
        public static LowLevelReturnCode Xmsl_GetAudioInputHistograms16(IntPtr hSession, uint uiAinIndex, uint uiNbChannels, ushort[] auiData)
        {
            // Same rule as the byte version, counted in ushort elements rather than bytes: 8
            // channels need an array of exactly 800 ushorts, which is 1600 bytes.
            if (auiData.Length != 100 * uiNbChannels) throw new ArgumentException($"The length of the Audio Histogram array must be equal to {100 * uiNbChannels} (100 * uiNbChannels).");
            return Xmsl_GetAudioInputHistograms16Private(hSession, uiAinIndex, uiNbChannels, auiData);
        }


        [DllImport("libxmsl", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Xmsl_GetAudioDecoderHistograms")]
        static extern LowLevelReturnCode Xmsl_GetAudioDecoderHistogramsPrivate(ulong hModule, uint uiNbChannels, [MarshalAs(UnmanagedType.LPArray)] byte[] auiData);
        public static LowLevelReturnCode Xmsl_GetAudioDecoderHistograms(ulong hModule, uint uiNbChannels, byte[] auiData)
        {
            // Same length rule for the decoder histograms: 100 byte entries per channel, so 6
            // channels need exactly 600 entries. With 0 channels only an empty array passes.
            if (auiData.Length != 100 * uiNbChannels) throw new ArgumentException($"The length of the Audio Histogram array must be equal to {100 * uiNbChannels} (100 * uiNbChannels).");
            return Xmsl_GetAudioDecoderHistogramsPrivate(hModule, uiNbChannels, auiData);
        }
    }
}
