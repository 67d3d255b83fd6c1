/*
 * Bit flags for Tx information; None is 0, InitializingInput is 1.
 */
using System;

namespace Solnerel.Types
{
    [Flags]
    public enum TxInformationFlags
    {
        None = 0,
        InitializingInput = 1
    }
}
