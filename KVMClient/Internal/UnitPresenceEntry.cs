/*
 * Immutable record of a unit's type URN, presence, URI and uuid, with value equality over all four
 * fields so entries can be compared or used as keys in hashed collections.
 */
using System;

namespace KVMClient.Internal
{
    internal class UnitPresenceEntry : IEquatable<UnitPresenceEntry>
    {
        public UnitPresenceEntry(string unitTypeUrn, bool presentOnNetwork, Uri uri, string uuid)
        {
            this.UnitTypeUrn = unitTypeUrn;
            this.PresentOnNetwork = presentOnNetwork;
            this.Uri = uri;
            this.Uuid = uuid;
        }

        public string UnitTypeUrn { get; }

        public bool PresentOnNetwork { get; }

        public Uri Uri { get; }

        public string Uuid { get; }

        public static bool operator ==(UnitPresenceEntry left, UnitPresenceEntry right)
        {
            // Two nulls are equal; a single null is not.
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

        public static bool operator !=(UnitPresenceEntry left, UnitPresenceEntry right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as UnitPresenceEntry);
        }

        public bool Equals(UnitPresenceEntry other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact type must match, so a derived instance never equals a base instance
            // holding the same values.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Strings compare by ordinal value, and Uri's == compares the URIs' values, not
            // references.
            return this.UnitTypeUrn == other.UnitTypeUrn && this.PresentOnNetwork == other.PresentOnNetwork && this.Uuid == other.Uuid && this.Uri == other.Uri;
        }

        public override int GetHashCode()
        {
            var hashCode = this.UnitTypeUrn?.GetHashCode() ?? 0;
            // Each step shifts the running value left two bits, ORs in its top bits shifted down
            // 30, then adds the next field's hash; sums wrap on overflow. With null URN, Uri and
            // Uuid and PresentOnNetwork true, the value goes 0, then 1, then 4, then 16.
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.PresentOnNetwork.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (this.Uri?.GetHashCode() ?? 0);
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (this.Uuid?.GetHashCode() ?? 0);
            return hashCode;
        }
    }
}
