/*
 * Request DTO for GET /api/rx/output_layouts/{LayoutId}, which fetches the display output regions
 * of one layout. The int LayoutId is taken from the path segment.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Route("/api/rx/output_layouts/{LayoutId}", "GET", Summary = "Retrieves the display layout output regions.")]
	[DataContract]
	public class RetrieveDisplayOutputLayoutRegionsRequest : IReturn<RetrieveDisplayOutputLayoutRegionsResponse>
	{
		[DataMember]
		[ApiMember(Name = "LayoutId", Description = "The ID of the requested layout.", IsRequired = true)]
		public int LayoutId { get; set; }
	}
}
