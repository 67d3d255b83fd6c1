using System.Runtime.Serialization;
using ServiceStack;
using System.Collections.Generic;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Request to retrieve fixed EDID settings of all display ports.
    /// </summary>
    [DataContract]
    [Api("Requests the SerialNumber of all video generators and their fixed \"EDID to learn\" data.")]
    [Route("/api/fixed_edid_settings", "GET", Summary = "Requests the SerialNumber of all video generators and their fixed \"EDID to learn\" data.")]
    public class RetrieveFixedEdidSettings : IReturn<RetrieveFixedEdidSettingsResponse>
    {
    }

    /// <summary>
    /// Response to the RetrieveFixedEdidSettingsRequest request. <seealso cref="Types.EdidSettings"/>
    /// </summary>
    [DataContract]
    [Api("Response to the RetrieveFixedEdidSettingsRequest request.")]
    public class RetrieveFixedEdidSettingsResponse
    {
        /// <summary>
        /// Information about the result of the operation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Detailed results of the operation.", IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Collection of EDID setting indexed by the display port index.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "EdidsByDisplayPortIndex", Description = "Collection of EDIDs indexed by display port index. For each entry, the EDID byte array is set to 'null' if the port is in dynamic EDID mode, and the byte array is filled with 128 zeroes if the port reports no monitor.", AllowMultiple = true, IsRequired = true)]
        public Dictionary<int, EdidSettings> EdidsByDisplayPortIndex { get; set; }

        /// <summary>
        /// Contains information if there occurred any exception while processing the request on the server.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
