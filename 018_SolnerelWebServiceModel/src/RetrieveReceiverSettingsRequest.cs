using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves the part of the settings specific to the receiver.
    /// </summary>
    [Serializable]
    [Route("/api/context/settings/rx", "GET", Summary = "Obtains the part of the settings specific to receivers.")]
    [DataContract]
    public class RetrieveReceiverSettings : IReturn<RetrieveReceiverSettingsResponse> { }

    /// <summary>
    /// Response to the RetrieveReceiverSettings request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveReceiverSettings request.")]
    [DataContract]
    public class RetrieveReceiverSettingsResponse
    {
        /// <summary>
        /// Part of the settings specific to the receiver.
        /// </summary>
        [ApiMember(Name = "RxSettings", Description = "Settings specific to the receiver.", IsRequired = true)]
        [DataMember]
        public RxSettings RxSettings { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
