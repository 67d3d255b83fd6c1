using System;
using System.Collections.Generic;
using Solnerel.Types;
using Utilities.Internal.Shared;

namespace KVMClient;


/// <summary>
/// Device snapshot
/// </summary>
public class UnitSnapshot
{
    #region Constructors
    /// <summary>
    /// This is the base constructor, and the other overloads chain into it. It stores each value as
    /// given and does no null checks.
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

    internal UnitSnapshot(string urn, string uuid, bool isPresent, Uri uri, UnitResponsiveness responsiveness, UserPrivileges privileges, DeviceType deviceType, Context context, object defaultSettings, string physicalAddress, string lastKnownFriendlyName, DetailedDeviceType detailedDeviceType, string productName) : this(urn, uuid, isPresent, uri, responsiveness, privileges, deviceType, context, defaultSettings, physicalAddress, lastKnownFriendlyName)
    {
        DetailedDeviceType = detailedDeviceType;
        ProductName = productName;
    }

    internal UnitSnapshot(string urn, string uuid, bool isPresent, Uri uri, UnitResponsiveness responsiveness, UserPrivileges privileges, DeviceType deviceType, Context context, object defaultSettings, string physicalAddress, string lastKnownFriendlyName, DetailedDeviceType detailedDeviceType, string productName, HashSet<string> physicalAddresses) : this(urn, uuid, isPresent, uri, responsiveness, privileges, deviceType, context, defaultSettings, physicalAddress, lastKnownFriendlyName, detailedDeviceType, productName)
    {
        // The set is cloned so that later changes to the caller's set do not show up in the
        // snapshot. A null set stays null.
        PhysicalAddresses = physicalAddresses?.DeepClone();
    }

    /// <summary>
    /// The (Uri)null cast picks the Uri overload over this one, so the call does not recurse. The
    /// real Uri is set below from the UnitUri.
    /// </summary>
    internal UnitSnapshot(string urn, string uuid, bool isPresent, UnitUri uri, UnitResponsiveness responsiveness, UserPrivileges privileges, DeviceType deviceType, Context context, object defaultSettings, string physicalAddress, string lastKnownFriendlyName, DetailedDeviceType detailedDeviceType, string productName, HashSet<string> physicalAddresses) : this(urn, uuid, isPresent, (Uri)null, responsiveness, privileges, deviceType, context, defaultSettings, physicalAddress, lastKnownFriendlyName, detailedDeviceType, productName, physicalAddresses)
    {
        UnitUri = uri;
        // The obsolete Uri property is kept in step with UnitUri.Primary, so older callers see the
        // same address.
        Uri = UnitUri?.Primary;
        // This line dereferences uri without a null check, so a null UnitUri throws here even
        // though the line above allows for null.
        IsReachedViaIPv6 = uri.TryResolveIPv6() is not null;
        // The set is cloned again here, repeating what the chained constructor already did.
        PhysicalAddresses = physicalAddresses?.DeepClone();
    }
    #endregion

    #region Fields
    /// <summary>
    /// The device URN (Universal Resource Name).
    /// </summary>
    public string Urn {
        get;
    }

    /// <summary>
    /// The device UUID (unique device id).
    /// </summary>
    public string Uuid {
        get;
    }

    /// <summary>
    /// When <c>true</c> the device is present (online) and reachable.
    /// </summary>
    public bool IsPresent {
        get;
    }

    /// <summary>
    /// If the device is present (online) and reachable this indicates its URI.
    /// </summary>
    [Obsolete("Use the UnitUri field instead")]
    public Uri Uri {
        get;
    }

    /// <summary>
    /// An indicator of when the device was last reachable.
    /// </summary>
    public UnitResponsiveness Responsiveness {
        get;
    }

    /// <summary>
    /// The user privileges on the device (disregarding the <see cref="Context"/>).
    /// </summary>
    public UserPrivileges UserPrivileges {
        get;
    }

    /// <summary>
    /// The device type associated with the given device. The device type indicates the function of the device.
    /// </summary>
    public DeviceType DeviceType {
        get;
    }

    /// <summary>
    /// The device context (administrative or local). When <c>Context</c> is set to <c>Administrative</c>, roles trump privileges.
    /// </summary>
    public Context Context {
        get;
    }

    /// <summary>
    /// The current default settings of the device.
    /// </summary>
    public object DefaultSettings {
        get;
    }

    /// <summary>
    /// The physical address of the device.
    /// </summary>
    [Obsolete($"Use {nameof(UnitSnapshot.PhysicalAddresses)} (plural) instead.")]
    public string PhysicalAddress {
        get;
    }

    /// <summary>
    /// The last known friendly name of the device.
    /// </summary>
    public string LastKnownFriendlyName {
        get;
    }

    /// <summary>
    /// The detailed device type of the given device.
    /// </summary>
    public DetailedDeviceType DetailedDeviceType {
        get;
    }

    /// <summary>
    /// The product name of the given device.
    /// </summary>
    public string ProductName {
        get;
    }

    /// <summary>
    /// List of physical addresses of the device.
    /// </summary>
    public HashSet<string> PhysicalAddresses {
        // This is the only settable property, so the set can be replaced after construction.
        get; set;
    }

    /// <summary>
    /// If the device is present (online) and reachable this indicates its URI container.
    /// </summary>
    public UnitUri UnitUri {
        get;
    }

    /// <summary>
    /// When <c>true</c> it indicates that device is reached via IPv6.
    /// </summary>
    public bool IsReachedViaIPv6 {
        get;
    }
    #endregion
}
