/*
 * Defines GET /api/rx/local_aggregations, which takes no parameters. The response groups the
 * local, per-user aggregation configurations by username.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Route("/api/rx/local_aggregations", "GET", Summary = "Retrieves the list of local, per-user aggregation configurations on a receiver.")]
	[DataContract]
	public class RetrieveLocalAggregationsRequest : IReturn<RetrieveLocalAggregationsResponse>
	{
	}

	[Serializable]
	[Api(Description = "Response to the RetrieveLocalAggregationsRequest")]
	[DataContract]
	public class RetrieveLocalAggregationsResponse
	{
		[DataMember]
		[ApiMember(Name = "Result", Description = "Detailed results of the operation.", IsRequired = true)]
		public Result Result { get; set; }

		/// <summary>
		/// Each key is a username, and each value is that user's list of configurations, in the
		/// same AggregationConfigDetails form used by the other aggregation DTOs.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "LocalAggregationsList", Description = "Dictionary of lists of local, per-user aggregation configurations, indexed by username.", IsRequired = true, AllowMultiple = true)]
		public Dictionary<string, List<AggregationConfigDetails>> LocalAggregationsPerUser { get; set; }
	}
}
