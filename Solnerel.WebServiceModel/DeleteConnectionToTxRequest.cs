using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Destroys a connection from a receiver to a transmitter.
    /// </summary>
    [Serializable]
    [Route("/api/rx/connect", "DELETE", Summary = "Instructs the receiver to disconnect from a specific transmitter.")]
    [DataContract]
    public class DeleteConnectionToTx : IReturn<DeleteConnectionToTxResponse>
    {
        /// <summary>
        /// Not used anymore.
        /// </summary>
        [ApiMember(Name = "Address", Description = "IP address of the transmitter.", IsRequired = true)]
        [Obsolete("No more necessary.")]
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// Serial number of the transmitter.
        /// </summary>
        [ApiMember(Name = "SerialNumber", Description = "Serial number of the transmitter.", IsRequired = true)]
        [DataMember]
        public string SerialNumber { get; set; }
    }

    /// <summary>
    /// Response to the DeleteConnectionToTx request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the DeleteConnectionToTx request.")]
    [DataContract]
    public class DeleteConnectionToTxResponse
    {
        /// <summary>
        /// Context of the device.
        /// </summary>
        [ApiMember(Name = "Context", Description = "Device context once the operation is completed.", IsRequired = true)]
        [DataMember]
        public Context Context { get; set; }

        /// <summary>
        /// Detailed results of the operation.
        /// </summary>
        [ApiMember(Name = "Result", Description = "Results accumulated while performing the operation.", IsRequired = true)]
        [DataMember]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
