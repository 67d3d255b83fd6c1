/*
 * Base for an item's detail object; each subclass supplies DeepClone.
 */
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal abstract class ListStoreItemDetails : IDeepCloneable
    {
        public abstract object DeepClone();

        protected ListStoreItemDetails()
        {
        }
    }
}
