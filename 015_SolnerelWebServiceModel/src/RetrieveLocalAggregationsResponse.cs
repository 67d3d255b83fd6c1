using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response to the RetrieveLocalAggregationsRequest.
    /// </summary>
    [DataContract][Api(Description="Response to the RetrieveLocalAggregationsRequest")]
    public class RetrieveLocalAggregationsResponse
    {
        /// <summary>
        /// Detailed results of the operation.
        /// </summary>
        [DataMember][ApiMember(Name="Result", Description="Detailed results of the operation.", IsRequired=true)]
        public Result Result { get; set; }

        /// <summary>
        /// The dictionnary of lists of local aggregation configurations per username.
        /// </summary>
        [DataMember][ApiMember(Name="LocalAggregationsList", Description="Dictionary of lists of local, per-user aggregation configurations, indexed by username.", AllowMultiple = true, IsRequired=true)]
        public Dictionary<String, List<AggregationConfigDetails>> LocalAggregationsPerUser { get; set; } = null;
    }
}
