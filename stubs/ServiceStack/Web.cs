// Stand-in for ServiceStack.Interfaces' web and cache abstractions (not served by NuGet), written from
// the callers: services read Request.RemoteIp/Headers, filters add response headers, sessions live in a cache.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ServiceStack.Web
{
    public interface IRequest
    {
        string Verb { get; }
        string PathInfo { get; }
        string AbsoluteUri { get; }
        string RemoteIp { get; }
        string ContentType { get; }
        NameValueCollection Headers { get; }
        NameValueCollection QueryString { get; }
        NameValueCollection FormData { get; }
        /// <summary>
        /// Cookie values are plain strings in this stub, whereas ServiceStack's IRequest gives
        /// System.Net.Cookie objects keyed by name.
        /// </summary>
        IDictionary<string, string> Cookies { get; }
        Stream InputStream { get; }
        Dictionary<string, object> Items { get; }
        IResponse Response { get; }
        object Dto { get; set; }
        string GetHeader(string headerName);
    }

    public interface IResponse
    {
        int StatusCode { get; set; }
        string StatusDescription { get; set; }
        string ContentType { get; set; }
        Stream OutputStream { get; }
        bool IsClosed { get; }
        void AddHeader(string name, string value);
        void SetCookie(string name, string value);
    }
}

namespace ServiceStack.Caching
{
    public interface ICacheClient
    {
        T Get<T>(string key);
        bool Set<T>(string key, T value);
        bool Set<T>(string key, T value, TimeSpan expiresIn);
        bool Remove(string key);
        /// <summary>
        /// In ServiceStack this method is declared on ICacheClientExtended, not on ICacheClient
        /// itself.
        /// </summary>
        IEnumerable<string> GetKeysByPattern(string pattern);
    }

    /// <summary>In-memory cache; expired entries are dropped; keys matched by patterns with '*' wildcards.</summary>
    public class MemoryCacheClient : ICacheClient
    {
        private readonly ConcurrentDictionary<string, (object Value, DateTime? ExpiresAt)> entries = new ConcurrentDictionary<string, (object, DateTime?)>();

        public T Get<T>(string key)
        {
            if (!entries.TryGetValue(key, out var entry))
                return default;
            if (entry.ExpiresAt < DateTime.UtcNow)
            {
                entries.TryRemove(key, out _);
                return default;
            }
            return entry.Value is T typed ? typed : default;
        }

        public bool Set<T>(string key, T value)
        {
            entries[key] = (value, null);
            return true;
        }

        public bool Set<T>(string key, T value, TimeSpan expiresIn)
        {
            var now = DateTime.UtcNow;
            foreach (var expired in entries.Where(e => e.Value.ExpiresAt < now).Select(e => e.Key).ToList())
                entries.TryRemove(expired, out _);
            entries[key] = (value, now + expiresIn);
            return true;
        }

        public bool Remove(string key) => entries.TryRemove(key, out _);

        public IEnumerable<string> GetKeysByPattern(string pattern)
        {
            var regex = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$");
            return entries.Keys.Where(k => regex.IsMatch(k)).ToList();
        }
    }
}

namespace ServiceStack
{
    using ServiceStack.Caching;

    public static class CacheClientExtensions
    {
        public static void RemoveByPattern(this ICacheClient cache, string pattern)
        {
            foreach (var key in cache.GetKeysByPattern(pattern))
                cache.Remove(key);
        }
    }
}
