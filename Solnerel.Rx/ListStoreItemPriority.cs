/*
 * Priorities for list store item work, from 0 (RxSettings) to 4 (Network) in declaration order.
 */
namespace Solnerel.Rx
{
    public enum ListStoreItemPriority : int
    {
        RxSettings,
        CommonInformation,
        ConnectableItemCollectionChanged,
        ConnectableItemUpdate,
        Network,
    }
} // namespace Solnerel.Rx
