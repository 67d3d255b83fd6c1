using System;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Disconnects the receiver from a transmitter.
    /// </summary>
    [Route("/api/rx/connect", "DELETE", Summary="Instructs the receiver to disconnect from a specific transmitter.")]
    [DataContract]
	public class DeleteConnectionToTx : IReturn<DeleteConnectionToTxResponse>
	{
		/// <summary>
		/// IP address of the transmitter to disconnect from.
		/// </summary>
        [Obsolete("No more necessary.")]
		[DataMember][ApiMember(Name="Address", Description="IP address of the transmitter.", IsRequired=true)]
		public string Address { get; set; }

		/// <summary>
		/// Serial number of the transmitter to disconnect from.
		/// </summary>
		[DataMember][ApiMember(Name="SerialNumber", Description="Serial number of the transmitter.", IsRequired=true)]
		public string SerialNumber { get; set; }
	}
}
