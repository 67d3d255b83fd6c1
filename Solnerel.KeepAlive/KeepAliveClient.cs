/*
 * Sends a periodic keep-alive POST for one identifier. The base timer invokes the static
 * TimerHandler, which posts the request built in the constructor through the JsonServiceClient and
 * then re-arms the timer with the regular interval. Every post, timer reset and client disposal
 * happens under the base SyncLock, so a tick and a disposal do not interleave. A failed post is
 * logged and does not stop the cycle, because the reset sits in finally.
 */
using Solnerel.WebServiceModel;
using Utilities.Device;
using System;
using ServiceStack;

namespace Solnerel.KeepAlive
{
    public sealed class KeepAliveClient<TKeepAliveInfo> : KeepAlive<TKeepAliveInfo>, IDisposable
        where TKeepAliveInfo : class
    {
        RxKeepAliveRequest request;
        JsonServiceClient client;
        private bool isDisposed;

        /// <summary>
        /// initialTimerInterval goes to the base alongside timerInterval, while each tick re-arms
        /// with TimerInterval.
        /// </summary>
        public KeepAliveClient(TimeSpan initialTimerInterval, TimeSpan timerInterval, TKeepAliveInfo clientInfo, string keepAliveUuid, JsonServiceClient client)
            : base(initialTimerInterval, timerInterval, TimerHandler, clientInfo)
        {
            this.client = client;
            // The request is built once and reused for every post; only its UUID is set.
            request = new RxKeepAliveRequest
            {
                RxUuid = keepAliveUuid,
            };
        }

        public override void ResetTimer()
        {
            lock (SyncLock)
            {
                base.ResetTimer(TimerInterval);
            }
        }

        /// <summary>
        /// isDisposed makes repeated calls no-ops; the client is disposed only on the disposing
        /// path and under SyncLock, so it is not torn down while a tick is posting.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                lock (SyncLock)
                {
                    client?.Dispose();
                    client = null;
                }
            }

            isDisposed = true;
            base.Dispose(disposing);
        }

        private static void TimerHandler(object state)
        {
            // Any other state object is ignored.
            if (state is KeepAliveClient<TKeepAliveInfo> keepAlive)
            {
                lock (keepAlive.SyncLock)
                {
                    try
                    {
                        Log.Debug($"[KeepAlive] Calling keep alive server for {keepAlive.KeepAliveInfo}...");

                        var keepAliveResponse = keepAlive.client.Post(keepAlive.request);

                        Log.Debug($"[KeepAlive] Keep alive server response {keepAliveResponse?.ActionRequested} for {keepAlive.KeepAliveInfo}");

                        Log.Debug("[KeepAlive] ... Keep alive server called.");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Request failed", ex);
                    }
                    finally
                    {
                        // Runs after success or failure, so ticking continues; it is called while
                        // SyncLock is held, which the Monitor lock allows to be re-entered.
                        keepAlive.ResetTimer(keepAlive.TimerInterval);
                    }
                }
            }
        }
    }
}
