/*
 * Request DTOs for two /api/operation/tx routes. One is a pre-connection accepted on PUT and
 * DELETE. The other is an EDID update keyed by output index. The pre-connection fields match, in
 * order, the parameters of IWebControllerTransmitter.AcceptPreConnectionFromRx.
 */
using Solnerel.Types;
using NLog;
using ServiceStack;
using ServiceStack.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Utilities.Device;
using Solnerel.WebServiceModel;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    [Route("/api/operation/tx/preconnect", Verbs = "PUT, DELETE")]
    [DataContract]
    [Exclude(Feature.All)]
    public class PreConnectionFromRxRequest : IReturn<AggregateResultResponse> 
    {
        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public List<USBDeviceInfo> USBDevices { get; set; }

        /// <summary>
        /// Optional in the data contract; when a caller leaves it out, the property keeps the long
        /// default of 0.
        /// </summary>
        [DataMember(IsRequired = false)]
        public long CurrentReceiverBootMark { get; set; }
    }

    [Route("/api/operation/tx/edidupdate", Verbs = "PUT")]
    [DataContract]
    [Exclude(Feature.All)]
    public class UpdateEdidFromRx : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Keyed by output index. SetFixedEDIDSettings takes the same value type, keyed by display
        /// port index instead.
        /// </summary>
        [DataMember]
        public Dictionary<int, EdidSettings> EdidSettingsByOutputIndex { get; set; }
    }
}
