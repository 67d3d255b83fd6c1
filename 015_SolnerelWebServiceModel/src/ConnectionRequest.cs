using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Creates a connection to a transmitter or an aggregation.
    /// </summary>
    [Route("/api/rx/connect/{ConnectionId}", "PUT", Summary = "Instructs the receiver to connect to a transmitter or an aggregation.")]
    [Route("/api/rx/connect/{ConnectionId}", "DELETE", Summary = "Instructs the receiver to disconnect from a transmitter or an aggregation.")]
	[DataContract]
	public class ConnectionRequest : IReturn<ConnectionResponse>
	{
        /// <summary>
        /// Uuid or aggregation ID.
        /// </summary>
		[DataMember][ApiMember(Name = "ConnectionId", Description = "For connections to a transmitter, specfies the Uuid, and for connections to an aggregation, specifies the aggregation ID.", IsRequired = true)]
		public string ConnectionId { get; set; }
	}
}
