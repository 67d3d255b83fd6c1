/*
 * Declares the proxy for a ConnMan technology object whose path comes from the manager. Property
 * changes arrive through the watch callback instead of polling.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus;

namespace DBus
{
    [DBusInterface("net.connman.Technology")]
    public interface IConnManTechnology : IDBusObject
    {
        Task<IDictionary<string, object>> GetPropertiesAsync();
        Task SetPropertyAsync(string name, object value);
        Task ScanAsync();
        Task<IDisposable> WatchPropertyChangedAsync(Action<(string name, object value)> handler, Action<Exception> onError = null);
    }
}
