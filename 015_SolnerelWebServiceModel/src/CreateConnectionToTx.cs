using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Connects the receiver to a transmitter.
    /// </summary>
    [Route("/api/rx/connect", "PUT", Summary = "Instructs the receiver to connect to a specific transmitter.")]
	[DataContract]
	public class CreateConnectionToTx : IReturn<CreateConnectionToTxResponse>
	{
		/// <summary>
		/// IP address of the transmitter.
		/// </summary>
		[DataMember][ApiMember(Name="Address", Description="IP address of the transmitter.", IsRequired=true)]
		public string Address { get; set; }

		/// <summary>
		/// Serial number of the transmitter.
		/// </summary>
		[DataMember][ApiMember(Name="SerialNumber", Description="Serial number of the transmitter.", IsRequired=true)]
		public string SerialNumber { get; set; }
	}
}
