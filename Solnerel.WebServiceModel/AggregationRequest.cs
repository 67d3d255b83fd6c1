/*
 * Defines GET and DELETE on /api/rx/aggregations/{AggregationId}. Both verbs share one request
 * DTO, so only the HTTP method tells the two operations apart. Both answer with
 * AggregationResponse, which holds a single Result and the details of one aggregation.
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
	[Route("/api/rx/aggregations/{AggregationId}", "GET, DELETE", Summary = "Retrieves an aggregation configuration on a receiver.", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.")]
	[DataContract]
	public class AggregationRequest : IReturn<AggregationResponse>
	{
		/// <summary>
		/// Filled from the {AggregationId} path segment.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "AggregationId", Description = "Identifier of the aggregation configuration.", IsRequired = true)]
		public string AggregationId { get; set; }
	}

	[Serializable]
	[Api(Description = "Response to the AggregationRequest")]
	[DataContract]
	public class AggregationResponse
	{
		[DataMember]
		[ApiMember(Name = "Result", Description = "Detailed results of the operation.", IsRequired = true)]
		public Result Result { get; set; }

		/// <summary>
		/// Holds a single configuration, unlike the list in the listing response.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "CompleteDetailsList", Description = "The aggregation configurations.", IsRequired = true)]
		public AggregationConfigDetails AggregationDetails { get; set; }
	}
}
