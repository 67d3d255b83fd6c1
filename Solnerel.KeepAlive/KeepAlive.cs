/*
 * Runs a one-shot timer that first fires after InitialTimerInterval and hands the callback this
 * instance as its state. Subclasses decide when to re-arm it by implementing ResetTimer(), usually
 * by calling the protected ResetTimer(dueTime). Re-arming and disposal both take SyncLock, so a
 * reset cannot race with teardown of the timer.
 */
using AppAndDevice;
using System;
using System.Threading;
using NLog;
using Utilities.Device;

namespace Solnerel.KeepAlive
{
    public abstract class KeepAlive<TKeepAliveInfo> : IDisposable where TKeepAliveInfo : class
    {
        #region Private Fields

        protected static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        private static long totalInstanceCreated = 0;
        private Timer timer;
        private bool isDisposed;

        #endregion

        #region Properties

        /// <summary>
        /// Each construction advances the shared counter, so the first instance gets 1 and the
        /// second gets 2.
        /// </summary>
        public long ID { get; private set; } = ++totalInstanceCreated;

        public object SyncLock { get; } = new Object();

        public TKeepAliveInfo KeepAliveInfo { get; }

        public TimeSpan InitialTimerInterval { get; }

        public TimeSpan TimerInterval { get; }

        #endregion

        #region Public Methods

        public abstract void ResetTimer();

        /// <summary>
        ///  Constructor.
        /// </summary>
        protected KeepAlive(TimeSpan initialTimerInterval,
                            TimeSpan timerInterval,
                            TimerCallback method,
                            TKeepAliveInfo keepAliveInfo)
        {
            // Only timerInterval is rejected when infinite; initialTimerInterval is accepted
            // unchecked.
            if (timerInterval == Timeout.InfiniteTimeSpan)
            {
                throw new ArgumentOutOfRangeException(nameof(timerInterval), "Infinite timer interval is not allowed");
            }

            this.KeepAliveInfo = keepAliveInfo;
            this.InitialTimerInterval = initialTimerInterval;
            this.TimerInterval = timerInterval;
            // A period of Timeout.InfiniteTimeSpan makes the timer fire once; it fires again only
            // when reset.
            this.timer = new Timer(method, this, this.InitialTimerInterval, Timeout.InfiniteTimeSpan);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            return $"{nameof(ID)}={ID}, " +
                   "KeepAliveInfo=" + (KeepAliveInfo?.ToString() ?? "none");
        }

        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose returns here without touching the timer.
            if (isDisposed) { return; }
            if (disposing)
            {
                lock (SyncLock)
                {
                    // Stops any pending firing before the timer is released.
                    timer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                    timer?.Dispose();
                    // Clearing the field turns later ResetTimer calls into no-ops through the
                    // null-conditional call.
                    timer = null;
                }
            }

            isDisposed = true;
        }

        #endregion

        #region KeepAlive Methods

        /// <summary>
        /// Reset the timer to specified value.
        /// </summary>
        protected void ResetTimer(TimeSpan dueTime)
        {
            Log.Debug($"[KeepAlive] Reset timer to {dueTime}.");
            lock (SyncLock)
            {
                // Re-arms as one-shot again, so each firing needs its own reset to recur.
                timer?.Change(dueTime, Timeout.InfiniteTimeSpan);
            }
        }

        #endregion
    }
}
