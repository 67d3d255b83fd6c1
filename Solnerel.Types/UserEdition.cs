using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Operation to perform on a user account.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Operation to perform on a user account.")]

    public class UserEdition
    {
        /// <summary>
        /// Creates a User up front, so User is not null right after construction.
        /// </summary>
        public UserEdition()
        {
            User = new User();
        }

        /// <summary>
        /// Name of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(User), Description = "Name of the user.", IsRequired = true)]
        public User User { get; set; }

        /// <summary>
        /// Password of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Password), Description = "Password of the user.", IsRequired = true)]
        public String Password { get; set; }

        /// <summary>
        /// Indicates whether the password must be replaced.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(OverwritePassword), Description = "Indicates whether the password must be replaced.", IsRequired = true)]
        public bool OverwritePassword { get; set; }
    }



}
