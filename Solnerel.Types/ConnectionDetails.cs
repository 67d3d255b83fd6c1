using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Connection details of a receiver or a transmitter.
    /// </summary>
    [Serializable, DataContract, Api(Description = "Connection details of a receiver or a transmitter.")]
    public class ConnectionDetails : IEquatable<ConnectionDetails>, IDeepCloneable
    {
        /// <summary>
        /// Gets or sets the mode of the current connection.
        /// </summary>
        [DataMember, ApiMember(Name = "Mode", Description = "Mode of the current connection.", IsRequired = true), ApiAllowableValues("Mode", typeof(ConnectionMode))]
        public ConnectionMode Mode { get; set; }

        /// <summary>
        /// Gets or sets the remote peer name.
        /// </summary>
        [DataMember, ApiMember(Name = "PeerName", Description = "The remote peer name.", IsRequired = true)]
        public string PeerName { get; set; }

        /// <summary>
        /// Gets or sets the remote peer IP address.
        /// </summary>
        [DataMember, ApiMember(Name = "PeerIP", Description = "The remote peer IP address.", IsRequired = true)]
        public string PeerIP { get; set; }

        /// <summary>
        /// Gets or sets the connected user name.
        /// </summary>
        [DataMember, ApiMember(Name = "ConnectedUser", Description = "Name of the connected user.", IsRequired = true)]
        public string ConnectedUser { get; set; }

        /// <summary>
        /// Value equality: two nulls compare equal, one null compares unequal, otherwise the
        /// instance Equals decides.
        /// </summary>
        public static bool operator ==(ConnectionDetails left, ConnectionDetails right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(ConnectionDetails left, ConnectionDetails right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public override bool Equals([AllowNull] object obj)
        {
            return Equals(obj as ConnectionDetails);
        }

        /// <inheritdoc/>
        public bool Equals([AllowNull] ConnectionDetails other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Exact runtime type must match, so a derived instance never equals a base instance.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Strings compare ordinally and case-sensitively, so peer names differing only in case
            // are unequal.
            return
                Mode == other.Mode &&
                PeerName == other.PeerName &&
                PeerIP == other.PeerIP &&
                ConnectedUser == other.ConnectedUser;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Each following field rotates the running value left by 2 bits before adding, so
            // field order matters; null strings add 0.
            int hashCode = Mode.GetHashCode();

            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + (PeerName?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + (PeerIP?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + (ConnectedUser?.GetHashCode() ?? 0);

            return hashCode;
        }

        /// <summary>
        /// Deep copies a <see cref="ConnectionDetails"/>.
        /// </summary>
        /// <param name="obj">The object to be copied to.</param>
        /// <returns>A deep copy of the <see cref="ConnectionDetails"/>.</returns>
        public ConnectionDetails DeepClone(ConnectionDetails obj)
        {
            obj.Mode = Mode;
            obj.PeerName = PeerName;
            obj.PeerIP = PeerIP;
            obj.ConnectedUser = ConnectedUser;

            return obj;
        }

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            return DeepClone(new ConnectionDetails());
        }
    }
}
