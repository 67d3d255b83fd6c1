using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Indicates an operation done on a user account.
    /// </summary>
    [DataContract]
    [Api(Description = "Operation to perform on a user account.")]
    public class UserEdition
    {
        #region Construction
        /// <summary>
        /// Creates an instance of UserEdition.
        /// </summary>
        public UserEdition()
        {
            // User is never null right after construction, though the setter can still assign
            // null.
            User = new User();
        }
        #endregion

        #region Data member
        /// <summary>
        /// Gets or sets the definition of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "User", Description = "Name of the user.", IsRequired = true)]
        public User User { get; set; }

        /// <summary>
        /// Get or set the password for the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Password", Description = "Password of the user.", IsRequired = true)]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets whether the password must be replaced.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "OverwritePassword", Description = "Indicates whether the password must be replaced.", IsRequired = true)]
        public bool OverwritePassword { get; set; }
        #endregion
    }
}
