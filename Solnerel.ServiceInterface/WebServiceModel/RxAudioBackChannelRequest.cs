using System;
using System.Runtime.Serialization;

using Solnerel.WebServiceModel;

using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    /// <summary>
    /// Update Rx audio back channel service request.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/audiobackchannel", "POST, DELETE")]
    public class RxAudioBackChannelRequest : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// Serial number of Rx
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }
    }
}
