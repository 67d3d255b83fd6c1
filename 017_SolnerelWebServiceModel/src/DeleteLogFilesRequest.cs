/*
 * DELETE request that clears log file content according to a LogDeletionCriteria value, answered
 * with the shared ResultResponse.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/command/files/log_files", "DELETE", Summary = "Deletes the content of the existing log files.")]
    public class DeleteLogFilesRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Criteria is an enum, and ApiAllowableValues lists its members in the API metadata.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Criteria", Description = "Indicates how deletion is to occur and what gets deleted.", IsRequired = true)]
        [ApiAllowableValues("Criteria", typeof(LogDeletionCriteria))]
        public LogDeletionCriteria Criteria { get; set; }
    }
}
