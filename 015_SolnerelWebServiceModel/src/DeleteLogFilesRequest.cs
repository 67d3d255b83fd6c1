using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Deletes the content of device log files.
    /// </summary>
    [Route("/api/command/files/log_files", "DELETE",  Summary = "Deletes the content of the existing log files.")]
    [DataContract]
    public class DeleteLogFilesRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Deletion criteria (all, default set or by types).
        /// </summary>
        [DataMember][ApiMember(Name="Criteria", Description="Indicates how deletion is to occur and what gets deleted.", IsRequired=true)]
        [ApiAllowableValues("Criteria", typeof(LogDeletionCriteria))]
        public LogDeletionCriteria Criteria { get; set; }
    }
}
