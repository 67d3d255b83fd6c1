/*
 * Sends ServiceStack JSON requests for the base REST client and keeps a process-wide cache of JSON
 * clients keyed by user name and URI, so instances with the same user name and URI share one
 * client object. GetClient finds or builds the client, and Send and SendAsync gate each call on
 * that client's 200-slot semaphore. A password or proxy change, or a call to DisposeClients, marks
 * cached clients for disposal and removes them from the cache. A marked client is disposed at once
 * when no request is in flight; otherwise the request that frees the last semaphore slot disposes
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack;

namespace KVMClient.Internal
{
    internal class RestWebServiceClientServiceJson : RestWebServiceClientBase
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(RestWebServiceClientServiceJson));
        /// <summary>
        /// Completes the given TaskCompletionSource with true; because it uses TrySetResult,
        /// calling it again from a finally block after the token already fired does nothing.
        /// </summary>
        private static readonly Action<object> CancellationAction =
            obj => (obj as TaskCompletionSource<bool>).TrySetResult(true);

        /// <summary>
        /// Size of each client's semaphore; a CurrentCount equal to this value means no request is
        /// in flight on that client.
        /// </summary>
        private const int MaxConcurrentRequests = 200;

        /// <summary>
        /// Guards every read and write of the static Clients dictionary, which all instances share.
        /// </summary>
        private static object syncLock = new object();

        /// <summary>
        /// Holds clients for non-blank user names only; a client built for a blank user name is
        /// never stored here.
        /// </summary>
        private static Dictionary<Tuple<string, string>, Client> Clients
        {
            get;
            set;
        } = new Dictionary<Tuple<string, string>, Client>();

        public RestWebServiceClientServiceJson(Uri uri, IWebProxy proxy) : base(uri, proxy)
        {
        }

        public override string Password
        {
            get => base.Password;
            set
            {
                // Only a real change drops the cached client, so assigning the same password keeps
                // the pooled client.
                if (value != base.Password)
                {
                    base.Password = value;

                    // Must come after the base assignment, because DisposeClientIfNeeded compares
                    // the cached client's password with the new Password.
                    DisposeClientIfNeeded();
                }
            }
        }

        public override IWebProxy Proxy
        {
            get => base.Proxy;
            set
            {
                if (value != base.Proxy)
                {
                    base.Proxy = value;

                    // Must follow the assignment for the same reason; proxies are compared by
                    // reference here and in DisposeClientIfNeeded.
                    DisposeClientIfNeeded();
                }
            }
        }

        protected override ILogger Logger => Log;

        public static void DisposeClients(string uri = "*")
        {
            var staleClients = default(List<Client>);

            // Turns a wildcard pattern into a regex: * and % become .+, # a digit, @ a letter and
            // ? a word character, while other characters such as dots keep their regex meaning.
            // The regex is unanchored, so "*" matches any non-empty base URI and "host#" matches
            // any URI that contains host followed by a digit.
            var mask = (uri ?? "*").Replace("*", ".+").Replace("%", ".+").Replace("#", @"\d").Replace("@", "[a-zA-Z]").Replace("?", @"\w");
            var regex = new Regex(mask);

            lock (syncLock)
            {
                // Matching clients are collected and removed under the lock, but disposed after
                // the lock is released, so disposal does not hold it.
                staleClients = Clients?.Values.Where(s => regex.IsMatch(s.JsonClient.BaseUri)).ToList();

                Clients?.Where(s => regex.IsMatch(s.Value.JsonClient.BaseUri)).ToList().ForEach(x => Clients?.Remove(x.Key));
            }

            if (staleClients != null)
            {
                // Marks each stale client. It is disposed here only if this call set the mark and
                // all 200 slots are free; otherwise the in-flight request that frees the last slot
                // disposes it.
                Parallel.ForEach(staleClients, client => { if (client.RequestDispose() && client.SemaphoreSlim.CurrentCount == MaxConcurrentRequests) client.Dispose(); });
            }
        }

        protected override TResponse Send<TResponse>(string method, IReturn<TResponse> requestDto, TimeSpan? timeout)
        {
            // When UserName is blank this is a fresh, uncached client, and the finally block
            // disposes it.
            var client = GetClient(timeout);
            try
            {
                client.SemaphoreSlim?.Wait();

                // A client that was marked for disposal while this call waited gets no request,
                // and the call returns default.
                if (client.DisposeRequested)
                {
                    return default;
                }

                switch (method)
                {
                    case HttpMethods.Get:
                        return client.JsonClient.Get<TResponse>(requestDto);
                    case HttpMethods.Put:
                        return client.JsonClient.Put<TResponse>(requestDto);
                    case HttpMethods.Post:
                        return client.JsonClient.Post<TResponse>(requestDto);
                    case HttpMethods.Delete:
                        return client.JsonClient.Delete<TResponse>(requestDto);
                    case HttpMethods.Patch:
                        return client.JsonClient.Patch<TResponse>(requestDto);
                    default:
                        return default;
                }
            }
            catch (Exception e)
            {
                // Rethrows only when the base handler says so; otherwise the exception is
                // swallowed and default is returned.
                if (HandleWebServiceException(method, e))
                {
                    throw;
                }
            }
            finally
            {
                // Release returns the count before the release, or -1 once the semaphore is gone.
                // With one request in flight the count is 199, so Release returns 199, which
                // equals MaxConcurrentRequests - 1 and shows this call was the last user of a
                // marked client.
                var previousCount = client.SemaphoreSlim?.Release() ?? -1;

                // Uncached clients, those with a blank UserName, are disposed after every call.
                if (string.IsNullOrWhiteSpace(UserName) || (client.DisposeRequested && previousCount == MaxConcurrentRequests - 1))
                {
                    client.Dispose();
                }
            }

            return default;
        }

        protected override async Task<TResponse> SendAsync<TResponse>(string method, IReturn<TResponse> requestDto,
            CancellationToken cancellationToken, TimeSpan? timeout)
        {
            // The cancellation token's callback completes this source, so the request task can be
            // raced against cancellation.
            var cancellationTaskCompletionSource = new TaskCompletionSource<bool>();

            var client = GetClient(timeout);
            try
            {
                await client.SemaphoreSlim?.WaitAsync();
                if (client.DisposeRequested)
                {
                    return default;
                }

                // The registration is disposed on leaving the block, so the callback cannot fire
                // afterwards.
                using (cancellationToken.Register(CancellationAction, cancellationTaskCompletionSource))
                {
                    var task = default(Task<TResponse>);
                    switch (method)
                    {
                        case HttpMethods.Get:
                            task = client.JsonClient.GetAsync(requestDto);
                            break;
                        case HttpMethods.Put:
                            task = client.JsonClient.PutAsync(requestDto);
                            break;
                        case HttpMethods.Post:
                            task = client.JsonClient.PostAsync(requestDto);
                            break;
                        case HttpMethods.Delete:
                            task = client.JsonClient.DeleteAsync(requestDto);
                            break;
                        case HttpMethods.Patch:
                            task = client.JsonClient.PatchAsync(requestDto);
                            break;
                    }

                    // If the request finishes first, its result is returned. If cancellation wins,
                    // the request is handed to AwaitAndCatcheException and the method returns
                    // default.
                    if (await Task.WhenAny(task, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == task)
                    {
                        return await task.ConfigureAwait(false);
                    }

                    AwaitAndCatcheException(method, task);
                }
            }
            catch (Exception e)
            {
                if (HandleWebServiceException(method, e))
                {
                    throw;
                }
            }
            finally
            {
                var previousCount = client.SemaphoreSlim?.Release() ?? -1;

                if (string.IsNullOrWhiteSpace(UserName) || (client.DisposeRequested && previousCount == MaxConcurrentRequests - 1))
                {
                    client.Dispose();
                }

                // Sets the source's result so nothing waiting on it stays pending.
                CancellationAction.Invoke(cancellationTaskCompletionSource);
            }

            return default;
        }

        /// <summary>
        /// Returns true only when the cached client for the current user and URI had a different
        /// password or proxy and was removed from the cache.
        /// </summary>
        private bool DisposeClientIfNeeded()
        {
            var uriKeyTuple = Tuple.Create(UserName, UriString);

            var client = default(Client);

            lock (syncLock)
            {
                Clients?.TryGetValue(uriKeyTuple, out client);
            }

            if (client != null && (client.JsonClient.Password != Password || client.JsonClient.Proxy != Proxy))
            {
                // RequestDispose is true only for its first caller, so a client is marked once. It
                // is disposed here only when all slots are free; otherwise Send or SendAsync
                // disposes it when the last request releases its slot.
                if (client.RequestDispose() && (client.SemaphoreSlim?.CurrentCount ?? 0) == MaxConcurrentRequests)
                {
                    client.Dispose();
                }

                lock (syncLock)
                {
                    // Removed even while still in use, so the next GetClient builds a client with
                    // the new settings while in-flight calls finish on the old one.
                    return Clients.Remove(uriKeyTuple);
                }
            }

            return false;
        }

        private Client GetClient(TimeSpan? timeout)
        {
            var client = default(Client);
            var uriKeyTuple = default(Tuple<string, string>);

            if (!string.IsNullOrWhiteSpace(UserName))
            {
                uriKeyTuple = Tuple.Create(UserName, UriString);

                lock (syncLock)
                {
                    Clients?.TryGetValue(uriKeyTuple, out client);
                }

                if (client != null)
                {
                    // The timeout is written on the shared client, so each call sets the value
                    // that the following requests on it use.
                    client.JsonClient.Timeout = timeout;

                    return client;
                }
            }
            

            // Reached when UserName is blank or no cached client exists; AlwaysSendBasicAuthHeader
            // sends the credentials with the first request.
            var jsonServiceClient = new JsonServiceClient(UriString)
               {
                   UserName = UserName, Password = Password, Proxy = Proxy, AlwaysSendBasicAuthHeader = true, Timeout = timeout
               };
            
            client = new Client(jsonServiceClient);
            // Adds ValidateRemoteCertificate to the certificate validation callback of each
            // outgoing request.
            jsonServiceClient.RequestFilter = c => { 
                c.ServerCertificateValidationCallback += ValidateRemoteCertificate; 
            };

            if (!string.IsNullOrWhiteSpace(UserName))
            {
                lock (syncLock)
                {
                    // Another thread may have cached the same key between the lookup and this
                    // line, because the lock is released in between; its client is then reused.
                    if (Clients.TryGetValue(uriKeyTuple, out var cachedClient))
                    {
                        client.Dispose();
                        client = cachedClient;
                        client.JsonClient.Timeout = timeout;
                    }
                    else
                    {
                        Clients.Add(uriKeyTuple, client);
                    }
                }
            }

            return client;
        }

        /// <summary>
        /// Wraps one JsonServiceClient together with the semaphore that limits its concurrent
        /// requests and a one-way dispose mark.
        /// </summary>
        private class Client : IDisposable
        {
            /// <summary>
            /// An int rather than a bool so that Interlocked.Exchange can set it atomically; 1
            /// means disposal was requested.
            /// </summary>
            private int disposeRequested;

            private bool isDisposed;

            public SemaphoreSlim SemaphoreSlim { get; set; } = new SemaphoreSlim(MaxConcurrentRequests);

            public Client(JsonServiceClient jsonClient)
            {
                JsonClient = jsonClient;
            }

            public JsonServiceClient JsonClient { get; private set; }

            public bool DisposeRequested => disposeRequested == 1;

            public bool RequestDispose()
            {
                // Returns true only for the call that changes 0 to 1; every later call returns
                // false.
                return Interlocked.Exchange(ref disposeRequested, 1) == 0;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                // Makes repeated Dispose calls, from the last request and from a disposal path,
                // harmless.
                if (isDisposed)
                {
                    return;
                }

                if (disposing)
                {
                    JsonClient?.Dispose();
                    // Nulling these makes later null-conditional calls on a disposed client yield
                    // null, so Release in Send returns -1 instead of throwing.
                    JsonClient = null;

                    SemaphoreSlim?.Dispose();
                    SemaphoreSlim = null;
                }

                isDisposed = true;
            }
        }
    }
}
