using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;
using KVM.WebServiceModel;
using Utilities.Internal.Shared;


namespace KVMClient
{
    /// <summary>
    /// Provides URN identifiers for known <see cref="Unit"/> concrete classes. These concrete classes often
    /// have a superclass which require a settings implemention from subclasses, but concrete classes can also
    /// just re-use settings from its superclass. Concrete implementations of <see cref="Unit"/> (see docs) are
    /// another abstraction layer that encapsulate the current networking protocol details, which are also used to
    /// create these <see cref="Unit"/>s in the first place; otherwise, clients of this library should not have
    /// to concern themselves with creating <see cref="Unit"/>s directly.
    /// </summary>
    /// <remarks>
    /// The idea behind the abstraction of the <see cref="Unit"/> class is that clients of this library should not
    /// have to concern themselves about networking details whenever they use the high-level API in this library.
    /// The URN identifiers we provide here serves as well-known constants that allow clients to create a filter
    /// used to find units. However, at the protocol level, these URN identifiers are <em>not</em> actually stored
    /// anywhere in the KVM Solnerel device networking protocol, so these constants must be communicated outside of
    /// the networking protocol itself. The main issue is that we need to couple the concrete classes with these
    /// URNs, because <see cref="Unit"/> (as well as its subclasses) are also the primary gateway of all settings.
    /// </remarks>
    public static class UnitURN
    {
        /// <summary>
        /// Returns the URN identifier string for KVM Solnerel tx device operated by an instance of
        /// <see cref="Unit"/>-derived concrete implementation <c>Extio3Tx</c>.
        /// </summary>
        /// <remarks>
        /// For purposes of filtering KVM Solnerel tx or rx device units, exactly what URN identifier string to use can be very 
        /// confusing. Ultimately, you do not have to care what URN identifier string to use if you use these constants.
        /// </remarks>
        public static string Extio3Tx { get; private set; } = "urn:schemas-upnp-org:device:mono-upnp-solnerel-tx-device:1.1";

        /// <summary>
        /// Returns the URN identifier string for KVM Solnerel rx device operated by an instance of
        /// <see cref="Unit"/>-derived concrete implementation <c>Extio3Rx</c>.
        /// </summary>
        /// <remarks>
        /// For purposes of filtering KVM Solnerel tx or rx device units, exactly what URN identifier string to use can be very 
        /// confusing. Ultimately, you do not have to care what URN identifier string to use if you use these constants.
        /// </remarks>
        public static string Extio3Rx { get; private set; } = "urn:schemas-upnp-org:device:mono-upnp-solnerel-rx-device:1.1";

        /// <summary>
        /// Used when we need to specify a URN identifier string explicitly, such as during unit tests. It allows
        /// the client to override URN identifiers output when using the <see cref="Extio3Tx"/> and
        /// <see cref="Extio3Rx"/> properties.
        /// </summary>
        public static void Override(string extio3TxURN, string extio3RxURN)
        {
            // This replaces the URNs for every later reader in the process, with no null check,
            // and nothing here restores the defaults.
            Extio3Tx = extio3TxURN;
            Extio3Rx = extio3RxURN;
        }
    }
    
    /// <summary>
    /// Represents privileges of an authenticated user pertaining to a <see cref="Unit"/> that check whether 
    /// they are an authorized non-administrator user (i.e.: when <see cref="UserPrivileges.IsAdmin"/> is 
    /// <c>false</c>) or an administrative user. Its <see cref="SV2UserPrivileges.IsDefaultAdmin"/> property
    /// also checks whether they are a UI toolkit vendor-specified default administrator with limited authorization.
    /// </summary>
    public sealed class SV2UserPrivileges : UserPrivileges
    {
        internal SV2UserPrivileges(User user, bool isAuthorized)
        {
            // Admin flags come from the user, but authorization is passed in separately, so an
            // admin user can still be unauthorized.
            IsAdmin = user.IsAdmin;
            IsDefaultAdmin = user.IsDefaultAdmin;
            IsAuthorized = isAuthorized;
        }
        
        internal SV2UserPrivileges()
        {
            // Only the default-admin flag is set here; the base constructor leaves IsAdmin and
            // IsAuthorized false.
            IsDefaultAdmin = false;
        }

