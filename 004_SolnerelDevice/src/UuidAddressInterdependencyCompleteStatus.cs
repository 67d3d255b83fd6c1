/*
 * Holds three lookups, UUID to address, address to UUID and UUID to connection type, and can
 * produce a deep copy of them. The constructor keeps the caller's dictionaries as given, while
 * DeepClone builds fresh dictionaries and fresh IPAddressEx objects. Nothing here keeps the two
 * address maps consistent with each other.
 */
using System.Collections.Generic;
using System.Linq;

using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Device
{

  public class UuidAddressInterdependencyCompleteStatus : IDeepCloneable
  {

    public UuidAddressInterdependencyCompleteStatus(
      Dictionary<string, IPAddressEx> addressByUUID,
      Dictionary<IPAddressEx, string> uuidByAddress,
      Dictionary<string, ConnectionType> connectionTypeByUUID)
    {
        // The dictionaries are stored by reference, so later changes the caller makes to them show
        // through these properties.
        AddressByUUID = addressByUUID;
        UuidByAddress = uuidByAddress;
        ConnectionTypeByUUID = connectionTypeByUUID;
    }

    public Dictionary<string, IPAddressEx> AddressByUUID { get; }
    public Dictionary<IPAddressEx, string> UuidByAddress { get; }
    public Dictionary<string, ConnectionType> ConnectionTypeByUUID { get; }

    public object DeepClone()
    {
      // Every address, whether a value or a key, goes through new IPAddressEx, so the clone shares
      // no IPAddressEx instance with this object.
      return new UuidAddressInterdependencyCompleteStatus(
        AddressByUUID.ToDictionary(keypair => keypair.Key,
          keypair => new IPAddressEx(keypair.Value)),
        UuidByAddress.ToDictionary(keypair => new IPAddressEx(keypair.Key),
          keypair => keypair.Value),
        ConnectionTypeByUUID.ToDictionary(keypair => keypair.Key,
          keypair => keypair.Value));
    }

  }
}
