/*
 * Polls the pointer position on a one-shot timer and raises InactivityChanged whenever the pointer
 * enters or leaves a small square around a fixed screen point. Start fires the first poll at once.
 * Each tick moves to the main thread, reads the pointer, compares the result with the last reading
 * and then re-arms the timer, so polls never overlap. Stop and Dispose halt polling and clear the
 * last reading, so the next Start reports the state again.
 */
using System;
using System.Threading;
using AppAndDevice;
using Gdk;
using NLog;

namespace Solnerel.Rx
{
    public class InactivityPointerLocator : IDisposable
    {
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member

        private static ValueTuple<int, int> inactivePosition = (1024, 360);

        private static TimeSpan interval = TimeSpan.FromMilliseconds(250);

        private Timer timer;
        /// <summary>
        /// Null means there has been no reading since Start, so the first poll always raises the
        /// event.
        /// </summary>
        private bool? pointerAtInactiveLocation;

        private bool isDisposed;
        private bool isTimerStarted;

        public InactivityPointerLocator()
        {
            // The timer is created disarmed with an infinite due time, and nothing fires until
            // Start arms it.
            timer = new Timer(state => OnPollingTimerElapsed(), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        public event EventHandler<EventArgs<bool>> InactivityChanged;

        public void Start()
        {
            if (!isTimerStarted)
            {
                timer?.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
                isTimerStarted = true;
            }
        }

        public void Stop()
        {
            if (isTimerStarted)
            {
                timer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                pointerAtInactiveLocation = null;
                isTimerStarted = false;
            }
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    Stop();
                    timer?.Dispose();
                    timer = null;
                    pointerAtInactiveLocation = null;
                }

                isDisposed = true;
            }
        }

        #endregion

        private void OnPollingTimerElapsed()
        {
            UIManager.ScheduleOnMainThread(() =>
            {
                // A poll already queued on the main thread can run after Stop, so this check drops
                // it and also leaves the timer unarmed.
                if (!isTimerStarted)
                {
                    return;
                }

                Display.Default.GetPointer(out int x, out int y);

                // The pointer counts as inactive within one pixel on both axes. For example,
                // (1025, 359) matches and (1026, 360) does not.
                bool pointerAtInactiveLocation = Math.Abs(x - inactivePosition.Item1) <= 1 && Math.Abs(y - inactivePosition.Item2) <= 1;
                if (pointerAtInactiveLocation != this.pointerAtInactiveLocation)
                {
                    this.pointerAtInactiveLocation = pointerAtInactiveLocation;
                    InactivityChanged?.Invoke(this, new EventArgs<bool>(pointerAtInactiveLocation));
                }

                // The timer is re-armed only after the check, so the next poll comes 250 ms after
                // this one finishes.
                timer?.Change(interval, Timeout.InfiniteTimeSpan);
            });
        }
    }
}
