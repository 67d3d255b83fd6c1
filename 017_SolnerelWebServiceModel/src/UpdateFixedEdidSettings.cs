using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Request to update fixed EDID settings on one or more transmitter display ports.
    /// </summary>
    [DataContract]
    [Route("/api/fixed_edid_settings", "PUT", Summary = "Applies new EDID settings to the transmitter.")]
    public class UpdateFixedEdidSettingsRequest : IReturn<UpdateFixedEdidSettingsResponse>
    {
        /// <summary>
        /// Collection of EDID settings indexed by port index.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "EdidByDisplayPortIndex", Description = "EDID collection indexed by display port index. Only the EDIDs whose port index is specified in the collection will be updated. Byte array should be 'null' to change the EDID behavior to dynamic. Byte array should be 128 zeroes to represent the absence of a monitor.", AllowMultiple=true, IsRequired = true)]
        public Dictionary<int, EdidSettings> EdidByDisplayPortIndex { get; set; }
    }

    /// <summary>
    /// Response to the UpdateFixedEdidSettingsRequest request.
    /// </summary>
    [DataContract]
    [Api("Response to the UpdateFixedEdidSettingsRequest request.")]
    public class UpdateFixedEdidSettingsResponse
    {
        /// <summary>
        /// Information about the result of the operation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Carries any exception raised while the server handled the request. Result aggregates the
        /// outcome across every port named in the request.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
