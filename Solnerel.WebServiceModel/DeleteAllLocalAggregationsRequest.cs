/*
 * Request DTO for DELETE /api/rx/local_aggregations. It has no members because the route alone
 * selects the removal of the local aggregation configurations, and it returns a ResultResponse.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack.DataAnnotations;
using ServiceStack.Web;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Route("/api/rx/local_aggregations", "DELETE", Summary = "Deletes all local aggregation configurations on a receiver.", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.")]
	[DataContract]
	public class DeleteAllLocalAggregationsRequest : IReturn<ResultResponse>
	{
	}
}
