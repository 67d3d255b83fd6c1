using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Solnerel.Types;

using Utilities.Internal.Shared;

namespace KVMClient
{
    /// <summary>
    /// Read-only view of one unit at one moment. Only code in this assembly can build one, so
    /// callers never construct snapshots themselves.
    /// </summary>
    public class UnitSnapshot
    {
        /// <summary>
        /// No argument is checked; nulls are stored as given. DetailedDeviceType and ProductName
        /// keep their defaults, and PhysicalAddresses stays null, unless a longer overload is used.
        /// </summary>
        internal UnitSnapshot(string urn, string uuid, bool isPresent, Uri uri, UnitResponsiveness responsiveness, UserPrivileges privileges, DeviceType deviceType, Context context, object defaultSettings, string physicalAddress, string lastKnownFriendlyName)
        {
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

        /// <inheritdoc cref="UnitSnapshot(string, string, bool, Uri, UnitResponsiveness, UserPrivileges, DeviceType, Context,
        ///             object, string, string)"/>
        internal UnitSnapshot(string urn, string uuid, bool isPresent, Uri uri, UnitResponsiveness responsiveness, UserPrivileges privileges, DeviceType deviceType, Context context, object defaultSettings, string physicalAddress, string lastKnownFriendlyName, DetailedDeviceType detailedDeviceType, string productName) :
                    this(urn, uuid, isPresent, uri, responsiveness, privileges, deviceType, context, defaultSettings, physicalAddress, lastKnownFriendlyName)
        {
            DetailedDeviceType = detailedDeviceType;
            ProductName = productName;
        }

        /// <inheritdoc cref="UnitSnapshot(string, string, bool, Uri, UnitResponsiveness, UserPrivileges, DeviceType, Context,
        ///             object, string, string, DetailedDeviceType, string)"/>
        internal UnitSnapshot(string urn, string uuid, bool isPresent, Uri uri, UnitResponsiveness responsiveness, UserPrivileges privileges, DeviceType deviceType, Context context, object defaultSettings, string physicalAddress, string lastKnownFriendlyName, DetailedDeviceType detailedDeviceType, string productName, HashSet<string> physicalAddresses) :
                    this(urn, uuid, isPresent, uri, responsiveness, privileges, deviceType, context, defaultSettings, physicalAddress, lastKnownFriendlyName, detailedDeviceType, productName)
        {
            // The set is deep-cloned so that later changes to the caller's set cannot alter this
            // snapshot. A null set stays null.
            PhysicalAddresses = (physicalAddresses != null ? physicalAddresses.DeepClone() : null);
        }

        public string Urn { get; }

        public string Uuid { get; }

        public bool IsPresent { get; }

        public Uri Uri { get; }

        public UnitResponsiveness Responsiveness { get; }

        public UserPrivileges UserPrivileges { get; }

        public DeviceType DeviceType { get; }

        public Context Context { get; }
        /// <summary>
        /// Typed as object, so readers must know which settings type to cast it to.
        /// </summary>
        public object DefaultSettings { get; }

        /// <summary>
        /// We keep this here for backwards-compatibility. Note that this will result in a compiler warning
        /// that we must carefully suppress. Whenever we have discarded backwards-compatibility, we must remember
        /// to delete this property for two reasons: backwards compatibility and the warning.
        /// </summary>
        [Obsolete("Use PhysicalAddresses (plural) instead.")]
        public string PhysicalAddress { get; }
        public string LastKnownFriendlyName { get; }

        public Solnerel.Types.DetailedDeviceType DetailedDeviceType { get; }

        /// <summary>
        /// May be null.
        /// </summary>
        public string ProductName { get; }

        /// <summary>
        /// May be null.
        /// </summary>
        public HashSet<string> PhysicalAddresses { get; set; }
    }
}
