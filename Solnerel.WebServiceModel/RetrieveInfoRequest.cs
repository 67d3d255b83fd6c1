using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves the information of the receiver or transmitter.
    /// </summary>
    [Serializable]
    [Route("/api/context/info", "GET", Summary = "Retrieves the information from a receiver or transmitter.")]
    [DataContract]
    public class RetrieveInfo : IReturn<RetrieveInfoResponse> { }

    /// <summary>
    /// Response to the RetrieveInfo request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveInfo request.")]
    [DataContract]
    public class RetrieveInfoResponse
    {
        /// <summary>
        /// Part of the information shared by receivers and transmitters.
        /// </summary>
        [ApiMember(Name = "CommonInformation", Description = "Information common to receivers and transmitters.", IsRequired = true)]
        [DataMember]
        public CommonInformation CommonInformation { get; set; }

        /// <summary>
        /// Information of the receiver. Null for a transmitter.
        /// </summary>
        [ApiMember(Name = "RxInformation", Description = "Information specific to the receiver. Null for a transmitter.", IsRequired = false)]
        [DataMember]
        public RxInformation RxInformation { get; set; }

        /// <summary>
        /// Information of the transmitter. Null for a receiver.
        /// </summary>
        [ApiMember(Name = "TxInformation", Description = "Information of the transmitter. Null for a receiver.", IsRequired = false)]
        [DataMember]
        public TxInformation TxInformation { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
