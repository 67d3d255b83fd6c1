/*
 * Runs the receiver's GTK front end: it starts receiver initialization on a pool thread, listens
 * to controller change events, and picks which one of the managed windows is visible from a set of
 * bit flags. Background threads never touch widgets directly; they queue actions through
 * ScheduleOnMainThread, and a 50 ms GLib timeout drains that queue on the UI thread. Each event
 * handler, polling tick or file-watcher callback edits currentWindowState, then ConformToState
 * shows the highest-priority window whose flag is set and hides the rest. Destroying any managed
 * window calls StopReceiver, which unhooks everything and quits the GTK application.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using Gdk;
using GLib;
using Gtk;
using NLog;
using Utilities.Device;
using Utilities.Internal.Shared;
using Action = System.Action;
using Cursor = Gdk.Cursor;
using Settings = Gtk.Settings;
using Task = System.Threading.Tasks.Task;
using Thread = System.Threading.Thread;
using Timeout = System.Threading.Timeout;
using Window = Gtk.Window;

namespace Solnerel.Rx;

public class UIManager : IUIManagerClient
{
    /// <summary>
    /// Fallback colours used by LoadTheme when the persisted colour values are blank; written
    /// without a leading '#', which the format strings add.
    /// </summary>
    internal const string DefaultBackgroundColor = "011F67";
    internal const string DefaultForegroundColor = "FFFFFF";
    /// <summary>
    /// Prefixes LoadTheme looks for within the first 25 lines of the CSS file to find the lines it
    /// replaces.
    /// </summary>
    private const string BackgroundColorString = "@define-color default_custom_bg_color ";
    private const string ForegroundColorString = "@define-color default_custom_fg_color ";
    /// <summary>
    /// Replacement lines; {0} receives the bare hex value, so the result reads like the line it
    /// replaces.
    /// </summary>
    private const string BackgroundColorFormat = "@define-color default_custom_bg_color #{0};";
    private const string ForegroundColorFormat = "@define-color default_custom_fg_color #{0};";
    private const string CssFilePath = "/usr/local/QUALETRO/UI files/gtk.css";
    /// <summary>
    /// If this file exists at startup, the splash shows the transmitter-reset text and
    /// OnResetTxFileDeleted waits for it to be deleted.
    /// </summary>
    private const string TriggerResetTxFilePath = "/rw/boot/resettx";
    /// <summary>
    /// Watched after the trigger file goes; its deletion (or the two-minute timer deleting it) ends
    /// the reset screen.
    /// </summary>
    private const string SendingResetTxFilePath = "/tmp/txreset";
    /// <summary>
    /// Milliseconds between default-admin checks; the timer is one-shot and re-armed by its own
    /// callback.
    /// </summary>
    private const uint DefaultAdminPollingInterval = 250;
    /// <summary>
    /// One builder shared by every window through InitDataSet and disposed in StopReceiver.
    /// </summary>
    private static readonly Builder Builder = new Builder();
    private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger(), "C:\\Jenkins\\jenkinssv2\\workspace\\QUALETRO-4.12.00\\QUALETRO_Build-W_Solnerel_AppLayer\\Solnerel.Rx.Core\\UI Modules\\UIManager.cs");

    /// <summary>
    /// Cross-thread work queue: any thread adds, only OnGLibTimeoutElapsed takes, and
    /// CompleteAdding in StopReceiver closes it.
    /// </summary>
    private static readonly BlockingCollection<Action> ActionsToRunOnUiThread = new BlockingCollection<Action>();
    /// <summary>
    /// The reversed comparer makes enumeration run from the highest flag down (Initial, NoNetwork,
    /// ChooseOperationalMode, LoginWindow, MainWindow), which is the display priority
    /// ConformToState relies on; values become null once a window has been released.
    /// </summary>
    private static readonly SortedDictionary<WindowWidget, Window> ManagedWindows = new SortedDictionary<WindowWidget, Window>(Comparer<WindowWidget>.Create((x, y) => y.CompareTo(x)));
    private readonly IReceiverUIClient receiverUIClient;
    /// <summary>
    /// GLib source id of the queue pump; stays zero in noUI mode, where no timeout is added.
    /// </summary>
    private readonly uint timeoutId;

    /// <summary>
    /// 0 until StopReceiver first runs, then 1; swapped atomically so the teardown happens once.
    /// </summary>
    private int isReceiverStopped;

    private IController commonInformationController;
    private IAuthentication authenticationController;
    private IController rxInformationController;
    private IRxSettingsController rxSettingsController;
    private IController networkController;
    private ITxMonitor monitoringController;
    private string autoLoginUserName;
    /// <summary>
    /// True after ConformToState has released the windows above LoginWindow; recreating one of them
    /// resets it so a later release can run again.
    /// </summary>
    private bool earlyWindowsDestroyed;
    /// <summary>
    /// Starts as NoNetwork|Initial (24), so the splash wins until Initial is cleared.
    /// </summary>
    private WindowWidget currentWindowState = WindowWidget.NoNetwork | WindowWidget.Initial;
    /// <summary>
    /// Starts at None, which differs from any initial state, so the first ConformToState call
    /// always runs.
    /// </summary>
    private WindowWidget latestWindowStateProcessed;
    private System.Threading.Timer defaultAdminPollingTimer;
    private FileSystemWatcher fileSystemWatcher;
    private System.Threading.Timer resetTxtimer;

    private CommonInformation latestCommonInformation;
    private RxInformation latestRxInformation;
    private CommonSettings latestCommonSettings;
    private RxSettings latestRxSettings;
    private (SecureUnitSnapshot snapshot, bool hasChanged) specialSnapshot;

    /// <summary>
    /// Maps concrete type names and unambiguous interface names to controllers; also handed to
    /// every window through GetInitDataSet.
    /// </summary>
    private Dictionary<string, IController> controllersByTypeName;

    /// <summary>
    /// In noUI mode it returns before touching GTK, leaving ManagedWindows empty and timeoutId at
    /// zero; StopReceiver uses the empty dictionary to skip widget teardown.
    /// </summary>
    public UIManager(ISolnerel receiver, bool noUI)
    {
        receiverUIClient = receiver as IReceiverUIClient;
        if (noUI)
        {
            return;
        }
        Settings.Default.ButtonImages = true;
        Screen.Default.RootWindow.Cursor = new Cursor(CursorType.LeftPtr);

        LoadTheme();

        // Both splash windows use the "SplashScreen" data set, which carries no controller, and
        // the cached information fields are still null at this point.
        ManagedWindows[WindowWidget.Initial] = new Default(GetInitDataSet("SplashScreen"));
        ManagedWindows[WindowWidget.NoNetwork] = new NoNetwork(GetInitDataSet("SplashScreen"));

        // Any of these windows being destroyed stops the receiver.
        ManagedWindows.Values.ForEach(w => w.Destroyed += OnDestroyed);

        // Returning true from the callback keeps this timeout alive; it removes itself only when
        // the queue is completed.
        timeoutId = GLib.Timeout.Add(50, OnGLibTimeoutElapsed);
    }

    /// <summary>
    /// Safe to call from any thread; once adding is completed the action is dropped silently.
    /// </summary>
    public static void ScheduleOnMainThread(Action action)
    {
        if (ActionsToRunOnUiThread.IsAddingCompleted)
        {
            return;
        }
        // Completion can still happen between the check and Add, which then throws; the action is
        // lost and the exception only logged.
        try
        {
            ActionsToRunOnUiThread.Add(action);
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
    }

    /// <summary>
    /// Runs on a pool thread so the GTK loop keeps pumping queued actions while the receiver
    /// initializes; a failed BeginInitialization throws on that pool thread.
    /// </summary>
    public void LaunchReceiverStart(bool noUI)
    {
        ThreadPool.QueueUserWorkItem(_ =>
        {
            if (receiverUIClient.BeginInitialization(out var controllersCollection))
            {
                controllersByTypeName = BuildControllersFastAccessCollection(controllersCollection);

                InitializeControllers(controllersByTypeName);

                // Handlers are attached before ContinueInitialization so changes raised by the
                // rest of initialization reach the cached fields and the window state.
                if (!noUI)
                {
                    authenticationController.AutoLoginChanged += AutoLoginUsernameChangeHandler;
                    commonInformationController.Changed += CommonInformationChangedHandler;
                    rxInformationController.Changed += RxInformationChangedHandler;
                    rxSettingsController.Changed += CommonSettingsChangedHandler;
                    rxSettingsController.DeviceSettingsChanged += RxSettingChangedHandler;
                    networkController.Changed += NetworkChangedHandler;
                    monitoringController.TxSnapshotChanged += TxSnapshotChangedHandler;
                }

                receiverUIClient.ContinueInitialization();

                var displayResetTxScreen = false;
                // With a pending reset, the watcher on /rw/boot/ reacts to the trigger file's
                // deletion, and the splash keeps the Initial flag until then.
                if (File.Exists(TriggerResetTxFilePath) && !noUI)
                {
                    fileSystemWatcher = new FileSystemWatcher("/rw/boot/");
                    fileSystemWatcher.Deleted += OnResetTxFileDeleted;
                    fileSystemWatcher.EnableRaisingEvents = true;
                    displayResetTxScreen = true;

                    ScheduleOnMainThread((() =>
                    {
                        Default initial = ManagedWindows[WindowWidget.Initial] as Default;
                        initial.ShowText(StringHelper.LoadString("SplashScreen_Label_TxReset"));
                        // Only attached on this path; it releases the watcher and timer when the
                        // splash goes away.
                        initial.Destroyed += OnInitialDestroyed;
                    }));
                }

                // Passes true only when the reset screen is being shown; OnResetTxFileDeleted
                // later passes false.
                monitoringController.RequestSetDelayMonitorActivation(displayResetTxScreen);
                if (!noUI)
                {
                    // Login and main windows are built hidden on the UI thread; ConformToState
                    // decides when they appear.
                    ScheduleOnMainThread((() =>
                    {
                        var loginWindow = new LoginWindow(GetInitDataSet("LoginWindow"));
                        loginWindow.Destroyed += OnDestroyed;
                        ManagedWindows[WindowWidget.LoginWindow] = loginWindow;
                        var mainWindow = new MainWindow(GetInitDataSet("MainWindow"));
                        mainWindow.Destroyed += OnDestroyed;
                        ManagedWindows[WindowWidget.MainWindow] = mainWindow;
                    }));
                }

                // On failure it logs and returns, so the watchdog, app host, helper initialization
                // and polling timer are never started.
                if (!receiverUIClient.FinalizeInitialization())
                {
                    Log.Fatal("Program.receiver.Init failed");
                    return;
                }

                Program.StartNormalWatchdog();
                Program.StartAppHost();

                // Language and keyboard helpers are initialized on the UI thread;
                // RxInformationChangedHandler queries them there too.
                ScheduleOnMainThread(() =>
                {
                    LanguageHelper.Instance.Initialize();
                    KeyboardLayoutHelper.Instance.Initialize();
                });

                // This is the faster way to execute the operation. We can't rely on the State of all components when 
                // the initialization process is done, the AppHost is up. Instead, the watchdog will be on trying the
                // autologin until we stop it, returning a success. On the requests, the device will be up and this will
                // work as expected.
                authenticationController.ProcessAutoLoginWhenAppHostReady();

                if (!noUI)
                {
                    StartDefaultAdminPollingTimer();
                }

                // A null watcher means no reset is pending, so the splash is dropped after the
                // delay; otherwise OnResetTxFileDeleted clears Initial.
                if (fileSystemWatcher == null && !noUI)
                {
                    // Waits some seconds because FlightView needs a little bit more time to start
                    // in a proper way, so it brings the window with the login to the first plain.
                    Thread.Sleep(TimeSpan.FromSeconds(2));
                    ScheduleOnMainThread((() =>
                    {
                        currentWindowState &= ~ WindowWidget.Initial;
                        ConformToState();
                    }));
                }
            }
            else
            {
                throw new InvalidOperationException("Receiver initialization failed - unable to proceed!");
            }
        });
    }

    /// <summary>
    /// Window destruction, explicit calls and repeated Destroyed events can all arrive here; the
    /// exchange returns 1 for every call after the first, which then returns at once.
    /// </summary>
    public void StopReceiver()
    {
        if (Interlocked.Exchange(ref isReceiverStopped, 1) == 1)
        {
            return;
        }

        authenticationController.AutoLoginChanged -= AutoLoginUsernameChangeHandler;
        commonInformationController.Changed -= CommonInformationChangedHandler;
        rxInformationController.Changed -= RxInformationChangedHandler;
        rxSettingsController.Changed -= CommonSettingsChangedHandler;
        rxSettingsController.DeviceSettingsChanged -= RxSettingChangedHandler;
        networkController.Changed -= NetworkChangedHandler;
        monitoringController.TxSnapshotChanged -= TxSnapshotChangedHandler;

        // Only true when the UI was built; OnDestroyed is unhooked first so destroying the
        // toplevels below does not re-enter this method through window events.
        if (ManagedWindows.Count > 0)
        {
            ManagedWindows.Values.Where(w => w != null).ForEach(w => w.Destroyed -= OnDestroyed);
            Window.ListToplevels().ForEach(w => w.Destroy());
            GLib.Timeout.Remove(timeoutId);
            // After this, ScheduleOnMainThread returns without queueing.
            ActionsToRunOnUiThread.CompleteAdding();

            Builder.Dispose();
        }

        // Null when OnInitialDestroyed already released these, so nothing is disposed twice.
        resetTxtimer?.Dispose();
        if (fileSystemWatcher != null)
        {
            fileSystemWatcher.Deleted -= OnResetTxFileDeleted;
            fileSystemWatcher.Dispose();
        }

        receiverUIClient?.Dispose();
        Gtk.Application.Quit();
    }

    /// <summary>
    /// One-shot timer (period Infinite); the callback re-arms it, so ticks never overlap, and
    /// disposing any previous timer keeps a restart from running two.
    /// </summary>
    public void StartDefaultAdminPollingTimer()
    {
        defaultAdminPollingTimer?.Dispose();
        defaultAdminPollingTimer = new System.Threading.Timer(OnDefaultAdminPollingTimerExpired, null, DefaultAdminPollingInterval, Timeout.Infinite);
    }

    private void OnDestroyed(object sender, EventArgs e)
    {
        StopReceiver();
    }

    private void AutoLoginUsernameChangeHandler(object sender, EventArgs<string> e)
    {
        autoLoginUserName = e.Value;
    }

    /// <summary>
    /// Runs on a timer thread. While a default admin exists and no operational mode is set it
    /// re-arms every 250 ms and keeps raising ChooseOperationalMode; repeated ticks leave the state
    /// unchanged, so ConformToState returns early.
    /// </summary>
    private void OnDefaultAdminPollingTimerExpired(object state)
    {
        var noOperationalMode = ServicesHelper.Instance.IsDefaultAdminPresent &&
                                        latestCommonInformation.OperationalMode == OperationalMode.NotDefined;

        if (noOperationalMode)
        {
            defaultAdminPollingTimer?.Change(DefaultAdminPollingInterval, Timeout.Infinite);
        }
        else
        {
            defaultAdminPollingTimer?.Dispose();
            defaultAdminPollingTimer = null;
        }

        ScheduleOnMainThread(() =>
                {
                    bool refreshWindows = false;
                    if (noOperationalMode)
                    {
                        currentWindowState |= WindowWidget.ChooseOperationalMode;
                        // The entry is missing or null after ConformToState released the early
                        // windows; it is rebuilt and earlyWindowsDestroyed reset so it can be
                        // released again.
                        if (!ManagedWindows.TryGetValue(WindowWidget.ChooseOperationalMode, out var chooseOpMode) || chooseOpMode == null)
                        {
                            chooseOpMode = new ChooseOperationalMode(GetInitDataSet("ChooseOperationalMode"));
                            chooseOpMode.Destroyed += OnDestroyed;
                            ManagedWindows[WindowWidget.ChooseOperationalMode] = chooseOpMode;
                            earlyWindowsDestroyed = false;
                        }

                        refreshWindows = true;
                    }
                    else
                    {
                        // For over-internet modes the flag is cleared only after 15 s, in its own
                        // queued action, so refreshWindows stays false here.
                        if (latestCommonInformation.OperationalMode.IsOverInternetMode())
                        {
                            // Give a breath between the generated requests for dispatching Key
                            // and the DB install.
                            Task.Delay(TimeSpan.FromSeconds(15))
                                .ContinueWith(_ => ScheduleOnMainThread((() =>
                                {
                                    currentWindowState &= ~ WindowWidget.ChooseOperationalMode;
                                    ConformToState();
                                })));
                        }
                        else
                        {
                            currentWindowState &= ~ WindowWidget.ChooseOperationalMode;
                            refreshWindows = true;
                        }
                    }

                    if (refreshWindows)
                    {
                        ConformToState();
                    }
                });
    }

    /// <summary>
    /// Raised on the watcher's thread; only the two reset paths are handled and every other
    /// deletion is ignored.
    /// </summary>
    private void OnResetTxFileDeleted(object sender, FileSystemEventArgs e)
    {
        var path = e.FullPath;
        if (path == TriggerResetTxFilePath || path == SendingResetTxFilePath)
        {
            // Trigger gone but the sending file still present: the watcher moves to /tmp/ and a
            // two-minute one-shot timer deletes the file, whose deletion re-enters here and takes
            // the else branch.
            if (path.StartsWith("/rw") && File.Exists(SendingResetTxFilePath))
            {
                // Wait until /tmp/txreset is no longer there.
                fileSystemWatcher.Path = "/tmp/";
                resetTxtimer = new System.Threading.Timer(_ => File.Delete(SendingResetTxFilePath), null, TimeSpan.FromMinutes(2), Timeout.InfiniteTimeSpan);
            }
            else
            {
                // Reset finished: the splash may go, monitor activation is no longer delayed, and
                // the watcher stops raising events.
                currentWindowState &= ~WindowWidget.Initial;
                monitoringController.RequestSetDelayMonitorActivation(false);
                fileSystemWatcher.EnableRaisingEvents = false;
            }
            // On the waiting branch the state is unchanged, so this call only acts if another flag
            // changed meanwhile.
            ScheduleOnMainThread(() =>
            {
                ConformToState();
            });
        }
    }

    /// <summary>
    /// Must run on the UI thread. It walks keys from the highest flag down and shows the first
    /// whose flag is set, except that NoNetwork yields when the main window or an over-internet
    /// chooser is wanted. Example: state NoNetwork|MainWindow (9) skips Initial, suppresses
    /// NoNetwork, finds no ChooseOperationalMode or LoginWindow flag, and shows MainWindow; state
    /// NoNetwork|LoginWindow (10) shows NoNetwork.
    /// </summary>
    private void ConformToState()
    {
        if (currentWindowState == latestWindowStateProcessed)
        {
            return;
        }

        var computedWindowState = currentWindowState;
        // Stays None when no flag matches, in which case every window is hidden.
        var highestPositionWindowToDisplay = WindowWidget.None;

        Log.Debug("-----------------------------------------------");
        Log.Debug($"Binary Window state: {Convert.ToString((int)computedWindowState, 2)}");

        foreach (var widgetIdentifier in ManagedWindows.Keys)
        {
            if (widgetIdentifier == WindowWidget.None)
            {
                continue;
            }

            var mainWindowShouldPopUp = computedWindowState.HasFlag(WindowWidget.MainWindow);

            var desiredChooseModeState = computedWindowState.HasFlag(WindowWidget.ChooseOperationalMode)
                                         && (latestCommonInformation?.OperationalMode.IsOverInternetMode() ?? false);

            var widgetShouldExistAndNetworkAwaitingState = computedWindowState.HasFlag(widgetIdentifier)
                                                           && widgetIdentifier == WindowWidget.NoNetwork
                                                           && (mainWindowShouldPopUp || desiredChooseModeState);

            var locatedTopMostWindow = !widgetShouldExistAndNetworkAwaitingState
                                       && computedWindowState.HasFlag(widgetIdentifier);

            if (locatedTopMostWindow)
            {
                highestPositionWindowToDisplay = widgetIdentifier;
                Log.Debug($"{widgetIdentifier} has to be shown.");
                break;
            }
        }

        // The winner is shown before the others are hidden; UpdateWindowsVisibility ignores None
        // and null entries.
        UpdateWindowsVisibility(highestPositionWindowToDisplay, true);

        foreach (var widgetIdentifier in ManagedWindows.Keys)
        {
            if (widgetIdentifier != highestPositionWindowToDisplay)
            {
                UpdateWindowsVisibility(widgetIdentifier, false);
            }
        }

        Log.Debug("-------------------------------------------------");
        // Just in Physical cases, release the unused resources for all the windows.
        if (!earlyWindowsDestroyed && computedWindowState == WindowWidget.MainWindow)
        {
            earlyWindowsDestroyed = true;

            // A copy is enumerated because assigning dictionary entries during enumeration would
            // invalidate the enumerator.
            ManagedWindows.ToList().ForEach(pair =>
            {
                var window = pair.Value;
                if (pair.Key > WindowWidget.LoginWindow && window != null)
                {
                    window.Destroyed -= OnDestroyed;
                    // Destroy runs before the entry is nulled, so OnInitialDestroyed can still
                    // reach the Initial window through the dictionary.
                    window.Destroy();

                    // The key is kept with a null value so later indexer lookups do not throw and
                    // handlers can see the window must be rebuilt.
                    ManagedWindows[pair.Key] = null;
                }
            });
        }

        latestWindowStateProcessed = computedWindowState;
    }

    /// <summary>
    /// Throws if the key was never added; ConformToState only passes keys it read from
    /// ManagedWindows.
    /// </summary>
    private void UpdateWindowsVisibility(WindowWidget windowState, bool visible = false)
    {
        if (windowState == WindowWidget.None)
        {
            return;
        }

        var window = ManagedWindows[windowState];
        if (window != null)
        {
            if (visible)
            {
                Log.Debug($"Shows {windowState}");
                window.Show();
                window.Present();
                window.GrabFocus();
                // Activation and firmware-update windows are raised above the chooser and main
                // window, the first matching toplevel only.
                if (windowState == WindowWidget.ChooseOperationalMode || windowState == WindowWidget.MainWindow)
                {
                    // Now lets Raise some Windows upon
                    Window.ListToplevels().FirstOrDefault(w => w is P2PActivation || w is FirmwareUpdateWindow)?.Present();
                }
                PutChildDialogsOnTop(window);
            }
            else
            {
                Log.Debug($"Hides {windowState}");
                window.Hide();
            }
        }
    }

    /// <summary>
    /// Re-shows every BaseDialog over the given window; a dialog whose "custom" style class differs
    /// from the window's is destroyed and skipped instead.
    /// </summary>
    private void PutChildDialogsOnTop(Window window)
    {
        BaseDialog dialogKeepOnTop = null;

        Window.ListToplevels().ForEach(w =>
        {
            if (w is BaseDialog dialog)
            {
                // If one of them has both having different states w.r.t the custom CSS styling, then destroy the child dialog, as it will be recreated from scratch.
                if (window.StyleContext.HasClass("custom") != dialog.StyleContext.HasClass("custom"))
                {
                    dialog.Destroy();
                    return;
                }

                // If several dialogs keep on top, the last one in toplevel order is the one
                // presented after the loop.
                if (dialog.KeepOnTop)
                {
                    // Can't call Present to this window now, so we save it for later…
                    dialogKeepOnTop = dialog;
                }

                dialog.Show();
            }
        });

        // Presented after all dialogs were shown so it ends above them.
        dialogKeepOnTop?.Present();
        dialogKeepOnTop?.GrabFocus();
    }

    /// <summary>
    /// Cached for the polling tick, ConformToState and data sets of windows built later.
    /// </summary>
    private void CommonInformationChangedHandler(object sender, EventArgs e)
    {
        latestCommonInformation = (e as EventArgs<CommonInformation>).Value;
    }

    /// <summary>
    /// Runs on the controller's thread; the login state sets exactly one of LoginWindow and
    /// MainWindow, e.g. logging in turns NoNetwork|LoginWindow (10) into NoNetwork|MainWindow (9).
    /// </summary>
    private void RxInformationChangedHandler(object sender, EventArgs e)
    {
        var args = (e as EventArgs<RxInformation>);
        if (args != null)
        {
            ScheduleOnMainThread(() =>
            {
                if (args.Value.IsUserLoggedIn)
                {
                    currentWindowState &= ~ WindowWidget.LoginWindow;
                    currentWindowState |= WindowWidget.MainWindow;
                }
                else
                {
                    currentWindowState |= WindowWidget.LoginWindow;
                    currentWindowState &= ~ WindowWidget.MainWindow;
                }

                // Written onto the same object cached in latestRxInformation, on the UI thread
                // where the helpers are used.
                args.Value.IsLanguageSetByRxUser = LanguageHelper.Instance.HasRxUserChangedValue();
                args.Value.IsKeyboardSetByRxUser = KeyboardLayoutHelper.Instance.HasRxUserChangedValue();

                ConformToState();
            });

            // Cached immediately, before the queued action runs.
            latestRxInformation = args.Value;
        }
    }

    private void CommonSettingsChangedHandler(object sender, EventArgs e)
    {
        latestCommonSettings = (e as EventArgs<CommonSettings>).Value;
    }

    private void RxSettingChangedHandler(object sender, EventArgs e)
	{
		latestRxSettings = (e as EventArgs<RxSettings>).Value;
	}

    /// <summary>
    /// Network loss raises NoNetwork and rebuilds that window if ConformToState released it;
    /// regaining the network only clears the flag.
    /// </summary>
    private void NetworkChangedHandler(object sender, EventArgs e)
    {
        var args = (e as EventArgs<CompleteEthernetInterface>);
        if (args != null)
        {
            ScheduleOnMainThread(() =>
            {
                if (args.Value.IsNetworkPresent)
                {
                    currentWindowState &= ~ WindowWidget.NoNetwork;
                }
                else
                {
                    currentWindowState |= WindowWidget.NoNetwork;
                    if (ManagedWindows[WindowWidget.NoNetwork] == null)
                    {
                        var noNetwork = new NoNetwork(GetInitDataSet("SplashScreen"));
                        noNetwork.Destroyed += OnDestroyed;

                        ManagedWindows[WindowWidget.NoNetwork] = noNetwork;
                        earlyWindowsDestroyed = false;
                    }
                }

                ConformToState();
            });
        }
    }

    /// <summary>
    /// Only attached on the reset path; releases the reset timer and watcher and nulls them so
    /// StopReceiver skips them.
    /// </summary>
    private void OnInitialDestroyed(object sender, EventArgs e)
    {
        ManagedWindows[WindowWidget.Initial].Destroyed -= OnInitialDestroyed;
        resetTxtimer?.Dispose();
        resetTxtimer = null;
        fileSystemWatcher?.Dispose();
        fileSystemWatcher = null;
    }

    /// <summary>
    /// Runs on the GTK main loop every 50 ms and drains every queued action, including ones added
    /// while draining. Once adding is completed and the queue is empty, it disposes the collection
    /// and returns false so GLib removes the timeout.
    /// </summary>
    private bool OnGLibTimeoutElapsed()
    {
        if (ActionsToRunOnUiThread.Count > 0)
        {
            while (ActionsToRunOnUiThread.TryTake(out var action))
            {
                action?.Invoke();
            }
        }

        var completed = ActionsToRunOnUiThread.IsCompleted;
        if (completed)
        {
            ActionsToRunOnUiThread.Dispose();
        }

        return !completed;
    }

    private void TxSnapshotChangedHandler(object sender, EventArgs<(SecureUnitSnapshot snapshot, bool hasChanged)> e)
    {
        specialSnapshot = e.Value;
    }

    /// <summary>
    /// Captures the cached values at call time, so a window sees whatever data arrived before it
    /// was built; splash windows get no controller.
    /// </summary>
    private InitDataSet GetInitDataSet(string classeName)
    {
        return new InitDataSet(
            classeName,
            classeName == "SplashScreen" ? null : receiverUIClient as IReceiverController,
            Builder,
            latestCommonInformation,
            latestRxInformation,
            latestCommonSettings,
            latestRxSettings,
            autoLoginUserName,
            specialSnapshot,
            controllersByTypeName);
    }

    /// <summary>
    /// Must run before the handlers are attached in LaunchReceiverStart and before StopReceiver
    /// detaches them.
    /// </summary>
    private void InitializeControllers(Dictionary<string,IController> controllersByTypeName)
    {
        commonInformationController = controllersByTypeName.GetValueOfType<ICommonInformationController>();
        rxInformationController = controllersByTypeName.GetValueOfType<IRxInformationController>();
        rxSettingsController = controllersByTypeName.GetCastValueOfType<IRxSettingsController>();
        authenticationController = controllersByTypeName.GetCastValueOfType<IAuthentication>();
        networkController = controllersByTypeName.GetValueOfType<INetworkController>();
        monitoringController = controllersByTypeName.GetCastValueOfType<ITxMonitor>();
    }

    /// <summary>
    /// Each controller is keyed by its concrete type name and by each interface name it implements,
    /// except the rejected general ones. When two controllers share an interface, that entry is
    /// removed and the interface rejected, so no later controller re-adds it. Example: A, B and C
    /// all implement the same interface; A adds it, B removes and rejects it, C skips it.
    /// </summary>
    private Dictionary<string,IController> BuildControllersFastAccessCollection(List<IController> controllers)
    {
        var rejectedInterfaceTypes = new List<Type>
        {
            typeof(IController),
            typeof(IDisposable),
            typeof(IDeviceEvent)
        };

        var controllersByType = new Dictionary<string, IController>();
        foreach (var controller in controllers)
        {
            var controllerTypeName = controller.GetType().Name;
            // Concrete type names are not checked for duplicates; a later controller of the same
            // type name replaces the earlier one.
            controllersByType[controllerTypeName] = controller;

            foreach (var interfaceType in controller.GetType().GetInterfaces().Where(o => !rejectedInterfaceTypes.Contains(o)))
            {
                if (controllersByType.ContainsKey(interfaceType.Name))
                {
                    var originalController = controllersByType[interfaceType.Name].GetType().Name;
                    var concurrentController = controller.GetType().Name;
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine($"Controllers {originalController} and {concurrentController} are concurrent values for interface {interfaceType.Name}");
                    sb.AppendLine($"Consider adding {interfaceType.Name} to {nameof(rejectedInterfaceTypes)}");
                    Log.Warn(sb);

                    controllersByType.Remove(interfaceType.Name);
                    rejectedInterfaceTypes.Add(interfaceType);
                }
                else
                {
                    controllersByType[interfaceType.Name] = controller;
                }
            }
        }

        return controllersByType;
    }

    /// <summary>
    /// A missing CSS file throws out of the constructor. Any failure while patching, such as a file
    /// shorter than 25 lines or a colour line not found there (index -1), falls back to loading the
    /// file unchanged.
    /// </summary>
    private void LoadTheme()
    {
        if (!System.IO.File.Exists(CssFilePath))
        {
            throw new System.IO.FileNotFoundException($"{CssFilePath} not found.");
        }

        var devicePersistentInfo = DevicePersistentInfo.Instance;

        var styleProvider = new CssProvider();

        try
        {
            // Read Provider's css
            var lines = System.IO.File.ReadAllLines(CssFilePath).ToList();

            var bgIndex = lines.FindIndex(0, 25, i => i.Contains(BackgroundColorString));
            var fgIndex = lines.FindIndex(0, 25, i => i.Contains(ForegroundColorString));

            // A blank persisted value falls back to the default colour.
            var bgSource = string.IsNullOrWhiteSpace(devicePersistentInfo.BackgroundColorRGBHex)
                               ? DefaultBackgroundColor
                               : devicePersistentInfo.BackgroundColorRGBHex;
            var fgSource = string.IsNullOrWhiteSpace(devicePersistentInfo.ForegroundColorRGBHex)
                               ? DefaultForegroundColor
                               : devicePersistentInfo.ForegroundColorRGBHex;

            // Customize the provider with privileged users colors
            lines[bgIndex] =
                string.Format(BackgroundColorFormat, bgSource);
            lines[fgIndex] =
                string.Format(ForegroundColorFormat, fgSource);

            styleProvider.LoadFromData(string.Join(Environment.NewLine, lines));
        }
        catch (Exception ex)
        {
            Log.Debug(ex);
            styleProvider.LoadFromPath(CssFilePath);
        }

        // 600 is GTK's application priority, so these rules override theme and settings providers.
        StyleContext.AddProviderForScreen(Screen.Default, styleProvider, 600);
    }

    /// <summary>
    /// Bit flags that can be combined; their numeric values also set display priority, because
    /// ManagedWindows enumerates keys from highest to lowest.
    /// </summary>
    [Flags]
    protected enum WindowWidget
    {
        None = 0,
        MainWindow = 1 << 0,
        LoginWindow = 1 << 1,
        ChooseOperationalMode = 1 << 2,
        NoNetwork = 1 << 3,
        Initial = 1 << 4,
    }
}
