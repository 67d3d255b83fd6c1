/*
 * Defines GET /api/context/statistics/tx, the transmitter counterpart of the combined statistics
 * route: an empty request linked by IReturn to a response with the transmitter statistics and the
 * response status.
 */
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Has no members; the route alone identifies the query.
    /// </summary>
    [DataContract]
    [Route("/api/context/statistics/tx", "GET", Summary = "Retrieves the part of the statistics specific to the transmitter.")]
    public class RetrieveTransmitterStatistics : IReturn<RetrieveTransmitterStatisticsResponse>
    {
    }

    /// <summary>
    /// Response to the RetrieveTransmitterStatistics request.
    /// </summary>
    [DataContract]
    [Api("Response to the RetrieveTransmitterStatistics request.")]
    public class RetrieveTransmitterStatisticsResponse
    {
        [DataMember]
        [ApiMember(Name = "TxStatistics", Description = "Statistics specific to the transmitter.", IsRequired = true)]
        public TxStatistics TxStatistics { get; set; }

        /// <summary>
        /// Filled with error details on failure; check it before reading TxStatistics.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
