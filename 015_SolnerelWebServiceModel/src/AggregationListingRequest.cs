using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Retrieves the list of aggregation configurations on a receiver.
    /// </summary>
    [Route("/api/rx/aggregations", "GET", Summary = "Retrieves the list of aggregation configurations on a receiver.")]
	[DataContract]
	public class AggregationListingRequest : IReturn<AggregationListingResponse>
	{
        /// <summary>
        /// Indicates which types of aggregation configurations are requested. When migration is in process, both new type and legacy can be requested. Defaults to new type only.
        /// </summary>
		[DataMember]
        public AggregationContentsRequestType AggregationContentType { get; set; } = AggregationContentsRequestType.New;
	}
}
