/*
 * Request DTO for PUT /api/rx/advanced_connect. It sends a whole ConnectionMapping between the
 * receiver and one or more transmitters, and reuses CreateConnectionToTxResponse as its reply.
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
	[Route("/api/rx/advanced_connect", "PUT", Summary = "Creates an advanced connection between the receiver and one or more transmitters.")]
	[DataContract]
	public class CreateAdvancedConnectionToTxRequest : IReturn<CreateConnectionToTxResponse>
	{
		[DataMember]
		[ApiMember(Name = "ConnectionMapping", Description = "Representation of the connection between the receiver and transmitters.", IsRequired = true)]
		public ConnectionMapping ConnectionMapping { get; set; }
	}
}
