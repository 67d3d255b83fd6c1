/*
 * Holds per-client state flags and a one-shot no-signal timer. StartTimer arms it, and when it
 * fires the elapsed flag is set and NoSignalTimerElapsed is raised; StopTimer disarms it and
 * clears both flags.
 */
using System;
using System.Threading;
using Solnerel.Device.XDirect;


namespace Solnerel.Rx
{
  /// <summary>
  /// The client status data and status tracking timer.
  /// </summary>
  internal class ClientData : IDisposable
  {
    #region Initialization

    public ClientData()
    {
      // No due time is given, so the timer stays disarmed until StartTimer.
      noSignalTimer = new Timer(OnNoSignalTimerElapsed);
    }

    #endregion

    #region Events

    public event EventHandler? NoSignalTimerElapsed;

    #endregion

    #region Properties

    public XVideoLink? NetClientToCompositorLink { get; set; }

    public bool IsMaster { get; set; }

    public string? TransmitterUuid { get; set; }

    public bool IsConnectedToAudioPlayback { get; set; }

    public bool IsFrameSizeScaled { get; set; }

    public bool IsFrameRateMismatch { get; set; }

    public bool IsNoSignalTimerStarted { get; set; }

    public bool IsNoSignalTimerElapsed { get; set; }

    public bool HasUsbFocus { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Runs as the timer callback on a thread-pool thread, not on the caller's thread.
    /// </summary>
    public void OnNoSignalTimerElapsed(object? state)
    {
      IsNoSignalTimerElapsed = true;
      NoSignalTimerElapsed?.Invoke(this, new EventArgs());
    }

    public void StartTimer(int delay)
    {
      // Delay is in minutes and the period is infinite, so a delay of 2 fires one callback after
      // 120 seconds.
      noSignalTimer!.Change(TimeSpan.FromMinutes(delay), Timeout.InfiniteTimeSpan);
      IsNoSignalTimerStarted = true;
      IsNoSignalTimerElapsed = false;
    }

    public void StopTimer()
    {
      // -1 for both due time and period disarms the timer without disposing it.
      noSignalTimer!.Change(-1, -1);
      IsNoSignalTimerStarted = false;
      IsNoSignalTimerElapsed = false;
    }

    #endregion // Methods

    #region Implementation

    public void Dispose()
    {
      NetClientToCompositorLink?.Dispose();
      noSignalTimer?.Dispose();
      // Nulling the field lets a repeated Dispose skip the timer.
      noSignalTimer = null;
    }

    #endregion // Implementation

    #region Data

    private Timer? noSignalTimer;

    #endregion
  } // class ClientData
} // Solnerel.Rx
