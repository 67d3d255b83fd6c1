/*
 * Declares the timedate1 proxy. SetTimeAsync takes microseconds, either as UTC or as an offset
 * when relative is true. Properties are read with GetAsync or GetAllAsync, and changes are
 * followed with WatchPropertiesAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus;

namespace DBus
{
    [DBusInterface("org.freedesktop.timedate1")]
    public interface ITimeDateService : IDBusObject
    {
        Task SetTimeAsync(long usecUtc, bool relative, bool userInteraction);
        Task SetTimezoneAsync(string timezone, bool userInteraction);
        Task SetLocalRTCAsync(bool localRtc, bool fixSystem, bool userInteraction);
        Task SetNTPAsync(bool useNtp, bool userInteraction);
        Task<T> GetAsync<T>(string prop);
        Task<IDictionary<string, object>> GetAllAsync();
        Task<IDisposable> WatchPropertiesAsync(Action<PropertyChanges> handler);
    }
}
