using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Request to connect or modify the connection of a receiver to a transmitter.
    /// </summary>
    [DataContract]
    [Route("/api/rx/connect/switch", "PUT", Summary = "Modifies the connection of the receiver from an already-connected transmitter to another transmitter.")]
    public class ModifyConnectionToTx : IReturn<ModifyConnectionToTxResponse>
    {
        /// <summary>
        /// IPv4/IPv6 address of the new transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Address", Description = "IP address of the new transmitter.", IsRequired = true)]
        public string Address { get; set; }

        /// <summary>
        /// Serial number of the transmitter to swap to.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SerialNumber", Description = "Serial number of the new transmitter.", IsRequired = true)]
        public string SerialNumber { get; set; }
    }

    /// <summary>
    /// Response to the ModifyConnectionToTx request.
    /// </summary>
    [DataContract]
    [Api("Response to the ModifyConnectionToTx request.")]
    public class ModifyConnectionToTxResponse
    {
        /// <summary>
        /// Current context on the device.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Context", Description = "Device context once the connection change is processed.", IsRequired = true)]
        public Context Context { get; set; }

        /// <summary>
        /// Result of the operation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Aggregate result of the operation", IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Carries any exception raised while the server handled the request. Read Context together
        /// with Result, since it shows the state after the change was attempted.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
