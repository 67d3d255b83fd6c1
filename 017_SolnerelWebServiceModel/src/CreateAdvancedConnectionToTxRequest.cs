/*
 * PUT request for an advanced receiver-to-transmitter connection described by a ConnectionMapping.
 * It reuses CreateConnectionToTxResponse, so callers read back the same Context, AggregateResult
 * and ResponseStatus as with the simple connect request.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/rx/advanced_connect", "PUT", Summary = "Creates an advanced connection between the receiver and one or more transmitters.")]
    public class CreateAdvancedConnectionToTxRequest : IReturn<CreateConnectionToTxResponse>
    {
        [DataMember]
        [ApiMember(Name = "ConnectionMapping", Description = "Representation of the connection between the receiver and transmitters.", IsRequired = true)]
        public ConnectionMapping ConnectionMapping { get; set; }
    }
}
