using System.Runtime.Serialization;
using ServiceStack;

using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Request to update the device settings.
    /// </summary>
    [DataContract]
    [Route("/api/context/settings", "PUT", Summary = "Updates the settings of the receiver or transmitter.")]
    public class UpdateSettings : IReturn<UpdateSettingsResponse>
    {
        /// <summary>
        /// Part of the device settings common to receivers and transmitters.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CommonSettings", Description = "Part of the settings common to receivers and transmitters.", IsRequired = true)]
        public CommonSettings CommonSettings { get; set; }

        /// <summary>
        /// Part of the device settings specific to the receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxSettings", Description = "Part of the settings specific to receivers. 'Null' or missing for transmitters.", IsRequired = false)]
        public RxSettings RxSettings { get; set; }

        /// <summary>
        /// Part of the device settings specific to the transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TxSettings", Description = "Part of the settings specific to transmitters. 'Null' or missing for receivers.", IsRequired = false)]
        public TxSettings TxSettings { get; set; }
    }

    /// <summary>
    /// Response to the UpdateSettings request.
    /// </summary>
    [DataContract]
    [Api("Response to the UpdateSettings request.")]
    public class UpdateSettingsResponse
    {
        /// <summary>
        /// Information about the result of the operation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Aggregated result of the operation.", IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Context of the device once the operation is completed.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Context", Description = "Device context once the operation is completed.", IsRequired = true)]
        public Context Context { get; set; }

        /// <summary>
        /// Carries any exception raised while the server handled the request. Context shows the
        /// device after the update, so clients need not send a separate read afterwards.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
