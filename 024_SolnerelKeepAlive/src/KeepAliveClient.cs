/*
 * Calls a server at regular times. The timer fires first after InitialTimerInterval and invokes
 * callServer with the client info. It then re-arms itself for TimerInterval whatever the outcome
 * of the call.
 */
using System;
using System.Threading.Tasks;

namespace Solnerel.KeepAlive
{
    public sealed class KeepAliveClient<TKeepAliveInfo> : KeepAlive<TKeepAliveInfo>
        where TKeepAliveInfo : class
    {
        private Action<TKeepAliveInfo> callServer;

        public KeepAliveClient(
            TimeSpan initialTimerInterval, TimeSpan timerInterval,
            TKeepAliveInfo clientInfo,
            Action<TKeepAliveInfo> callServer)
            : base(initialTimerInterval, timerInterval, TimerHandler, clientInfo) =>
            this.callServer = callServer;

        /// <summary>
        /// Moves the next call a full TimerInterval later. SyncLock is reentrant, so the nested
        /// lock in the base method does not block.
        /// </summary>
        public override void ResetTimer()
        {
            lock (this.SyncLock)
            {
                base.ResetTimer(this.TimerInterval);
            }
        }

        /// <summary>
        /// This method is static because a base constructor argument cannot refer to the instance
        /// being built; the instance comes back as the timer state.
        /// </summary>
        private static void TimerHandler(object state) // Target of TimerCallBack delegate
        {
            if (state is KeepAliveClient<TKeepAliveInfo> keepAliveClient)
            {
                lock (keepAliveClient.SyncLock)
                {
                    try
                    {
                        Log.Debug($"[KeepAlive] Calling keep alive server for {keepAliveClient.KeepAliveInfo}...");
                        keepAliveClient.callServer(keepAliveClient.KeepAliveInfo);
                        Log.Debug($"[KeepAlive] ... Keep alive server called.");
                    }
                    catch (TaskCanceledException) // Request timed out.
                    {
                        Log.Debug($"[KeepAlive] Request canceled");
                    }
                    catch (Exception exception) // Request failed.
                    {
                        Log.Error($"[KeepAlive] Request failed", exception);
                    }
                    finally
                    {
                        // This runs on success and after any exception. With an interval of 30 s,
                        // each call starts 30 s after the previous one finished.
                        keepAliveClient.ResetTimer(keepAliveClient.TimerInterval);
                    }
                }
            }
        }
    }
}
