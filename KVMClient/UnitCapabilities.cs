using System;

namespace KVMClient
{
	/// <summary>
	/// Basic capability indications about a unit
	/// </summary>
	[Flags]
	public enum UnitCapabilities
	{
		/// <summary>
		/// Not providing capabilities
		/// </summary>
		Unknown = 0,
		
		/// <summary>
		/// Has decode capabilities
		/// </summary>
		CanDecode = 1,
		
		/// <summary>
		/// Has encode capabilities
		/// </summary>
		CanEncode = 2,
	}
}
