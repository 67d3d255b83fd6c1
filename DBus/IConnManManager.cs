/*
 * Declares the ConnMan manager's D-Bus interface, for which Tmds.DBus builds a proxy at runtime.
 * Each Async method maps to the D-Bus member of the same name without the suffix. Query methods
 * return object paths paired with property dictionaries, and those paths can be used to open
 * proxies such as the service and technology interfaces. Watch methods subscribe to signals and
 * return an IDisposable that ends the subscription when disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tmds.DBus;

[assembly: InternalsVisibleToAttribute("DBus.Core.Tests")]

namespace DBus
{
    /// <summary>
    /// This name must stay equal to DBusObjects.ConnManManager, since Tmds.DBus uses it to address
    /// every call and signal.
    /// </summary>
    [DBusInterface("net.connman.Manager")]
    public interface IConnManManager : IDBusObject
    {
        Task<IDictionary<string, object>> GetPropertiesAsync();
        Task SetPropertyAsync(string name, object value);
        Task<(ObjectPath technology, IDictionary<string, object> properties)[]> GetTechnologiesAsync();
        Task RemoveProviderAsync(ObjectPath provider);
        Task<(ObjectPath service, IDictionary<string, object> properties)[]> GetServicesAsync();
        Task<(ObjectPath peer, IDictionary<string, object> properties)[]> GetPeersAsync();
        Task<string[]> GetTetheringClientsAsync();
        Task<ObjectPath> ConnectProviderAsync(IDictionary<string, object> provider);
        Task RegisterAgentAsync(ObjectPath path);
        Task UnregisterAgentAsync(ObjectPath path);
        Task RegisterCounterAsync(ObjectPath path, uint accuracy, uint period);
        Task UnregisterCounterAsync(ObjectPath path);
        Task<ObjectPath> CreateSessionAsync(IDictionary<string, object> settings, ObjectPath notifier);
        Task DestroySessionAsync(ObjectPath session);
        /// <summary>
        /// The handle wraps a file descriptor received over D-Bus, so the caller owns it and should
        /// dispose it.
        /// </summary>
        Task<(ObjectPath path, IDictionary<string, object> settings, CloseSafeHandle handle)> RequestPrivateNetworkAsync();
        Task ReleasePrivateNetworkAsync(ObjectPath path);
        Task RegisterPeerServiceAsync(IDictionary<string, object> specification, bool master);
        Task UnregisterPeerServiceAsync(IDictionary<string, object> specification);
        Task<IDisposable> WatchPropertyChangedAsync(Action<(string name, object value)> handler, Action<Exception> onError = null);
        Task<IDisposable> WatchTechnologyAddedAsync(Action<(ObjectPath technology, IDictionary<string, object> properties)> handler, Action<Exception> onError = null);
        Task<IDisposable> WatchTechnologyRemovedAsync(Action<ObjectPath> handler, Action<Exception> onError = null);
        /// <summary>
        /// One signal can carry both lists. Changed entries bring property dictionaries, while
        /// removed entries bring only paths.
        /// </summary>
        Task<IDisposable> WatchServicesChangedAsync(Action<((ObjectPath path, IDictionary<string, object> properties)[] changed, ObjectPath[] removed)> handler, Action<Exception> onError = null);
        Task<IDisposable> WatchPeersChangedAsync(Action<((ObjectPath peer, IDictionary<string, object> properties)[] changed, ObjectPath[] removed)> handler, Action<Exception> onError = null);
    }
}
