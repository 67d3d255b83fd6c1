/*
 * Request DTO for PUT /api/rx/aggregations. It sends the full list of aggregation configurations
 * that will replace those on the receiver, and it returns a ResultResponse.
 */
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack.DataAnnotations;
using ServiceStack.Web;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Route("/api/rx/aggregations", "PUT", Summary = "Replaces all aggregation configurations on a receiver.", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.")]
	[DataContract]
	public class ReplaceAllAggregationsRequest : IReturn<ResultResponse>
	{
		/// <summary>
		/// Uses AggregationConfigDetails, the same type the listing response returns, so a listing
		/// can be edited and sent back.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "AggregationsList", Description = "List of aggregation configurations.", IsRequired = true, AllowMultiple = true)]
		public List<AggregationConfigDetails> AggregationsList { get; set; }
	}
}
