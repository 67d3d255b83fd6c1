using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Connects the receiver to a transmitter in an advanced way, one video stream/audio group/serial port/usb passthrough at a time (end user-defined placement of video streams on the display/audio sent to codecs).
    /// </summary>
    [Route("/api/rx/advanced_connect", "PUT", Summary = "Creates an advanced connection between the receiver and one or more transmitters.")]
	[DataContract]
	public class CreateAdvancedConnectionToTxRequest : IReturn<CreateConnectionToTxResponse>
	{
        /// <summary>
        /// Connection representation of what/how to connect to.
        /// </summary>
		[DataMember][ApiMember(Name = "ConnectionMapping", Description = "Representation of the connection between the receiver and transmitters.", IsRequired = true)]
		public ConnectionMapping ConnectionMapping { get; set; }
	}
}
