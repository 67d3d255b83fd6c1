using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves the part of the statistics specific to the receiver.
    /// </summary>
    [Serializable]
    [Route("/api/context/statistics/rx", "GET", Summary = "Retrieves the part of the statistics specific to the receiver.")]
    [DataContract]
    public class RetrieveReceiverStatistics : IReturn<RetrieveReceiverStatisticsResponse> { }

    /// <summary>
    /// Response to RetrieveReceiverStatistics request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to RetrieveReceiverStatistics request.")]
    [DataContract]
    public class RetrieveReceiverStatisticsResponse
    {
        /// <summary>
        /// Part of the statistics specific to the receiver.
        /// </summary>
        [ApiMember(Name = "RxStatistics", Description = "Part of the statistics specific to the receiver.", IsRequired = true)]
        [DataMember]
        public RxStatistics RxStatistics { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
