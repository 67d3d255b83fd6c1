using NLog;
using AppAndDevice;
using Mono.Unix;
using Mono.Unix.Native;
using System;
using System.Threading;

namespace Utilities.Device
{
  public delegate bool WatchdogListenerHandler();

  /// <summary>
  /// This class handles the signals received by the process as well as notify the watchdog thread.
  /// When a signal is received, the process is closed.
  /// </summary>
  public class WatchdogListener : IDisposable
  {
    #region Public methods

    /// <summary>
    /// The notify thread starts from the constructor, so health checks begin running before Run is
    /// called.
    /// </summary>
    public WatchdogListener(WatchdogListenerHandler routineCheckHandler)
    {
      this.routineCheckHandler = routineCheckHandler;
      this.NotifySystemdWatchdog();
    }

    /// <summary>
    /// Call this method at the end of the main process.
    /// It will create a UnixSignal for sigint and sigterm.
    /// This method is blocking.
    /// </summary>
    public void Run(ExitHandler exitHandler = null)
    {
      this.Run(CancellationToken.None, exitHandler);
    }

    /// <summary>
    /// Call this method at the end of the main process.
    /// It will create a UnixSignal for sigint and sigterm.
    /// This method is blocking.
    /// </summary>
    /// <param name="cancelToken">The token to abort the wait</param>
    /// <param name="exitHandler">Function to call before exiting</param>
    public void Run(CancellationToken cancelToken, ExitHandler exitHandler = null)
    {
      if (this.isDisposed)
      {
        throw new ObjectDisposedException(nameof(WatchdogListener));
      }

      this.RegisterSignal();

      // The call blocks until SIGTERM or SIGINT sets the event or the token is cancelled. A
      // cancelled token throws OperationCanceledException, which skips the exit handler and leaves
      // notifications running.
      exitWaitHandler.Wait(cancelToken);

      exitHandler?.Invoke();

      // Cancelling the notify loop stops the watchdog pings only after the exit handler has
      // finished.
      this.cancelNotifyTokenSource.Cancel();
    }

    public void RunAsThread(ExitHandler exitHandler = null)
    {
      this.RunAsThread(CancellationToken.None, exitHandler);
    }

    public void RunAsThread(CancellationToken cancelToken, ExitHandler exitHandler = null)
    {
      if (this.isDisposed)
      {
        throw new ObjectDisposedException(nameof(WatchdogListener));
      }

      this.RegisterSignal();

      // The thread is a background thread, so it does not keep the process alive on its own.
      Thread thrd = new Thread(() =>
      {
        // This is a blocking operation. Wait until a signal is received.
        try
        {
          exitWaitHandler.Wait(cancelToken);
        }
        catch (OperationCanceledException)
        {
          return;
        }

        exitHandler?.Invoke();

        this.cancelNotifyTokenSource.Cancel();
      });

      thrd.Name = "WDogLst/RunThrd";
      thrd.IsBackground = true;
      thrd.Start();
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
        // This does not cancel the notify loop or the signal waiter. Only Run's completion stops
        // the pings.
        this.exitWaitHandler?.Dispose();
        this.exitWaitHandler = null;
      }

      this.isDisposed = true;
    }

    #endregion

    #region Private properties

    private bool isDisposed = false;
    // Logger
    private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

    private WatchdogListenerHandler routineCheckHandler;
    private ManualResetEventSlim exitWaitHandler = new ManualResetEventSlim(false);
    private CancellationTokenSource cancelNotifyTokenSource = new CancellationTokenSource();

    #endregion

    #region Private methods

    private void RegisterSignal()
    {
      Thread thrd = new Thread(() =>
      {
        // Create signal callbacks
        UnixSignal[] signal = new UnixSignal[]
       {
            new UnixSignal(Signum.SIGTERM),
            new UnixSignal(Signum.SIGINT)
       };

        try
        {
          // This is a blocking operation. Wait until a signal is received. (This is semi-blocking, actually)
          UnixSignal.WaitAny(signal);
          // Either signal releases Run. Each UnixSignal is disposed in the finally block so the
          // handlers are not left installed.
          exitWaitHandler?.Set();
        }
        finally
        {
          foreach (var s in signal)
            s.Dispose();
        }
      });

      thrd.Name = "WDogLst/Waiter";
      thrd.IsBackground = true;
      thrd.Start();
    }

    private void NotifySystemdWatchdog()
    {
      if (this.isDisposed)
      {
        throw new ObjectDisposedException(nameof(WatchdogListener));
      }

      Thread thrd = new Thread(() =>
      {
        bool isWatchdogEnabled = true;
        if (!long.TryParse(Environment.GetEnvironmentVariable("WATCHDOG_USEC"), out long watchdogInterval))
        {
          // Without WATCHDOG_USEC the loop still runs the health check every second but never
          // notifies.
          watchdogInterval = 2000000;
          isWatchdogEnabled = false;
        }

        // Calculate the delay between notification
        TimeSpan notifyInterval = TimeSpan.FromMilliseconds(watchdogInterval / 2000);

        while (!this.cancelNotifyTokenSource.IsCancellationRequested)
        {
          // Call the routine function check
          if (this.routineCheckHandler?.Invoke() == true && isWatchdogEnabled)
          {
            // Notify the systemd
            NativeMethods.sd_notify(0, "WATCHDOG=1");
          }

          // The WaitOne operation is cancelled if the cancellation token gets the signal
          // or if the notifyInterval TimeSpan has gone. 
          // If the cancelToken was cancelled, the while loop will be exited.
          this.cancelNotifyTokenSource.Token.WaitHandle.WaitOne(notifyInterval);
        }
      });

      thrd.Name = "WDogLst/Notify";
      thrd.IsBackground = true;
      thrd.Start();
    }
    #endregion
  }
}
