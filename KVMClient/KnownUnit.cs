/*
 * Holds a unit's identity and last-known details as a data contract, with each serialized member
 * given a fixed position through a private enum. The parameterized constructors chain from the
 * shortest to the longest, each adding fields, and the snapshot constructor feeds a UnitSnapshot's
 * values through the longest one. Equality compares every member, including the physical address
 * set in enumeration order. Match applies the same comparisons to a snapshot and ignores the
 * snapshot's other fields, such as presence and responsiveness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Solnerel.Types;

using Utilities.Internal.Shared;

namespace KVMClient
{
    [DataContract]
    public class KnownUnit : IEquatable<KnownUnit>
    {
        /// <summary>
        /// Every string starts empty rather than null, LastKnownUri and PhysicalAddresses start
        /// null, and both enums start at 0. A data contract serializer does not run this
        /// constructor, so deserialized instances do not get these defaults.
        /// </summary>
        public KnownUnit()
        {
            Urn = string.Empty;
            Uuid = string.Empty;
            LastKnownUri = null;
            PhysicalAddress = string.Empty;
            DeviceType = 0;
            LastKnownFriendlyName = string.Empty;
            DetailedDeviceType = 0;
            ProductName = string.Empty;
            PhysicalAddresses = null;
        }

        /// <inheritdoc cref="KnownUnit"/>
        public KnownUnit(string urn, string uuid, Uri uri, string physicalAddress, DeviceType deviceType, string lastKnownFriendlyName)
        {
            Urn = urn;
            Uuid = uuid;
            LastKnownUri = uri;
            PhysicalAddress = physicalAddress;
            DeviceType = deviceType;
            LastKnownFriendlyName = lastKnownFriendlyName;
            // DetailedDeviceType is still 0 at this point, so the OR simply takes the numeric
            // value of deviceType: a DeviceType of 4 gives a DetailedDeviceType of 4.
            // PhysicalAddresses is not set here and stays null.
            DetailedDeviceType = DetailedDeviceType | (DetailedDeviceType)deviceType;
            ProductName = string.Empty;
        }

        /// <inheritdoc cref="KnownUnit(string, string, Uri, string, DeviceType, string)"/>
        public KnownUnit(string urn, string uuid, Uri uri, string physicalAddress, DeviceType deviceType, string lastKnownFriendlyName, Solnerel.Types.DetailedDeviceType detailedDeviceType, string productName) :
                    this(urn, uuid, uri, physicalAddress, deviceType, lastKnownFriendlyName)
        {
            // This body runs after the chained constructor, so it replaces the value that was
            // derived from deviceType.
            DetailedDeviceType = detailedDeviceType;
            ProductName = productName;
        }

        /// <inheritdoc cref="KnownUnit(string, string, Uri, string, DeviceType, string, DetailedDeviceType, string)"/>
        public KnownUnit(string urn, string uuid, Uri uri, string physicalAddress, DeviceType deviceType, string lastKnownFriendlyName, Solnerel.Types.DetailedDeviceType detailedDeviceType, string productName, HashSet<string> physicalAddresses) :
                    this(urn, uuid, uri, physicalAddress, deviceType, lastKnownFriendlyName, detailedDeviceType, productName)
        {
            // A null set stays null; any other set is stored as the result of DeepClone.
            PhysicalAddresses = (physicalAddresses != null ? physicalAddresses.DeepClone() : null);
        }

        /// <summary>
        /// The snapshot is read while building the chained arguments, so a null snapshot throws
        /// NullReferenceException before any constructor body runs.
        /// </summary>
        public KnownUnit(UnitSnapshot snapshot) :
            this(snapshot.Urn, snapshot.Uuid, snapshot.Uri, snapshot.PhysicalAddress, snapshot.DeviceType, snapshot.LastKnownFriendlyName, snapshot.DetailedDeviceType, snapshot.ProductName, snapshot.PhysicalAddresses)
        {
        }

        /// <summary>
        /// Each Order value comes from the private enum below, so the serialized member order
        /// follows that enum's declaration order.
        /// </summary>
        [DataMember(Order = (int)Order.Urn)]
        public string Urn
        {
            get;
            set;
        }

        [DataMember(Order = (int)Order.Uuid)]
        public string Uuid
        {
            get;
            set;
        }

        [DataMember(Order = (int)Order.LastKnownUri)]
        public Uri LastKnownUri
        {
            get;
            set;
        }

        /// <summary>
        /// We keep this here for backwards-compatibility. Note that this will result in a compiler warning
        /// that we must carefully suppress. Whenever we have discarded backwards-compatibility, we must remember
        /// to delete this property for two reasons: backwards compatibility and the warning.
        /// </summary>
        [Obsolete("Use PhysicalAddresses (plural) instead.")]
        [DataMember(Order = (int)Order.PhysicalAddress)]
        public string PhysicalAddress
        {
            get;
            set;
        }

        [DataMember(Order = (int)Order.DeviceType)]
        public DeviceType DeviceType
        {
            get;
            set;
        }

        [DataMember(Order = (int)Order.LastKnownFriendlyName)]
        public string LastKnownFriendlyName
        {
            get;
            set;
        }
        /// <summary>
        /// Unknown class value will cause service exception.
        /// </summary>
        [DataMember(Order = (int)Order.DetailedDeviceType)]
        public DetailedDeviceType DetailedDeviceType
        {
            get;
            set;
        }

        [DataMember(Order = (int)Order.ProductName)]
        public string ProductName
        {
            get;
            set;
        }

        [DataMember(Order = (int)Order.PhysicalAddresses)]
        public HashSet<string> PhysicalAddresses
        {
            get;
            set;
        }

        /// <summary>
        /// Each name's position becomes a DataMember Order, from Urn = 0 to PhysicalAddresses = 8.
        /// Inserting or moving a name renumbers every name after it.
        /// </summary>
        private enum Order
        {
            Urn,
            Uuid,
            LastKnownUri,
            PhysicalAddress,
            DeviceType,
            LastKnownFriendlyName,
            DetailedDeviceType,
            ProductName,
            PhysicalAddresses
        }

        /// <summary>
        /// The casts to object make the null checks compare references instead of calling this
        /// operator again. Two nulls are equal through ReferenceEquals; exactly one null is
        /// unequal.
        /// </summary>
        public static bool operator ==(KnownUnit left, KnownUnit right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(KnownUnit left, KnownUnit right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // The as cast yields null for a null or non-KnownUnit argument, which the typed
            // overload reports as unequal.
            return Equals(obj as KnownUnit);
        }

        public bool Equals(KnownUnit other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Requires the exact same runtime type, so a derived instance is never equal to a
            // plain KnownUnit, even with identical values.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Uri's == compares values, not references. Physical addresses match when both sides
            // are null, or when both enumerate the same strings in the same order.
            return Urn == other.Urn &&
                Uuid == other.Uuid &&
                LastKnownUri == other.LastKnownUri &&
                PhysicalAddress == other.PhysicalAddress &&
                DeviceType == other.DeviceType &&
                LastKnownFriendlyName == other.LastKnownFriendlyName &&
                DetailedDeviceType == other.DetailedDeviceType &&
                ProductName == other.ProductName &&
                (PhysicalAddresses == null ? other.PhysicalAddresses == null : other.PhysicalAddresses != null && PhysicalAddresses.SequenceEqual(other.PhysicalAddresses));
        }

        /// <summary>
        /// Do the normal equals equality but allow null physical addresses.
        /// </summary>
        public bool Match(UnitSnapshot snapshot)
        {
            if (snapshot == null)
            {
                return false;
            }

            // Uses the same field comparisons as Equals, with the snapshot's Uri standing in for
            // LastKnownUri. The snapshot's presence, responsiveness, privileges, context and
            // default settings are not compared.
            bool isMatch = Uuid == snapshot.Uuid &&
                Urn == snapshot.Urn &&
                LastKnownUri == snapshot.Uri &&
                PhysicalAddress == snapshot.PhysicalAddress &&
                DeviceType == snapshot.DeviceType &&
                LastKnownFriendlyName == snapshot.LastKnownFriendlyName &&
                DetailedDeviceType == snapshot.DetailedDeviceType &&
                ProductName == snapshot.ProductName;

            if (isMatch)
            {
                // Exactly one side having no set is a mismatch; both null is accepted.
                if ((PhysicalAddresses == null) != (snapshot.PhysicalAddresses == null))
                {
                    isMatch = false;
                }
                else if (PhysicalAddresses != null)
                {
                    isMatch = PhysicalAddresses.SequenceEqual(snapshot.PhysicalAddresses);
                }
            }

            return isMatch;
        }

        /// <summary>
        /// Mixes the fields in the order Equals compares them. Each step shifts the running hash
        /// left by 2, ORs in the hash shifted right by 30, and adds the next field's hash. The
        /// addresses are mixed in enumeration order, matching how SequenceEqual compares them.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = Urn?.GetHashCode() ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + Uuid?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + LastKnownUri?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + PhysicalAddress?.GetHashCode()) ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + DeviceType.GetHashCode();
            hash = (((hash << 2) | (hash >> 30)) + LastKnownFriendlyName?.GetHashCode()) ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + DetailedDeviceType.GetHashCode();
            hash = (((hash << 2) | (hash >> 30)) + ProductName?.GetHashCode()) ?? 0;
            if (PhysicalAddresses != null)
            {
                foreach (string address in PhysicalAddresses)
                {
                    hash = (((hash << 2) | (hash >> 30)) + address?.GetHashCode()) ?? 0;
                }
            }

            return hash;
        }
    }
}
