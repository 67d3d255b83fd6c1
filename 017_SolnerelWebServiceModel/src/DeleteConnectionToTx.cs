/*
 * Disconnect counterpart of the connect request. It uses DELETE on the same /api/rx/connect path,
 * so the HTTP verb decides which class binds. The reply carries Context, AggregateResult and
 * ResponseStatus, like the connect reply.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/rx/connect", "DELETE", Summary = "Instructs the receiver to disconnect from a specific transmitter.")]
    public class DeleteConnectionToTx : IReturn<DeleteConnectionToTxResponse>
    {
        [DataMember]
        [ApiMember(Name = "SerialNumber", Description = "Serial number of the transmitter.", IsRequired = true)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// This property is still a DataMember, so it is still serialized and bound from requests.
        /// The Obsolete attribute only raises compiler warnings where C# code reads or writes it.
        /// </summary>
        [DataMember]
        [Obsolete("No more necessary.")]
        [ApiMember(Name = "Address", Description = "IP address of the transmitter.", IsRequired = true)]
        public string Address { get; set; }            
    }

    [DataContract]
    [Api("Response to the DeleteConnectionToTx request.")]
    public class DeleteConnectionToTxResponse
    {
        [DataMember]
        [ApiMember(Name = "Context", Description = "Device context once the operation is completed.", IsRequired = true)]
        public Context Context { get; set; }

        [DataMember]
        [ApiMember(Name = "Result", Description = "Results accumulated while performing the operation.", IsRequired = true)]
        public AggregateResult Result { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
