using System.Runtime.Serialization;
using ServiceStack;

using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Request to update the part of the device settings specific to the receiver.
    /// </summary>
    [DataContract]
    [Route("/api/context/settings/rx", "PUT", Summary = "Updates the part of the settings specific to receivers.")]
    public class UpdateReceiverSettings : IReturn<UpdateReceiverSettingsResponse>
    {
        /// <summary>
        /// Part of the device settings specific to the receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxSettings", Description = "Part of the settings specific to receivers.", IsRequired = true)]
        public RxSettings RxSettings { get; set; }
    }

    /// <summary>
    /// Response to the UpdateReceiverSettings request.
    /// </summary>
    [DataContract]
    [Api("Response to the UpdateReceiverSettings request.")]
    public class UpdateReceiverSettingsResponse
    {
        /// <summary>
        /// Information about the result of the operation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Aggregated result of the operation.", IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Carries any exception raised while the server handled the request. Result aggregates the
        /// outcome over the receiver settings.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }

}
