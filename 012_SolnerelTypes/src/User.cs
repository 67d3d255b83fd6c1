using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Indicates a user.
    /// </summary>
    [DataContract]
    [Api(Description = "Definition of a user.")]
    public class User : System.IEquatable<User>
    {
        #region Construction

        /// <summary>
        /// Creates an instance of User.
        /// </summary>
        public User()
        {
            // Name starts as an empty string rather than null for instances made through this
            // constructor. A serializer or a setter can still assign null.
            Name = string.Empty;
        }
        #endregion

        #region Data member
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Name", Description = "Name of the user.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets whether the user has the 'Admin' role.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsAdmin", Description = "Indicates whether the user has the 'Admin' role.", IsRequired = true)]
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Gets or sets whether the user has the 'Default Admin' role.
        /// A freshly unboxed unit or a unit which had its configuration reset has a single user account on it, and this account has the 'Default Admin' role.
        /// This user account can only create a user account with the 'Admin' role.
        /// Once this new user account is created, the 'Default Admin' account is deactivated.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsDefaultAdmin", Description = "Indicates whether the user has the 'Default Admin' role. A freshly unboxed unit or a unit which had its configuration reset has a single user account on it, and this account has the 'Default Admin' role. This user account can only create a user account with the 'Admin' role. Once this new user account is created, the 'Default Admin' account is deactivated.", IsRequired = true)]
        public bool IsDefaultAdmin { get; set; }
        #endregion

        #region Operator
        /// <summary>
        /// Returns instance of left is equal to right.
        /// </summary>
        /// <param name="left">Instance of User</param>
        /// <param name="right">Instance of User</param>
        /// <returns>True if left is equal to right.</returns>
        public static bool operator ==(User left, User right)
        {
            // Two null references are reference-equal, so null == null yields true here.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // The casts to object keep this test from recursing into this operator.
            if (((object)left) == null || ((object)right) == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Returns instance of left is different from right.
        /// </summary>
        /// <param name="left">Instance of User</param>
        /// <param name="right">Instance of User</param>
        /// <returns>True if left is not equal to right.</returns>
        public static bool operator !=(User left, User right)
        {
            // Defined through == so the two operators always agree.
            return !(left == right);
        }
        #endregion

        #region Equality
        /// <summary>
        /// Checks whether that obj is of type User and is then equal to that instance.
        /// </summary>
        /// <param name="obj">Another instance.</param>
        /// <returns>True if instances are the same.</returns>
        public override bool Equals(object obj)
        {
            // A null or a non-User argument becomes null and compares unequal.
            return Equals(obj as User);
        }

        /// <summary>
        /// Checks whether that instance is the same as this instance.
        /// </summary>
        /// <param name="other">Another instance of User.</param>
        /// <returns>True if instances are the same.</returns>
        public bool Equals(User other)
        {
            // This uses the overloaded == with a null right side, which returns false without
            // calling Equals again.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // An instance of a derived type never equals a plain User.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Name is compared with ordinal, case-sensitive string equality.
            return Name == other.Name &&
                    IsAdmin == other.IsAdmin &&
                    IsDefaultAdmin == other.IsDefaultAdmin;
        }

        /// <summary>
        /// Returns hash code of all data members of instance.
        /// </summary>
        /// <returns>Hash code of all data members of instance.</returns>
        public override int GetHashCode()
        {
            // A null Name hashes as zero. Each later step rotates the running value left by two
            // bits before adding the next member.
            var hashCode = Name?.GetHashCode() ?? 0;
            hashCode = (hashCode << 2 | hashCode >> 30) + IsAdmin.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + IsDefaultAdmin.GetHashCode();
            return hashCode;
        }
        #endregion
    }
}
