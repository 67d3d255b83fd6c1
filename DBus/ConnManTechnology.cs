/*
 * Holds the object path and property dictionary of one ConnMan technology; Dispose only drops the
 * properties.
 */
using System;
using System.Collections.Generic;
using Tmds.DBus;

namespace DBus
{
    public class ConnManTechnology : PropertyAdapter, IDisposable
    {
        public ConnManTechnology(ObjectPath path, IDictionary<string, object> properties)
        {
            Path = path;
            Properties = properties;
        }

        public ObjectPath Path { get; }

        public void Dispose()
        {
            Properties = null;
        }
    }
}
