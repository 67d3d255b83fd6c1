namespace Solnerel.Types
{
    using System;
    using System.Runtime.Serialization;
    using ServiceStack;

    /// <summary>
    /// Details related to the generation of the log package.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("Details related to the generation of the log package.")]
    public class PackageDetails
    {
        #region Constructors

        /// <summary>
        /// Result reports whether generating the package succeeded. FilePath and Size describe the
        /// file only as far as the producer fills them in.
        /// </summary>
        public PackageDetails()
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Type of log files stored in the package.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "LogType", Description = "Type of log files stored in the package.", IsRequired = true)]
        public string LogType { get; set; }

        /// <summary>
        /// Results related to the package generation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Results related to the package generation.", IsRequired = true)]
        public Result Result { get; set; }

        /// <summary>
        /// Path to the package file on the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FilePath", Description = "Path to the package file on the unit.", IsRequired = true)]
        public string FilePath { get; set; }

        /// <summary>
        /// Size, in bytes, of the package file.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Size", Description = "Size, in bytes, of the package file.", IsRequired = true)]
        public long Size { get; set; }

        #endregion
    }
}
