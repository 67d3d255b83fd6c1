/*
 * Keeps a registry of keep-alive timers keyed by id, so a caller can start, look up or stop one
 * per key. One object lock guards the dictionary, and stopping also takes each instance's own
 * SyncLock before disposing it, so a timer callback already in progress finishes first. Starting
 * an id that is already registered does not replace the stored instance but resets its timer, so
 * repeated starts act as heartbeats.
 */
using AppAndDevice;
using Utilities.Device;
using System.Collections.Generic;
using System.Diagnostics;
using NLog;

namespace Solnerel.KeepAlive
{
    public class KeepAliveController<TKey, TKeepAliveInfo>
        where TKeepAliveInfo : class
    {
        /// <summary>
        /// The capacity of 11 only presizes the dictionary; it does not limit the count.
        /// </summary>
        private readonly Dictionary<TKey, KeepAlive<TKeepAliveInfo>> keepAliveById = new Dictionary<TKey, KeepAlive<TKeepAliveInfo>>(11);

        protected static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private readonly object keepAliveSyncLock = new object();

        public bool TryGetValue(TKey id, out KeepAlive<TKeepAliveInfo> keepAlive)
        {
            lock (keepAliveSyncLock)
            {
                return keepAliveById.TryGetValue(id, out keepAlive);
            }
        }

        /// <summary>
        /// Returns the registered instance. For a known id this is the existing one, with its timer
        /// reset; otherwise it is the given keepAlive after it is added. With an unknown id and a
        /// null keepAlive, nothing is added, an error is logged and null is returned. Example: two
        /// calls with id 5 and two different objects keep and return the first object both times,
        /// and the second is neither stored nor disposed.
        /// </summary>
        public KeepAlive<TKeepAliveInfo> StartKeepAlive(TKey id, KeepAlive<TKeepAliveInfo> keepAlive)
        {
            KeepAlive<TKeepAliveInfo> outKeepAlive = null;

            lock (keepAliveSyncLock)
            {
                if (!keepAliveById.TryGetValue(id, out outKeepAlive))
                {
                    if (keepAlive != null)
                    {
                        Log.Debug($"[KeepAlive] {id} added to {nameof(keepAliveById)}.");

                        keepAliveById.Add(id, keepAlive);
                        outKeepAlive = keepAlive;
                    }
                    else
                    {
                        Log.Error($"[KeepAlive] No keep-alive object specified and none exists for {id} No element added to {nameof(keepAliveById)}.");
                    }
                }
                else
                {
                    outKeepAlive?.ResetTimer();
                }
            }

            return outKeepAlive;
        }

        /// <summary>
        /// Unknown ids are ignored.
        /// </summary>
        public void StopKeepAlive(TKey id)
        {
            lock (keepAliveSyncLock)
            {
                if (keepAliveById.TryGetValue(id, out var keepAlive))
                {
                    // Ensure that KeepAlive action (timer callback) can't take place.
                    lock (keepAlive.SyncLock)
                    {
                        keepAlive.Dispose();
                        Log.Debug($"[KeepAlive] {id} disposed.");
                    }

                    // Removal comes after disposal while the controller lock is still held, so no
                    // TryGetValue can return the disposed instance.
                    if (keepAliveById.Remove(id))
                    {
                        Log.Debug($"[KeepAlive] {id} removed from keepAliveByUuid.");
                    }
                }
            }
        }

        /// <summary>
        /// Disposes each instance under its SyncLock, then clears the dictionary once; clearing
        /// after the loop avoids changing the collection while it is being enumerated.
        /// </summary>
        public void StopAllKeepAliveInstances()
        {
            lock (keepAliveSyncLock)
            {
                foreach (var keepAliveInfo in keepAliveById.Values)
                {
                    lock (keepAliveInfo.SyncLock)
                    {
                        keepAliveInfo.Dispose();
                    }
                }

                keepAliveById.Clear();
                Log.Debug($"[KeepAlive] All keep-alive instances have been stopped.");
            }
        }
    }
}
