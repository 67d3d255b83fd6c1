/*
 * Keeps a unit's state in a form that can be edited, and turns it into a UnitSnapshot on request.
 * There are three constructors, and each longer one chains to the shorter one before setting its
 * extra fields. AsUnitSnapshot builds the copy while holding SyncLock. Context and
 * PhysicalAddresses are deep-cloned, so the copy does not share those two objects with this one.
 * The setters take no lock, so a copy is only consistent against writers that also lock SyncLock.
 */
using Solnerel.Types;
using System.Collections.Generic;
using Utilities.Internal.Shared;

namespace KVMClient
{
  internal class EditableUnitSnapshot
  {
    public EditableUnitSnapshot(
      string urn,
      string uuid,
      bool isPresent,
      UnitUri uri,
      UnitResponsiveness responsiveness,
      UserPrivileges privileges,
      DeviceType deviceType,
      Context context,
      object defaultSettings,
      string physicalAddress,
      string lastKnownFriendlyName)
    {
      // SyncLock is created here, in the constructor that every other constructor chains to, so
      // every instance has a lock object whichever constructor built it.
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

    public EditableUnitSnapshot(
      string urn,
      string uuid,
      bool isPresent,
      UnitUri uri,
      UnitResponsiveness responsiveness,
      UserPrivileges privileges,
      DeviceType deviceType,
      Context context,
      object defaultSettings,
      string physicalAddress,
      string lastKnownFriendlyName,
      DetailedDeviceType detailedDeviceType,
      string productName)
    :
      this
      (
        urn,
        uuid,
        isPresent,
        uri,
        responsiveness,
        privileges,
        deviceType,
        context,
        defaultSettings,
        physicalAddress,
        lastKnownFriendlyName
      )
    {
      // Under the shorter constructors these two properties keep their default values.
      DetailedDeviceType = detailedDeviceType;
      ProductName = productName;
    }

    public EditableUnitSnapshot(
      string urn,
      string uuid,
      bool isPresent,
      UnitUri uri,
      UnitResponsiveness responsiveness,
      UserPrivileges privileges,
      DeviceType deviceType,
      Context context,
      object defaultSettings,
      string physicalAddress,
      string lastKnownFriendlyName,
      DetailedDeviceType detailedDeviceType,
      string productName,
      HashSet<string> physicalAddresses)
    :
    this
      (
        urn,
        uuid,
        isPresent,
        uri,
        responsiveness,
        privileges,
        deviceType,
        context,
        defaultSettings,
        physicalAddress,
        lastKnownFriendlyName,
        detailedDeviceType,
        productName
      )
    {
      // The set passed in is cloned, so later changes the caller makes to it are not seen here.
      // Assigning through the PhysicalAddresses setter stores the given set as it is. A null
      // argument leaves the property null.
      PhysicalAddresses = physicalAddresses?.DeepClone();
    }

    public object SyncLock { get; }

    public string Urn { get; }

    public string Uuid { get; }

    public bool IsPresent { get; set; }

    public UnitUri Uri { get; set; }

    public UnitResponsiveness Responsiveness { get; set; }

    public UserPrivileges UserPrivileges { get; set; }

    public DeviceType DeviceType { get; set; }

    public Context Context { get; set; }

    public object DefaultSettings { get; set; }

    /// <summary>
    /// The property is still read by AsUnitSnapshot, so whatever value it holds carries over into
    /// each snapshot.
    /// </summary>
    [System.Obsolete("Use " + nameof(PhysicalAddresses) + " (plural) instead.")]
    public string PhysicalAddress { get; set; }

    public string LastKnownFriendlyName { get; set; }

    public DetailedDeviceType DetailedDeviceType { get; set; }

    public string ProductName { get; set; }

    public HashSet<string> PhysicalAddresses { get; set; }

    public UnitSnapshot AsUnitSnapshot()
    {
      // The lock keeps the fields from changing part-way through the copy, but only against
      // writers that lock the same object.
      lock (SyncLock)
      {
        // The cast returns null if DeepClone returns something other than a Context, so the
        // snapshot would then carry no context.
        Context copyOfContext = Context?.DeepClone() as Context;
        // Uri, UserPrivileges and DefaultSettings are passed as they are, with no DeepClone.
        return new UnitSnapshot(
          Urn,
          Uuid,
          IsPresent,
          Uri,
          Responsiveness,
          UserPrivileges,
          DeviceType,
          copyOfContext,
          DefaultSettings,
          PhysicalAddress,
          LastKnownFriendlyName,
          DetailedDeviceType,
          ProductName,
          PhysicalAddresses == null ? null : HashSetExtensions.DeepClone(PhysicalAddresses));
      }
    }
  }
}
