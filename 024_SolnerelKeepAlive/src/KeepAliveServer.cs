/*
 * Detects silence. Whenever the timer expires before ResetTimer is called, it runs timerCallBack
 * with the info and re-arms itself, so the callback repeats every TimerInterval until a reset or
 * disposal.
 */
using System;

namespace Solnerel.KeepAlive
{
    public sealed class KeepAliveServer<TKeepAliveInfo> : KeepAlive<TKeepAliveInfo>
        where TKeepAliveInfo : class
    {
        private readonly Action<TKeepAliveInfo> timerCallBack;

        public KeepAliveServer(
            TimeSpan initialTimerInterval, TimeSpan timerInterval,
            TKeepAliveInfo keepAliveInfo,
            Action<TKeepAliveInfo> timerCallBack)
            : base(initialTimerInterval, timerInterval, TimerHandler, keepAliveInfo) =>
            this.timerCallBack = timerCallBack;

        public override void ResetTimer()
        {
            lock (this.SyncLock)
            {
                base.ResetTimer(this.TimerInterval);
            }
        }

        /// <summary>
        /// This method is static because a base constructor argument cannot reference the instance;
        /// the instance arrives as the timer state.
        /// </summary>
        private static void TimerHandler(object state) // Target of TimerCallBack delegate
        {
            if (state is KeepAliveServer<TKeepAliveInfo> keepAliveServer)
            {
                lock (keepAliveServer.SyncLock)
                {
                    try
                    {
                        keepAliveServer.timerCallBack?.Invoke(keepAliveServer.KeepAliveInfo);
                    }
                    catch (Exception ex)
                    {
                        // An exception from the callback must not end the timer thread or stop re-arming.
                        Log.Error("[KeepAlive] Timeout callback failed", ex);
                    }
                    // This re-arms with TimerInterval even after a failed callback. For example,
                    // an interval of 10 s with no resets gives a callback every 10 s after the
                    // first.
                    keepAliveServer.ResetTimer();
                }
            }
        }
    }
}
