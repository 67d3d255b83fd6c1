using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Package details.
    /// </summary>
    [DataContract]
    [Api(Description = "Details related to the generation of the log package.")]
    public class PackageDetails
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PackageDetails()
        {
        }

        /// <summary>
        /// Type of log files stored in the package.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "LogType", Description = "Type of log files stored in the package.", IsRequired = true)]
        public string LogType { get; set; }

        /// <summary>
        /// Results of the package generation. 
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Results related to the package generation.", IsRequired = true)]
        public Result Result { get; set; }

        /// <summary>
        /// Full path to the package file.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FilePath", Description = "Path to the package file on the unit.", IsRequired = true)]
        public string FilePath { get; set; }

        /// <summary>
        /// Size in bytes of the package file.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Size", Description = "Size, in bytes, of the package file.", IsRequired = true)]
        public long Size { get; set; }
    }
}
