using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Settings for a connection between a receiver and a transmitter, with value equality and deep
    /// copying.
    /// </summary>
    [DataContract]
    [Api(Description = "Settings for a connection between a receiver and a transmitter.")]
    public class ConnectionSettings : IEquatable<ConnectionSettings>, IDeepCloneable
    {
        /// <summary>
        /// This field is never assigned, so it holds the default value of the enum.
        /// </summary>
        public static readonly ConnectionMethod DefaultConnectionMethod;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConnectionSettings()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="receiverOutputCount">Number of outputs on the receiver.</param>
        public ConnectionSettings(int receiverOutputCount)
        {
            // Enumerable.Range(0, n) allows indexes 0 to n-1, so 3 gives {0, 1, 2}. A count of 0
            // gives an empty set, which differs from a null set, and a negative count throws
            // ArgumentOutOfRangeException.
            AllowedOutputIndexes = new HashSet<int>(Enumerable.Range(0, receiverOutputCount));
        }

        /// <summary>
        /// Guest privilege for the connection.
        /// </summary>
        [DataMember]
        [ApiAllowableValues("GuestConstraint", typeof(GuestConnectionConstraint))]
        [Obsolete("Functionality is now controlled through TxSettings.GuestConstraint and TxSettings.AllowGuestUsbHid")]
        public GuestConnectionConstraint GuestConstraint { get; set; } = GuestConnectionConstraint.NoGuest;

        /// <summary>
        /// Takes effect on next waiting event.  Force indexes, or null for no forcing.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "AllowedOutputIndexes", Description = "Collection of an index of the outputs allowed for the connection. A null property means all outputs are allowed.", IsRequired = true)]
        public HashSet<int> AllowedOutputIndexes { get; set; }

        /// <summary>
        /// Connection method used when connecting to a transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ConnectionMethod", Description = "Connection method used when connecting to a transmitter.", IsRequired = true)]
        [ApiAllowableValues("ConnectionMethod", typeof(ConnectionMethod))]
        public ConnectionMethod ConnectionMethod { get; set; } = DefaultConnectionMethod;

        #region IEquatable<ConnectionSettings>
        /// <summary>
        /// Equal to operator.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>True if equal</returns>
        public static bool operator ==(ConnectionSettings left, ConnectionSettings right)
        {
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
        public static bool operator !=(ConnectionSettings left, ConnectionSettings right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Test for equality with another <see cref="ConnectionSettings" /> object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public override bool Equals(object obj)
        {
            // An argument of any other type becomes null through "as" and compares unequal.
            return Equals(obj as ConnectionSettings);
        }

        /// <summary>
        /// Test for equality with another <see cref="ConnectionSettings" /> object.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public bool Equals(ConnectionSettings other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (this.GetType() != other.GetType())
                return false;

            // GuestConstraint takes no part in equality, hashing or cloning; only ConnectionMethod
            // and AllowedOutputIndexes count.
            bool same = this.ConnectionMethod == other.ConnectionMethod;
            if (same)
            {
                // The XOR is true when exactly one set is null. A null set and an empty set are
                // therefore unequal.
                if ((this.AllowedOutputIndexes is null) ^ (other.AllowedOutputIndexes is null))
                {
                    same = false;
                }
                else if (!(this.AllowedOutputIndexes is null))
                {
                    // SetEquals ignores order and duplicates, so {0, 1} equals {1, 0}.
                    same = this.AllowedOutputIndexes.SetEquals(other.AllowedOutputIndexes);
                }
            }
            return same;
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // The indexes are summed, so their order does not matter, and ConnectionMethod is
            // mixed in last.
            int hashCode = 0;
            if (this.AllowedOutputIndexes != null)
            {
                foreach (var childIndex in this.AllowedOutputIndexes)
                {
                    hashCode = unchecked(hashCode + childIndex.GetHashCode());
                }
            }
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + this.ConnectionMethod.GetHashCode());
            return hashCode;
        }

        public ConnectionSettings DeepClone(ConnectionSettings obj)
        {
            obj.ConnectionMethod = this.ConnectionMethod;

            if (this.AllowedOutputIndexes != null)
            {
                // The copy gets a new set, so later changes to either set do not affect the other.
                obj.AllowedOutputIndexes = new HashSet<int>(this.AllowedOutputIndexes);
            }
            else
            {
                obj.AllowedOutputIndexes = null;
            }

            return obj;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new ConnectionSettings());
        }
        #endregion

        #region Framework Methods
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // A space is placed before the list and after each index. For example, {0, 2} gives
            // "AllowedOutputIndexes= 0 2 ", and a null set gives "AllowedOutputIndexes= ".
            sb.Append(" ");

            if (AllowedOutputIndexes != null)
            {
                foreach (int index in AllowedOutputIndexes)
                {
                    sb.Append(index.ToString() + " ");
                }
            }

            return $"{nameof(ConnectionMethod)}={ConnectionMethod} " +
                   $"AllowedOutputIndexes=" +
                   sb.ToString();
        }
        #endregion
    }
}
