/*
 * Defines GET /api/context/statistics/rx, the receiver counterpart of the combined statistics
 * route: an empty request linked by IReturn to a response holding the receiver statistics and the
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
    [Route("/api/context/statistics/rx", "GET", Summary = "Retrieves the part of the statistics specific to the receiver.")]
    public class RetrieveReceiverStatistics : IReturn<RetrieveReceiverStatisticsResponse>
    {
    }

    /// <summary>
    /// Response to RetrieveReceiverStatistics request.
    /// </summary>
    [DataContract]
    [Api("Response to RetrieveReceiverStatistics request.")]
    public class RetrieveReceiverStatisticsResponse
    {
        /// <summary>
        /// Part of the statistics specific to the receiver. 
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxStatistics", Description = "Part of the statistics specific to the receiver.", IsRequired = true)]
        public RxStatistics RxStatistics { get; set; }

        /// <summary>
        /// Filled with error details on failure; check it before trusting RxStatistics.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
