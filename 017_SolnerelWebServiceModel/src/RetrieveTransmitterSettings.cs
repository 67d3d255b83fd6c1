/*
 * Defines GET /api/context/settings/tx, which returns only the transmitter part of the settings.
 * The same path with PUT is bound to UpdateTransmitterSettings, so the verb tells the two apart.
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
    [Route("/api/context/settings/tx", "GET", Summary = "Obtain the part of the settings specific to transmitters.")]
    public class RetrieveTransmitterSettings : IReturn<RetrieveTransmitterSettingsResponse>
    {
    }

    /// <summary>
    /// Response of the RetrieveTransmitterSettings request.
    /// </summary>
    [DataContract]
    [Api("Response of the RetrieveTransmitterSettings request.")]
    public class RetrieveTransmitterSettingsResponse
    {
        [DataMember]
        [ApiMember(Name = "TxSettings", Description = "Settings specific to the transmitter.", IsRequired = true)]
        public TxSettings TxSettings { get; set; }

        /// <summary>
        /// Holds error details on failure, in which case TxSettings may be unset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
