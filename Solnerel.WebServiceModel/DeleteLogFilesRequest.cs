using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Deletes the existing log files.
    /// </summary>
    [Serializable]
    [Route("/api/command/files/log_files", "DELETE", Summary = "Deletes the content of the existing log files.")]
    [DataContract]
    public class DeleteLogFilesRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Indicates how deletion is to occur and what gets deleted.
        /// </summary>
        [ApiMember(Name = "Criteria", Description = "Indicates how deletion is to occur and what gets deleted.", IsRequired = true)]
        [ApiAllowableValues("Criteria", typeof(LogDeletionCriteria))]
        [DataMember]
        public LogDeletionCriteria Criteria { get; set; }
    }
}
