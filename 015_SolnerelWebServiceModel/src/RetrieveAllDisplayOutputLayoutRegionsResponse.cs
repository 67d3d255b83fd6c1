using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response to RetrieveAllDisplayOutputLayoutRegionsRequest
    /// </summary>
    [DataContract][Api(Description="Response to RetrieveAllDisplayOutputLayoutRegionsRequest")]
    public class RetrieveAllDisplayOutputLayoutRegionsResponse
    {
        /// <summary>
        /// The requested display output regions.
        /// </summary>
        [DataMember][ApiMember(Name="AllDisplayOutputLayoutRegions", Description="The list of all display output regions.", AllowMultiple = true, IsRequired=true)]
        public List<DisplayOutputLayoutRegions> AllDisplayOutputLayoutRegions { get; set; }

        /// <summary>
        /// Detailed results of the operation.
        /// </summary>
        [DataMember][ApiMember(Name="Result", Description="Detailed results of the operation.", IsRequired=true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// The status of the response.
        /// </summary>
        [DataMember][ApiMember(Name="ResponseStatus", Description="Status of the response.", IsRequired=true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
