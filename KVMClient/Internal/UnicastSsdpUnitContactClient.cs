/*
 * Checks whether a unit answers at a given URI by sending a unicast SSDP request over UDP to the
 * host on port 11900. ContactUnitAsync makes up to three send-and-receive attempts, races each
 * step against a TaskCompletionSource that the caller's token completes, and limits each receive
 * with a 1050 ms timeout linked to that token. The first reply is parsed by SsdpUtils into an
 * entry flagged true that carries the reply's URI and UUID. Cancellation, a SocketException or
 * three attempts without a reply give an entry flagged false, with the original URI and an empty
 * string. ClientSendAsync and ClientReceiveAsync log their own failures and return results rather
 * than throwing.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Solnerel.Types;

namespace KVMClient.Internal
{
    internal class UnicastSsdpUnitContactClient : IUnitFirstContactClient, IUnitContactClient
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(UnicastSsdpUnitContactClient));
        /// <summary>
        /// TrySetResult keeps this harmless when the finally blocks call it after the token has
        /// already fired.
        /// </summary>
        private static readonly Action<object> CancellationAction =
            obj => (obj as TaskCompletionSource<bool>).TrySetResult(true);

        public UnicastSsdpUnitContactClient()
        {
        }

        /// <summary>
        /// Only the Primary URI of the UnitUri is contacted.
        /// </summary>
        public Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken)
            => ContactUnitAsync(unitTypeUrn, uri.Primary, cancellationToken);

        public async Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, Uri uri,
            CancellationToken cancellationToken)
        {
            var cancellationTaskCompletionSource = new TaskCompletionSource<bool>();

            try
            {
                using (cancellationToken.Register(CancellationAction, cancellationTaskCompletionSource))
                {
                    var requestBuffer = SsdpUtils.CreateSsdpRequest(uri.Host, unitTypeUrn, false);

                    using (var client = new UdpClient())
                    {
                        // Connect only fixes the default remote endpoint for UDP. A host name that
                        // cannot be resolved throws a SocketException, which the outer catch turns
                        // into the false entry.
                        client.Connect(uri.Host, int.Parse("11900"));

                        // Kept across attempts so that a receive left pending by a timed-out
                        // attempt is reused rather than doubled.
                        Task<UdpReceiveResult> pendingReceiveTask = null;

                        // At most three attempts. A failed send moves straight to the next
                        // attempt, and so does a receive that times out after 1050 ms, so a silent
                        // host costs about 3 × 1050 = 3150 ms plus send time.
                        for (var ops = 0; ops < 3; ops++)
                        {
                            var sendAsyncTask = ClientSendAsync(client, requestBuffer);
                            // Cancellation during the send returns the false entry at once.
                            if (await Task.WhenAny(sendAsyncTask, cancellationTaskCompletionSource.Task)
                                    .ConfigureAwait(false) == cancellationTaskCompletionSource.Task)
                            {
                                return new UnitPresenceEntry(unitTypeUrn, false, uri, string.Empty);
                            }

                            if ((await sendAsyncTask).IsSuccess)
                            {
                                // A receive still pending from an earlier attempt is reused, so it
                                // does not take the reply meant for this attempt.
                                var receiveTask = pendingReceiveTask == null || pendingReceiveTask.IsCompleted
                                    ? ClientReceiveAsync(client)
                                    : pendingReceiveTask;
                                pendingReceiveTask = receiveTask;

                                // The receive wait ends on the 1050 ms timer or on the caller's
                                // token, whichever fires first.
                                using (var receiveTimeoutCancelSource =
                                    new CancellationTokenSource(TimeSpan.FromMilliseconds(1050)))
                                using (var linkedCancelSource =
                                    CancellationTokenSource.CreateLinkedTokenSource(cancellationToken,
                                        receiveTimeoutCancelSource.Token))
                                {
                                    var receiveCancellationTaskCompletionSource = new TaskCompletionSource<bool>();

                                    try
                                    {
                                        using (linkedCancelSource.Token.Register(CancellationAction,
                                            receiveCancellationTaskCompletionSource))
                                        {
                                            if (await Task.WhenAny(receiveTask,
                                                    receiveCancellationTaskCompletionSource.Task).ConfigureAwait(false) ==
                                                receiveTask)
                                            {
                                                var receiveResult = await receiveTask.ConfigureAwait(false);

                                                // A null buffer is the default result that
                                                // ClientReceiveAsync returns after a failed receive.
                                                // The loop then tries again, and because that task
                                                // has completed, a new receive is started.
                                                if (receiveResult.Buffer != null)
                                                {
                                                    var unitDiscoveryEntry =
                                                        SsdpUtils.ParseSsdpResponse(unitTypeUrn, receiveResult.Buffer);

                                                    return new UnitPresenceEntry(unitTypeUrn, true, unitDiscoveryEntry.Uri,
                                                        unitDiscoveryEntry.Uuid);
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // Completes the per-attempt source so that nothing is left
                                        // waiting on it after the attempt.
                                        CancellationAction.Invoke(receiveCancellationTaskCompletionSource);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            finally
            {
                CancellationAction.Invoke(cancellationTaskCompletionSource);
            }

            // Reached after three attempts without a parsed reply, or after a SocketException.
            return new UnitPresenceEntry(unitTypeUrn, false, uri, string.Empty);
        }

        /// <summary>
        /// Returns a default UdpReceiveResult, whose Buffer is null, for a null client or any
        /// exception, so the caller never sees a receive fault.
        /// </summary>
        private async Task<UdpReceiveResult> ClientReceiveAsync(UdpClient client)
        {
            try
            {
                if (client != null)
                {
                    return await client.ReceiveAsync().ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // An AggregateException is unwrapped so that each inner exception is logged by
                // type: disposal, socket and null-reference faults as warnings, and anything else
                // as an error.
                if (e is AggregateException)
                {
                    foreach (var ex in (e as AggregateException)?.InnerExceptions)
                    {
                        if (ex is ObjectDisposedException || ex is SocketException || ex is NullReferenceException)
                        {
                            Log.Warn("[Monitoring] known exception occurred", ex, nameof(ClientReceiveAsync));
                        }
                        else
                        {
                            Log.Error("[Monitoring] unexpected exception occurred", ex, nameof(ClientReceiveAsync));
                        }
                    }
                }
                else if (e is ObjectDisposedException || e is SocketException || e is NullReferenceException)
                {
                    Log.Warn("[Monitoring] known exception occurred", e, nameof(ClientReceiveAsync));
                }
                else
                {
                    Log.Error("[Monitoring] unexpected exception occurred", e, nameof(ClientReceiveAsync));
                }
            }

            return default;
        }

        /// <summary>
        /// Succeeds only if every byte of the request was sent; a short send, a null client or an
        /// exception gives TransportError.
        /// </summary>
        private async Task<Result> ClientSendAsync(UdpClient client, byte[] requestBuffer)
        {
            try
            {
                if (client != null)
                {
                    if (await client.SendAsync(requestBuffer, requestBuffer.Length).ConfigureAwait(false) ==
                        requestBuffer.Length)
                    {
                        return new Result(ResultValue.Success);
                    }
                }
            }
            catch (Exception e)
            {
                if (e is AggregateException)
                {
                    foreach (var ex in (e as AggregateException)?.InnerExceptions)
                    {
                        // An ObjectDisposedException, whether wrapped or not, is dropped without
                        // logging; every other fault is logged as an error.
                        if (!(ex is ObjectDisposedException))
                        {
                            Log.Error("[Monitoring] request sent threw exceptions, including:", ex, nameof(ClientSendAsync));
                        }
                    }
                }
                else if (!(e is ObjectDisposedException))
                {
                    Log.Error("[Monitoring] request sent threw an exception", e, nameof(ClientSendAsync));
                }
            }

            return new Result(ResultValue.TransportError);
        }
    }
}
