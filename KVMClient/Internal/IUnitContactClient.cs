using System.Threading;
using System.Threading.Tasks;

namespace KVMClient.Internal
{
	/// <summary>
	/// Interface to a class that simplifies contacting other units
	/// and getting their core discovery identification information.
	/// </summary>
	/// <remarks>
	/// This interface was different than the default IUnitNotifier and IUnitNotifierAuth,
	/// because ServiceStack architecture over HTTP and across websites cannot be patched
	/// for permanent basic authentication, so we might call any number of variants before
	/// finding one that works.  This hides the implemented here as many variations
	/// as needed to find one that eventually works.
	/// 
	/// We also have a different response structure below.
	/// </remarks>
	internal interface IUnitContactClient
	{
		/// <summary>
		/// Contacts the unit asynchronously in preparation to add it.
		/// </summary>
		/// <param name="unitTypeUrn">An optional paramater to use to indicate the unit type.
		/// This is key for fetching a login screen for legacy units.</param>
		/// <param name="uri">The unit address / port to connect to.</param>
		/// <param name="cancellationToken">The cancellation token for cancelling the task.</param>
		/// <returns></returns>
		Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken);
	}
}
