/*
 * Keeps a one-to-one mapping between UUIDs and IPAddressEx addresses in two dictionaries that
 * mirror each other. It raises InterdependencyChanged when a pairing is created, moved or dropped.
 * Every read and write of the dictionaries takes dictionaryLock, and event arguments are built
 * inside the lock but raised after it is released, so handlers run without holding it. The
 * arguments carry the new pair and, when a pairing was broken, the UUID or address that lost its
 * partner; removals send a default pair of two nulls. The copy methods return new dictionaries
 * with fresh IPAddressEx instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Utilities.Device;

namespace Solnerel.Device
{
    public class UuidAddressInterdependencyChangedEventArgs : EventArgs
    {
        public UuidAddressInterdependencyChangedEventArgs((string newUUID, IPAddressEx newAddress) newPair,
                                                        string discardedUUID = null,
                                                        IPAddressEx discardedAddress = null)
        {
            NewPair = newPair;
            DiscardedUUID = discardedUUID;
            DiscardedAddress = discardedAddress;
        }

        public (string UUID, IPAddressEx Address) NewPair { get; private set; }
        public string DiscardedUUID { get; private set; }
        public IPAddressEx DiscardedAddress { get; private set; }
    }

    public class UuidAddressInterdependencyController
    {        
        private readonly object dictionaryLock = new object();
        private readonly Dictionary<IPAddressEx, string> uuidByAddress = new Dictionary<IPAddressEx, string>();
        private readonly Dictionary<string, IPAddressEx> addressByUUID = new Dictionary<string, IPAddressEx>();

        public event EventHandler<UuidAddressInterdependencyChangedEventArgs> InterdependencyChanged;

        public void Update(string uuid, IPAddressEx address)
        {
            if (string.IsNullOrWhiteSpace(uuid) || address == null)
                return;

            UuidAddressInterdependencyChangedEventArgs eventArgs = null;
            lock (dictionaryLock)
            {
                // Both sides are looked up before the overwrite, so the previous partners are
                // still known afterwards.
                var retrieveUUID = uuidByAddress.TryGetValue(address, out string formerTxUUID);
                var retrieveAddress = addressByUUID.TryGetValue(uuid, out IPAddressEx formerTxAddress);
                addressByUUID[uuid] = address;
                uuidByAddress[address] = uuid;

                var newPair = (uuid, address);
                // Neither side was known, so the event carries only the new pair.
                if (!retrieveUUID && !retrieveAddress)
                {
                    eventArgs = new UuidAddressInterdependencyChangedEventArgs(newPair);
                }
                else
                {
                    var uuidChanged = retrieveUUID && uuid != formerTxUUID;
                    var addressChanged = retrieveAddress && address != formerTxAddress;

                    // The removed keys are the former partners, not the keys just written.
                    // Example: with U1→A1 known, Update(U1, A2) for an unknown A2 drops A1 from
                    // uuidByAddress and reports pair (U1, A2) with discarded address A1.
                    if (addressChanged)
                        uuidByAddress.Remove(formerTxAddress);

                    if (uuidChanged)
                        addressByUUID.Remove(formerTxUUID);

                    // Sending an already stored pair changes nothing and raises no event.
                    if (addressChanged || uuidChanged)
                        eventArgs = new UuidAddressInterdependencyChangedEventArgs(newPair, uuidChanged ? formerTxUUID : null, addressChanged ? formerTxAddress : null);
                }
            }

            if (eventArgs != null)
                InterdependencyChanged?.Invoke(this, eventArgs);
        }

        public void RemoveAll()
        {
            var events = new List<UuidAddressInterdependencyChangedEventArgs>();
            lock (dictionaryLock)
            {
                // Keys are copied with ToList because entries are removed from addressByUUID
                // during the loop. One event is raised per removed pair after the lock is
                // released.
                foreach (var uuid in addressByUUID.Keys.ToList())
                {
                    if (!string.IsNullOrWhiteSpace(uuid) && addressByUUID.TryGetValue(uuid, out IPAddressEx formerAddress))
                    {
                        addressByUUID.Remove(uuid);
                        uuidByAddress.Remove(formerAddress);
                        events.Add(new UuidAddressInterdependencyChangedEventArgs(default, discardedUUID: uuid, discardedAddress: formerAddress));
                    }
                }
            }

            foreach (var eventArgs in events)
                InterdependencyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Removes by UUID only and raises an event only if the UUID was present.
        /// </summary>
        public void Remove(string uuid)
        {
            if (string.IsNullOrWhiteSpace(uuid))
                return;

            UuidAddressInterdependencyChangedEventArgs eventArgs = null;
            lock (dictionaryLock)
            {
                if (addressByUUID.TryGetValue(uuid, out IPAddressEx address))
                {
                    addressByUUID.Remove(uuid);
                    uuidByAddress.Remove(address);
                    eventArgs = new UuidAddressInterdependencyChangedEventArgs(default, discardedUUID: uuid, discardedAddress: address);
                }
            }

            if (eventArgs != null)
                InterdependencyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// A blank UUID returns false with a null address, without taking the lock.
        /// </summary>
        public bool TryGetAddress(string uuid, out IPAddressEx address)
        {
            if (!string.IsNullOrWhiteSpace(uuid))
            {
                lock (dictionaryLock)
                {
                    return addressByUUID.TryGetValue(uuid, out address);
                }
            }
            else
            {
                address = null;
                return false;
            }
        }

        /// <summary>
        /// A null address returns false with a null UUID, without taking the lock.
        /// </summary>
        public bool TryGetUUID(IPAddressEx address, out string uuid)
        {
            if (address != null)
            {
                lock (dictionaryLock)
                {
                    return uuidByAddress.TryGetValue(address, out uuid);
                }
            }
            else
            {
                uuid = null;
                return false;
            }
        }

        /// <summary>
        /// Each address is rebuilt through the IPAddressEx copy constructor. Callers get their own
        /// dictionary and address objects, which later updates here do not touch.
        /// </summary>
        public Dictionary<string, IPAddressEx> GetAllAddressByUUIDDeepCopy()
        {
            lock (dictionaryLock)
            {
                var copyDictionary = new Dictionary<string, IPAddressEx>(addressByUUID.Count);

                foreach (var kvp in addressByUUID)
                    copyDictionary.Add(kvp.Key, new IPAddressEx(kvp.Value));

                return copyDictionary;
            }
        }

        public Dictionary<IPAddressEx, string> GetAllUUIDByAddressDeepCopy()
        {
            lock (dictionaryLock)
            {
                var copyDictionary = new Dictionary<IPAddressEx, string>(uuidByAddress.Count);

                foreach (var kvp in uuidByAddress)
                    copyDictionary.Add(new IPAddressEx(kvp.Key), kvp.Value);

                return copyDictionary;
            }
        }
    }
}
