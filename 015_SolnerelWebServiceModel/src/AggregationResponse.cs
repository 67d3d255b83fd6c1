using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response to the AggregationRequest.
    /// </summary>
    [DataContract][Api(Description="Response to the AggregationRequest")]
    public class AggregationResponse
    {
        /// <summary>
        /// Detailed results of the operation.
        /// </summary>
        [DataMember][ApiMember(Name="Result", Description="Detailed results of the operation.", IsRequired=true)]
        public Result Result { get; set; }

        /// <summary>
        /// Aggregation configuration details.
        /// </summary>
        [DataMember][ApiMember(Name="CompleteDetailsList", Description="The aggregation configurations.", IsRequired=true)]
        public AggregationConfigDetails AggregationDetails { get; set; } = null;
    }
}
