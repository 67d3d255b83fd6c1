using System.Runtime.Serialization;
using ServiceStack;

using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Request to retrieve the current device settings.
    /// </summary>
    [DataContract]
    [Route("/api/context/settings", "GET", Summary = "Retrieves the settings from a receiver or a transmitter.")]
    public class RetrieveSettings : IReturn<RetrieveSettingsResponse>
    {
    }

    /// <summary>
    /// Response to the RetrieveSettings request.
    /// </summary>
    [DataContract]
    [Api("Response to the RetrieveSettings request.")]
    public class RetrieveSettingsResponse
    {
        /// <summary>
        /// Part of the device settings common to receivers and transmitters.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CommonSettings", Description = "Settings common to receivers and transmitters.", IsRequired = true)]
        public CommonSettings CommonSettings { get; set; }

        /// <summary>
        /// Part of the device settings specific to the receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxSettings", Description = "Settings specific to the receiver. Null for transmitters.", IsRequired = true)]
        public RxSettings RxSettings { get; set; }

        /// <summary>
        /// Part of the device settings specific to the transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TxSettings", Description = "Settings specific to the transmitter. Null for receivers.", IsRequired = true)]
        public TxSettings TxSettings { get; set; }

        /// <summary>
        /// Contains information if there occurred any exception while processing the request on the server.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
