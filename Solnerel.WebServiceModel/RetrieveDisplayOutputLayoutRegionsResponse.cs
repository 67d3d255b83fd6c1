/*
 * Response DTO for a single display output layout. It holds that layout's regions, the accumulated
 * results and a ServiceStack ResponseStatus, which carries error details when the service throws.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Api(Description = "Response to the RetrieveAllLanguagesAndKeyboardsRequest")]
	[DataContract]
	public class RetrieveDisplayOutputLayoutRegionsResponse
	{
		[DataMember]
		[ApiMember(Name = "DisplayOutputLayoutRegions", Description = "The requested display output regions.", IsRequired = true)]
		public DisplayOutputLayoutRegions DisplayOutputLayoutRegions { get; set; }

		[DataMember]
		[ApiMember(Name = "Result", Description = "Detailed results of the operation.", IsRequired = true)]
		public AggregateResult Result { get; set; }

		[DataMember]
		[ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
		public ResponseStatus ResponseStatus { get; set; }
	}
}
