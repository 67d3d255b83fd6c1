using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Retrieves all thumbnail previews from the transmitter input ports.
    /// </summary>
    [Route("/api/thumbnails", "GET",  Summary = "Retrieves all thumbnail previews from the transmitter input ports.")]
	[DataContract]
	public class RetrieveAllThumbnailsRequest : IReturn<RetrieveAllThumbnailsResponse>
	{	}
}
