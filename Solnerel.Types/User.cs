using System;
using System.Runtime.Serialization;
using ServiceStack;


namespace Solnerel.Types
{
    /// <summary>
    /// Definition of a user.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Definition of a user.")]
    public class User : IEquatable<User>
    {
        /// <summary>
        /// Name starts as an empty string rather than null.
        /// </summary>
        public User()
        {
            this.Name = String.Empty;
        }

        /// <summary>
        /// Name of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Name), Description = "Name of the user.", IsRequired = true)]
        public String Name { get; set; }

        /// <summary>
        /// Indicates whether the user has the 'Admin' role.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsAdmin), Description = "Indicates whether the user has the 'Admin' role.", IsRequired = true)]
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Indicates whether the user has the 'Default Admin' role.
        /// 
        /// A freshly unboxed unit or a unit which had its configuration reset has a single user account on it, and this account has
        /// the 'Default Admin' role.
        /// 
        /// This user account can only create a user account with the 'Admin' role. Once this new user account is created, the
        /// 'Default Admin' account is deactivated.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsDefaultAdmin), Description = "Indicates whether the user has the 'Default Admin' role. A freshly unboxed unit or a unit which had its configuration reset has a single user account on it, and this account has the 'Default Admin' role. This user account can only create a user account with the 'Admin' role. Once this new user account is created, the 'Default Admin' account is deactivated.", IsRequired = true)]
        public bool IsDefaultAdmin { get; set; }

        public static bool operator ==(User left, User right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(User left, User right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as User);
        }

        public bool Equals(User other)
        {
            if (ReferenceEquals(other, null))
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

            // All three fields must match. Names are compared with ordinal, case-sensitive string
            // equality.
            return this.Name == other.Name
                && this.IsAdmin == other.IsAdmin
                && this.IsDefaultAdmin == other.IsDefaultAdmin;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null Name hashes as 0, and each boolean is then added after a 2-bit shift.
                int hashCode = this.Name?.GetHashCode() ?? 0;
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + IsAdmin.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + IsDefaultAdmin.GetHashCode();
                return hashCode;
            }
        }
    }
}