        /// <summary>
        /// Checks whether the underlying user is a UI toolkit vendor-specified default administrator with limited authorization.
        /// </summary>
        public bool IsDefaultAdmin { get; internal set; }
        public static bool operator ==(SV2UserPrivileges left, SV2UserPrivileges right)
        {
            // ReferenceEquals avoids calling this operator again, which would recurse; two nulls
            // compare equal.
            if (object.ReferenceEquals(left, right)) { return true; }
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null)) { return false; }
            return left.Equals(right);
        }
        public static bool operator !=(SV2UserPrivileges left, SV2UserPrivileges right)
        {
            return !(left == right);
        }
        public override bool Equals(object obj)
        {
            // A non-SV2UserPrivileges argument becomes null through "as", so the result is false
            // rather than an exception.
            return Equals(obj as SV2UserPrivileges);
        }
        public bool Equals(SV2UserPrivileges other)
        {
            if (object.ReferenceEquals(other, null)) { return false; }
            if (object.ReferenceEquals(this, other)) { return true; }
            // The exact type must match, so an SV2UserPrivileges never equals a plain
            // UserPrivileges with the same flags; this keeps Equals symmetric across the
            // hierarchy.
            if (this.GetType() != other.GetType()) { return false; }

            return base.Equals(other)
                && (this.IsDefaultAdmin == other.IsDefaultAdmin);
        }
        public override int GetHashCode()
        {
            //A bit of a moot point, unless we use this object
            //to discover unique privileges.

            int hash = base.GetHashCode();
            // This rotates the base hash left by 2 bits, then adds the flag (true hashes to 1,
            // false to 0). For example, a base hash of 5 gives 20, or 21 when IsDefaultAdmin is
            // true.
            hash = (hash << 2 | hash >> (32 - 2)) + this.IsDefaultAdmin.GetHashCode();
            return hash;
        }
        public override string ToString()
        {
            return $"{base.ToString()}, IsDefaultAdmin: {this.IsDefaultAdmin}";
        }
    }

    /// <summary>
    /// Represents privileges of an authenticated user pertaining to a <see cref="Unit"/> that check whether
    /// they are an authorized non-administrator user (i.e.: when <see cref="IsAdmin"/> is <c>false</c>) or an
    /// administrative user.
    /// </summary>
    /// <remarks>
    /// This is a base class of <see cref="SV2UserPrivileges"/>. 
    /// </remarks>
    public class UserPrivileges
    {
        protected UserPrivileges()
        {
            // Both flags start false, so a derived instance built without a user grants nothing.
            IsAdmin = false;
            IsAuthorized = false;
        }

        /// <summary>
        /// Checks whether the underlying user is an administrator or not.
        /// </summary>
        public bool IsAdmin { get; internal set; }

        /// <summary>
        /// Checks whether the underlying user is properly authorized to control the device or not.
        /// </summary>
        public bool IsAuthorized { get; internal set; }
        public static bool operator ==(UserPrivileges left, UserPrivileges right)
        {
            // Reference checks come first so that null operands never reach Equals; null == null
            // is true.
            if (object.ReferenceEquals(left, right)) { return true; }

            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null)) { return false; }

            return left.Equals(right);
        }
        public static bool operator !=(UserPrivileges left, UserPrivileges right)
        {
            return !(left == right);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as UserPrivileges);
        }
        public bool Equals(UserPrivileges other)
        {
            if (object.ReferenceEquals(other, null)) { return false; }

            if (object.ReferenceEquals(this, other)) { return true; }

            // Without this exact-type check, a base instance could equal a derived one while the
            // derived Equals disagrees.
            if (this.GetType() != other.GetType()) { return false; }

            return this.IsAuthorized == other.IsAuthorized && this.IsAdmin == other.IsAdmin;
        }
        public override int GetHashCode()
        {
            // For example, with IsAdmin true the hash is 1, rotated left by 2 to give 4; adding
            // IsAuthorized true gives 5, and false gives 4. This matches the rule that equal flag
            // pairs give equal hashes.
            int hash = IsAdmin.GetHashCode();
            hash = (hash << 2 | hash >> (32 - 2)) + IsAuthorized.GetHashCode();
            return hash;
        }
        public override string ToString()
        {
            return $"IsAuthorized: {IsAuthorized}, IsAdmin: {IsAdmin}";
        }
    }
    
    /// <summary>
    /// Represents user credentials.
    /// </summary>
    public class Credentials
    {
        /// <summary>
        /// Represents the administrator user name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Represents the administrator password.
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// This is the mutable, lock-guarded record of one unit. Writers are expected to hold SyncLock
    /// so that AsUnitSnapshot sees a consistent set of fields.
    /// </summary>
    internal class EditableUnitSnapshot
    {
        public EditableUnitSnapshot(string urn, string uuid, bool isPresent, Uri uri, UnitResponsiveness responsiveness, UserPrivileges privileges,
            DeviceType deviceType, Context context, object defaultSettings, string physicalAddress, string lastKnownFriendlyName, DetailedDeviceType detailedDeviceType, string productName)
            : this (urn, uuid, isPresent, uri, responsiveness, privileges, deviceType, context, defaultSettings, physicalAddress, lastKnownFriendlyName)
        {            
            // The 11-argument constructor has already run, so SyncLock and the base fields are set
            // before these two.
            DetailedDeviceType = detailedDeviceType;
            ProductName = productName;
        }

        public EditableUnitSnapshot(string urn, string uuid, bool isPresent, Uri uri, UnitResponsiveness responsiveness, UserPrivileges privileges,
            DeviceType deviceType, Context context, object defaultSettings, string physicalAddress, string lastKnownFriendlyName, DetailedDeviceType detailedDeviceType, string productName,
            HashSet<string> physicalAddresses)
            : this(urn, uuid, isPresent, uri, responsiveness, privileges, deviceType, context, defaultSettings, physicalAddress, lastKnownFriendlyName, detailedDeviceType, productName)
        {
            // A null set stays null, and only a non-null set goes through DeepClone; snapshots
            // keep the same null-or-set distinction.
            PhysicalAddresses = physicalAddresses != null ? physicalAddresses.DeepClone() : null;
        }        

        public EditableUnitSnapshot(string urn, string uuid, bool isPresent, Uri uri, UnitResponsiveness responsiveness, UserPrivileges privileges,
            DeviceType deviceType, Context context, object defaultSettings, string physicalAddress, string lastKnownFriendlyName)
        {
            // Every constructor chains to this one, so every instance gets its own lock object,
            // and the lock is never swapped because the property is get-only.
            SyncLock = new object();

            Urn = urn;
            Uuid = uuid;
            IsPresent = isPresent;
            Uri = uri;
            Responsiveness = responsiveness;
            UserPrivileges = privileges;
            DeviceType = deviceType;
            Context = context;
            DefaultSettings = defaultSettings;
            PhysicalAddress = physicalAddress;
            LastKnownFriendlyName = lastKnownFriendlyName;
        }

        public object SyncLock { get; }
        /// <summary>
        /// Urn and Uuid are fixed at construction and identify the unit; the other state fields can
        /// be replaced later.
        /// </summary>
        public string Urn { get; }
        public string Uuid { get; }
        public bool IsPresent { get; set; }
        public Uri Uri { get; set; }
        public UnitResponsiveness Responsiveness { get; set; }
        public UserPrivileges UserPrivileges { get; set; }
        public DeviceType DeviceType { get; set; }
        public Context Context { get; set; }
        public object DefaultSettings { get; set; }

        /// <summary>
        /// The single address is still stored and still copied into snapshots alongside the plural
        /// set.
        /// </summary>
        [Obsolete("Use PhysicalAddresses (plural) instead.")]
        public string PhysicalAddress { get; set; }
        public string LastKnownFriendlyName { get; set; }
        public DetailedDeviceType DetailedDeviceType { get; set; }
        public string ProductName { get; set; }

        public HashSet<string> PhysicalAddresses { get; set; }

        public UnitSnapshot AsUnitSnapshot()
        {
            // All fields are read under one lock, so the snapshot cannot mix values from before
            // and after a concurrent edit made under the same lock.
            lock (SyncLock)
            {
                // The clone is cast with "as", so a null Context, or a clone of another type,
                // gives a null context in the snapshot.
                var context = (Context?.DeepClone()) as Context;
                string urn = Urn;
                string uuid = Uuid;
                bool isPresent = IsPresent;
                Uri uri = Uri;
                UnitResponsiveness responsiveness = Responsiveness;
                // Privileges and default settings are passed on as the same references, not
                // cloned, so the snapshot shares those objects with this record.
                UserPrivileges userPrivileges = this.UserPrivileges;
                DeviceType devType = DeviceType;
                Context ctx = context;
                object defaultSettings = DefaultSettings;
                string physicalAddress = PhysicalAddress;
                string lastKnownFriendlyName = LastKnownFriendlyName;
                DetailedDeviceType detailedDevType = DetailedDeviceType;
                string productName = ProductName;
                // The address set goes through DeepClone, so later edits to this record's set are
                // not made through the snapshot's reference.
                HashSet<string> physicalAddresses = PhysicalAddresses?.DeepClone();

                return new UnitSnapshot(urn, uuid, isPresent, uri, responsiveness, userPrivileges, devType, ctx, defaultSettings, physicalAddress, 
                    lastKnownFriendlyName, detailedDevType, productName, physicalAddresses);
            }
        }
    }
}
