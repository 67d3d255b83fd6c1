/*
 * Request DTO for PUT /api/rx/connect/switch/{ConnectionId}, which moves an existing receiver
 * connection to another transmitter. It returns the same ConnectionResponse as ConnectionRequest.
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
	[Route("/api/rx/connect/switch/{ConnectionId}", "PUT", Summary = "Modifies the connection of the receiver from an already-connected transmitter to another transmitter.")]
	[DataContract]
	public class ModifyConnectionRequest : IReturn<ConnectionResponse>
	{
		/// <summary>
		/// Bound from the path segment of the same name.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ConnectionId", Description = "For connections to a transmitter, specfies the Uuid, and for connections to an aggregation, specifies the aggregation ID.", IsRequired = true)]
		public string ConnectionId { get; set; }
	}
}
