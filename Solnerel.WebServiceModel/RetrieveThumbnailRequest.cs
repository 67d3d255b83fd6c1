/*
 * Defines GET /api/thumbnails/{PortIndex}, which fetches the thumbnail preview of one transmitter
 * input port. The response returns it as ImageFileContent.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Route("/api/thumbnails/{PortIndex}", "GET", Summary = "Retrieves the thumbnail of the device.")]
	[DataContract]
	public class RetrieveThumbnailRequest : IReturn<RetrieveThumbnailResponse>
	{
		/// <summary>
		/// Taken from the {PortIndex} path segment.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "PortIndex", Description = "The input port index whose thumbnail preview is requested.", IsRequired = true)]
		public int PortIndex { get; set; }

		/// <summary>
		/// Optional and false by default, so omitting it returns the full predefined images. When
		/// true, the thumbnail type stands in for predefined images, while real thumbnails are
		/// still returned.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "MinimizeData", Description = "Indicates whether the thumbnail type is returned in place of predefined thumbnail images (actual thumbnails are still returned).", IsRequired = false)]
		public bool MinimizeData { get; set; }
	}

	[Serializable]
	[Api(Description = "Response to the RetrieveThumbnailRequest")]
	[DataContract]
	public class RetrieveThumbnailResponse
	{
		[DataMember]
		[ApiMember(Name = "Thumbnail", Description = "The thumbnail preview from the requested transmitter input port.", IsRequired = true)]
		public ImageFileContent Thumbnail { get; set; }
	}
}
