/*
 * Values follow declaration order from zero: LogOff is 0, TxUpdate 4.
 */
using System.Collections.Concurrent;

namespace Solnerel.Rx {
    internal enum TransmitterMonitorPriority {
        LogOff,
        AggregationUpdate,
        Remove,
        Add,
        TxUpdate,
    }
}
