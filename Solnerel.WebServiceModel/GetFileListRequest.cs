using Solnerel.Types;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using System;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Lists publicly accessible files located under the specified sub-path. Returns an HTML page containing the file list.
    /// </summary>
    [Serializable]
    [Route("/api/command/files/{SubPath}", "GET", Summary = "Retrieves the list of publicly accessible files located under the specified sub-path.")]
    [DataContract]
    public class GetFileListRequest : IReturn<GetFileListResponse>
    {
        /// <summary>
        /// Path to list.
        /// </summary>
        [ApiMember(Name = "SubPath", Description = "Sub path where the files are located.", IsRequired = true)]
        [DataMember]
        public string SubPath { get; set; }
    }

    /// <summary>
    /// Response to the GetFileListRequest request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the GetFileListRequest request.")]
    [DataContract]
    public class GetFileListResponse
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public GetFileListResponse()
        {
            // Starts as an empty list so that an empty directory serializes as an empty collection
            // rather than null. Each entry is a string, a DateTime and a long, in that order.
            // Clients read the items by position, so changing the tuple's type order changes the
            // wire contract.
            Files = new List<Tuple<string, DateTime, long>>();
        }

        /// <summary>
        /// Sub path where the files are located.
        /// </summary>
        [ApiMember(Name = "SubPath", Description = "Sub path where the files are located.", IsRequired = true)]
        [DataMember]
        public string SubPath { get; set; }

        /// <summary>
        /// List of available files.
        /// </summary>
        [ApiMember(Name = "Files", Description = "List of files containg the file path, size, and last modified date of each file.", AllowMultiple = true, IsRequired = true)]
        [DataMember]
        public List<Tuple<string, DateTime, long>> Files { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
