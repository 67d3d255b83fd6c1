using System;
using System.Threading;

namespace Utilities.Device
{
  /// <summary>
  /// This class handle the startup watchdog for the Solnerel process.
  /// It should be constructed once and set a watchdog timeout 
  /// for each step of the startup procedure.
  /// that's all.
  /// </summary>
  /// <remarks>
  /// For now, each instance uses a System.Threading.Timer.
  /// The Timer object is from the ThreadPool.
  /// Its resolution could not be precise (few ms).
  /// It should be more than enough for our need.
  /// </remarks>
  public class WatchdogProcessInit : IDisposable
  {
    private Timer stepTimer;
    private bool isDisposed = false;

    /// <summary>
    /// Create the watchdog and set "IsAlive" to true.
    /// The step timer is created but not started at this point.
    /// </summary>
    public WatchdogProcessInit()
    {
      // Due and period of -1 create the timer disarmed. When it fires, IsAlive becomes false until
      // the next StartStep.
      this.stepTimer = new Timer(callback =>
      {
        this.IsAlive = false;
      }, null, -1, -1);

      this.InitCompleted = false;
      this.IsAlive = true;
    }

    public bool InitCompleted
    {
      get;
      private set;
    }

    public bool IsAlive
    {
      get;
      private set;
    }

    /// <summary>
    /// Call this method each time a new step is started.
    /// </summary>
    /// <param name="timeout">Time TimeSpan specifying how long a state can last</param>
    public void StartStep(TimeSpan timeout)
    {
      // A zero period makes the timer fire once. Each call restarts the countdown for the new
      // step.
      this.stepTimer?.Change(timeout, TimeSpan.Zero);
      this.IsAlive = true;
    }

    /// <summary>
    /// Call this method when the Solnerel process is successfuly initialized.
    /// It will set the initialization flag, stop the watchdog poll
    /// and dispose this object.
    /// </summary>
    public void Complete()
    {
      // Disarming before Dispose stops a pending timeout from clearing IsAlive.
      this.stepTimer.Change(-1, -1);
      this.IsAlive = true;
      this.InitCompleted = true;
      this.Dispose();
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (this.isDisposed)
      {
        return;
      }

      if (disposing)
      {
        this.stepTimer.Dispose();
        this.stepTimer = null;
      }

      this.isDisposed = true;
    }
  }
}
