using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Request to get statistics for a device (receiver or transmitter).
    /// </summary>
    [DataContract]
    [Route("/api/context/statistics", "GET", Summary = "Retrieves the statistics from a receiver or a transmitter.")]
    public class RetrieveStatistics : IReturn<RetrieveStatisticsResponse>
    {
    }

    /// <summary>
    /// Response to the RetrieveStatistics request.
    /// </summary>
    [DataContract]
    [Api("Response to the RetrieveStatistics request.")]
    public class RetrieveStatisticsResponse
    {
        /// <summary>
        /// Collection of statistics. Each entry in the collection is an individual sample in the past.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Statistics", Description = "Latest statistics.", AllowMultiple = true, IsRequired = true)]
        public StatisticSample[] Statistics { get; set; }

        /// <summary>
        /// Contains information if there occurred any exception while processing the request on the server.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
