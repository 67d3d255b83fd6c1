using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves the part of the information specific to the receiver.
    /// </summary>
    [Serializable]
    [Route("/api/context/info/rx", "GET", Summary = "Obtains the part of the information specific to receivers.")]
    [DataContract]
    public class RetrieveReceiverInfo : IReturn<RetrieveReceiverInfoResponse> { }

    /// <summary>
    /// Response to the RetrieveReceiverInfo request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveReceiverInfo request.")]
    [DataContract]
    public class RetrieveReceiverInfoResponse
    {
        /// <summary>
        /// Part of the information specific to the receivver.
        /// </summary>
        [ApiMember(Name = "RxInformation", Description = "Information specific to the receiver.", IsRequired = true)]
        [DataMember]
        public RxInformation RxInformation { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
