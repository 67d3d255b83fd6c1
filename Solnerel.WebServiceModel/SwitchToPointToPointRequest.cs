/*
 * Internal request DTO for PUT /api_internal/point_to_point that returns an
 * AggregateResultResponse. Exclude(Feature.All) hides it from ServiceStack's metadata and feature
 * endpoints.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack.DataAnnotations;
using ServiceStack.Web;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[DataContract]
	[Route("/api_internal/point_to_point", "PUT")]
	[Exclude(Feature.All)]
	public class SwitchToPointToPointRequest : IReturn<AggregateResultResponse>
	{
	}
}
