/*
 * Priorities for connectable item work; with no explicit values they run from 0 (Volatile) to 7
 * (ConnectableStateUpdate) in declaration order.
 */
namespace Solnerel.Rx
{
    public enum ConnectableItemPriority : int
    {
        Volatile,
        Aggregation,
        Network,
        CommonSettings,
        CommonInformation,
        TxMonitorTransmittersCollection,
        TxMonitorTransmitterUpdate,
        ConnectableStateUpdate,
    }
} // namespace Solnerel.Rx
