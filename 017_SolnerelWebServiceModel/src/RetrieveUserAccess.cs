using System.Runtime.Serialization;
using ServiceStack;

using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Request to retrieve user information for the requesting user.
    /// </summary>
    [DataContract]
    [Route("/api/users/user/access", "GET", Summary = "Retrieves the permissions and role of the authenticated user on the device.")]
    public class RetrieveUserAccessRequest : IReturn<RetrieveUserAccessResponse>
    {
    }

    /// <summary>
    /// Response to the RetrieveUserAccessRequest request.
    /// </summary>
    [DataContract]
    [Api("Response to the RetrieveUserAccessRequest request.")]
    public class RetrieveUserAccessResponse 
    {
        /// <summary>
        /// Indicates whether the user is an admin.
        /// </summary>
        [DataMember,ApiMember(Name = "IsAdmin", Description = "Indicates whether the user has the 'Admin' role.", IsRequired = true)]
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Indicates whether the user is the default admin.
        /// </summary>
        [DataMember,ApiMember(Name = "IsDefaultAdmin", Description = "Indicates whether the user has the 'Default Admin' role.", IsRequired = true)]
        public bool IsDefaultAdmin { get; set; }

        /// <summary>
        /// Indicates whether the user is authorized to access a device.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "IsAuthorized", Description = "Indicates whether the user is authorized on the device.", IsRequired = false)]
        public bool IsAuthorized { get; set; }
    }
}
