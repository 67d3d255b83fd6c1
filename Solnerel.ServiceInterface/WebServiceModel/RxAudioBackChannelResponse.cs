using System.Runtime.Serialization;
using Solnerel.Types;


namespace Solnerel.ServiceInterface.WebServiceModel
{
    /// <summary>
    /// Address the available fields of the RxAudioBackChannelResponse
    /// </summary>
    [DataContract]
    public class RxAudioBackChannelResponse
    {
        /// <summary>
        /// Aggregate result specific enough such that it has done the appropriate logging
        /// </summary>
        [DataMember]
        public AggregateResult Result { get; set; }
    }
}
