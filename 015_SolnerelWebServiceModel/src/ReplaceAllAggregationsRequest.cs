using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Replaces the aggregations on a receiver.
    /// </summary>
    [Route("/api/rx/aggregations", "PUT",  Summary = "Replaces all aggregation configurations on a receiver.")]
	[DataContract]
	public class ReplaceAllAggregationsRequest : IReturn<ResultResponse>
	{
		/// <summary>
		/// The list of aggregated configurations to replace the existing set of configurations.
		/// </summary>
        [DataMember][ApiMember(Name="AggregationsList", Description="List of aggregation configurations.", AllowMultiple = true, IsRequired=true)]
        public List<AggregationConfigDetails> AggregationsList { get; set; }
	}
}
