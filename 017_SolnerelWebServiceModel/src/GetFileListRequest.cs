/*
 * GET request that lists the files under a sub-path. Its reply echoes the sub-path and holds one
 * tuple per file.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// The {SubPath} placeholder fills SubPath from the URL. For example, a GET on
    /// /api/command/files/log_files lands here with SubPath set to log_files, while a DELETE on
    /// that same path binds to DeleteLogFilesRequest.
    /// </summary>
    [DataContract]
    [Route("/api/command/files/{SubPath}", "GET", Summary = "Retrieves the list of publicly accessible files located under the specified sub-path.")]
    public class GetFileListRequest : IReturn<GetFileListResponse>
    {
        [DataMember]
        [ApiMember(Name = "SubPath", Description = "Sub path where the files are located.", IsRequired = true)]
        public string SubPath { get; set; }
    }

    [DataContract]
    [Api("Response to the GetFileListRequest request.")]
    public class GetFileListResponse
    {
        /// <summary>
        /// Initialising Files to an empty list means a sub-path with no files serializes as an
        /// empty list, not null.
        /// </summary>
        public GetFileListResponse()
        {
            Files = new List<Tuple<string, DateTime, long>>();
        }

        [DataMember]
        [ApiMember(Name = "SubPath", Description = "Sub path where the files are located.", IsRequired = true)]
        public string SubPath { get; set; }

        /// <summary>
        /// Each tuple is positional: Item1 is the string, Item2 the DateTime and Item3 the long.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Files", Description = "List of files containg the file path, size, and last modified date of each file.", AllowMultiple = true, IsRequired = true)]
        public List<Tuple<string, DateTime, long>> Files { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
