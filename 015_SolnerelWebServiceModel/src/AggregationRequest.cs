using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Retrieves (by GET) or deletes (by DELETE) an aggregation configuration on a receiver.
    /// </summary>
    [Route("/api/rx/aggregations/{AggregationId}", "GET, DELETE", Summary = "Retrieves an aggregation configuration on a receiver.")]
	[DataContract]
	public class AggregationRequest : IReturn<AggregationResponse>
	{
		/// <summary>
		/// Identifier of the aggregation configuration to retrieve or delete.
		/// </summary>
		[DataMember][ApiMember(Name = "AggregationId", Description = "Identifier of the aggregation configuration.", IsRequired = true)]
		public string AggregationId { get; set; }
	}
}
