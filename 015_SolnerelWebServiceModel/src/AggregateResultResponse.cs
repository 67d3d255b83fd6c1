using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response holding the results accumulated while processing the request.
    /// </summary>
    [DataContract][Api(Description="Response holding the results accumulated while processing the request.")]
    public class AggregateResultResponse
    {
        /// <summary>
        /// Results accumulated during the operation.
        /// </summary>
        [DataMember][ApiMember(Name="AggregateResult", Description="Results accumulated during the operation.", IsRequired=true)]
        public AggregateResult AggregateResult { get; set; }

        /// <summary>
        /// The status of the response.
        /// </summary>
        [DataMember][ApiMember(Name="ResponseStatus", Description="Status of the response.", IsRequired=true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
