using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Changes the active connection from one source to another (the active destination does not change).
    /// </summary>
    [Route("/api/rx/connect/switch/{ConnectionId}", "PUT", Summary = "Modifies the connection of the receiver from an already-connected transmitter to another transmitter.")]
    [DataContract]
    public class ModifyConnectionRequest : IReturn<ConnectionResponse>
	{
        /// <summary>
        /// Uuid or aggregation ID.
        /// </summary>
		[DataMember][ApiMember(Name = "ConnectionId", Description = "For connections to a transmitter, specfies the Uuid, and for connections to an aggregation, specifies the aggregation ID.", IsRequired = true)]
		public string ConnectionId { get; set; }
	}
}
