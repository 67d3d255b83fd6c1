/*
 * Response DTO for the local console input selection GET. It returns the selected
 * LocalConsoleInputSourceId together with the accumulated results and a ResponseStatus.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Api(Description = "Response to the LocalConsoleInputSelection GET request.")]
	[DataContract]
	public class LocalConsoleInputSelectionResponse
	{
		[DataMember]
		[ApiMember(Name = "LocalConsoleInputSource", Description = "Source of the local console input.", IsRequired = true)]
		[ApiAllowableValues("LocalConsoleInputSource", typeof(LocalConsoleInputSourceId))]
		public LocalConsoleInputSourceId LocalConsoleInputSource { get; set; }

		[DataMember]
		[ApiMember(Name = "Result", Description = "Results accumulated while performing the operation.", IsRequired = true)]
		public AggregateResult Result { get; set; }

		[DataMember]
		[ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
		public ResponseStatus ResponseStatus { get; set; }
	}
}
