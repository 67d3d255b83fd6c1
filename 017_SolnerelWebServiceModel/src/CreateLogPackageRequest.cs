/*
 * POST request asking the device to build a log package of one LogFileType, with a reply that
 * lists the details of the packages created.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/command/create_log_package", "POST", Summary = "Creates a new log package for retrieval.")]
    public class CreateLogPackageRequest : IReturn<CreateLogPackageResponse>
    {
        /// <summary>
        /// ApiAllowableValues publishes the enum's member names in the API metadata, so the
        /// documentation shows which package types are accepted.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PackageType", Description = "Type of package to create.", IsRequired = true)]
        [ApiAllowableValues("PackageType", typeof(LogFileType))]
        public LogFileType PackageType { get; set; }
    }

    [DataContract]
    [Api("Response to the CreateLogPackageRequest request.")]
    public class CreateLogPackageResponse
    {
        /// <summary>
        /// Starts the list empty, so the reply serializes an empty collection rather than null when
        /// no package details are added.
        /// </summary>
        public CreateLogPackageResponse()
        {
            PackagesDetails = new System.Collections.Generic.List<PackageDetails>();
        }

        [DataMember]
        [ApiMember(Name = "PackagesDetails", Description = "List containing the details of the package created.", AllowMultiple = true, IsRequired = true)]
        public System.Collections.Generic.List<PackageDetails> PackagesDetails { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
