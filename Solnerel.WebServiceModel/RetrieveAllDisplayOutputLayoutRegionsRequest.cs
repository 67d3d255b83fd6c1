/*
 * Defines GET /api/rx/output_layouts, which takes no parameters. The response lists the regions of
 * every display output layout, along with the accumulated results and a ResponseStatus;
 * RetrieveDisplayOutputLayoutRegionsRequest fetches a single layout instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Route("/api/rx/output_layouts", "GET", Summary = "Retrieves the list of all display output layout regions.")]
	[DataContract]
	public class RetrieveAllDisplayOutputLayoutRegionsRequest : IReturn<RetrieveAllDisplayOutputLayoutRegionsResponse>
	{
	}

	[Serializable]
	[Api(Description = "Response to RetrieveAllDisplayOutputLayoutRegionsRequest")]
	[DataContract]
	public class RetrieveAllDisplayOutputLayoutRegionsResponse
	{
		/// <summary>
		/// Each entry is a DisplayOutputLayoutRegions, the same type that the single-layout
		/// response returns.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "AllDisplayOutputLayoutRegions", Description = "The list of all display output regions.", IsRequired = true, AllowMultiple = true)]
		public List<DisplayOutputLayoutRegions> AllDisplayOutputLayoutRegions { get; set; }

		[DataMember]
		[ApiMember(Name = "Result", Description = "Detailed results of the operation.", IsRequired = true)]
		public AggregateResult Result { get; set; }

		[DataMember]
		[ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
		public ResponseStatus ResponseStatus { get; set; }
	}
}
