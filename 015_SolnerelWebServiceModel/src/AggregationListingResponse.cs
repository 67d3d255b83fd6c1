using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response to the AggregationListingRequest.
    /// </summary>
    [DataContract][Api(Description="Response to the AggregationListingRequest")]
    public class AggregationListingResponse
    {
        /// <summary>
        /// Detailed results of the operation.
        /// </summary>
        [DataMember][ApiMember(Name="Result", Description="Detailed results of the operation.", IsRequired=true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// The list of aggregation configurations.
        /// </summary>
        [DataMember][ApiMember(Name="SummarizedList", Description="List of aggregation configurations summary.", AllowMultiple = true, IsRequired=true)]
        public List<KeyValuePair<string, string>> SummarizedList { get; set; } = null;

        /// <summary>
        /// The list of aggregation configurations.
        /// </summary>
        [DataMember][ApiMember(Name="CompleteDetailsList", Description="List of detailed aggregation configurations.", AllowMultiple = true, IsRequired=true)]
        public List<AggregationConfigDetails> CompleteDetailsList { get; set; } = null;
    }
}
