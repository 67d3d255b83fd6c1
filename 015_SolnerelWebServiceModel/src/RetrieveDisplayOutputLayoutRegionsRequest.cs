using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Retrieves the display layout output regions.
    /// </summary>
    [Route("/api/rx/output_layouts/{LayoutId}", "GET",  Summary = "Retrieves the display layout output regions.")]
	[DataContract]
	public class RetrieveDisplayOutputLayoutRegionsRequest : IReturn<RetrieveDisplayOutputLayoutRegionsResponse>
	{
		/// <summary>
		/// Identifies the requested layout.
		/// </summary>
		[DataMember][ApiMember(Name = "LayoutId", Description = "The ID of the requested layout.", IsRequired = true)]
		public int LayoutId { get; set; }
	}
}
