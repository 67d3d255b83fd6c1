/*
 * Shared reply for command-style requests such as reboot, log deletion, identification mode and
 * the single syslog PUTs. It carries one Result plus a ResponseStatus, which ServiceStack fills
 * when the service throws.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Api("Response to a request.")]
    public class ResultResponse
    {
        [DataMember]
        [ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
        public Result Result { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
