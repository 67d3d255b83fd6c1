using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response to the RetrieveAllThumbnailsRequest
    /// </summary>
    [DataContract][Api(Description="Response to the RetrieveAllThumbnailsRequest")]
    public class RetrieveAllThumbnailsResponse
    {
        /// <summary>
        /// The thumbnails of the device.
        /// </summary>
        [DataMember][ApiMember(Name="ThumbnailsByPortIndex", Description="The thumbnails.", IsRequired=true)]
        public Dictionary<int, ImageFileContent> ThumbnailsByPortIndex { get; set; }
    }
}
