using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves the settings common to both receivers and transmitters.
    /// </summary>
    [Serializable]
    [Route("/api/context/settings/common", "GET", Summary = "Obtains the settings common to receivers and transmitters.")]
    [DataContract]
    public class RetrieveCommonSettings : IReturn<RetrieveCommonSettingsResponse> { }

    /// <summary>
    /// Response to the RetrieveCommonSettings request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveCommonSettings request.")]
    [DataContract]
    public class RetrieveCommonSettingsResponse
    {
        /// <summary>
        /// Part of the settings common to receivers and senders.
        /// </summary>
        [ApiMember(Name = "CommonSettings", Description = "Settings common to receivers and transmitters.", IsRequired = true)]
        [DataMember]
        public CommonSettings CommonSettings { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
