using System;
using System.Threading;

namespace Utilities.Device;

/// <summary>
/// Class is basically a timer and will be called periodically
/// </summary>
public class SharedTimer : IDisposable
{
    private readonly TimerCallback timerCallback;

    private Timer timer;
    private bool isDisposed;

    /// <summary>
    /// Constructor to start a timer
    /// </summary>
    /// <param name="timerCallback">Action to execute</param>
    /// <param name="state">Param to pass to the timer</param>
    /// <param name="dueTime">Wait for due time before calling action</param>
    /// <param name="period">Recurrence to call action after</param>
    public SharedTimer(TimerCallback timerCallback, object state = null, TimeSpan dueTime = default,
                       TimeSpan period = default)
    {
        this.ElapsedCounter = 0;
        State = state;
        this.timerCallback = timerCallback;
        // The Timer gets this instance as state, so the callback receives the SharedTimer, not the
        // State argument.
        this.timer = new Timer(this.InternalTimerCallBack, this, dueTime, period);
    }

    /// <summary>
    /// Gets counter of elapsed times
    /// </summary>
    public ulong ElapsedCounter { get; private set; }

    /// <summary>
    /// Gets value returned by Timer during callback.
    /// </summary>
    public object State { get; }

    /// <summary>
    /// Stop calling periodically timer
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Stop calling periodically timer
    /// </summary>
    /// <param name="disposing">Flag for disposing resources</param>
    protected virtual void Dispose(bool disposing)
    {
        if (this.isDisposed)
        {
            return;
        }

        if (disposing)
        {
            this.timer.Dispose();
            this.timer = null;
        }

        this.isDisposed = true;
    }

    /// <summary>
    /// Counts the elapsed period and invokes the callback
    /// </summary>
    /// <param name="o">State passed by the timer</param>
    private void InternalTimerCallBack(object o)
    {
        // Incremented without locking, so overlapping callbacks can lose counts.
        this.ElapsedCounter = this.ElapsedCounter + 1;
        this.timerCallback.Invoke(o);
    }
}
