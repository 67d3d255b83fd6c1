/*
 * GET request for the settings shared by receivers and transmitters, returned as CommonSettings
 * together with a ResponseStatus.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/context/settings/common", "GET", Summary = "Obtains the settings common to receivers and transmitters.")]
    public class RetrieveCommonSettings : IReturn<RetrieveCommonSettingsResponse>
    {
    }

    [DataContract]
    [Api("Response to the RetrieveCommonSettings request.")]
    public class RetrieveCommonSettingsResponse
    {
        /// <summary>
        /// RetrieveContext refers to Context.CommonSettings as this data. This route fetches only
        /// that section, with no mark counters involved.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CommonSettings", Description = "Settings common to receivers and transmitters.", IsRequired = true)]
        public CommonSettings CommonSettings { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
