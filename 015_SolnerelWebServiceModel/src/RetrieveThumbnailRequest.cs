using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Retrieves thumbnails of the transmitter.
    /// </summary>
    [Route("/api/thumbnails/{PortIndex}", "GET",  Summary = "Retrieves the thumbnail of the device.")]
	[DataContract]
	public class RetrieveThumbnailRequest : IReturn<RetrieveThumbnailResponse>
	{
        /// <summary>
        /// The index of the input port.
        /// </summary>
		[DataMember][ApiMember(Name = "PortIndex", Description = "The input port index whose thumbnail preview is requested.", IsRequired = true)]
		public int PortIndex { get; set; }
	}
}
