/*
 * Initializes the receiver in two stages and serves remote connect, switch and OSD requests.
 * BasicInit restores saved receiver settings, checks the saved auto-login user against the
 * protected user file, and copies the values the hardware reports into the common settings. It
 * then builds the AV and aggregation controllers and hooks the front-end events. InitSoftware must
 * follow it: it builds the USB controller, transmitter monitor, OSD view model and local audio and
 * monitor settings, then sets isReceiverInitialized, after which both methods return at once.
 * CompleteInitWhenAppHostIsReady polls the local web host in the background before automatic
 * login, and the PhysicalMonitorsLayout setter rebuilds aggregations and saves the new layout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.ServiceInterface;
using Solnerel.ServiceInterface.WebServiceModel;
using Solnerel.Types;
using ServiceStack;
using Utilities.Device;

namespace Solnerel.Rx
{
    public partial class Receiver : Extio3Device, IWebControllerReceiver, IDisposable
    {
        public event EventHandler<UserIsLoggedOnEventArgs> UserHasLoggedOn;
        public event EventHandler<UserIsLoggingOutEventArgs> UserHasLoggedOut;

        public event EventHandler<EventArgs> NewUnidentifiedDigitizerDetected;

        /// <summary>
        /// Assigned in InitSoftware, which also hands it to the caller through its out parameter.
        /// </summary>
        public TXMonitor TransmitterMonitor { get; private set; }
        public OSDViewModel OSDViewModel { get; private set; }
        internal UsbXmslController UsbController { get; private set; }

        /// <summary>
        /// Loaded on first read for the detailed device type and cached; setting a different layout
        /// applies it to the live connection and to both saved files.
        /// </summary>
        internal PhysicalMonitorsLayout PhysicalMonitorsLayout
        {
            get
            {
                // On first read the loaded layout is mirrored into receiverSettings and listeners
                // are notified; if the load yields null, the next read tries to load it again.
                if (physicalMonitorsLayout == null)
                {
                    var physicalMonitorsLayouts = FileManager.Load<PhysicalMonitorsLayout>(null, CommonInformation.DetailedDeviceType);
                    physicalMonitorsLayout = physicalMonitorsLayouts;
                    receiverSettings.PhysicalMonitorsLayout = physicalMonitorsLayouts;

                    SignalReceiverSettingsChanged();
                    UpdatePhysicalLayoutRxInfo(physicalMonitorsLayouts);
                }

                return physicalMonitorsLayout;
            }
            set
            {
                // Assigning an equal layout does nothing, so nothing is saved and no notification
                // is raised.
                if (physicalMonitorsLayout != value)
                {
                    Log.Debug($"{physicalMonitorsLayout}{Environment.NewLine}changed to{Environment.NewLine}{value}");

                    // The current connection reference is grabbed before aggregations are removed
                    // and filtered, so the check below can tell whether it survives in the
                    // filtered set; if it does not, the receiver disconnects and the OSD comes up.
                    ConnectionsController.GrabConnectedReference();
                    ConnectionsController.RemoveAllAggregationConfigurations();

                    // Remove monitors and OSD regions, remove inactive ports
                    FilterAllAggregation(value);

                    // Is it still possible to use the current connection?
                    if (!ConnectionsController.IsCurrentReferenceToConnectStillPresentInAllConnectedItem())
                    {
                        // No, so disconnect
                        mediaController.Disconnect(false);

                        ShowOSD();
                    }

                    // Apply new PML changes
                    physicalMonitorsLayout = value;
                    // The layout is saved on its own and again inside RxSavedSettings below.
                    FileManager.Save(value);

                    receiverSettings.PhysicalMonitorsLayout = value;
                    // The snapshot is taken after receiverSettings.PhysicalMonitorsLayout is
                    // updated, so the saved copy already holds the new layout.
                    var rxSavedSettings = new RxSavedSettings(GetCommonSettingsClone(), GetRxSettings(), IsPointToPointModeEnabled, autoLoginUserName);
                    SignalReceiverSettingsChanged();
                    FileManager.Save(rxSavedSettings);

                    UpdatePhysicalLayoutRxInfo(value);
                }
            }
        }

        /// <summary>
        /// First init stage. It returns false only when DeviceInit fails. It returns true at once
        /// only after InitSoftware has set isReceiverInitialized, so a second call before that runs
        /// the whole stage again.
        /// </summary>
        public bool BasicInit()
        {
            if (isReceiverInitialized)
            {
                return true;
            }

            // Null when nothing has been saved yet; the else branch below then seeds defaults.
            RxSavedSettings restoredRxSettings = FileManager.Load<RxSavedSettings>();

            // Point-to-point mode counts as off when no settings were saved.
            if (!DeviceInit(restoredRxSettings?.IsPointToPointModeEnabled ?? false))
            {
                return false;
            }

            InitHardwareComponents();

            receiverSettings = new RxSettings();

            if (restoredRxSettings != null)
            {
                if (!string.IsNullOrEmpty(restoredRxSettings.AutomaticLoginUserName))
                {
                    // Verify that the auto login user is still present in the user database.
                    Dictionary<string, string> userList = null;
                    // The saved name is dropped when the user file is missing, cannot be restored,
                    // or has no key equal to it after upper-invariant conversion; for example a
                    // saved "admin" matches a stored key "Admin".
                    if (!File.Exists(UsersPasswordFile) || !ProtectedFile.Restore(UsersPasswordFile, out userList)
                                                        || userList?.Keys.Any(x => x.ToUpperInvariant() == restoredRxSettings.AutomaticLoginUserName.ToUpperInvariant()) != true)
                    {
                        // User not found in the user database, so we clear the username from restored settings and update the saved settings
                        restoredRxSettings = new RxSavedSettings(restoredRxSettings.CommonSettings, restoredRxSettings.RxSettings, restoredRxSettings.IsPointToPointModeEnabled, string.Empty);
                        // The cleared name is saved so that later boots start without it.
                        FileManager.Save(restoredRxSettings);
                        Log.Warn($@"Automatic login user could not be restored from the user database {UsersPasswordFile}.");
                    }
                    else
                    {
                        // User might be in list so use it
                        autoLoginUserName = restoredRxSettings.AutomaticLoginUserName;
                    }
                }

                // Power-button, power-recovery, Wake-on-LAN, audio and HDCP values from the file
                // are overwritten with what the hardware reports, so the hardware state wins over
                // the saved copy.
                if (CommonInformation.Components.HasFlag(UnitComponents.FrontEnd))
                {
                    restoredRxSettings.CommonSettings.DisablePowerButton = !LowLevelFrontEnd.IsPowerButtonEnabled();
                    restoredRxSettings.CommonSettings.PowerRecoveryPolicy = LowLevelFrontEnd.GetPowerRecoveryPolicy();
                }

                if (CommonInformation.Components.HasFlag(UnitComponents.EthAddress))
                {
                    restoredRxSettings.CommonSettings.EnableWakeOnLan = LowLevelFrontEnd.IsWakeOnLanEnabled();
                }

                restoredRxSettings.CommonSettings.DisableAudio = !Sv2Configuration.IsAudioEnabled();
                restoredRxSettings.CommonSettings.EnableHdcp = LowLevelFrontEnd.IsHdcpEnabled;
            }
            else
            {
                // With no saved settings, the OSD keyboard starts from the helper's default
                // layout, and the transmitter monitor finds a list of known units, empty.
                receiverSettings.DefaultOSDKeyboard = KeyboardLayoutHelper.DefaultLayout;
                FileManager.Save(new List<string>());
            }

            // Each half falls back on its own: saved common settings or the current
            // CommonSettings, saved Rx settings or the fresh RxSettings created above.
            SetSettings(restoredRxSettings?.CommonSettings ?? CommonSettings, restoredRxSettings?.RxSettings ?? receiverSettings);

            // In point-to-point mode, any OSD quick-invoke hotkey or per-output USB focus hotkey
            // is set to None on a deep clone, which is applied with null passed for the common
            // settings.
            if (IsPointToPointModeEnabled &&
                (receiverSettings.HotKeys.OSDQuickInvoke != KeyCombination.None ||
                receiverSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput.Any(i => i.Value != KeyCombination.None)))
            {
                var rxSettingsP2P = receiverSettings.DeepClone() as RxSettings;

                rxSettingsP2P.HotKeys.OSDQuickInvoke = KeyCombination.None;

                foreach (var displayOutput in rxSettingsP2P.HotKeys.UsbFocusHotkeyPerDisplayOutput.Keys.ToList())
                {
                    rxSettingsP2P.HotKeys.UsbFocusHotkeyPerDisplayOutput[displayOutput] = KeyCombination.None;
                }

                SetSettings(null, rxSettingsP2P);
            }

            var hdmiAudioPortsInformation = CommonInformation.OutputsInformation
                .Where(c => c.AVSupport.HasFlag(AVCombination.Audio))
                .ToArray();
            Array.Sort(hdmiAudioPortsInformation, (o1, o2) => o1.PortIndex.CompareTo(o2.PortIndex));
            var analogAudioPortsInformation = CommonInformation.OutputsInformation
                .Where(c => c.AVSupport == AVCombination.Audio && c.Audio.AudioSignalType == AudioSignalType.Analog)
                .ToArray();

            var videoPortsInformation = CommonInformation.OutputsInformation
                .Where(c => c.AVSupport.HasFlag(AVCombination.Video))
                .ToArray();
            Array.Sort(videoPortsInformation, (o1, o2) => o1.PortIndex.CompareTo(o2.PortIndex));

            // Only this one PCB number is treated as lacking FreeSync; the flag is passed to the
            // AV controller.
            var hasFreeSyncSupport = CommonInformation.PCBNumber != "7517-00";

            // This same layoutRegionsByLayoutId field is passed to the AV controller here and to
            // the USB controller in InitSoftware.
            layoutRegionsByLayoutId = FileManager.Load<Dictionary<int, DisplayOutputLayoutRegions>>();
            // UsbController is created in InitSoftware, so when BasicInit runs first the last
            // argument is null.
            mediaController = new AVController(
                LowLevelFrontEndSessionData,
                CommonInformation.DecodeBudget,
                layoutRegionsByLayoutId,
                hasFreeSyncSupport,
                receiverSettings.MaximizeMonitorCompatibility,
                receiverSettings.EnableMonitorPowerSaving,
                receiverSettings.MonitorPowerSavingDelay,
                receiverSettings.KeepOverlayMessagesHidden,
                receiverSettings.MuteDigitalAudioOutWhenHeadphoneConnected,
                UsbController?.DisplayOutputIdsLinkedToDigitizer);

            // When a display appears or disappears, that display's information is refreshed,
            // common info is reported, and the status LED follows
            // mediaController.IsDisplayDetected.
            mediaController.DisplayExistenceChanged += (sender, info) =>
            {
                UpdateSpecificDisplayInformation(info);
                ReportCommonInfoChanged();
                LedController?.UpdatePowerAndStatusLeds(null, isMonitorDetected: mediaController.IsDisplayDetected);
            };

            aggregationsController = new AggregationsController(IsPointToPointModeEnabled);
            aggregationsController.Init();

            // Only the hotplug signal is monitored at this time, not EDID state changes when hot-plugged monitors are powered off.
            LowLevelFrontEnd.MonitorHotPlugDetected += LowLevelFrontEnd_MonitorHotPlugDetectedHandler;
            LowLevelFrontEnd.InputSignalChanged += LowLevelFrontEnd_InputSignalChangedHandler;
            LowLevelFrontEnd.AnalogAoutCableDetected += LowLevelFrontEnd_AnalogAoutCableDetectedHandler;

            mediaController.ShowOSD();
            // The front-end handlers are attached above, before the event-processing threads
            // start, so the events those threads deliver find their handlers in place.
            LowLevelFrontEnd.StartLowLevelEventProcessingThreads();

            RS232Controller.RS232SettingsChanged += RS232Controller_SettingsChanged;

            ReportCommonInfoChanged();
            ReportCommonSettingsChanged();

            return true;
        }

        /// <summary>
        /// Second init stage; it needs mediaController and receiverSettings from BasicInit. It
        /// always returns true, and on repeat calls it only hands back the existing
        /// TransmitterMonitor.
        /// </summary>
        public bool InitSoftware(bool delayMonitorActivation, out ITXMonitor txMonitor)
        {
            if (isReceiverInitialized)
            {
                txMonitor = TransmitterMonitor;
                return true;
            }

            InitHardwareComponents();

            receiverInformation = new RxInformation();

            ContentKeyController.ContentKeyStatusChanged += ContentKeyController_ContentKeyStatusChangedHandler;

            LowLevelFrontEnd.LatencyStatisticsUpdated += LowLevelFrontEnd_LatencyStatisticsUpdated;
            LowLevelFrontEnd.AudioGlitchDetected += LowLevelFrontEnd_AudioGlitchDetectedEventHandler;
            LowLevelFrontEnd.FrameSkipped += LowLevelFrontEnd_FrameSkippedHandler;
            LowLevelFrontEnd.StoppedOnFailure += LowLevelFrontEnd_StoppedOnFailureHandler;
            LowLevelFrontEnd.FirstFrameIsReady += LowLevelFrontEnd_FirstFrameReadyHandler;

            // The USB controller gets the same session and front end as the AV controller, plus
            // the layout-region map loaded in BasicInit.
            UsbController = new UsbXmslController(
                LowLevelFrontEndSessionData.Session,
                UuidAddressInterdependencyController,
                LowLevelFrontEnd,
                layoutRegionsByLayoutId);
            
            UsbController.HotKeyPressed += OnUsbControllerHotKeyPressed;
            UsbController.UsbDeviceChanged += USBDeviceListChanged;
            UsbController.UsbFocusChanged += OnUsbFocusChanged;
            UsbController.LinkedDisplayOutputByDigitizerIdChanged += LinkedDisplayOutputByDigitizerIdChangedHandler;
            UsbController.UsbWhitelistChanged += UsbWhitelistChangedHandler;

            InitUsb(true);

            mediaController.OSDVisibilityChanged += OSDVisibilityChangedHandler;

            var myCommonSettings = GetCommonSettingsClone();
            // Built from a clone of the common settings; the IPv4 address and mask are null when
            // no Ethernet interface is configured.
            txMonitor = TransmitterMonitor = new TXMonitor(
                IsPointToPointModeEnabled,
                myCommonSettings.AllowedUnits,
                myCommonSettings.EthernetInterface?.Ipv4Address,
                myCommonSettings.EthernetInterface?.Ipv4NetMask,
                delayMonitorActivation);

            // The handler is attached before ConnectionsController.Init, so a connected-item
            // change raised during Init reaches it.
            ConnectionsController.ConnectedItemChanged += OnSourceControllerConnectedItemChanged;
            ConnectionsController.Init(this);

            TransmitterMonitor.AllTransmittersChanged += TransmitterMonitor_AllTransmittersChanged;
            TransmitterMonitor.AuthorizedTransmitters.CollectionChanged += TransmitterMonitor_TransmittersCollectionChangedHandler;

            // Start processing of transmitter monitor messages.
            StartTransmitterMonitorProcessingThread();

            if (IsNetworkDetected)
            {
                // Activation is waited for synchronously, so InitSoftware blocks until the monitor
                // is active. With no network detected, the monitor is not activated here.
                TransmitterMonitor.ActivateAsync().Wait();
            }

            if (IsPointToPointModeEnabled)
            {
                LoginUser("p2pAdmin", "<P2P_PASSWORD>");
            }

            OSDViewModel = new OSDViewModel(LowLevelFrontEndSessionData);

            // Timer to save local settings to flash
            saveLocalSettingsTimer = new Timer(SaveLocalSettingsTimerCallback, null, Timeout.Infinite, Timeout.Infinite);

            // Load value saved in local storage
            localSettings = FileManager.Load<LocalSettings>();
            (int MinGain, int MaxGain, double MinGainInDb, double MaxGainInDb) extio3MicroGainRange = default, extio3LineInGainRange = default;
            (int MinVolume, int MaxVolume, double MinVolumeInDb, double MaxVolumeInDb) extio3HeadphoneVolumeRange = default, extio3LineOutVolumeRange = default;
            // Saved local settings are used only when they exist and the session has gain ranges
            // for the microphone and line-in inputs and volume ranges for the headphone and
            // line-out outputs; otherwise fresh settings are built.
            var validLocalSettings =
                localSettings != null &&
                LowLevelFrontEndSessionData.GainRangesByInputPortIndex.TryGetValue(LowLevelFrontEndSessionData.MicrophoneInputPortIndex, out extio3MicroGainRange) &&
                LowLevelFrontEndSessionData.GainRangesByInputPortIndex.TryGetValue(LowLevelFrontEndSessionData.LineInInputPortIndex, out extio3LineInGainRange) &&
                LowLevelFrontEndSessionData.VolumeRangesByOutputPortIndex.TryGetValue(LowLevelFrontEndSessionData.HeadphoneOutputPortIndex, out extio3HeadphoneVolumeRange) &&
                LowLevelFrontEndSessionData.VolumeRangesByOutputPortIndex.TryGetValue(LowLevelFrontEndSessionData.LineOutOutputPortIndex, out extio3LineOutVolumeRange);
            if (validLocalSettings)
            {
                bool checkMicrophoneGain = localSettings.AnalogAudioInSettings.MicrophoneGain <= extio3MicroGainRange.MaxGain && localSettings.AnalogAudioInSettings.MicrophoneGain >= extio3MicroGainRange.MinGain;
                bool checkLineGain = localSettings.AnalogAudioInSettings.LineInGain <= extio3LineInGainRange.MaxGain && localSettings.AnalogAudioInSettings.LineInGain >= extio3LineInGainRange.MinGain;
                bool checkHeadPhoneVol = localSettings.AnalogAudioOutSettings.HeadphoneVolume <= extio3HeadphoneVolumeRange.MaxVolume && localSettings.AnalogAudioOutSettings.HeadphoneVolume >= extio3HeadphoneVolumeRange.MinVolume;
                bool checkLineOutVol = localSettings.AnalogAudioOutSettings.LineOutVolume <= extio3LineOutVolumeRange.MaxVolume && localSettings.AnalogAudioOutSettings.LineOutVolume >= extio3LineOutVolumeRange.MinVolume;
                if (!(checkMicrophoneGain && checkLineGain && checkHeadPhoneVol  && checkLineOutVol ))
                {
                    localSettings.AnalogAudioInSettings.MicrophoneGain += extio3MicroGainRange.MinGain;
                    localSettings.AnalogAudioInSettings.LineInGain     += extio3LineInGainRange.MinGain;
                    localSettings.AnalogAudioOutSettings.HeadphoneVolume +=
                        extio3HeadphoneVolumeRange.MinVolume;
                    localSettings.AnalogAudioOutSettings.LineOutVolume    += extio3LineOutVolumeRange.MinVolume;
                }
            }
            else
            {
                // Fresh settings keep the types' default levels when audio is disabled. Otherwise
                // the headphone, line-out, microphone and line-in levels and mute flags come from
                // the session's per-port defaults.
                localSettings = new LocalSettings
                {
                    AnalogAudioOutSettings = new AnalogAudioOutSettings(),
                    AnalogAudioInSettings = new AnalogAudioInSettings()
                };

                if (!myCommonSettings.DisableAudio)
                {
                    var defaultVolumes = LowLevelFrontEndSessionData.DefaultVolumeByOutputPortIndex;
                    localSettings.AnalogAudioOutSettings.HeadphoneVolume = defaultVolumes[LowLevelFrontEndSessionData.HeadphoneOutputPortIndex].Volume;
                    localSettings.AnalogAudioOutSettings.HeadphoneMute = defaultVolumes[LowLevelFrontEndSessionData.HeadphoneOutputPortIndex].Muted;
                    localSettings.AnalogAudioOutSettings.LineOutVolume = defaultVolumes[LowLevelFrontEndSessionData.LineOutOutputPortIndex].Volume;
                    localSettings.AnalogAudioOutSettings.LineOutMute = defaultVolumes[LowLevelFrontEndSessionData.LineOutOutputPortIndex].Muted;

                    var defaultGains = LowLevelFrontEndSessionData.DefaultGainByInputPortIndex;
                    localSettings.AnalogAudioInSettings.MicrophoneGain = defaultGains[LowLevelFrontEndSessionData.MicrophoneInputPortIndex].Gain;
                    localSettings.AnalogAudioInSettings.MicrophoneMute = defaultGains[LowLevelFrontEndSessionData.MicrophoneInputPortIndex].Muted;
                    localSettings.AnalogAudioInSettings.LineInGain = defaultGains[LowLevelFrontEndSessionData.LineInInputPortIndex].Gain;
                    localSettings.AnalogAudioInSettings.LineInMute = defaultGains[LowLevelFrontEndSessionData.LineInInputPortIndex].Muted;
                }
            }

            // When absent, monitor settings get one entry per video output in PortIndex order,
            // each with the default orientation; video outputs at indexes 2 and 0 give entries for
            // 0 then 2.
            if (localSettings.MonitorsSettings == null)
            {
                var outputPortIndexes = CommonInformation?
                    .OutputsInformation
                    .Where(c => c.AVSupport.HasFlag(AVCombination.Video))
                    .OrderBy(o => o.PortIndex)
                    .ToArray();
                localSettings.MonitorsSettings = outputPortIndexes
                    .Select(output => new MonitorSettings
                    {
                        PortIndex = output.PortIndex,
                        Orientation = default(MonitorOrientation)
                    })
                    .ToArray();
            }

            OSDViewModel.LocalSettingsViewModel.PropertyChanged += LocalSettingsChangedHandler;
            OSDViewModel.LocalSettingsViewModel.UpdateViewModelWithSettings(localSettings);

            // Reset the connection file
            WriteCurrentConnectionFile(false);

            BootMark = ServicesHelper.Instance.Init(this, this, null);

            RS232Controller.StartRS232ProcesssingThread(CommonInformation.DeviceType);
            RS232Controller.SetSettings(receiverSettings.Rs232);

            // From here on, BasicInit and InitSoftware return at once; the flag is set before the
            // auto-login event and the change notifications below.
            isReceiverInitialized = true;

            // Verify that we start with known keyboard layout and locale, this should not be necessary, but for safety.
            UpdateKeyboardLanguageInformation(LanguageHelper.GetCurrentLocale(), KeyboardLayoutHelper.GetCurrentLayout());

            // Update login credentials and auto login when receiver is initialized
            if (string.IsNullOrWhiteSpace(autoLoginUserName))
            {
                // A null, empty or whitespace-only auto-login name reports Disabled; any other
                // name reports Enabled.
                AutoLoginChanged?.Invoke(this, new EventArgs<AutoLoginChange>(AutoLoginChange.Disabled));
            }
            else
            {
                AutoLoginChanged?.Invoke(this, new EventArgs<AutoLoginChange>(AutoLoginChange.Enabled));
            }

            SignalReceiverInfoChanged();
            SignalReceiverSettingsChanged();
            ReportCommonInfoChanged();
            ReportCommonSettingsChanged();
            ReportCommonSettingsChangedAutonomously();

            NetworkController.StartConsumingIpChangeProcesssingThread();

            UpdateLoginScreen();

            return true;
        }

        /// <summary>
        /// Returns at once. A thread-pool item polls the app host on loopback port 8080 up to 50
        /// times, then tries automatic login whether or not the host confirmed it is ready.
        /// </summary>
        public void CompleteInitWhenAppHostIsReady()
        {
            bool isAppHostReady = false;
            const int retryCountMax = 50;
            int retryCount = 0;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                do
                {
                    try
                    {
                        // Each attempt has a 750 ms timeout, and any exception, such as a refused
                        // connection, counts as not ready.
                        using (var client = new JsonServiceClient("http://127.0.0.1:8080/"))
                        {
                            client.AlwaysSendBasicAuthHeader = true;
                            client.Timeout = TimeSpan.FromMilliseconds(750);
                            client.CaptureSynchronizationContext = false;
                            client.HandleCallbackOnUiThread = false;
                            isAppHostReady = client.Get<bool>(new RetrieveAppHostInitRequest());
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    // The 500 ms sleep runs even after a successful reply, so the logged
                    // retryCount is at least 1. The worst case is about 50 × (0.75 + 0.5) s = 62.5
                    // s before login.
                    Thread.Sleep(TimeSpan.FromMilliseconds(500));
                    retryCount++;
                } while (!isAppHostReady && retryCount < retryCountMax);

                if (!isAppHostReady)
                {
                    Log.Warn("Trying automatic login without confirmation that the app host is initialized.");
                }
                else
                {
                    Log.Info($"Trying automatic login when app host is ready after {retryCount} retries.");
                }

                AutomaticLogin();
            });
        }

        /// <summary>
        /// Blocks the caller while the monitor deactivates, restarts it, then logs in again with
        /// the stored credentials of the logged-in user.
        /// </summary>
        public void RestartMonitor()
        {
            // deactivate before restart
            TransmitterMonitor.DeactivateAsync().Wait();

            TransmitterMonitor.RestartMonitor();

            // After restart of monitor, we have to login in order to get status
            LoginUser(loggedInUserCredentials.UserName, loggedInUserCredentials.Password);

            Log.Debug("Monitoring restarted.");
        }

        /// <summary>
        /// Each getter returns a deep clone, so callers can change the copy without touching the
        /// receiver's own objects. The two locked ones hold the same lock the matching writers use.
        /// </summary>
        public RxInformation GetRxInformation()
        {
            lock (receiverInformationSyncLock)
            {
                return receiverInformation.DeepClone() as RxInformation;
            }
        }

        public RxSettings GetRxSettings()
        {
            lock (receiverSettingsSyncLock)
            {
                // Returns null before BasicInit has created receiverSettings.
                return receiverSettings?.DeepClone() as RxSettings;
            }
        }

        public LocalSettings GetLocalSettings()
        {
            return localSettings.DeepClone() as LocalSettings;
        }

        /// <summary>
        /// The OSD is hidden only when the connection succeeds, so after a failed attempt the OSD
        /// stays as it was.
        /// </summary>
        public AggregateResult RemoteConnectToTx(string transmitterSerialNumber)
        {
            Log.Debug("RemoteConnectToTx: establish connection to Tx=" + transmitterSerialNumber);

            var result = ConnectionsController.Connect(transmitterSerialNumber, false, false, true);
            if (result.IsSuccess)
            {
                HideOSD();
            }

            return result;
        }

        public AggregateResult RemoteConnect(string connectionId)
        {
            Log.Debug("RemoteConnect: establish connection to ID=" + connectionId);

            var result = ConnectionsController.Connect(connectionId);
            if (result.IsSuccess)
            {
                HideOSD();
            }

            return result;
        }

        public AggregateResult RemoteSwitchToTx(string transmitterSerialNumber)
        {
            var result = ConnectionsController.Connect(transmitterSerialNumber, false, false, true);
            // Unlike RemoteConnectToTx, a successful switch leaves the OSD up when it was opened
            // with the hotkey.
            if (result.IsSuccess && !isOsdShownWithHotKey)
            {
                HideOSD();
            }

            return result;
        }

        public AggregateResult RemoteSwitch(string connectionId)
        {
            Log.Debug($"Switching connection to {connectionId}");

            var result = ConnectionsController.Connect(connectionId);
            // As in RemoteSwitchToTx, an OSD opened with the hotkey stays visible after a
            // successful switch.
            if (result.IsSuccess && !isOsdShownWithHotKey)
            {
                HideOSD();
            }

            return result;
        }

        public AggregateResult RemoteConnect(ConnectionMapping connectionMapping)
        {
            // A null mapping, a null layout dictionary or an empty one is rejected with
            // WrongInputParameter before any connection attempt.
            if ((connectionMapping?.DisplayOutputLayoutById?.Count ?? 0) == 0)
            {
                return new AggregateResult(ResultValue.WrongInputParameter);
            }

            var result = ConnectionsController.Connect(connectionMapping);
            if (result.IsSuccess)
            {
                HideOSD();
            }

            return result;
        }

        public AggregateResult RemoteDisconnect()
        {
            var result = ConnectionsController.Disconnect();

            // The OSD is shown whatever Disconnect returned.
            ShowOSD();

            return result;
        }

        /// <summary>
        /// Always reports Success; the AV controller's outcome is not checked.
        /// </summary>
        public Result SetMonitorsPowerSavingState(bool enter)
        {
            if (enter)
            {
                mediaController.EnterMonitorsPowerSaving();
            }
            else
            {
                mediaController.LeaveMonitorsPowerSaving();
            }

            return new Result(ResultValue.Success);
        }

        /// <summary>
        /// Clears the hotkey flag even with no current connection, and in that case the OSD is not
        /// hidden.
        /// </summary>
        public void HideOSD()
        {
            using (new IntervalWatch())
            {
                isOsdShownWithHotKey = false;
                if (currentConnection != null)
                {
                    mediaController.HideOSD();
                }
            }
        }

        /// <summary>
        /// Accepts a null mediaController, so it is harmless before BasicInit builds the AV
        /// controller, for example from the PhysicalMonitorsLayout setter.
        /// </summary>
        public void ShowOSD()
        {
            using (new IntervalWatch())
            {
                mediaController?.ShowOSD();
            }
        }

        /// <summary>
        /// Unlike ShowOSD, this and CaptureDisplayOutputCompositors need mediaController to exist
        /// already.
        /// </summary>
        public void CaptureOSD()
        {
            mediaController.CaptureOSD();
        }

        public void CaptureDisplayOutputCompositors(bool hideVirtualScreen)
        {
            mediaController.CaptureDisplayOutputCompositors(hideVirtualScreen);
        }
    }
}
