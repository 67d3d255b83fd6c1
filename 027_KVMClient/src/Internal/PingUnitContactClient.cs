/*
 * Checks whether a host answers an ICMP ping, racing the ping against a task that the caller's
 * cancellation token completes. A shared static callback completes a per-call
 * TaskCompletionSource, both on cancellation and again in the finally block. Cancellation and any
 * exception both yield a not-present entry with an empty string, so the method does not throw for
 * those cases.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace KVMClient.Internal
{
    internal class PingUnitContactClient : IUnitContactClient
    {
        /// <summary>
        /// TrySetResult is used because the source can be completed twice, once by the token and
        /// once in finally; the second call then does nothing instead of throwing.
        /// </summary>
        private static readonly Action<object> CancellationAction = new Action<object>((obj) =>
        {
            (obj as TaskCompletionSource<bool>).TrySetResult(true);
        });

        public PingUnitContactClient() { }

        public async Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, Uri uri, CancellationToken cancellationToken)
        {
            var cancellationTaskCompletionSource = new TaskCompletionSource<bool>();
            try
            {
                // If the token is already cancelled, Register runs the callback at once, so the
                // race below ends immediately with a not-present result.
                using (var ctr = cancellationToken.Register(CancellationAction, cancellationTaskCompletionSource))
                {
                    using (var pinger = new Ping())
                    {
                        Task<PingReply> sendAsyncTask;
                        // A literal IP address is pinged directly, while any other host goes
                        // through the string overload, which resolves the name first.
                        if (IPAddress.TryParse(uri.Host, out IPAddress ipAddress))
                        {
                            sendAsyncTask = pinger.SendPingAsync(ipAddress);
                        }
                        else
                        {
                            sendAsyncTask = pinger.SendPingAsync(uri.Host);
                        }

                        var winner = await Task.WhenAny(sendAsyncTask, cancellationTaskCompletionSource.Task)
                            .ConfigureAwait(continueOnCapturedContext: false);
                        // When cancellation wins, the pending ping is not awaited and the result
                        // is reported as not present.
                        if (winner == cancellationTaskCompletionSource.Task)
                        {
                            return new UnitPresenceEntry(unitTypeUrn, false, uri, string.Empty);
                        }
                        else
                        {
                            // Awaiting the finished task again unwraps the reply, or rethrows the
                            // ping's exception into the catch below.
                            var pingResult = await sendAsyncTask;
                            return new UnitPresenceEntry(unitTypeUrn, pingResult.Status == IPStatus.Success, uri, string.Empty);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Errors such as a name that can't be resolved are reported as not present rather
                // than passed on to the caller.
                return new UnitPresenceEntry(unitTypeUrn, false, uri, string.Empty);
            }
            finally
            {
                // Completes the source even when nothing was cancelled, so its task does not stay
                // pending after the call returns.
                CancellationAction.Invoke(cancellationTaskCompletionSource);
            }
        }
    }
}
