using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Settings for a connection between a receiver and a transmitter.
    /// </summary>
    [Serializable, DataContract, Api(Description = "Settings for a connection between a receiver and a transmitter.")]
    public class ConnectionSettings : IEquatable<ConnectionSettings>, IDeepCloneable
    {
        /// <summary>
        /// The default connection method.
        /// </summary>
        public static readonly ConnectionMethod DefaultConnectionMethod;

        /// <summary>
        /// Gets or sets the connection constraint of guest users.
        /// </summary>
        [DataMember, Obsolete("Functionality is now controlled through TxSettings.GuestConstraint and TxSettings.AllowGuestUsbHid"), ApiAllowableValues("GuestConstraint", typeof(GuestConnectionConstraint))]
        public GuestConnectionConstraint GuestConstraint { get; set; } = GuestConnectionConstraint.NoGuest;

        /// <summary>
        /// Gets or sets the connection method used when connecting to a transmitter.
        /// </summary>
        [DataMember, ApiMember(Name = "ConnectionMethod", Description = "Connection method used when connecting to a transmitter.", IsRequired = true), ApiAllowableValues("ConnectionMethod", typeof(ConnectionMethod))]
        public ConnectionMethod ConnectionMethod { get; set; } = DefaultConnectionMethod;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSettings"/> class.
        /// </summary>
        public ConnectionSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSettings"/> class.
        /// </summary>
        /// <param name="receiverOutputCount">The number of outputs of the receiver using the settings.</param>
        public ConnectionSettings(int receiverOutputCount)
        {
            AllowedOutputIndexes = new HashSet<int>(Enumerable.Range(0, receiverOutputCount));
        }

        /// <summary>
        /// Gets or sets a collection of an index of the outputs allowed for the connection. <c>null</c> property means all outputs are allowed.
        /// </summary>
        [DataMember, ApiMember(Name = "AllowedOutputIndexes", Description = "Collection of an index of the outputs allowed for the connection. A null property means all outputs are allowed.", IsRequired = true)]
        public HashSet<int> AllowedOutputIndexes { get; set; }

        /// <summary>
        /// Value equality: two nulls compare equal, one null compares unequal, otherwise the
        /// instance Equals decides.
        /// </summary>
        public static bool operator ==(ConnectionSettings left, ConnectionSettings right)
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

        public static bool operator !=(ConnectionSettings left, ConnectionSettings right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as ConnectionSettings);
        }

        /// <inheritdoc/>
        public bool Equals(ConnectionSettings other)
        {
            if (other is null)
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

            bool result =
                ConnectionMethod == other.ConnectionMethod;

            if (result)
            {
                // A null set (all outputs allowed) never equals a non-null set, even one listing
                // every output.
                if ((AllowedOutputIndexes == null) != (other.AllowedOutputIndexes == null))
                {
                    result = false;
                }
                else if (AllowedOutputIndexes != null)
                {
                    // Order-insensitive set comparison, so {1, 0} equals {0, 1}.
                    result = AllowedOutputIndexes.SetEquals(other.AllowedOutputIndexes);
                }
            }

            return result;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Index hashes are summed, so two equal sets holding the same indexes hash alike
            // whatever their enumeration order.
            int hashCode = 0;

            if (AllowedOutputIndexes != null)
            {
                foreach (var outputIndex in AllowedOutputIndexes)
                {
                    hashCode += outputIndex.GetHashCode();
                }
            }

            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + ConnectionMethod.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// Deep copies a <see cref="ConnectionSettings"/>.
        /// </summary>
        /// <param name="obj">The object to be copied to.</param>
        /// <returns>A deep copy of the <see cref="ConnectionSettings"/>.</returns>
        public ConnectionSettings DeepClone(ConnectionSettings obj)
        {
            obj.ConnectionMethod = ConnectionMethod;

            if (AllowedOutputIndexes != null)
            {
                // A new set is made so edits to the copy never change the source.
                obj.AllowedOutputIndexes = new HashSet<int>(AllowedOutputIndexes);
            }
            else
            {
                obj.AllowedOutputIndexes = null;
            }

            return obj;
        }

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            return DeepClone(new ConnectionSettings());
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Starts with a space and appends "index " per entry, e.g. {0, 2} gives " 0 2 "; a
            // null set prints only the space, like an empty set.
            var allowedOutputIndexesStr = new System.Text.StringBuilder(" ");

            if (AllowedOutputIndexes != null)
            {
                foreach (var outputIndex in AllowedOutputIndexes)
                {
                    allowedOutputIndexesStr.Append(outputIndex.ToString() + " ");
                }
            }

            // The interpolated string is used as the format string, so a '{' or '}' in the
            // ConnectionMethod text makes Format throw.
            return string.Format($"{nameof(ConnectionMethod)}={ConnectionMethod} " + "AllowedOutputIndexes=" + allowedOutputIndexesStr.ToString());
        }
    }
}
