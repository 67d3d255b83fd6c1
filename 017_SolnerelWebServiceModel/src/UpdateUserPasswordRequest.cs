using System.Runtime.Serialization;
using ServiceStack;

using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Updates the password of a local user (i.e. not a domain user) on the device.
    /// </summary>
    [DataContract]
    [Route("/api/users/{UserName}/password", "POST", Summary = @"Updates the password of a local user (i.e. not a domain user) on the device.")]
    public class UpdateUserPasswordRequest : IReturn<Result>
    {
        /// <summary>
        /// Name of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserName", Description = "Name of the user.", IsRequired = true)]
        public string UserName { get; set; }

        /// <summary>
        /// Password of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Password", Description = "Password of the user.", IsRequired = true)]
        public string Password { get; set; }
    }
}
