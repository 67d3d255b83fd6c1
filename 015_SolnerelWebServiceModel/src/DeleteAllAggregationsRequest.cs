using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Deletes all aggregation configurations on a receiver.
    /// </summary>
    [Route("/api/rx/aggregations", "DELETE",  Summary = "Deletes all aggregation configurations on a receiver.")]
    [DataContract]
    public class DeleteAllAggregationsRequest : IReturn<ResultResponse>
    {
    }
}
