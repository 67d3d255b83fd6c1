/*
 * Abstract base for per-item network data that each subclass deep-clones.
 */
using Solnerel.Types;

namespace Solnerel.Rx
{
	internal abstract class ListStoreItemNetworkInformation : IDeepCloneable
	{
		protected ListStoreItemNetworkInformation()
		{
		}

		public abstract object DeepClone();
	}
}
