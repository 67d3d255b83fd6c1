/*
 * Describes one UUID-to-address change as a new pair, an old pair and a connection type.
 * Construction rejects the change when neither pair carries a usable UUID. A second constructor
 * reuses another status's pairs with a different connection type. DeepClone copies non-null
 * addresses, and ToString shows "none" for an empty pair.
 */
using System;

using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Device
{

  public class UuidAddressInterdependencyStatus : IDeepCloneable
  {

    public UuidAddressInterdependencyStatus(
      (string, IPAddressEx) newPair,
      (string, IPAddressEx) oldPair,
      ConnectionType connectionType)
    {
      // For example, a new ("", address) with an old (null, null) throws, while a UUID on either
      // side is enough. Addresses may be null.
      if (string.IsNullOrWhiteSpace(newPair.Item1) && string.IsNullOrWhiteSpace(oldPair.Item1))
      {
        throw new NullReferenceException("At least one UUID should be available.");
      }

      NewPair = newPair;
      OldPair = oldPair;
      ConnectionType = connectionType;
    }

    /// <summary>
    /// The pairs are passed through unchanged, so both objects share the same address instances,
    /// and the UUID check above runs again.
    /// </summary>
    public UuidAddressInterdependencyStatus(UuidAddressInterdependencyStatus interdependencyStatus,
      ConnectionType connectionType) : this(interdependencyStatus.NewPair,
      interdependencyStatus.OldPair, connectionType)
    {

    }

    public (string, IPAddressEx) NewPair { get; }
    public (string, IPAddressEx) OldPair { get; }
    public ConnectionType ConnectionType { get; }

    public object DeepClone()
    {
      // A null address stays null, since the copy constructor is called only for a non-null one.
      var newAddr = NewPair.Item2 != null ? new IPAddressEx(NewPair.Item2) : null;
      var oldAddr = OldPair.Item2 != null ? new IPAddressEx(OldPair.Item2) : null;
      return new UuidAddressInterdependencyStatus((NewPair.Item1, newAddr),
        (OldPair.Item1, oldAddr), ConnectionType);
    }

    public override string ToString()
    {
      // Only a pair with both parts null prints "none"; a blank UUID with a null address still
      // prints as a tuple.
      var newStr = (NewPair.Item1 != null || NewPair.Item2 != null) ? NewPair.ToString() : "none";
      var oldStr = (OldPair.Item1 != null || OldPair.Item2 != null) ? OldPair.ToString() : "none";
      return $"{nameof(NewPair)}={newStr}, {nameof(OldPair)}={oldStr}, {nameof(ConnectionType)}={ConnectionType}";
    }

  }
}
