/*
 * Holds one discovery result: a unit type Urn, a UUID and a URI, each set once by the constructor.
 */
using System;

namespace KVMClient
{
    public class UnitDiscoveryEntry
    {
        public UnitDiscoveryEntry(string unitTypeUrn, string uuid, Uri uri)
        {
            UnitTypeUrn = unitTypeUrn;
            Uuid = uuid;
            Uri = uri;
        }

        public string UnitTypeUrn { get; }

        public Uri Uri { get; }

        public string Uuid { get; }
    }
}
