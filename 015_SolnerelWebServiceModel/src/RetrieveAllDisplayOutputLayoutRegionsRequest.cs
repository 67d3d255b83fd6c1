using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Retrieves the list of all display output layout regions.
    /// </summary>
    [Route("/api/rx/output_layouts", "GET",  Summary = "Retrieves the list of all display output layout regions.")]
	[DataContract]
	public class RetrieveAllDisplayOutputLayoutRegionsRequest : IReturn<RetrieveAllDisplayOutputLayoutRegionsResponse>
	{
	}
}
