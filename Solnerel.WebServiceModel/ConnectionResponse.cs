/*
 * Response DTO shared by ConnectionRequest and ModifyConnectionRequest. It reports the device
 * Context after the connection change, the accumulated results and a ServiceStack ResponseStatus.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Api(Description = "Response to a connection-related request.")]
	[DataContract]
	public class ConnectionResponse
	{
		[DataMember]
		[ApiMember(Name = "Context", Description = "The device context once the connection-related request is processed.", IsRequired = true)]
		public Context Context { get; set; }

		[DataMember]
		[ApiMember(Name = "Result", Description = "Results accumulated while performing the operation.", IsRequired = true)]
		public AggregateResult Result { get; set; }

		/// <summary>
		/// ServiceStack puts error details here when the service throws.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
		public ResponseStatus ResponseStatus { get; set; }
	}
}
