/*
 * Declares the proxy for one ConnMan service object, opened from a path returned by the manager's
 * GetServicesAsync. Every call acts on that path only. The MoveBefore and MoveAfter methods take
 * another service's path as the reference point.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus;

namespace DBus
{
    [DBusInterface("net.connman.Service")]
    public interface IConnManService : IDBusObject
    {
        Task<IDictionary<string, object>> GetPropertiesAsync();
        Task SetPropertyAsync(string name, object value);
        Task ClearPropertyAsync(string name);
        Task ConnectAsync();
        Task DisconnectAsync();
        Task RemoveAsync();
        Task MoveBeforeAsync(ObjectPath service);
        Task MoveAfterAsync(ObjectPath service);
        Task ResetCountersAsync();
        Task<IDisposable> WatchPropertyChangedAsync(Action<(string name, object value)> handler, Action<Exception> onError = null);
    }
}
