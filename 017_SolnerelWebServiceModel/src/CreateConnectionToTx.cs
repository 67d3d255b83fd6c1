/*
 * Request and reply pair for the simple connect call. A PUT to /api/rx/connect names one
 * transmitter by address and serial number. The reply returns the resulting device Context, the
 * accumulated AggregateResult and a ResponseStatus. The advanced connect request returns this same
 * reply type.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/rx/connect", "PUT", Summary = "Instructs the receiver to connect to a specific transmitter.")]
    public class CreateConnectionToTx : IReturn<CreateConnectionToTxResponse>
    {
        /// <summary>
        /// The address is sent as a string, so this DTO does no IP parsing or validation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Address", Description = "IP address of the transmitter.", IsRequired = true)]
        public string Address { get; set; }

        [DataMember]
        [ApiMember(Name = "SerialNumber", Description = "Serial number of the transmitter.", IsRequired = true)]
        public string SerialNumber { get; set; }
    }

    [DataContract]
    [Api("Response to the CreateConnectionToTx request.")]
    public class CreateConnectionToTxResponse
    {
        [DataMember]
        [ApiMember(Name = "Context", Description = "The device context once the connection request is processed.", IsRequired = true)]
        public Context Context { get; set; }

        [DataMember]
        [ApiMember(Name = "Result", Description = "Results accumulated while performing the operation.", IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// ServiceStack fills a response property with this name and type with error details when
        /// the service throws, so typed clients read failures from here.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
