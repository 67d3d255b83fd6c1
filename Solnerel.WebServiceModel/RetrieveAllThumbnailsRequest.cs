/*
 * Defines GET /api/thumbnails, which returns the thumbnail previews of the transmitter input ports
 * keyed by port index. Setting MinimizeData lets a caller get the ThumbnailType in place of each
 * predefined image.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Route("/api/thumbnails", "GET", Summary = "Retrieves all thumbnail previews from the transmitter input ports.")]
	[DataContract]
	public class RetrieveAllThumbnailsRequest : IReturn<RetrieveAllThumbnailsResponse>
	{
		[DataMember]
		[ApiMember(Name = "MinimizeData", Description = "Indicates whether the predefined thumbnails are not included and replaced by the corresponding ThumbnailType.", IsRequired = false)]
		public bool MinimizeData { get; set; }
	}

	[Serializable]
	[Api(Description = "Response to the RetrieveAllThumbnailsRequest")]
	[DataContract]
	public class RetrieveAllThumbnailsResponse
	{
		/// <summary>
		/// Keyed by input port index, the same index that RetrieveThumbnailRequest takes in its
		/// path.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ThumbnailsByPortIndex", Description = "The thumbnails.", IsRequired = true)]
		public Dictionary<int, ImageFileContent> ThumbnailsByPortIndex { get; set; }
	}
}
