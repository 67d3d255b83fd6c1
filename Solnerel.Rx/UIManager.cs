/*
 * Top-level controller that decides which full-screen window the receiver shows. It keeps a flag
 * set of the screens it wants: splash, no network, operational-mode choice, login and OSD.
 * Receiver events, a polling timer, a file watcher and a startup delay change those flags from
 * other threads, then queue ConformToState onto the GTK thread through a blocking queue that is
 * drained every 50 ms. ConformToState shows the highest wanted screen, hides the rest and sets
 * monitor identification and the pointer. The constructor needs basic receiver initialization to
 * succeed, or it throws.
 */
using AppAndDevice;
using Solnerel.Device;
using static Solnerel.Device.SharedResources;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using Gdk;
using Gtk;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Solnerel.Rx
{
  public class UIManager : Gtk.Window
  {
    #region Private constants
    /// <summary>
    /// If this trigger file exists at startup, the splash screen shows a reset message and monitor
    /// activation stays delayed until the file-deletion handshake completes.
    /// </summary>
    private const string TriggerResetTxFilePath = @"/rw/boot/resettx";
    private const string SendingResetTxFilePath = @"/tmp/txreset";
    private const uint DefaultAdminPollingInterval = 250;
    /// <summary>
    /// Screens that need a visible pointer. OSD, LoginWindow and ChooseOperationalMode add up to 7,
    /// and UpdateCursor compares states numerically against that value.
    /// </summary>
    private const WindowState CursorNeeded = WindowState.OSD | WindowState.LoginWindow | WindowState.ChooseOperationalMode;
    #endregion

    #region Private static members
    private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());
    /// <summary>
    /// The window fields are found by reflection in UpdateWindowsVisibility, so each field name
    /// must match a WindowState member name exactly.
    /// </summary>
    private static readonly LoginWindow LoginWindow = new LoginWindow();
    private static readonly OSD OSD = new OSD();
    internal static readonly Pixbuf CursorImage = new Pixbuf(Solnerel.Device.SharedResources.Images.Cursor.AsSharedStream);
    private static SplashScreen Initial = new Default();
    private static SplashScreen NoNetwork = new NoNetwork();
    private static ChooseOperationalMode ChooseOperationalMode = new ChooseOperationalMode();
    /// <summary>
    /// Set once the splash, no-network and mode-choice windows are destroyed. It is reset whenever
    /// one of them is recreated, so cleanup can run again.
    /// </summary>
    private static bool earlyWindowsDestroyed = false;
    #endregion

    #region Private members
    private readonly ITXMonitor tXMonitor;
    private WindowState currentWindowState = WindowState.Initial;
    private bool plainCursorDisplayed = false;
    private WindowState latestWindowStateProcessed = WindowState.Unknown;
    private Timer defaultAdminPollingTimer;
    private FileSystemWatcher fileSystemWatcher;
    private Timer resetTxtimer;
    /// <summary>
    /// Work queued for the GTK thread. Other threads add to it and the 50 ms timeout drains it.
    /// Once adding is completed and the queue is empty, the drain disposes the queue and sets it to
    /// null.
    /// </summary>
    private static BlockingCollection<System.Action> actionsToRunOnUiThread = new BlockingCollection<System.Action>();
    #endregion

    public static Receiver Receiver { get; private set; }
    public CancellationTokenSource QuitToken { get; set; } = new CancellationTokenSource();

    public UIManager(Receiver receiver) : base(Gtk.WindowType.Toplevel)
    {
      Receiver = receiver;
      OSD.DeleteEvent += OnDeleteEvent;
      // Runs on the GLib main loop. Returning false after the queue is completed removes the
      // timeout.
      GLib.Timeout.Add(50, () =>
      {
        if (actionsToRunOnUiThread.Count > 0)
        {
          System.Action action;
          while (actionsToRunOnUiThread.TryTake(out action))
          {
            action?.Invoke();
          }
        }
        bool completed = actionsToRunOnUiThread.IsCompleted;
        if (completed)
        {
          actionsToRunOnUiThread.Dispose();
          actionsToRunOnUiThread = null;
        }
        return !completed;
      });

      if (Receiver.BasicInit())
      {
        bool delayMonitorActivation = false;
        if (File.Exists(TriggerResetTxFilePath) == true)
        {
          // Check the presence of txreset (removing it resets Tx).
          this.fileSystemWatcher = new FileSystemWatcher(@"/rw/boot/");
          this.fileSystemWatcher.Deleted += this.OnResetTxFileDeleted;
          this.fileSystemWatcher.EnableRaisingEvents = true;
          delayMonitorActivation = true;
          Initial.ShowText(StringHelper.LoadString("SplashScreen_Label_TxReset"));

          Initial.Destroyed += this.OnInitialDestroyed;
        }

        Receiver.CommonSettingsChangedAutonomously += this.OnCommonSettingsChangedAutonomously;
        Receiver.ReceiverInformationChanged += this.OnReceiverInfoChanged;

        // The monitor comes back through an out parameter so that the readonly field can be
        // assigned inside the constructor's call chain.
        this.StartUI(delayMonitorActivation, out this.tXMonitor);
      }
      else
      {
        throw new InvalidOperationException("Receiver initialization failed - unable to proceed!");
      }
    }

    public static void ScheduleOnMainThread(System.Action action)
    {
      try
      {
        // A null queue or a completed queue makes the call a no-op, so actions scheduled during
        // shutdown are dropped. Failures from Add are only logged.
        if (!actionsToRunOnUiThread?.IsAddingCompleted ?? false)
        {
          actionsToRunOnUiThread.Add(action);
        }
      }
      catch(Exception e)
      {
        Log.Error(e);
      }
    }

    public void Exit()
    {
      // Completing the queue first lets the drain run the remaining actions, then dispose the
      // queue and stop its timeout.
      actionsToRunOnUiThread.CompleteAdding();
      Receiver.Dispose();
      Application.Quit();
    }

    internal void StartDefaultAdminPollingTimer()
    {
      this.defaultAdminPollingTimer?.Dispose();
      // One-shot timer with an infinite period. The callback re-arms it with Change for as long as
      // the default admin is present.
      this.defaultAdminPollingTimer = new Timer(this.OnDefaultAdminPollingTimerExpired, null, DefaultAdminPollingInterval, Timeout.Infinite);
    }

    #region Event handlers
    protected void OnDeleteEvent(object sender, DeleteEventArgs e)
    {
      this.Exit();
      // Setting RetVal to true marks the delete event as handled, so GTK does not destroy the OSD
      // window itself and shutdown goes through Exit.
      e.RetVal = true;
    }

    private void OnDefaultAdminPollingTimerExpired(object state)
    {
      var oldWindowState = this.currentWindowState;
      if (ServicesHelper.Instance.IsDefaultAdminPresent)
      {
        // Restart wait
        this.defaultAdminPollingTimer?.Change(DefaultAdminPollingInterval, Timeout.Infinite);
        // While a default admin exists the mode-choice screen is wanted. If its window was
        // destroyed earlier, it is recreated and early-window cleanup is re-armed.
        this.currentWindowState |= UIManager.WindowState.ChooseOperationalMode;
        // if it`s the first time when Default Admin is detected
        if (ChooseOperationalMode == null)
        {
          ChooseOperationalMode = new ChooseOperationalMode();
          earlyWindowsDestroyed = false;
        }
      }
      else
      {
        this.defaultAdminPollingTimer?.Dispose();
        this.defaultAdminPollingTimer = null;
        this.currentWindowState &= ~UIManager.WindowState.ChooseOperationalMode;
      }

      // When polling stops, the timer thread waits two seconds before requesting a state update.
      if (this.defaultAdminPollingTimer == null)
      {
        Thread.Sleep(2000);
      }
      ScheduleOnMainThread(() => { this.ConformToState(); });
    }

    private void OnResetTxFileDeleted(object sender, FileSystemEventArgs e)
    {
      var path = e.FullPath;
      // Two-step handshake. Deleting the trigger file while the sending file exists moves the
      // watch to the temp directory and schedules that file's deletion two minutes later. Any
      // other matching deletion clears the splash flag, lets the monitor activate and stops the
      // watcher.
      if ((path == TriggerResetTxFilePath) || (path == SendingResetTxFilePath))
      {
        if (path.StartsWith("/rw") && File.Exists(SendingResetTxFilePath))
        {
          fileSystemWatcher.Path = "/tmp/";
          resetTxtimer = new Timer((s) => { File.Delete(SendingResetTxFilePath); }, null, 2 * 60 * 1000, Timeout.Infinite);
        }
        else
        {
          this.currentWindowState &= ~UIManager.WindowState.Initial;
          this.tXMonitor.DelayMonitorActivation = false;
          this.fileSystemWatcher.EnableRaisingEvents = false;
        }

        ScheduleOnMainThread(() => {
          this.ConformToState(); });
      }
    }
    #endregion

    #region Private methods
    private void StartUI(bool delayMonitorActivation, out ITXMonitor txMonitor)
    {
      // Init software asap
      if (!Receiver.InitSoftware(delayMonitorActivation, out txMonitor))
      {
        Log.Fatal("Program.receiver.Init failed");
        return;
      }

      Program.StartAppHost();

      Receiver.CompleteInitWhenAppHostIsReady();

      StartDefaultAdminPollingTimer();

      Receiver.SetMonitorIdentificationVisibility(false);

      // First UI screen is splash screen
      ThreadPool.QueueUserWorkItem(_ =>
      {
        // The splash stays up at least four seconds. When a reset wait is active, the watcher
        // exists and the file handler clears the splash flag instead of this callback.
        Thread.Sleep(TimeSpan.FromSeconds(4));

        // Start watchdog for normal operation
        Program.StartNormalWatchdog();

        if (this.fileSystemWatcher == null)
        {
          ScheduleOnMainThread(() =>
          {
            // Present LoginWindow or OSD after splash screen
            this.currentWindowState &= ~UIManager.WindowState.Initial;
            this.ConformToState();
          });
        }
      });

      // Initialization language settings
      LanguageHelper.InitializeResources();
      KeyboardLayoutHelper.Initialize(MainWindow.Receiver.GetRxSettings().DefaultOSDKeyboard);
      LanguageHelper.ApplyCurrentLanguage();
    }

    // The method updates UI state
    private void ConformToState()
    {
      // Returns early when the state equals the last state applied. The state is copied so the
      // whole pass works on one value even if handlers change the field meanwhile.
      if (this.currentWindowState == this.latestWindowStateProcessed)
      {
        return;
      }

      var currentWindowStateCopy = this.currentWindowState;

      // Investigate desired windows state
      var reverseArray = Enum.GetValues(typeof(WindowState));
      Array.Reverse(reverseArray);
      var windowShownNow = UIManager.WindowState.Unknown;
      Log.Debug(@"-----------------------------------------------");
      Log.Debug($"Binary Window state: {Convert.ToString((int)currentWindowStateCopy, 2)}");
      foreach (WindowState ws in reverseArray)
      {
        if (ws == UIManager.WindowState.Unknown) // skip unknown
        {
          continue;
        }
        if (currentWindowStateCopy.HasFlag(ws))
        {
          if (ws == UIManager.WindowState.NoNetwork && currentWindowStateCopy.HasFlag(UIManager.WindowState.OSD)) //NoNetwork must not be shown over OSD
          {
            continue;
          }
          windowShownNow = ws;
          Log.Debug($"{ws} has to be shown.");
          break;
        }
      }

      // The chosen window is shown before the others are hidden. When no flag is set, the Unknown
      // call does nothing and every window is hidden.
      this.UpdateWindowsVisibility(windowShownNow, true);
      foreach (WindowState ws in reverseArray)
      {
        if (ws != windowShownNow)
        {
          this.UpdateWindowsVisibility(ws);
        }
      }
      if (windowShownNow == UIManager.WindowState.OSD)
      {
        Receiver.SetMonitorIdentificationVisibility(true);
        OSD.InitControls(); //Enabling sensitivity for some widgets
      }
      else
      {
        Receiver.SetMonitorIdentificationVisibility(false);
      }
      Log.Debug(@"-------------------------------------------------");

      // If OSD is shown
      if (!earlyWindowsDestroyed && (currentWindowStateCopy == UIManager.WindowState.OSD))
      {
        earlyWindowsDestroyed = true;
        Initial?.Destroy();
        Initial = null;

        NoNetwork?.Destroy();
        NoNetwork = null;

        ChooseOperationalMode?.Destroy();
        ChooseOperationalMode = null;
      }

      // Update cursor
      this.UpdateCursor(currentWindowStateCopy);

      // Remember
      this.latestWindowStateProcessed = currentWindowStateCopy;
    }

    private void UpdateCursor(WindowState windowState)
    {
      // The pointer is visible for any mix of OSD, login and mode choice (7 or less), or for OSD
      // once the no-network bit is masked off. For example, OSD plus NoNetwork (9) masks to 1 and
      // shows the pointer, while Initial (16) blanks it.
      if (windowState <= CursorNeeded || (windowState.HasFlag(WindowState.OSD) && (windowState & ~WindowState.NoNetwork) <= CursorNeeded))
      {
        // Restore system cursor
        if ((CursorImage != null) && !this.plainCursorDisplayed)
        {
          this.plainCursorDisplayed = true;

          // The cursor gets a copy of the shared pixbuf, with its hotspot at the top-left corner.
          this.RootWindow.Cursor = new Cursor(this.Display, CursorImage.Copy(), 0, 0);
        }
      }
      else
      {
        if (this.plainCursorDisplayed)
        {
          this.plainCursorDisplayed = false;
          // The blank cursor gives an invisible pointer.
          this.RootWindow.Cursor = new Cursor(CursorType.BlankCursor);
        }
      }
    }

    private void UpdateWindowsVisibility(UIManager.WindowState windowState, bool visible = false)
    {
      //Don`t try update Window State
      if (windowState == WindowState.Unknown) return;

      // Looks up the window field named after the flag. A null field, such as a destroyed early
      // window, fails the type test and is skipped.
      var field = this.GetType().GetField(windowState.ToString(), BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
      if (field?.GetValue(this) is Gtk.Window window)
      {
        if (visible)
        {
          // Present
          Log.Debug($"Presents {windowState}");
          window.Show();
          window.GrabFocus();

          //Put BaseDialog`s on top
          if (window is OSD || window is ChooseOperationalMode)
          {
            // BaseDialog windows are presented again so that showing the OSD or the mode-choice
            // window does not cover them.
            PutChildDialogsOnTop();
            //Unhide freely placed P2P Activation, as its mode could've already been requested during inconsistent state.
            (window as ChooseOperationalMode)?.P2PActivation?.Present();
          }
        }
        else
        {
          // Hide
          Log.Debug($"Hides {windowState}");
          window.Hide();
        }
      }
    }

    // Performs Present() on all visible Dialogs
    private void PutChildDialogsOnTop()
    {
      foreach (var relatedTopWindow in Gtk.Window.ListToplevels())
      {
        if (relatedTopWindow is BaseDialog dialog)
        {
          dialog.Present();
        }
      }
    }

    private void OnReceiverInfoChanged(object sender, EventArgs<RxInformation> e)
    {
      ScheduleOnMainThread(() =>
      {
        // If User is logged in
        if (e.Value.IsUserLoggedIn)
        {
          // The login and OSD flags are kept mutually exclusive, based on the receiver's logged-in
          // state.
          this.currentWindowState &= ~UIManager.WindowState.LoginWindow;
          this.currentWindowState |= UIManager.WindowState.OSD;
        }
        else
        {
          this.currentWindowState |= UIManager.WindowState.LoginWindow;
          this.currentWindowState &= ~UIManager.WindowState.OSD;
        }

        // Update page to make sure changes done in webapp will take affect
        OSD.UpdateAuthenticationControls();
        OSD.UpdateLanguageControls();

        this.ConformToState();
      });
    }

    private void OnCommonSettingsChangedAutonomously(object sender, EventArgs<CommonSettings> e)
    {
      ScheduleOnMainThread(() =>
      {
        // Update labels to make sure changes done in webapp will take affect
        ChooseOperationalMode?.ConfigurePointToPointButtonLabel();

        // A missing or blank IPv4 address sets the no-network flag and recreates that window if it
        // was destroyed earlier.
        var ethSettings = e.Value?.EthernetInterface?.DeepClone() as EthernetInterface;

        if (string.IsNullOrWhiteSpace(ethSettings?.Ipv4Address))
        {
          this.currentWindowState |= UIManager.WindowState.NoNetwork;
          if (NoNetwork == null)
          {
            NoNetwork = new NoNetwork();
            earlyWindowsDestroyed = false;
          }
        }
        else
        {
          this.currentWindowState &= ~UIManager.WindowState.NoNetwork;
        }

        this.ConformToState();
      });
    }

    private void OnInitialDestroyed(object sender, EventArgs e)
    {
      // Destroying the splash window ends the reset wait. The handler unsubscribes itself and
      // releases the reset timer and the file watcher.
      Initial.Destroyed -= this.OnInitialDestroyed;
      this.resetTxtimer?.Dispose();
      this.resetTxtimer = null;
      this.fileSystemWatcher?.Dispose();
      this.fileSystemWatcher = null;
    }
    #endregion

    #region Private types

    /// <summary>
    /// The values are distinct bits so several screens can be wanted at once. Their numeric order
    /// sets display priority in ConformToState and feeds the numeric comparison in UpdateCursor.
    /// </summary>
    protected enum WindowState
    {
      Unknown = 0,
      OSD = 1,
      LoginWindow = 2,
      ChooseOperationalMode = 4,
      NoNetwork = 8,
      Initial = 16
    }
    #endregion
  }
}
