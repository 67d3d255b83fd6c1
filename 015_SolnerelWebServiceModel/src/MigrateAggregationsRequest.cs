using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Migrates user saved aggregation configurations to new location, making them visible by all.
    /// </summary>
    [Route("/api/rx/aggregations/migrateall", "PUT",  Summary = "Migrates user saved aggregation configurations to new location, making them visible by all.")]
    [DataContract]
    public class MigrateAggregationsRequest : IReturn<ResultResponse>
    {
    }
}
