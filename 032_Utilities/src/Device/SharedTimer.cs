namespace Utilities.Device
{

    using System;
    using System.Threading;

    /// <summary>
    /// Fires a callback after an optional delay and at an optional interval, counting how often it has fired.
    /// </summary>
    /// <seealso cref="IDisposable" />
    public class SharedTimer : IDisposable
    {
        private readonly TimerCallback m_CallbackMethod;
        private Timer Timer;

        private bool IsDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="SharedTimer"/> class.
        /// </summary>
        /// <param name="timerCallback">The timer callback.</param>
        /// <param name="state">The state.</param>
        /// <param name="dueTime">The due time.</param>
        /// <param name="period">The period.</param>
        public SharedTimer(TimerCallback timerCallback, object state = null, TimeSpan dueTime = default, TimeSpan period = default)
        {
            // The count starts at zero and goes up by one on every tick, before the callback runs.
            ElapsedCounter = 0;
            State = state;
            // The callback is stored before the timer is made, as a zero due time can fire at once.
            m_CallbackMethod = timerCallback;
            Timer = new Timer(InternalTimerCallBack, this, dueTime, period);
        }

        /// <summary>
        /// Gets the elapsed counter.
        /// </summary>
        /// <value>
        /// The elapsed counter.
        /// </value>
        public ulong ElapsedCounter { get; private set; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public object State { get; }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When overridden in a derived class, releases the unmanaged
        /// resources used by that class and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to
        /// release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // A second call to Dispose does nothing, so disposing twice is harmless.
            if (IsDisposed)
                return;

            if (disposing)
            {
                // Ticks already queued may still run after this line.
                Timer.Dispose();
                Timer = null;
            }

            IsDisposed = true;
        }

        private void InternalTimerCallBack(object state)
        {
            // Ticks from different thread-pool threads can overlap, and the increment is not
            // atomic, so the count may miss ticks under overlap.
            ElapsedCounter++;
            m_CallbackMethod(state);
        }
    }

}
