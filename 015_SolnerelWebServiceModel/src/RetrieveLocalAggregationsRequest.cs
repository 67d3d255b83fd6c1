using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves local aggregations on a receiver.
    /// </summary>
    [Route("/api/rx/local_aggregations", "GET",  Summary = "Retrieves the list of local, per-user aggregation configurations on a receiver.")]
    [DataContract]
    public class RetrieveLocalAggregationsRequest : IReturn<RetrieveLocalAggregationsResponse>
    {
    }
}
