using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// PUT for the transmitter-only settings; it shares its path with the
    /// RetrieveTransmitterSettings GET.
    /// </summary>
    [DataContract]
    [Route("/api/context/settings/tx", "PUT", Summary = "Updates the part of the settings specific to transmitters.")]
    public class UpdateTransmitterSettings : IReturn<UpdateTransmitterSettingsResponse>
    {
        /// <summary>
        /// Part of the device settings specific to the transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TxSettings", Description = "Part of the settings specific to the transmitter.", IsRequired = true)]
        public TxSettings TxSettings { get; set; }
    }

    /// <summary>
    /// Response to the UpdateTransmitterSettings request.
    /// </summary>
    [DataContract]
    [Api("Response to the UpdateTransmitterSettings request.")]
    public class UpdateTransmitterSettingsResponse
    {
        /// <summary>
        /// Information about the results of the operation.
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
