/*
 * Abstract base for per-item settings that each subclass deep-clones.
 */
using Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Rx
{
	internal abstract class ListStoreItemSettings : IDeepCloneable
	{
		protected ListStoreItemSettings()
		{
		}

		public abstract object DeepClone();
	}
}
