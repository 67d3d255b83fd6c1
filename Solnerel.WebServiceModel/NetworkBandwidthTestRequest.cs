/*
 * Request DTO for PUT and DELETE on /api/test/network_bandwidth_test, which sets up one side of a
 * bandwidth test. The results are read afterwards through NetworkBandwidthTestResultRequest.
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
	[Route("/api/test/network_bandwidth_test", "PUT, DELETE", Summary = "Run a network bandwidth test.")]
	[DataContract]
	public class NetworkBandwidthTestRequest : IReturn<ResultResponse>
	{
		[DataMember]
		[ApiMember(Name = "IsServer", Description = "Indicates whether the device will act as the server in the test. The Receiver should be set as the client and the Transmitter as the server.", IsRequired = true)]
		public bool IsServer { get; set; }

		/// <summary>
		/// Only the client side uses this, that is when IsServer is false; a server leaves it
		/// unset.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ServerAddress", Description = "IP address of the server participating in the test. Relevant only if IsServer is set to false.", IsRequired = false)]
		public string ServerAddress { get; set; }

		/// <summary>
		/// Also used only by the client. Because it is an int, it is 0 when the request omits it.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "MaximumBandwidth", Description = "Maximum network bandwidth to test. Relevant only if IsServer is set to false.", IsRequired = false)]
		public int MaximumBandwidth { get; set; }
	}
}
