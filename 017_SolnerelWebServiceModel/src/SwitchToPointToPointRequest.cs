/*
 * Internal body-less PUT that switches the device to point-to-point mode. Exclude(Feature.All)
 * hides it from ServiceStack's metadata and feature listings.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api_internal/point_to_point", "PUT")]
    public class SwitchToPointToPointRequest : IReturn<AggregateResultResponse>
    {
    }
}
