/*
 * Flag set of left and right modifier keys, one bit each from 0x100 upward, so keys can be
 * combined with OR.
 */
using System;

namespace Solnerel.Rx
{
    [Flags]
    public enum DeadKey
    {
        None = 0x000,
        LeftControl = 0x100,
        LeftShift = 0x200,
        LeftAlt = 0x400,
        LeftMeta = 0x800,
        RightControl = 0x1000,
        RightShift = 0x2000,
        RightAlt = 0x4000,
        RightMeta = 0x8000
    }
}
