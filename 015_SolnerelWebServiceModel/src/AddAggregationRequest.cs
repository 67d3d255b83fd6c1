using System;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Adds a new aggregation configuration on a receiver.
    /// </summary>
    [Route("/api/rx/aggregations/{AggregationId}", "POST", Summary = "Retrieves an aggregation configuration on a receiver.")]
    [DataContract]
    public class AddAggregationRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Identifier of the aggregation configuration to be added.
        /// </summary>
        [DataMember][ApiMember(Name = "AggregationId", Description = "Identifier of the aggregation configuration to retrieve.", IsRequired = true)]
        public String AggregationId { get; set; }

        /// <summary>
        /// The name of the aggregation configuration to be added.
        /// </summary>
        [DataMember][ApiMember(Name = "Name", Description = "Name of the aggregation configuration.", IsRequired = true)]
        public String Name { get; set; }

        /// <summary>
        /// The connection mapping of the aggregated configuration to be added.
        /// </summary>
        [DataMember][ApiMember(Name = "Mapping", Description = "The connection mapping of the aggregated configuration to update.", IsRequired = true)]
        public ConnectionMapping Mapping { get; set; }
    }
}
