/*
 * GET request for statistics shared by receivers and transmitters, returned as CommonStatistics
 * together with a ResponseStatus.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/context/statistics/common", "GET", Summary = "Retrieves statistics common to both receivers and transmitters.")]
    public class RetrieveCommonStatistics : IReturn<RetrieveCommonStatisticsResponse>
    {
    }

    [DataContract]
    [Api("Response to the RetrieveCommonStatistics request.")]
    public class RetrieveCommonStatisticsResponse
    {
        /// <summary>
        /// This route returns only the common statistics section, without sending any of the mark
        /// counters that RetrieveContext uses.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CommonStatistics", Description = "Settings common to both receivers and transmitters.", IsRequired = true)]
        public CommonStatistics CommonStatistics { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
