using System.Runtime.Serialization;
using ServiceStack;

using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Request to change the friendly name.
    /// </summary>
    [DataContract]
    [Route("/api/context/settings/common/friendly_name", "PUT", Summary = "Updates the friendly name of the receiver or transmitter.")]
    public class UpdateFriendlyName : IReturn<UpdateFriendlyNameResponse>
    {
        /// <summary>
        /// New friendly name.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FriendlyName", Description = "Friendly name of the device.", IsRequired = true)]
        public string FriendlyName { get; set; }
    }

    /// <summary>
    /// Response to the UpdateFriendlyName request
    /// </summary>
    [DataContract]
    [Api("Response to the UpdateFriendlyName request")]
    public class UpdateFriendlyNameResponse
    {
        /// <summary>
        /// Result of the operation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
        public Result Result { get; set; }

        /// <summary>
        /// Carries any exception raised while the server handled the request. Result is a single
        /// Result, since only one value changes.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
