/*
 * Tracks whether local input should have focus by polling the pointer position every 125 ms. It
 * raises FocusChanged with true when activity is reported, and with false when the pointer comes
 * to rest at a fixed inactive position. Start arms a one-shot Timer, and each tick hands the check
 * to UIManager.ScheduleOnMainThread. That check rearms the timer, so polling continues only while
 * started. Callers report activity through SetUserActivity, which raises the gain event until a
 * poll sees the pointer arrive at the inactive position and clears the activity flag.
 */
using System;
using System.Threading;

using AppAndDevice;

using Gdk;

using NLog;

namespace Solnerel.Rx
{
    public class LocalUsbInputFocusMonitor : IDisposable
    {
        #region Fields

        /// <summary>
        /// Boolean state is kept as Int32 so Interlocked.Exchange can swap it; 1 means false and 2
        /// means true.
        /// </summary>
        private const int FlagFalseValue = 1;
        private const int FlagTrueValue = 2;

        private static readonly EventArgs<Boolean> EventArgsFocusGain = new EventArgs<Boolean>(true);
        private static readonly EventArgs<Boolean> EventArgsFocusLost = new EventArgs<Boolean>(false);
        /// <summary>
        /// The timer is one-shot rather than periodic, so this is the delay before each rearmed
        /// tick.
        /// </summary>
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(125.0);
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private Timer timer;

        private Int32 pointerAtInactiveLocation = FlagFalseValue;
        private Int32 usbUserActivityDetected = FlagFalseValue;
        private Int32 isDisposed = FlagFalseValue;
        private Int32 isStarted = FlagFalseValue;

        #endregion Fields

        #region Constructors

        public LocalUsbInputFocusMonitor()
        {
            // Created disarmed, with infinite due time and period, so nothing fires until Start.
            timer = new Timer(
                (state) =>
                {
                    OnPollingTimerElapsed();
                },
                null,
                Timeout.InfiniteTimeSpan,
                Timeout.InfiniteTimeSpan);

            return;
        }

        #endregion Constructors

        #region Events

        public event EventHandler<EventArgs<Boolean>> FocusChanged;

        #endregion Events

        #region Methods

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

            return;
        }

        #endregion IDisposable Members

        public void Start()
        {
            // Only the caller that flips isStarted from false to true arms the timer, so repeated
            // Start calls do not reset it.
            if (Interlocked.Exchange(ref isStarted, FlagTrueValue) == FlagFalseValue)
            {
                timer?.Change(Interval, Timeout.InfiniteTimeSpan);
                Log.Debug("Started local USB input monitoring.");
            }

            return;
        }

        public void Stop()
        {
            if (Interlocked.Exchange(ref isStarted, FlagFalseValue) == FlagTrueValue)
            {
                timer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                Log.Debug("Stoppped local USB input monitoring.");

                // The next Start begins with no recorded activity, so a pointer already at the
                // inactive position raises focus lost on the first poll.
                pointerAtInactiveLocation = FlagFalseValue;
                usbUserActivityDetected = FlagFalseValue;
            }

            return;
        }

        public void SetUserActivity(UserActivitySource activitySource)
        {
            if (isStarted == FlagTrueValue)
            {
                // Pointer activity is filtered only while no activity is recorded; once focus is
                // gained, any source keeps the flag set.
                if (usbUserActivityDetected == FlagFalseValue && activitySource == UserActivitySource.Pointer)
                {
                    // Discard pointer activity when pointer is idle at the
                    // 'inactive position'.

                    if (IsPointerAtInactivePosition())
                    {
                        return;
                    }
                }

                // The gain event fires only on the flag's false-to-true change; further activity
                // before a focus loss raises nothing.
                if (Interlocked.Exchange(ref usbUserActivityDetected, FlagTrueValue) == FlagFalseValue)
                {
                    FocusChanged(this, EventArgsFocusGain);
                }
            }

            return;
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (Interlocked.Exchange(ref isDisposed, FlagTrueValue) == FlagFalseValue)
            {
                if (disposing)
                {
                    // Stop clears isStarted first, so a check already queued on the main thread
                    // returns before rearming.
                    Stop();

                    timer?.Dispose();
                    timer = null;

                    pointerAtInactiveLocation = FlagFalseValue;
                    usbUserActivityDetected = FlagFalseValue;
                }
            }

            return;
        }

        #endregion Methods

        #region Implementation

        private static Boolean IsPointerAtInactivePosition()
        {
            // The result is true when both coordinates lie within one pixel of inactivePosition;
            // for example, (1025, 359) matches but (1026, 360) does not.
            Display.Default.GetPointer(out Int32 posX, out Int32 posY);

            return Math.Abs(posX - inactivePosition.Item1) <= 1 && Math.Abs(posY - inactivePosition.Item2) <= 1;
        }

        private void OnPollingTimerElapsed()
        {
            // Since screen locations of the mouse is monitored this has to be
            // done on main thread.

            UIManager.ScheduleOnMainThread(() =>
            {
                if (isStarted != FlagTrueValue)
                {
                    return;
                }

                // Only arriving at the inactive position raises focus lost; staying there across
                // polls raises nothing more.
                Int32 newPointerState = IsPointerAtInactivePosition() ? FlagTrueValue : FlagFalseValue;
                Int32 oldPointerState = Interlocked.Exchange(ref pointerAtInactiveLocation, newPointerState);

                if (newPointerState == FlagTrueValue && oldPointerState == FlagFalseValue)
                {
                    // Clearing the flag lets the next reported activity raise focus gain again.
                    usbUserActivityDetected = FlagFalseValue;
                    FocusChanged(this, EventArgsFocusLost);
                }

                // Rearmed only after the check has run, so the next tick comes 125 ms after this
                // one and ticks never overlap.
                timer?.Change(Interval, Timeout.InfiniteTimeSpan);
            });
        }

        /// <summary>
        /// Safe place on screen to have pointer idle to avoid capturing mouse.
        /// </summary>
        private static (Int32, Int32) inactivePosition = (1024, 360);

        #endregion Implementation
    }
}
