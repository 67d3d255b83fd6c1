/*
 * Response envelope that pairs an AggregateResult with the ServiceStack ResponseStatus. The
 * point-to-point switch request and both bulk syslog PUT requests declare it as their reply type
 * through IReturn.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Api("Response holding the results accumulated while processing the request.")]
    public class AggregateResultResponse
    {
        [DataMember]
        [ApiMember(Name = "AggregateResult", Description = "Results accumulated during the operation.", IsRequired = true)]
        public AggregateResult AggregateResult { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
