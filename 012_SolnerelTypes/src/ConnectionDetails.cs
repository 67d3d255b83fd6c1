using System;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.Types
{
    /// <summary>
    /// Provides a mean to test the connection details.
    /// </summary>
    [DataContract]
    [Api(Description = "Connection details of a receiver or a transmitter.")]
    public class ConnectionDetails : IEquatable<ConnectionDetails>, IDeepCloneable
    {
        /// <summary>
        /// Connection mode.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Mode", Description = "Mode of the current connection.", IsRequired = true)]
        [ApiAllowableValues("Mode", typeof(ConnectionMode))]
        public ConnectionMode Mode { get; set; }

        /// <summary>
        /// The remote peer name.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PeerName", Description = "The remote peer name.", IsRequired = true)]
        public string PeerName { get; set; }

        /// <summary>
        /// The remote peer IP address.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PeerIP", Description = "The remote peer IP address.", IsRequired = true)]
        public string PeerIP { get; set; }

        /// <summary>
        /// The connected user name.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ConnectedUser", Description = "Name of the connected user.", IsRequired = true)]
        public string ConnectedUser { get; set; }

        #region IEquatable<ConnectionDetails>
        /// <summary>
        /// Equal to operator.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>True if equal</returns>
        public static bool operator ==(ConnectionDetails left, ConnectionDetails right)
        {
            // This also covers both operands being null, which compare equal.
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Not equal to operator.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>True if not equal</returns>
        public static bool operator !=(ConnectionDetails left, ConnectionDetails right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Test for equality with another <see cref="ConnectionDetails" /> object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public override bool Equals(object obj)
        {
            // An argument of any other type becomes null through "as" and compares unequal.
            return Equals(obj as ConnectionDetails);
        }

        /// <summary>
        /// Test for equality with another <see cref="ConnectionDetails" /> object.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public bool Equals(ConnectionDetails other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Requiring the exact runtime type keeps the comparison symmetric with derived types.
            if (this.GetType() != other.GetType())
                return false;

            // String == is ordinal and case-sensitive, so "PC1" and "pc1" differ. Two null strings
            // compare equal.
            return this.Mode == other.Mode &&
                this.PeerName == other.PeerName &&
                this.PeerIP == other.PeerIP &&
                this.ConnectedUser == other.ConnectedUser;
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // The hash starts from Mode, and each string then adds its hash after a shift. A null
            // string adds 0.
            int hashCode = Mode.GetHashCode();
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + (PeerName?.GetHashCode() ?? 0));
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + (PeerIP?.GetHashCode() ?? 0));
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + (ConnectedUser?.GetHashCode() ?? 0));
            return hashCode;
        }

        /// <summary>
        /// Strings are immutable, so sharing their references is enough for an independent copy.
        /// </summary>
        public ConnectionDetails DeepClone(ConnectionDetails obj)
        {
            obj.Mode = this.Mode;
            obj.PeerName = this.PeerName;
            obj.PeerIP = this.PeerIP;
            obj.ConnectedUser = this.ConnectedUser;
            return obj;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new ConnectionDetails());
        }
        #endregion
    }
}
