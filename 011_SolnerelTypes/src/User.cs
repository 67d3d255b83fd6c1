using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// User
    /// </summary>
    [DataContract]
    [Api(Description = "Definition of a user.")]
    public class User : IEquatable<User>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Solnerel.Types.User"/> class.
        /// </summary>
        public User()
        {
            // Starts with an empty name so that a default-constructed user never has a null Name.
            this.Name = string.Empty;
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Name of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Name", Description = "Name of the user.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Indicates whether the user has the 'Admin' role.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsAdmin", Description = "Indicates whether the user has the 'Admin' role.", IsRequired = true)]
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Indicates whether the user has the 'Default Admin' role.
        /// A freshly unboxed unit or a unit which had its configuration reset has a single user
        /// account on it, and this account has the 'Default Admin' role.
        /// This user account can only create a user account with the 'Admin' role.
        /// Once this new user account is created, the 'Default Admin' account is deactivated.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsDefaultAdmin", Description = "Indicates whether the user has the 'Default Admin' role. A freshly unboxed unit or a unit which had its configuration reset has a single user account on it, and this account has the 'Default Admin' role. This user account can only create a user account with the 'Admin' role. Once this new user account is created, the 'Default Admin' account is deactivated.", IsRequired = true)]
        public bool IsDefaultAdmin { get; set; }

        #endregion
        #region IEquatable

        /// <summary> Implements operator == </summary>
        public static bool operator ==(User left, User right)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(left, right))
            {
                // Covers both operands being null and the same instance being compared with
                // itself.
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary> Implements operator != </summary>
        public static bool operator !=(User left, User right) { return !(left == right); }

        /// <summary> Implements Equals </summary>
        public override bool Equals(object obj) { return Equals(obj as User); }

        /// <summary> Implements Equals </summary>
        public bool Equals(User other)
        {
            if ((object)other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Field
            return Name == other.Name
                && IsAdmin == other.IsAdmin
                && IsDefaultAdmin == other.IsDefaultAdmin;
        }

        /// <summary>
        /// Implements GetHashCode()
        /// </summary>
        public override int GetHashCode()
        {
            // Name can still be null after a setter call or deserialization, and a null name
            // hashes as 0.
            var rVal = Name?.GetHashCode() ?? 0;
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + IsAdmin.GetHashCode();
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + IsDefaultAdmin.GetHashCode();

            return rVal;
        }
        #endregion //IEquatable
    }
}
