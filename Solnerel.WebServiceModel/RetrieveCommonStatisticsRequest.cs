using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves the statistics common to both receivers and transmitters.
    /// </summary>
    [Serializable]
    [Route("/api/context/statistics/common", "GET", Summary = "Retrieves statistics common to both receivers and transmitters.")]
    [DataContract]
    public class RetrieveCommonStatistics : IReturn<RetrieveCommonStatisticsResponse> { }

    /// <summary>
    /// Response to the RetrieveCommonStatistics request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveCommonStatistics request.")]
    [DataContract]
    public class RetrieveCommonStatisticsResponse
    {
        /// <summary>
        /// Part of the statistics common to receivers and senders.
        /// </summary>
        [ApiMember(Name = "CommonStatistics", Description = "Settings common to both receivers and transmitters.", IsRequired = true)]
        [DataMember]
        public CommonStatistics CommonStatistics { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
