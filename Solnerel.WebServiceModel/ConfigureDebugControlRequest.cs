/*
 * Request and response DTOs for POST /api/command/DebugControlString. The request sends one debug
 * control string to the device, and the response returns a single Result rather than an aggregate.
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
	[Route("/api/command/DebugControlString", "POST", Summary = "Creates a new debug configuration.")]
	[DataContract]
	public class ConfigureDebugControlRequest : IReturn<ConfigureDebugControlResponse>
	{
		/// <summary>
		/// No validation attribute is applied, so the string is passed through exactly as given.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ControlString", Description = "Debug control string.", IsRequired = true)]
		public string ControlString { get; set; }
	}

	[Serializable]
	[Api(Description = "Response to the ConfigureDebugControlRequest request.")]
	[DataContract]
	public class ConfigureDebugControlResponse
	{
		[DataMember]
		[ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
		public Result Result { get; set; }
	}
}
