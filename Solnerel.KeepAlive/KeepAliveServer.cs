/*
 * Runs a supplied callback on each timer tick and then re-arms the timer with TimerInterval, so
 * the callback repeats until the instance is disposed. The static TimerHandler is handed to the
 * base constructor and reaches the instance only through its state argument. Both TimerHandler and
 * ResetTimer hold SyncLock.
 */
using System;

namespace Solnerel.KeepAlive
{
    public sealed class KeepAliveServer<TKeepAliveInfo> : KeepAlive<TKeepAliveInfo>
        where TKeepAliveInfo : class
    {
        private readonly Action<TKeepAliveInfo> timerCallBack;

        public KeepAliveServer(TimeSpan initialTimerInterval, TimeSpan timerInterval, Action<TKeepAliveInfo> timerCallBack, TKeepAliveInfo keepAliveInfo)
            : base(initialTimerInterval, timerInterval, TimerHandler, keepAliveInfo)
        {
            this.timerCallBack = timerCallBack;
        }

        public override void ResetTimer()
        {
            lock (SyncLock)
            {
                base.ResetTimer(TimerInterval);
            }
        }

        /// <summary>
        /// Invokes the callback under SyncLock, then re-arms. If the callback throws, the exception
        /// is logged and the timer is still reset.
        /// </summary>
        private static void TimerHandler(object state)
        {
            // A state of any other type is ignored, and no callback runs.
            if (state is KeepAliveServer<TKeepAliveInfo> keepAlive)
            {
                lock (keepAlive.SyncLock)
                {
                    try
                    {
                        keepAlive.timerCallBack(keepAlive.KeepAliveInfo);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("[KeepAlive] Timeout callback failed", ex);
                    }
                    // ResetTimer takes SyncLock again; a C# lock is reentrant for the same thread,
                    // so this nested call does not deadlock.
                    keepAlive.ResetTimer();
                }
            }
        }
    }
}
