using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response to RetrieveDisplayOutputLayoutRegionsRequest
    /// </summary>
    [DataContract][Api(Description="Response to the RetrieveAllLanguagesAndKeyboardsRequest")]
    public class RetrieveDisplayOutputLayoutRegionsResponse
    {
        /// <summary>
        /// The requested display output regions.
        /// </summary>
        [DataMember][ApiMember(Name="DisplayOutputLayoutRegions", Description="The requested display output regions.", IsRequired=true)]
        public DisplayOutputLayoutRegions DisplayOutputLayoutRegions { get; set; }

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
