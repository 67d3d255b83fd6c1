using System.Runtime.Serialization;
using ServiceStack;

using Solnerel.Types;

namespace Solnerel.WebServiceModel 
{
    /// <summary>
    /// Request to update the part of the device settings common to receivers and transmitters.
    /// </summary>
    [DataContract]
    [Route("/api/context/settings/common", "PUT", Summary = "Updates the settings common to receivers and transmitters.")]
    public class UpdateCommonSettings : IReturn<UpdateCommonSettingsResponse>
    {
        /// <summary>
        /// Part of the device settings common to receivers and transmitters
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CommonSettings", Description = "Settings common to receivers and transmitters.", IsRequired = true)]
        public CommonSettings CommonSettings { get; set; }

    }

    /// <summary>
    /// Reponse to the UpdateCommonSettings request.
    /// </summary>
    [DataContract]
    [Api("Response to the UpdateCommonSettings request.")]
    public class UpdateCommonSettingsResponse
    {
        /// <summary>
        /// Aggregated information about the result of the operation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Aggregated result of the operation.", IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Carries any exception raised while the server handled the request.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
