/*
 * Adds or removes volatile aggregations and sets or resets ConnectableState flags. Aggregations
 * are added from a details object and removed by their string ID.
 */
using Solnerel.Types;

namespace Solnerel.Rx
{
    public interface IConnectableItemControllerClient
    {
        void AddVolatileAggregation(VolatileAggregationConfigDetails aggregationConfigDetails);

        void RemoveVolatileAggregation(string aggregationId);

        void SetConnectableStateFlag(ConnectableState connectableState);

        /// <summary>
        /// This overload takes an id and so applies the flag to one identified item; the overload
        /// without an id names no item.
        /// </summary>
        void SetConnectableStateFlag(ConnectableState connectableState, string id);

        void ResetConnectableStateFlag(ConnectableState connectableState);

        void ResetConnectableStateFlag(ConnectableState connectableState, string id);
    } // IConnectableItemControllerClient
} // namespace Solnerel.Rx
