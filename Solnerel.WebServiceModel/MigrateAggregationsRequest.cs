/*
 * Request DTO for PUT /api/rx/aggregations/migrateall. It has no fields because the route alone
 * triggers moving user-saved aggregation configurations to a shared location, and it returns a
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
	[Route("/api/rx/aggregations/migrateall", "PUT", Summary = "Migrates user saved aggregation configurations to new location, making them visible by all.", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.")]
	[DataContract]
	public class MigrateAggregationsRequest : IReturn<ResultResponse>
	{
	}
}
