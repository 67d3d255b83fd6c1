using System.Runtime.Serialization;
using ServiceStack;

using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Adds a new user to the user list on the device.
    /// </summary>
    [DataContract]
    [Route("/api/users/{Name}", "PUT", Summary = @"Adds a new user to the user list on the device.")]
    public class UserRequest : IReturn<Result>
    {
        /// <summary>
        /// Constructs a new object of the UserRequest class.
        /// </summary>
        public UserRequest()
        {
            // Name starts as an empty string, so a new request built in code never holds a null
            // Name. Password has no default and stays null until it is set. IsAdmin defaults to
            // false, so a user is created without the 'Admin' role unless it is asked for.
            this.Name = string.Empty;
        }

        /// <summary>
        /// Name of the new user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Name", Description = "Name of the new user.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Password of the new user
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Password", Description = "Password of the new user", IsRequired = true)]
        public string Password { get; set; }

        /// <summary>
        /// Indicates whether the user to be created has the 'Admin' role.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsAdmin", Description = "Indicates whether the user to be created has the 'Admin' role.", IsRequired = true)]
        public bool IsAdmin { get; set; }
    }
}
