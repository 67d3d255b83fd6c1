/*
 * Reads the latest statistics of either device type. The empty RetrieveStatistics GET is answered
 * by an array of StatisticSample values plus the usual ResponseStatus. The receiver and
 * transmitter statistics routes return device-specific statistics instead.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// The response message of RetrieveStatistics.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the RetrieveStatistics request.")]
    public class RetrieveStatisticsResponse
    {
        /// <summary>
        /// An array, so it can be empty, or null if never assigned, and callers should handle both
        /// cases.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Statistics",
                   Description = "Latest statistics.",
                   IsRequired = true,
                   AllowMultiple = true)]
        public StatisticSample[] Statistics { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
        
    }

    /// <summary>
    /// Retrieves the last statistics computed by the receiver or transmitter.
    /// </summary>
    [Route("/api/context/statistics", "GET",
    Summary = "Retrieves the statistics from a receiver or a transmitter.")]
    [Serializable]
    [DataContract]
    public class RetrieveStatistics : IReturn<RetrieveStatisticsResponse>
    {
    }
}
