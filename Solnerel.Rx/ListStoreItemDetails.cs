/*
 * Abstract base for item details; each subclass supplies its own DeepClone.
 */
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal abstract class ListStoreItemDetails : IDeepCloneable
    {
        public abstract object DeepClone();
    }
}
