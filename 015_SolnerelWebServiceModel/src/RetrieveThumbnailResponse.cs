using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response to the RetrieveThumbnailRequest
    /// </summary>
    [DataContract][Api(Description="Response to the RetrieveThumbnailRequest")]
    public class RetrieveThumbnailResponse
    {
        /// <summary>
        /// The thumbnail of the device.
        /// </summary>
        [DataMember][ApiMember(Name="Thumbnail", Description="The thumbnail preview from the requested transmitter input port.", IsRequired=true)]
        public ImageFileContent Thumbnail { get; set; }
    }
}
