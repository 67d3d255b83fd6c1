/*
 * Request and response DTOs for PUT /api/rx/connect, which asks the receiver to connect to the
 * transmitter named by its address and serial number. The response returns the device Context
 * after processing, the accumulated AggregateResult and a ResponseStatus.
 * CreateAdvancedConnectionToTxRequest replies with the same response type.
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
	[Route("/api/rx/connect", "PUT", Summary = "Instructs the receiver to connect to a specific transmitter.")]
	[DataContract]
	public class CreateConnectionToTx : IReturn<CreateConnectionToTxResponse>
	{
		/// <summary>
		/// The route has no path variables, so this field and SerialNumber come from the request
		/// body or the query string. The metadata marks both as required.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Address", Description = "IP address of the transmitter.", IsRequired = true)]
		public string Address { get; set; }

		[DataMember]
		[ApiMember(Name = "SerialNumber", Description = "Serial number of the transmitter.", IsRequired = true)]
		public string SerialNumber { get; set; }
	}

	[Serializable]
	[Api(Description = "Response to the CreateConnectionToTx request.")]
	[DataContract]
	public class CreateConnectionToTxResponse
	{
		[DataMember]
		[ApiMember(Name = "Context", Description = "The device context once the connection request is processed.", IsRequired = true)]
		public Context Context { get; set; }

		[DataMember]
		[ApiMember(Name = "Result", Description = "Results accumulated while performing the operation.", IsRequired = true)]
		public AggregateResult Result { get; set; }

		[DataMember]
		[ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
		public ResponseStatus ResponseStatus { get; set; }
	}
}
