/*
 * Request DTO for DELETE /api/rx/aggregations. It has no members because the route alone selects
 * the operation, which removes the aggregation configurations on the receiver and returns a
 * ResultResponse.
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
	[Route("/api/rx/aggregations", "DELETE", Summary = "Deletes all aggregation configurations on a receiver.", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.")]
	[DataContract]
	public class DeleteAllAggregationsRequest : IReturn<ResultResponse>
	{
	}
}
