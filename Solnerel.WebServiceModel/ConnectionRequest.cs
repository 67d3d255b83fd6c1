/*
 * Request DTO for /api/rx/connect/{ConnectionId}, shared by two verbs. PUT connects to a
 * transmitter or an aggregation, DELETE disconnects from it, and both return ConnectionResponse.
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
	[Route("/api/rx/connect/{ConnectionId}", "PUT", Summary = "Instructs the receiver to connect to a transmitter or an aggregation.")]
	[Route("/api/rx/connect/{ConnectionId}", "DELETE", Summary = "Instructs the receiver to disconnect from a transmitter or an aggregation.")]
	[DataContract]
	public class ConnectionRequest : IReturn<ConnectionResponse>
	{
		/// <summary>
		/// Bound from the path. The same field holds a transmitter Uuid or an aggregation ID,
		/// depending on the target.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ConnectionId", Description = "For connections to a transmitter, specfies the Uuid, and for connections to an aggregation, specifies the aggregation ID.", IsRequired = true)]
		public string ConnectionId { get; set; }
	}
}
