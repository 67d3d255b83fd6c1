/*
 * Flags describing how an item changed; members combine, so Added|Updated is 5.
 */
using System;

namespace Solnerel.Rx
{
    [Flags]
    internal enum ItemChangeType
    {
        None = 0,
        Added = 1 << 0,
        Removed = 1 << 1,
        Updated = 1 << 2,
    }
} // namespace Solnerel.Rx
