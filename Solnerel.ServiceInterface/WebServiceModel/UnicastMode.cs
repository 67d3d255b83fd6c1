using System;
using System.Runtime.Serialization;

using Solnerel.Types;

using ServiceStack;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    /// <summary>
    /// Request to create a unicast stream from the transmitter to a third-party (non-Solnerel) device.
    /// </summary>
    [Serializable]
    [DataContract]
    [Route("/api/operation/tx/create_unicast_server", "PUT", Summary = "Create a unicast stream from the transmitter to a third-party, non-Solnerel destination.")]
    public class UnicastStreamToThirdPartyRequest : IReturn<UnicastStreamToThirdPartyResponse>
    {
        /// <summary>
        /// Address of the stream's destination.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Address", Description = "Address of the stream's destination.", IsRequired = true)]
        public string Address { get; set; }

        /// <summary>
        /// Socket base port to use.
        /// Up to 6 ports can be allocated incrementally from this socket port number.
        /// So, in order to avoid conflicts, this number must be a multiple of 6 and the valid range is 6 to 65526 inclusively.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BasePort", Description = "Socket base port to use. Up to 6 ports can be allocated incrementally from this socket port number. So, in order to avoid conflicts, this number must be a multiple of 6 and the valid range is 6 to 65526 inclusively.", IsRequired = true)]
        public int BasePort { get; set; }

        /// <summary>
        /// Transmitter input port from which the stream is requested.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "InputPortIndex", Description = "Transmitter input port from which the stream is requested.", IsRequired = true)]
        public int InputPortIndex { get; set; }
    }

    /// <summary>
    /// Response to UnicastStreamToThirdPartyRequest.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to UnicastStreamToThirdPartyRequest.")]
    public class UnicastStreamToThirdPartyResponse
    {
        /// <summary>
        /// Indicates whether the operation has succeeded.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsSuccess", Description = "Indicates whether the operation has succeeded.", IsRequired = true)]
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Detailed result of the operation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Detailed result of the operation.", IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Socket port to use for establishing the secure network.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "NetChannelPort", Description = "Socket port to use for establishing the secure network.", IsRequired = true)]
        public int NetChannelPort { get; set; }

        /// <summary>
        /// Status of the request. Include exception details when one occurred.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the request. Include exception details when one occurred.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
