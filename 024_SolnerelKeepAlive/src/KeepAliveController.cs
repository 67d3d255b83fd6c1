using System;
using System.Collections.Generic;

using AppAndDevice;

using NLog;

using Utilities.Device;

namespace Solnerel.KeepAlive
{
    /// <summary>
    /// Basic keep alive control of client or a server instances.
    /// </summary>
    /// <typeparam name="TKey">
    /// Type of the client/server identifier.
    /// </typeparam>
    /// <typeparam name="TKeepAliveInfo">
    /// Type of a keep alive info used by the keep alive instance.
    /// </typeparam>
    public class KeepAliveController<TKey, TKeepAliveInfo> : IKeepAliveController<TKey, TKeepAliveInfo>
        where TKeepAliveInfo : class
    {
        [SVisLogger]
        protected static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private readonly Func<TKeepAliveInfo, Action<TKeepAliveInfo>, IKeepAliveItem> keepAliveCreator;

        /// <summary>
        /// Initial capacity only; the dictionary grows as needed.
        /// </summary>
        private readonly Dictionary<TKey, IKeepAliveItem> keepAliveById = new(23);

        /// <summary>
        /// Serializes all changes to the dictionary and the matching status writer entries.
        /// </summary>
        private readonly object keepAliveSyncLock = new();

        public KeepAliveController(Func<TKeepAliveInfo, Action<TKeepAliveInfo>, IKeepAliveItem> keepAliveCreator) =>
            this.keepAliveCreator = keepAliveCreator ?? throw new ArgumentNullException(nameof(keepAliveCreator));

        /// <summary>
        /// Tries to get a keep alive instance by a specified identifier.
        /// </summary>
        /// <param name="id">
        /// Identifier of the keep alive instance.
        /// </param>
        /// <param name="keepAlive">
        /// The keep alive instance.
        /// </param>
        /// <returns>
        /// True if the keep alive instance is found and false otherwise.
        /// </returns>
        public bool TryGetValue(TKey id, out IKeepAliveItem keepAlive)
        {
            lock (this.keepAliveSyncLock)
            {
                return this.keepAliveById.TryGetValue(id, out keepAlive);
            }
        }

        /// <summary>
        /// Calling again with a known id only restarts that timer; the new info and callback are
        /// ignored.
        /// </summary>
        public void StartKeepAlive(TKey id, TKeepAliveInfo keepAliveInfo, Action<TKeepAliveInfo> callback)
        {
            lock (this.keepAliveSyncLock)
            {
                if (this.keepAliveById.TryGetValue(id, out IKeepAliveItem oldKeepAlive))
                {
                    // A null entry is tolerated here and just skipped.
                    oldKeepAlive?.ResetTimer();
                    return;
                }
                else
                {
                    Log.Debug($"[KeepAlive] {id} added to {nameof(this.keepAliveById)}.");
                }

                // The creator is called inside the lock, so it should not call back into this
                // controller from another thread.
                var newKeepAlive = this.keepAliveCreator(keepAliveInfo, callback);

                this.keepAliveById.Add(id, newKeepAlive);
                // Publishes the item under a key built from the id; StopKeepAlive and
                // StopAllKeepAliveInstances use the same prefix to remove it.
                WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(KeepAliveController<TKey, TKeepAliveInfo>)}.[{id}]", newKeepAlive);
            }
        }

        public void StopKeepAlive(TKey id)
        {
            lock (this.keepAliveSyncLock)
            {
                if (this.keepAliveById.TryGetValue(id, out IKeepAliveItem keepAlive))
                {
                    // Disposed before removal, so no tick can fire for an id that has been
                    // removed.
                    keepAlive.Dispose();
                    Log.Debug($"[KeepAlive] {id} disposed.");

                    if (this.keepAliveById.Remove(id))
                    {
                        Log.Debug($"[KeepAlive] {id} removed from keepAliveByUuid.");
                        WriterAccess.Instance.Remove($"Controller.{nameof(KeepAliveController<TKey, TKeepAliveInfo>)}.[{id}]");
                    }
                }
            }
        }

        public void StopAllKeepAliveInstances()
        {
            lock (this.keepAliveSyncLock)
            {
                foreach (var keepAlive in this.keepAliveById.Values)
                {
                    keepAlive.Dispose();
                }

                foreach (var item in this.keepAliveById)
                {
                    WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(KeepAliveController<TKey, TKeepAliveInfo>)}.[{item.Key}]", item.Value);
                }

                this.keepAliveById.Clear();
                // Clears every status entry under this controller's prefix, including ids written
                // by other code.
                WriterAccess.Instance.RemoveAllBeginningWith($"Controller.{nameof(KeepAliveController<TKey, TKeepAliveInfo>)}");
                Log.Debug($"[KeepAlive] All keep-alive instances have been stopped.");
            }
        }
    }
}
