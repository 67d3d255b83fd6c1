using System;
using Solnerel.Types;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves the fixed EDID settings of the transmitter.
    /// </summary>
    [Serializable]
    [Route("/api/fixed_edid_settings", "GET", Summary = "Retrieves the fixed EDID settings of the transmitter.")]
    [DataContract]
    public class RetrieveFixedEdidSettingsRequest : IReturn<RetrieveFixedEdidSettingsResponse> { }

    /// <summary>
    /// Response to the RetrieveFixedEdidSettingsRequest request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveFixedEdidSettingsRequest request.")]
    [DataContract]
    public class RetrieveFixedEdidSettingsResponse
    {
        /// <summary>
        /// Result of the operation
        /// </summary>
        [ApiMember(Name = "Result", Description = "Detailed results of the operation.", IsRequired = true)]
        [DataMember]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Collection of EDIDs indexed by port.
        /// </summary>
        [ApiMember(Name = "EdidsByDisplayPortIndex", Description = "Collection of EDIDs indexed by display port index. For each entry, the EDID byte array is set to 'null' if the port is in dynamic EDID mode, and the byte array is filled with 128 zeroes if the port reports no monitor.", AllowMultiple = true, IsRequired = true)]
        [DataMember]
        public Dictionary<int, EdidSettings> EdidsByDisplayPortIndex { get; set; }

        /// <summary>
        /// Response of status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
