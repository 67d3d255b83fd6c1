using KVMClient;

using ServiceStack;
using ServiceStack.Text;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;


namespace KVMClient.Internal
{
    /// <summary>
    /// Shares JsonHttpClient objects between instances, keyed by user name and URI, and caps each
    /// shared client at MaxConcurrentRequests calls in flight.
    /// </summary>
    internal class RestWebServiceClientServiceJsonHttp : RestWebServiceClientBase
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(RestWebServiceClientServiceJsonHttp));
        private const int MaxConcurrentRequests = 200;
        /// <summary>
        /// Completes the cancellation signal; TrySetResult lets it run both from the token and from
        /// the finally block without throwing.
        /// </summary>
        private static readonly Action<object> CancellationAction = obj =>
        {
            TaskCompletionSource<bool> tcs = obj as TaskCompletionSource<bool>;
            tcs.TrySetResult(true);
        };

        /// <summary>
        /// A dispose request is one-way; the real Dispose happens either when no request holds the
        /// semaphore or in the finally block of the last sender.
        /// </summary>
        private class Client : IDisposable
        {
            private int disposeRequested = 0;
            private bool isDisposed = false;

            public Client(JsonHttpClient jsonClient)
            {
                JsonClient = jsonClient;
            }


            public JsonHttpClient JsonClient
            {
                get;
                private set;
            }


            public SemaphoreSlim SemaphoreSlim
            {
                get;
                set;
            } = new SemaphoreSlim(MaxConcurrentRequests);


            public bool DisposeRequested => disposeRequested == 1;


            /// <summary>
            /// True only for the first caller, so only one party goes on to decide about disposing.
            /// </summary>
            public bool RequestDispose()
            {
                return Interlocked.Exchange(ref disposeRequested, 1) == 0;
            }


            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }


            protected virtual void Dispose(bool disposing)
            {
                if(isDisposed == false)
                {
                    if(disposing == true)
                    {                       
                        JsonClient?.Dispose();
                        JsonClient = null;
                        SemaphoreSlim?.Dispose();
                        SemaphoreSlim = null;
                    }

                    isDisposed = true;
                }
            }
        }


        private static object syncLock = new object();


        private static Dictionary<Tuple<string, string>, Client> Clients
        {
            get;
            set;
        } = new Dictionary<Tuple<string, string>, Client>();


        public static void DisposeClients(string uri = "*")
        {
            List<Client> disposeList = null;

            string regexUriMask = (uri ?? "*").Replace("*", ".+").Replace("%", ".+").Replace("#", "\\d").Replace("@", "[a-zA-Z]").Replace("?", "\\w");
            var r = new Regex(regexUriMask);

            // As we know that the JsonServiceClient ist requested by the client for a new outgoing request it does not need a proper use counting and dispose at time.
            // The reason for that is that the Send and SendAsync methods themselfs do lots of checking of disposing might be or is in use already.
            // Any array that has been returned by Clients.Values must be held by a lock (syncLock)
            // because later on the only the garbage collection knows when the JsonServiceClient is no longer referred.
            // Normally everybody might access the Clients concurrently using the lock (syncLock) statement,
            // so do not use it recursively because the Dispose call must be done outside the lock (syncLock).
            lock(syncLock)
            {
                // Clients are taken out of the dictionary under the lock, so new calls build fresh
                // clients while the old ones drain.
                disposeList = Clients?.Values.Where(s => r.IsMatch(s.JsonClient.BaseUri)).ToList();
                Clients?.Where(s => r.IsMatch(s.Value.JsonClient.BaseUri)).ToList().ForEach(x => { Clients?.Remove(x.Key); });
            }

            disposeList?.AsParallel().ForAll(client =>
            {
                if(client.RequestDispose())
                {
                    // Full semaphore count means no request is in flight; otherwise the running
                    // request disposes the client in its finally block.
                    if(client.SemaphoreSlim.CurrentCount == MaxConcurrentRequests)
                    {
                        client.Dispose();
                    }
                }
            });
        }


        public RestWebServiceClientServiceJsonHttp(Uri uri, IWebProxy proxy) : base(uri, proxy)
        {
        }


        public override string Password
        {
            get => base.Password;
            set
            {
                if(value != base.Password)
                {
                    base.Password = value;
                    DisposeClientIfNeeded();
                }
            }
        }


        public override IWebProxy Proxy
        {
            get => base.Proxy;
            set
            {
                if(value != base.Proxy)
                {
                    base.Proxy = value;
                    DisposeClientIfNeeded();
                }
            }


        }


        protected override ILogger Logger => Log;


        /// <summary>
        /// A client marked for disposal returns the default instead of sending. Exceptions are
        /// rethrown only when HandleWebServiceException says so; otherwise the default is returned.
        /// </summary>
        protected override TResponse Send<TResponse>(string method, IReturn<TResponse> requestDto, TimeSpan? timeout)
        {
            Client client = GetClient();
            try
            {
                client.SemaphoreSlim?.Wait();

                if(client.DisposeRequested == true)
                {
                    return default(TResponse);
                }

                TResponse result = default(TResponse);
                switch(method)
                {
                    case "GET":
                        result = client.JsonClient.Get<TResponse>(requestDto);
                        break;
                    case "PUT":
                        result = client.JsonClient.Put<TResponse>(requestDto);
                        break;
                    case "POST":
                        result = client.JsonClient.Post<TResponse>(requestDto);
                        break;
                    case "DELETE":
                        result = client.JsonClient.Delete<TResponse>(requestDto);
                        break;
                    case "PATCH":
                        throw new NotImplementedException(@"JsonHttpClient does not implement Patch");
                }
                return result;
            }
            catch(Exception ex)
            {
                if(HandleWebServiceException(method, ex) == true)
                {
                    throw;
                }
            }
            finally
            {
                int? previousCount = client.SemaphoreSlim?.Release();
                // Clients without a user name are never pooled, so they are disposed after each
                // single request.
                if(String.IsNullOrWhiteSpace(UserName) || (client.DisposeRequested == true && previousCount == MaxConcurrentRequests - 1))
                {
                    client.Dispose();
                }
            }

            return default(TResponse);
        }

        protected override async Task<TResponse> SendAsync<TResponse>(string method, IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout)
        {
            // Create the TaskCompletionSource outside using using block to make sure it is run before the CancellationTokenRegistration
            // is decoupled by the using directive- otherwise the task could be run after the request is disposed which leads to exceptions.
            var cancellationTaskCompletionSource = new TaskCompletionSource<bool>();

            Client client = GetClient();
            try
            {

                await client.SemaphoreSlim?.WaitAsync();

                if(client.DisposeRequested == true)
                {
                    return default(TResponse);
                }
                // Register is called with false, so the callback runs without capturing the
                // current synchronization context.
                using(var _ = cancellationToken.Register(CancellationAction, cancellationTaskCompletionSource, false))
                {
                    try
                    {
                        Task<TResponse> task = null;
                        switch(method)
                        {
                            case "GET":
                                task = client.JsonClient.GetAsync<TResponse>(requestDto);
                                break;
                            case "PUT":
                                task = client.JsonClient.PutAsync<TResponse>(requestDto);
                                break;
                            case "POST":
                                task = client.JsonClient.PostAsync<TResponse>(requestDto);
                                break;
                            case "DELETE":
                                task = client.JsonClient.DeleteAsync<TResponse>(requestDto);
                                break;
                            case "PATCH":
                                throw new NotImplementedException(@"JsonHttpClient does not implement PatchAsync");
                        }

                        // Wait for the HttpWebRequest or the cancellation to happen - whatever comes first.
                        if(await Task.WhenAny(task, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == task)
                        {
                            return await task;
                        }
                        else
                        {
                            // Cancel request to bring the JsonClient into a proper state
                            client.JsonClient.CancelAsync();

                            // Let task cleanup itself after completion.
                            AwaitAndCatcheException(method, task);

                            return default(TResponse);
                        }
                    }
                    catch(Exception ex)
                    {
                        if(HandleWebServiceException(method, ex) == true)
                        {
                            throw;
                        }
                    }
                }
            }
            finally
            {
                int? previousCount = client.SemaphoreSlim?.Release();
                if(String.IsNullOrWhiteSpace(UserName) || (client.DisposeRequested == true && previousCount == MaxConcurrentRequests - 1))
                {
                    client.Dispose();
                }
                // Completes the signal on every exit path so a leftover WhenAny wait always
                // finishes.
                CancellationAction.Invoke(cancellationTaskCompletionSource);
            }

            return default(TResponse);
        }

        /// <summary>
        /// Runs when Password or Proxy changes. It removes the pooled client for this user and URI
        /// only if its settings differ, so other instances with the same key will build a new
        /// client.
        /// </summary>
        private bool DisposeClientIfNeeded()
        {
            var key = Tuple.Create(UserName, UriString);

            Client client = null;

            lock(syncLock)
            {
                Clients?.TryGetValue(key, out client);
            }

            // If an existing JsonHttpClient with the same settings (userName, password, Uri, proxy) 
            // is available that is no longer needed because some setting has changed we will
            // request a dispose and the system will deside when the object might be destroyed completely.
            if(client != null)
            {
                // The proxy is compared by reference, so an equal but distinct proxy object still
                // counts as a change.
                if(client.JsonClient.Password != Password || (client.JsonClient.HttpMessageHandler as HttpClientHandler).Proxy != Proxy)
                {
                    if(client.RequestDispose())
                    {
                        if((client.SemaphoreSlim?.CurrentCount ?? 0) == MaxConcurrentRequests)
                        {
                            client.Dispose();
                        }
                    }
                    lock(syncLock)
                    {
                        return Clients.Remove(key);
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// With an empty user name no key is made, and a new unpooled client is returned each call.
        /// </summary>
        private Client GetClient()
        {
            Client client = null;
            Tuple<string, string> key = null;

            // Only JsonHttpClients with valid userName will be reused.
            if(!String.IsNullOrWhiteSpace(UserName))
            {
                key = Tuple.Create(UserName, UriString);

                // If an existing JsonHttpClient with the same settings (userName, password, Uri) is available it will be reused.
                lock(syncLock)
                {
                    Clients?.TryGetValue(key, out client);
                }
                if(client != null)
                {
                    return client;
                }

            }

            // Based on: AsyncServiceClient
            var jsonClient = new JsonHttpClient(UriString) { HttpMessageHandler = new HttpClientHandler() };
            (jsonClient.HttpMessageHandler as HttpClientHandler).Proxy = Proxy;
            jsonClient.UserName = UserName;
            jsonClient.Password = Password;

            client = new Client(jsonClient);

            // This only needed to be added once, because a setting change handled within a snapshot semantic using Proxy and Password Property.
            // That works because they can only be changed by the RestWebServiceClientService interface and the derived classes will react accordingly since they own the client.
            // The UserName property can't be changed after the instantiation of the RestWebServiceClientService, so we are safe with that solution taking userName and url as dictionary key.
            if(!String.IsNullOrEmpty(UserName))
            {
                lock(syncLock)
                {
                    Client existing = null;
                    if(Clients.TryGetValue(key, out existing) && existing != null)
                    {
                        client.Dispose();
                        return existing;
                    }
                    // This operation definetly adds a new item into the clients dictionary.
                    Clients.Add(key, client);
                }
            }

            return client;
        }
    }
}
