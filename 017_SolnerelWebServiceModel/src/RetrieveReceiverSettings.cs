/*
 * Defines GET /api/context/settings/rx, which returns only the receiver part of the device
 * settings. The same path with PUT is bound to UpdateReceiverSettings, so the verb alone tells the
 * two apart.
 */
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Empty request; the route selects the data.
    /// </summary>
    [DataContract]
    [Route("/api/context/settings/rx", "GET", Summary = "Obtains the part of the settings specific to receivers.")]
    public class RetrieveReceiverSettings : IReturn<RetrieveReceiverSettingsResponse>
    {
    }

    /// <summary>
    /// Response to the RetrieveReceiverSettings request.
    /// </summary>
    [DataContract]
    [Api("Response to the RetrieveReceiverSettings request.")]
    public class RetrieveReceiverSettingsResponse
    {
        /// <summary>
        /// Part of the settings specific to the receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxSettings", Description = "Settings specific to the receiver.", IsRequired = true)]
        public RxSettings RxSettings { get; set; }

        /// <summary>
        /// Holds error details when the call fails, in which case RxSettings may be unset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
