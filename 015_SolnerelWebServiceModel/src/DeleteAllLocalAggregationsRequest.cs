using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Deletes all local aggregation configurations on a receiver.
    /// </summary>
    [Route("/api/rx/local_aggregations", "DELETE",  Summary = "Deletes all local aggregation configurations on a receiver.")]
    [DataContract]
    public class DeleteAllLocalAggregationsRequest : IReturn<ResultResponse>
    {
    }
}
