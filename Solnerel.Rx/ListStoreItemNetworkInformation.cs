using Solnerel.Types;

namespace Solnerel.Rx
{
	/// <summary>
	/// Network Information base class inheriting the deep cloning behavior for convenience.
	/// </summary>
	internal abstract class ListStoreItemNetworkInformation : IDeepCloneable
	{
		#region Deep-Cloning
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new deep copy of this object.</returns>
		public abstract object DeepClone();
		#endregion
	}
}
