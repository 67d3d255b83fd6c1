using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves the information common to both receivers and transmitters.
    /// </summary>
    [Serializable]
    [Route("/api/context/info/common", "GET", Summary = "Obtains the information common to receivers and transmitters.")]
    [DataContract]
    public class RetrieveCommonInfo : IReturn<RetrieveCommonInfoResponse> { }

    /// <summary>
    /// Response to the RetrieveCommonInfo request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveCommonInfo request.")]
    [DataContract]
    public class RetrieveCommonInfoResponse
    {
        /// <summary>
        /// Pard of the information common to receivers and senders.
        /// </summary>
        [ApiMember(Name = "CommonInformation", Description = "Information common to a receiver and transmitter.", IsRequired = true)]
        [DataMember]
        public CommonInformation CommonInformation { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
