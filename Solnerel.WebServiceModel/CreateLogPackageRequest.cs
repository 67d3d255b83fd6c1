using System;
using Solnerel.Types;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Request to create a package containing information about the device.
    /// </summary>
    [Serializable]
    [Route("/api/command/create_log_package", "POST", Summary = "Creates a new log package for retrieval.")]
    [DataContract]
    public class CreateLogPackageRequest : IReturn<CreateLogPackageResponse>
    {
        /// <summary>
        /// Type of package to create.
        /// </summary>
        [ApiMember(Name = "PackageType", Description = "Type of package to create.", IsRequired = true)]
        [ApiAllowableValues("PackageType", typeof(LogFileType))]
        [DataMember]
        public LogFileType PackageType { get; set; }

        /// <summary>
        /// Password used to encrypt the log file.
        /// </summary>
        [ApiMember(Name = "PackagePassword", Description = "Password used to encrypt the log file. Restricted to up to 16 alphanumeric characters.", IsRequired = true)]
        [ApiAllowableValues("PackagePassword", typeof(string))]
        [DataMember]
        public string PackagePassword { get; set; }
    }

    /// <summary>
    /// Response to the CreateLogPackageRequest request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the CreateLogPackageRequest request.")]
    [DataContract]
    public class CreateLogPackageResponse
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CreateLogPackageResponse()
        {
            // Starts as an empty list so that a response built without packages still serializes
            // an empty collection rather than null, and callers can add package details without
            // creating the list first.
            PackagesDetails = new List<PackageDetails>();
        }

        /// <summary>
        /// List containing the details of the package created. Each package detail contains the relative URL where the package can be retrieved via HTTP GET.
        /// </summary>
        [ApiMember(Name = "PackagesDetails", Description = "List containing the details of the package created. Each package detail contains the relative URL where the package can be retrieved via HTTP GET.", AllowMultiple = true, IsRequired = true)]
        [DataMember]
        public List<PackageDetails> PackagesDetails { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
