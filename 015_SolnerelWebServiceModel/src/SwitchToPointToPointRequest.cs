/*
 * Empty PUT request for the internal point_to_point route; Exclude(Feature.All) hides it from
 * ServiceStack metadata.
 */
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.WebServiceModel
{
    [Route("/api_internal/point_to_point", "PUT")]
    [Exclude(Feature.All)]
    [DataContract]
    public class SwitchToPointToPointRequest : IReturn<AggregateResultResponse>
    {
    }
}
