/*
 * Bit flags that place text on a display. Vertical alignment uses bits 0–2, horizontal alignment
 * bits 4–6 and offset size bits 8–11, so one member from each group can be ORed together. For
 * example, Bottom|Right|SmallOffset is 4+64+256 = 324. OffsetMask (0xF00) isolates the offset
 * bits.
 */
using System;

using Solnerel.Device;

namespace Solnerel.Rx
{
    [Flags]
    public enum TextOnDisplayLocation : int
    {
        // Vertical Alignment:
        Top         = 1 << 0,
        Middle      = 1 << 1,
        Bottom      = 1 << 2,

        // Horizontal Alignment:
        Left        = 1 << 4,
        Center      = 1 << 5,
        Right       = 1 << 6,

        // Offset:
        SmallOffset         = 1 << 8,
        MediumOffset        = 1 << 9,
        LargeOffset        = 1 << 10,
        XLargeOffset        = 1 << 11,

        // Composite Values:
        OffsetMask          = SmallOffset | MediumOffset | LargeOffset | XLargeOffset,
    }

    /// <summary>
    /// Values fall from 36 for XSmall to 6 for XLarge, so a larger size name carries a smaller
    /// number.
    /// </summary>
    public enum TextOnDisplayScreenHeightFontRatio : int
    {
        XSmall = 36,
        Small = 24,
        Medium = 18,
        Large = 12,
        XLarge = 6,
    }
} // namespace Solnerel.Rx
