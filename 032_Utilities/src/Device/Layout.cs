/*
 * Grid shapes as single-bit values; DualMask covers the low four bits and QuadMask the high four.
 */
namespace Utilities.Device
{
    // Must stay power of 2.
    public enum Layout
    {
        Unknown = 0,

        L1x2 = 0x02,
        L2x1 = 0x04,
        DualMask = 0x0F,

        L3x1 = 0x10,
        L2x2 = 0x20,

        L4x1 = 0x80,
        QuadMask = 0xF0,

        NoMask = 0xFF
    }
}
