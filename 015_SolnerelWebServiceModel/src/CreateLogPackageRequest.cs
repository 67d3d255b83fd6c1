using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Prepares for the retrieval of logs stored on the device.
    /// </summary>
    [Route("/api/command/create_log_package", "POST",  Summary = "Creates a new log package for retrieval.")]
    [DataContract]
    public class CreateLogPackageRequest : IReturn<CreateLogPackageResponse>
    {
        /// <summary>
        /// The type of package to create.
        /// </summary>
        [DataMember][ApiMember(Name="PackageType", Description="Type of package to create.", IsRequired=true)]
        [ApiAllowableValues("PackageType", typeof(LogFileType))]
        public LogFileType PackageType { get; set; }

        /// <summary>
        /// The password to encrypt the log files with.
        /// </summary>
        [DataMember(IsRequired = false)][ApiMember(Name="PackagePassword", Description="Password used to encrypt the log file. Restricted to up to 16 alphanumeric characters.", IsRequired=false)]
        [ApiAllowableValues("PackagePassword", typeof(string))]
        public string PackagePassword { get; set; }
    }

    /// <summary>
    /// Response to the CreateLogPackageRequest request.
    /// </summary>
    [DataContract][Api(Description="Response to the CreateLogPackageRequest request.")]
    public class CreateLogPackageResponse
    {
        /// <summary>
        /// Starts with an empty list so callers can add package details without a null check, and a
        /// response with no packages serializes as an empty list rather than null.
        /// </summary>
        public CreateLogPackageResponse()
        {
            // Replaced wholesale if a deserializer sets the property, so this instance only
            // matters for responses built in code.
            PackagesDetails = new System.Collections.Generic.List<PackageDetails>();
        }

        /// <summary>
        /// The list of packages resulting from the requested type of content.
        /// </summary>
        [DataMember][ApiMember(Name="PackagesDetails", Description="List containing the details of the package created. Each package detail contains the relative URL where the package can be retrieved via HTTP GET.", AllowMultiple = true, IsRequired=true)]
        public System.Collections.Generic.List<PackageDetails> PackagesDetails { get; set; }

        /// <summary>
        /// The status of the response.
        /// </summary>
        [DataMember][ApiMember(Name="ResponseStatus", Description="Status of the response.", IsRequired=true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
