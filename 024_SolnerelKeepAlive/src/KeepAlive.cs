/*
 * Gives keep-alive helpers a shared timer core. Each instance owns a one-shot
 * System.Threading.Timer that first fires after InitialTimerInterval and receives the instance
 * itself as callback state. Derived classes supply a static callback and re-arm the timer through
 * the protected ResetTimer(TimeSpan). Every timer change and the disposal take SyncLock, which
 * derived callbacks also hold while running, so a reset or dispose waits for a running callback to
 * finish.
 */
using System;
using System.Threading;

using AppAndDevice;

using NLog;

namespace Solnerel.KeepAlive
{
    /// <summary>
    /// Base class of all keep-alive classes.
    /// </summary>
    /// <typeparam name="TKeepAliveInfo">
    /// Type of the info object describing the client or the server.
    /// </typeparam>
    public abstract class KeepAlive<TKeepAliveInfo> : IKeepAliveItem
        where TKeepAliveInfo : class
    {
        [SVisLogger]
        protected static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Static fields are separate per constructed generic type, so each TKeepAliveInfo has its
        /// own counter and the first instance of each gets ID 1.
        /// </summary>
        private static long totalInstanceCreated = 0L;

        private Timer timer;

        private bool isDisposed;

        /// <summary>Resets the timer.</summary>
        public abstract void ResetTimer();

        #region Instance members

        public long ID { get; private set; } = ++totalInstanceCreated;

        public object SyncLock { get; } = new();

        protected KeepAlive(
            TimeSpan initialTimerInterval, TimeSpan timerInterval,
            TimerCallback method,
            TKeepAliveInfo keepAliveInfo)
        {
            // Only the repeat interval is checked; an infinite initial interval is accepted and
            // leaves the timer unarmed until a reset.
            if (timerInterval == Timeout.InfiniteTimeSpan)
            {
                throw new ArgumentOutOfRangeException(nameof(initialTimerInterval), "Infinite timer interval is not allowed");
            }

            this.KeepAliveInfo = keepAliveInfo;
            this.InitialTimerInterval = initialTimerInterval;
            this.TimerInterval = timerInterval;
            // The period is infinite, so the timer fires once; no later tick happens without a
            // Change call.
            this.timer = new Timer(method, this, this.InitialTimerInterval, Timeout.InfiniteTimeSpan);
        }

        public TKeepAliveInfo KeepAliveInfo { get; }

        public TimeSpan InitialTimerInterval { get; }

        public TimeSpan TimerInterval { get; }

        /// <summary>Releases all resources used by this keep-alive helper.</summary>
        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Describes this keep-alive helper.</summary>
        /// <returns>Description.</returns>
        public override string ToString()
        {
            return $"{nameof(this.ID)}={this.ID}, " +
                "KeepAliveInfo=" + (this.KeepAliveInfo?.ToString() ?? "none");
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls no-ops.
            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                lock (this.SyncLock)
                {
                    // Stopping the timer and then nulling the field turns later ResetTimer calls
                    // into no-ops through the null-conditional access.
                    this.timer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                    this.timer?.Dispose();
                    this.timer = null;
                }
            }

            this.isDisposed = true;
        }

        protected void ResetTimer(TimeSpan dueTime)
        {
            Log.Debug($"[KeepAlive] Reset timer to {dueTime}.");
            lock (this.SyncLock)
            {
                // Re-arms as a single shot; dueTime counts from now, so a reset moves the pending
                // tick later rather than adding another.
                this.timer?.Change(dueTime, Timeout.InfiniteTimeSpan);
            }
        }

        #endregion // Instance members
    }
}
