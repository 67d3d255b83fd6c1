/*
 * Defines GET /api/rx/aggregations. The request chooses which listing to build, and the response
 * carries up to two views of the receiver's aggregation configurations: a summary as string pairs
 * and the full details. The IReturn on the request ties it to AggregationListingResponse for typed
 * clients.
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
	[Route("/api/rx/aggregations", "GET", Summary = "Retrieves the list of aggregation configurations on a receiver.")]
	[DataContract]
	public class AggregationListingRequest : IReturn<AggregationListingResponse>
	{
		/// <summary>
		/// Defaults to SummarizedAndCompleteDetailsList, so a caller that omits it asks for both
		/// lists. It has no ApiMember description in the API metadata.
		/// </summary>
		[DataMember]
		public AggregationContentsRequestType AggregationContentType { get; set; } = AggregationContentsRequestType.SummarizedAndCompleteDetailsList;
	}

	[Serializable]
	[Api(Description = "Response to the AggregationListingRequest")]
	[DataContract]
	public class AggregationListingResponse
	{
		[DataMember]
		[ApiMember(Name = "Result", Description = "Detailed results of the operation.", IsRequired = true)]
		public AggregateResult Result { get; set; }

		/// <summary>
		/// This is a list of key/value pairs rather than a dictionary, so entry order is kept and a
		/// key may appear more than once.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "SummarizedList", Description = "List of aggregation configurations summary.", IsRequired = true, AllowMultiple = true)]
		public List<KeyValuePair<string, string>> SummarizedList { get; set; }

		[DataMember]
		[ApiMember(Name = "CompleteDetailsList", Description = "List of detailed aggregation configurations.", IsRequired = true, AllowMultiple = true)]
		public List<AggregationConfigDetails> CompleteDetailsList { get; set; }
	}
}
