/*
 * Response DTO that pairs an AggregateResult with a ServiceStack ResponseStatus. The internal
 * point-to-point switch request returns it.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Api(Description = "Response holding the results accumulated while processing the request.")]
	[DataContract]
	public class AggregateResultResponse
	{
		[DataMember]
		[ApiMember(Name = "AggregateResult", Description = "Results accumulated during the operation.", IsRequired = true)]
		public AggregateResult AggregateResult { get; set; }

		/// <summary>
		/// ServiceStack fills this property with error details when the handling service throws.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
		public ResponseStatus ResponseStatus { get; set; }
	}
}
