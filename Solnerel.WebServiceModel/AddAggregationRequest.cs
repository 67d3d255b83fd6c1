/*
 * Request DTO for POST /api/rx/aggregations/{AggregationId}. It carries an aggregation's
 * identifier, its name and its connection mapping, and a ServiceStack typed client gets a
 * ResultResponse back. Because the class is a DataContract, only members marked DataMember are
 * serialized.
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
	[Route("/api/rx/aggregations/{AggregationId}", "POST", Summary = "Retrieves an aggregation configuration on a receiver.", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.")]
	[DataContract]
	public class AddAggregationRequest : IReturn<ResultResponse>
	{
		/// <summary>
		/// The {AggregationId} segment of the route binds to this property by name.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "AggregationId", Description = "Identifier of the aggregation configuration to retrieve.", IsRequired = true)]
		public string AggregationId { get; set; }

		[DataMember]
		[ApiMember(Name = "Name", Description = "Name of the aggregation configuration.", IsRequired = true)]
		public string Name { get; set; }

		[DataMember]
		[ApiMember(Name = "Mapping", Description = "The connection mapping of the aggregated configuration to update.", IsRequired = true)]
		public ConnectionMapping Mapping { get; set; }
	}
}
