/*
 * Builds a view of a unit from a UnitSnapshot with read-only properties, copying the snapshot's
 * fields and then possibly replacing the URI with one built from an in-use Ethernet interface's
 * IPv4 address. The context is deep-cloned. Other reference values, such as PhysicalAddresses and
 * DefaultSettings, are assigned as the same objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;
using KVMClient;

namespace Solnerel.Rx
{
    public class TxUnitSnapshot
    {
        internal TxUnitSnapshot(UnitSnapshot snapshot)
        {
            // A null snapshot leaves every property at its default, and the address selection is
            // skipped.
            if (snapshot == null)
            {
                return;
            }

            Urn = snapshot.Urn;
            Uuid = snapshot.Uuid;
            Uri = snapshot.Uri;
            IsPresent = snapshot.IsPresent;
            Responsiveness = snapshot.Responsiveness;
            UserPrivileges = snapshot.UserPrivileges;
            DeviceType = snapshot.DeviceType;
            Context = snapshot.Context?.DeepClone() as Context;
            DefaultSettings = snapshot.DefaultSettings;
            PhysicalAddress = snapshot.PhysicalAddress;
            PhysicalAddresses = snapshot.PhysicalAddresses;
            LastKnownFriendlyName = snapshot.LastKnownFriendlyName;
            DetailedDeviceType = snapshot.DetailedDeviceType;
            ProductName = snapshot.ProductName;

            // This runs after Context is assigned, so it reads the cloned context, and it may
            // overwrite the Uri copied above.
            SelectIpAddress(Context);
        }

        public string Urn { get; private set; }

        public string Uuid { get; private set; }

        public bool IsPresent { get; private set; }

        public Uri Uri { get; private set; }

        public UnitResponsiveness Responsiveness { get; private set; }

        public UserPrivileges UserPrivileges { get; private set; }

        public DeviceType DeviceType { get; private set; }

        public Context Context { get; private set; }

        public object DefaultSettings { get; private set; }

        public string PhysicalAddress { get; private set; }

        public HashSet<string> PhysicalAddresses { get; private set; }

        public string LastKnownFriendlyName { get; private set; }

        public DetailedDeviceType DetailedDeviceType { get; private set; }

        public string ProductName { get; private set; }

        private void SelectIpAddress(Context context)
        {
            // The null-conditional chain yields null when the context, its common information or
            // its interface list is missing. Comparing with true therefore also exits in those
            // cases, as well as when no interface is in use.
            if (context?.CommonInformation?.EthernetInterfaces?.Any(ei => ei.InUse) != true)
            {
                return;
            }

            // Only the first in-use interface is used. If its IPv4 address is null or blank, the
            // Uri from the snapshot stays.
            var ethernetInterface = context.CommonInformation.EthernetInterfaces.First(ei => ei.InUse);
            var ipv4 = ethernetInterface?.Ipv4Address;
            if (!string.IsNullOrWhiteSpace(ipv4))
            {
                Uri = new Uri($"https://{ipv4}");
            }
        }
    }
}
