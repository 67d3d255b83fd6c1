/*
 * Runs the transmitter side of the unit. Init builds the hardware, USB and capture controllers and
 * applies saved settings. After that, receivers pre-connect, connect as owner or guest, and
 * disconnect through methods serialized by operationSyncLock. Per-receiver state lives in the
 * receivers list and in keep-alive timers, whose timeouts tear connections down. EDIDs per input
 * are merged from receiver monitors and fixed user choices, applied to hardware and mirrored to
 * files. Information and settings are published as deep clones through two events, and only once
 * isTransmitterInitialized is set, which the internal connection methods also require.
 */
using AppAndDevice;
using EdidParser;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using log4net;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Device;
using Utilities.Internal.Shared;
using static Solnerel.Device.NativeMethods;

namespace Solnerel.Tx
{
    /// <summary>
    /// Receivers are keyed by serial number. The first non-guest to connect owns the unit and
    /// controls EDIDs, RS-232 and the displayed user name. Later receivers connect as guests, and
    /// their rights follow TxSettings.GuestConstraint.
    /// </summary>
    public class Transmitter : Extio3Device, IWebControllerTransmitter, IDisposable
    {
        /// <summary>
        /// Raised by SignalTransmitterInfoChanged with a deep clone of TxInformation, and only
        /// after Init, so handlers can keep the argument without locking.
        /// </summary>
        public event EventHandler<AppAndDevice.EventArgs<TxInformation>> TransmitterInformationChanged;
        /// <summary>
        /// Raised after Init with a deep clone of TxSettings, when Tx settings are supplied to
        /// SetSettings and when default multicast addresses are generated.
        /// </summary>
        public event EventHandler<AppAndDevice.EventArgs<TxSettings>> TransmitterSettingsChanged;

        /// <summary>
        /// File names are the input index plus this suffix, so input 1 maps to a file named 1.bin
        /// in each folder.
        /// </summary>
        private const string EdidFileSuffix = ".bin";
        /// <summary>
        /// Holds the last applied EDID for every input. SaveEDIDSettingsToFile rewrites a file here
        /// for each input, writing the empty EDID when none is known.
        /// </summary>
        private const string CachedEdidFolderLocation = "/rw/config/monitors/cached/";
        /// <summary>
        /// Holds an EDID file for an input only while that input is fixed. At load time, a file
        /// here together with a cache file makes the input fixed.
        /// </summary>
        private const string FixedEdidFolderLocation = "/rw/config/monitors/fixed/";

        /// <summary>
        /// Guards transmitterInformation. SignalTransmitterInfoChanged clones under this lock and
        /// raises the event after releasing it, so handlers never run while it is held by that
        /// path.
        /// </summary>
        private readonly object transmitterInformationSyncLock = new object();
        /// <summary>
        /// Guards transmitterSettings. SetSettings holds it while comparing and copying Tx fields,
        /// and every settings clone is taken under it.
        /// </summary>
        private readonly object transmitterSettingsSyncLock = new object();
        /// <summary>
        /// The last EdidData that UpdateInputEdids finished applying. SetFixedEDIDSettings
        /// reapplies it after the fixed map changes, when nothing is pending.
        /// </summary>
        private EdidData lastEdidData;
        /// <summary>
        /// Non-null only while an UpdateInputEdids pass is applying EDIDs. It is only swapped
        /// through Interlocked, and newer callers overwrite it so the running pass picks up their
        /// data next.
        /// </summary>
        private EdidData pendingEdidData;
        /// <summary>
        /// Current state published to observers: connected owner and guests, stream presence per
        /// input, fixed EDID views and thumbnail revisions.
        /// </summary>
        private TxInformation transmitterInformation;
        /// <summary>
        /// Live Tx settings. SetSettings updates fields in place, and
        /// OverrideDefaultMulticastAddesses replaces the multicast list once.
        /// </summary>
        private TxSettings transmitterSettings;
        /// <summary>
        /// Grants and tears down USB links per receiver serial number, and reports host
        /// connectivity that drives the LEDs.
        /// </summary>
        private UsbXmslController usbController;
        /// <summary>
        /// Owns capture, streaming, client connections, thumbnails and the audio back channel. It
        /// is null until Init creates it, which is why several callers use the null-conditional
        /// operator.
        /// </summary>
        private AVController mediaController;
        /// <summary>
        /// Exists while a network is detected. It is destroyed on network loss, on IP restarts and
        /// on a fail-secure session drop, and recreated when the network is back or recovery
        /// completes.
        /// </summary>
        private XNetServer dedicatedNetChannelServer;

        /// <summary>
        /// Holds one entry per receiver serial number. An entry is added by pre-connection or
        /// connection, and removed only once the receiver is neither pre-connected nor connected.
        /// Guarded by receiversInfoSyncLock.
        /// </summary>
        private readonly List<ReceiverInfo> receivers = new List<ReceiverInfo>();
        private readonly object receiversInfoSyncLock = new object();

        /// <summary>
        /// Serializes connection, disconnection, EDID override, settings and failure handling.
        /// Queued teardowns take it from worker threads. Keep-alive timeouts use TryEnter, so a
        /// busy lock makes them skip a round instead of waiting.
        /// </summary>
        private readonly object operationSyncLock = new object();

        /// <summary>
        /// One keep-alive timer per known receiver serial number, guarded by receiversInfoSyncLock.
        /// The 25 is only the initial capacity.
        /// </summary>
        private Dictionary<string, KeepAliveContext> aliveReceiversBySerial =
            new Dictionary<string, KeepAliveContext>(25);

        /// <summary>
        /// Set by Dispose(bool), so a second call returns at once.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// EDID settings per input index, for fixed and non-fixed inputs alike. Non-fixed entries
        /// are overwritten from the owner receiver's monitors. Fixed entries change only through
        /// SetFixedEDIDSettings.
        /// </summary>
        private Dictionary<int, EdidSettings> fixedEdidSettingsByDisplayPortIndex;
        private readonly object fixedEdidSettingsByDisplayPortIndexSyncLock = new object();
        /// <summary>
        /// Set near the end of Init. Until then, the internal connection methods return
        /// TransmitterNotReady, events stay silent, SetSettings does not rebuild streaming, and a
        /// display-mode change does not mark a reboot as pending.
        /// </summary>
        private bool isTransmitterInitialized;
        /// <summary>
        /// True when Init found no saved settings. The first network-up event then replaces the
        /// multicast list with generated defaults and clears the flag.
        /// </summary>
        private bool needToOverrideDefaultMulticastAddesses;
        private static readonly Log4NetExt Log = new Log4NetExt(LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));
        /// <summary>
        /// User name from the latest connection attempt. It is kept even while ShowConnectedUser is
        /// off, so SetSettings can show it when the setting is turned on.
        /// </summary>
        private string pendingConnectedUsername = string.Empty;
        /// <summary>
        /// Maps a net server module handle to the input index whose stream it serves, so a later
        /// not-ready event for that handle clears the right stream.
        /// </summary>
        private Dictionary<ulong, int> activateNetServers = new Dictionary<ulong, int>();
        /// <summary>
        /// True while any listed receiver runs in P2P or FiberNode mode. Streaming then binds to
        /// the interface's IPv4 address instead of its interface ID.
        /// </summary>
        private bool swapInterfaceIdWithAddress;
        /// <summary>
        /// Address of an owner dropped by keep-alive timeout whose bonding target is still in
        /// place. It is removed when a different owner connects.
        /// </summary>
        private string bondingTargetToFlush = string.Empty;

        /// <summary>
        /// Does no work beyond the base constructor. Init must run before the unit can handle
        /// receivers.
        /// </summary>
        public Transmitter() : base(DeviceType.Tx)
        {
        }

        /// <summary>
        /// Finalizer path. Dispose(false) skips detaching handlers and disposing controllers; it
        /// only marks the object disposed and disposes the base.
        /// </summary>
        ~Transmitter()
        {
            Dispose(false);
        }

        /// <summary>
        /// Matches the signature of UpdatePreviewsRevision, which Init hands to AVController as the
        /// callback invoked with the input whose thumbnail changed.
        /// </summary>
        public delegate void UpdatePreviewsRevisionCallBack(int portIndex);

        /// <summary>
        /// Returns true when already initialized or when setup finishes, and false only when
        /// DeviceInit fails, which leaves the unit uninitialized. The order matters: EDIDs load
        /// before hardware setup, and saved settings apply before controllers are built from
        /// settings clones. Handlers attach before event threads start, and the initialized flag is
        /// set before the first reports. A successful first call blocks for at least 3 seconds
        /// because of the final pause.
        /// </summary>
        public bool Init()
        {
            if (isTransmitterInitialized)
            {
                return true;
            }

            // Each first successful Init creates a new information object. The thumbnail revision
            // map starts with room for four inputs.
            transmitterInformation = new TxInformation();
            transmitterInformation.ConnectedGuestReceiverUuids = new HashSet<string>();
            transmitterInformation.ThumbnailRevisionByInput = new Dictionary<int, ulong>(4);

            // Saved settings are loaded before DeviceInit, but applied only once inputs and
            // controllers exist.
            var savedSettings =
                SettingsFileManager.Instance.Load<TxSavedSettings>(null);
            // With no saved settings the default multicast addresses are generated later, the
            // first time the network comes up.
            needToOverrideDefaultMulticastAddesses = savedSettings == null;

            // Point-to-point mode defaults to off when there are no saved settings.
            if (!DeviceInit(savedSettings?.IsPointToPointModeEnabled ?? false))
            {
                return false;
            }

            // This handler only logs content key events and does not change transmitter state.
            ContentKeyController.ContentKeyStatusChanged +=
                ContentKeyController_ContentKeyStatusChangedHandler;

            // Loading creates missing folders and may report a missing cache file or a cache that
            // differs from the fixed file. The map is then written back at once, so both folders
            // match it.
            lock (fixedEdidSettingsByDisplayPortIndexSyncLock)
            {
                bool needsMigration = false;
                fixedEdidSettingsByDisplayPortIndex = LoadEDIDSettingsFromFile(ref needsMigration);
                if (needsMigration)
                {
                    SaveEDIDSettingsToFile(fixedEdidSettingsByDisplayPortIndex);
                }
            }

            // UpdateFixedEdidInformation stores the loaded EDIDs in transmitterInformation. Its
            // event is suppressed because the initialized flag is still false.
            InitHardwareComponents();
            UpdateFixedEdidInformation();

            // Settings and stream arrays are sized by the input count. Each input's PortIndex is
            // used as an array index, so it must be below that count.
            transmitterSettings = new TxSettings(CommonInformation.InputsInformation.Length);
            transmitterInformation.StreamsInformation = new StreamInformation[CommonInformation.InputsInformation.Length];
            foreach (var input in CommonInformation.InputsInformation)
            {
                (int gain, double gainInDb, bool useDefault) defaultInputGain;
                // Inputs without a front-end default keep whatever gain they already had.
                if (LowLevelFrontEnd.DefaultGainByInputPortIndex.TryGetValue(
                    input.PortIndex,
                    out defaultInputGain))
                {
                    input.Audio.CurrentGain = defaultInputGain.gain;
                    input.Audio.CurrentGainInDb = defaultInputGain.gainInDb;
                }

                if (input.AVSupport.HasFlag(AVCombination.Video))
                {
                    // Only video inputs get a thumbnail revision counter, starting at 0.
                    transmitterInformation.ThumbnailRevisionByInput[input.PortIndex] = 0;
                }

                transmitterInformation.StreamsInformation[input.PortIndex] = new StreamInformation()
                {
                    PortIndex = input.PortIndex,
                    IsPresent = false
                };
            }

            // The global previews revision starts at 0 and rises with every thumbnail update from
            // any input.
            transmitterInformation.PreviewsRevision = 0;

            // Without saved settings nothing is applied here. The defaults from the new TxSettings
            // remain, and the multicast list is generated on the first network up.
            if (savedSettings != null)
            {
                // Button and power-recovery values come from hardware, overriding the saved file.
                if (CommonInformation.Components.HasFlag(UnitComponents.Button))
                {
                    savedSettings.CommonSettings.DisablePowerButton =
                        !LowLevelFrontEnd.IsPowerButtonEnabled();
                    savedSettings.CommonSettings.PowerRecoveryPolicy =
                        LowLevelFrontEnd.GetPowerRecoveryPolicy();
                }
                if (CommonInformation.Components.HasFlag(UnitComponents.Rs232))
                {
                    CommonSettings.EnableWakeOnLan = LowLevelFrontEnd.IsWakeOnLanEnabled();
                }
                // Audio is saved as disabled whenever master audio is not enabled, whatever the
                // file said.
                savedSettings.CommonSettings.DisableAudio = !MasterAudio.IsEnabled();
                // Applied before isTransmitterInitialized is set, so no reboot is scheduled for
                // advanced display modes and no events fire.
                SetSettings(savedSettings.CommonSettings, savedSettings.TxSettings);
            }

            RS232Controller.StartRS232ProcesssingThread(CommonInformation.DeviceType);

            // The USB controller is created only after the saved settings apply. SetSettings
            // during Init can reach guest handling, but the receiver list is still empty then, so
            // no USB call is made.
            usbController = new UsbXmslController(
                LowLevelFrontEndSessionData.Session,
                UuidAddressInterdependencyController,
                LowLevelFrontEnd);
            usbController.HostConnectivityChanged += UsbController_HostConnectivityChanged;
            usbController.Start();

            // The clones are taken after the saved settings were applied, so capture starts with
            // the stored Tx settings and the current input and output descriptions.
            var commonInformation = GetCommonInformationClone();
            var commonSettings = GetCommonSettingsClone();
            var txSettings = GetTxSettingsClone();

            // The native frame decimation option is set once here from the advanced display modes
            // flag in the settings clone.
            NativeMethods.XtoEdid_SetFrameDecimationOption(txSettings.IsAdvancedDisplayModesEnabled);

            // UpdatePreviewsRevision is the callback through which capture reports each thumbnail
            // update for an input.
            mediaController = new AVController(
                LowLevelFrontEndSessionData.Session,
                commonInformation.InputsInformation,
                commonInformation.OutputsInformation,
                commonInformation.SerialNumber,
                UpdatePreviewsRevision,
                txSettings,
                IsPointToPointModeEnabled);
            mediaController.StartCapture();

            ServicesHelper.Instance.Init(this, null, this);

            // Front-end handlers are attached before its event processing threads are started.
            LowLevelFrontEnd.VinCableDetected += LowLevelFrontEnd_VinCableDetectedHandler;
            LowLevelFrontEnd.InputSignalChanged += LowLevelFrontEnd_InputSignalChangedHandler;
            LowLevelFrontEnd.AudioGlitchDetected += LowLevelFrontEnd_AudioGlitchDetectedEventHandler;
            LowLevelFrontEnd.NetServerIsReady += LowLevelFrontEnd_NetServerIsReadyHandler;
            LowLevelFrontEnd.StoppedOnFailure += LowLevelFrontEnd_StoppedOnFailureHandler;
            LowLevelFrontEnd.StartLowLevelEventProcessingThreads();

            // Set before the initial reports. The Signal methods return without doing anything
            // until this is true.
            isTransmitterInitialized = true;
            // The four reports publish common info, common settings, Tx info and Tx settings, in
            // that order.
            ReportCommonInfoChanged();
            ReportCommonSettingsChanged();
            SignalTransmitterInfoChanged();
            SignalTransmitterSettingsChangedAutonomously();

            // The IP-change processing thread starts only after a fixed 3 s pause following the
            // initial reports.
            Thread.Sleep(TimeSpan.FromSeconds(3));
            NetworkController.StartConsumingIpChangeProcesssingThread();

            return true;
        }

        /// <summary>
        /// Waits, on a thread-pool thread, until the web API started after Init answers that its
        /// host is initialized. The transmitter has no automatic login to run then, so the outcome
        /// is only logged.
        /// </summary>
        public void CompleteInitWhenAppHostIsReady()
        {
            // Up to 50 tries are made, each with a 750 ms request timeout and a 500 ms pause after
            // a failure, so the worker gives up after roughly a minute. The locals are captured by
            // the closure and touched only by the worker thread.
            bool isAppHostReady = false;
            const int retryCountMax = 50;
            int retryCount = 0;
            // Returns at once. The polling runs on a thread-pool thread, and the caller gets no
            // result.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                do
                {
                    try
                    {
                        using (var client = new JsonServiceClient("http://127.0.0.1:8080/"))
                        {
                            client.Timeout = TimeSpan.FromMilliseconds(750);
                            // The request goes to the local web API. Any exception, including a
                            // timeout, counts as not ready, and the loop continues.
                            isAppHostReady = client.Get<bool>(new Solnerel.ServiceInterface.WebServiceModel.RetrieveAppHostInitRequest());
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    if (!isAppHostReady)
                    {
                        Thread.Sleep(TimeSpan.FromMilliseconds(500));
                    }
                    // The count includes the successful try, so an answer to the first request
                    // logs 1 try.
                    retryCount++;
                } while (!isAppHostReady && retryCount < retryCountMax);

                if (!isAppHostReady)
                {
                    Log.Warn("The app host did not confirm that it is initialized.");
                }
                else
                {
                    Log.Info($"App host is ready after {retryCount} tries.");
                }
            });
        }

        /// <summary>
        /// Deep copy taken under the information lock, so callers can read it freely while the live
        /// object keeps changing.
        /// </summary>
        public TxInformation GetTxInformationClone()
        {
            lock (transmitterInformationSyncLock)
            {
                return transmitterInformation.DeepClone() as TxInformation;
            }
        }

        /// <summary>
        /// Deep copy taken under the settings lock. SetSettings and the settings event use it to
        /// hand out settings that later calls cannot alter.
        /// </summary>
        public TxSettings GetTxSettingsClone()
        {
            lock (transmitterSettingsSyncLock)
            {
                return transmitterSettings.DeepClone() as TxSettings;
            }
        }

        /// <summary>
        /// Accepts the pre-connection from receiver.
        /// </summary>
        /// <param name="receiverIpAddress">The receiver IP address.</param>
        /// <param name="receiverSerialNumber">The receiver serial number.</param>
        /// <param name="usbDevices">The USB devices.</param>
        /// <returns>
        /// A AggregateResult containing the results of the operation
        /// </returns>
        public AggregateResult AcceptPreConnectionFromRx(
            string receiverIpAddress,
            string receiverSerialNumber,
            List<USBDeviceInfo> usbDevices,
            long currentReceiverBootMark)
        {
            using (new IntervalWatch())
            {
                lock (operationSyncLock)
                {
                    // The allow list is bypassed in point-to-point mode.
                    if (!IsPointToPointModeEnabled && !IsUnitAllowed(receiverSerialNumber))
                    {
                        return new AggregateResult(ResultValue.RxRefused, nameof(AcceptPreConnectionFromRx), "Receiver not found in transmitter's white list");
                    }

                    // The first Ethernet interface marked in use gives the interface name for USB,
                    // or an empty string when none is in use.
                    var transmitterNetworkInterfaceName = GetCommonInformationClone()?.EthernetInterfaces
                        ?.FirstOrDefault((i) => i?.InUse ?? false)?.InterfaceID ?? string.Empty;

                    // The allow-list check and the internal work run under the same lock. A
                    // concurrent settings change therefore cannot remove the receiver between
                    // them.
                    return AcceptPreConnectionFromRxInternal(
                        receiverIpAddress,
                        receiverSerialNumber,
                        transmitterNetworkInterfaceName,
                        usbDevices,
                        currentReceiverBootMark,
                        true);
                }
            }
        }

        /// <summary>
        /// Accepts the connection from RX.
        /// </summary>
        /// <param name="receiverIpAddress">The receiver IP address.</param>
        /// <param name="receiverSerialNumber">The receiver serial number.</param>
        /// <param name="receiverUserName">Name of the receiver user.</param>
        /// <param name="videoOutputInfoByOutputIndex">Info about capabilities of video outputs.</param>
        /// <param name="decodeBudget">Budget to give to decoder thread (CPU percentage).</param>
        /// <param name="usbDevices">The USB devices connected to the Rx.</param>
        /// <param name="isRs232Enabled">Is the Rx's RS232 enabled to be used.</param>
        /// <param name="basePortLowerBound">The multicast base port lower bound.</param>
        /// <param name="netChannelBasePort">The multicast base port.</param>
        /// <returns>
        /// A AggregateResult containing the results of the operation
        /// </returns>
        public AggregateResult AcceptConnectionFromRx(
            string receiverIpAddress,
            string receiverSerialNumber,
            string receiverUserName,
            string receiverFriendlyName,
            int basePortLowerBound,
            Dictionary<int, VideoOutputInformation> videoOutputInfoByOutputIndex,
            int decodeBudget,
            List<USBDeviceInfo> usbDevices,
            bool isRs232Enabled,
            OperationalMode operationalMode,
            out bool isConnectedAsGuest,
            out bool canConnectUsbDevices,
            out int netChannelBasePort)
        {
            using (new IntervalWatch())
            {
                lock (operationSyncLock)
                {
                    // On refusal, the out parameters are set to false and 0 here, because the
                    // internal method that normally assigns them is not reached.
                    if (!IsPointToPointModeEnabled && !IsUnitAllowed(receiverSerialNumber))
                    {
                        isConnectedAsGuest = false;
                        canConnectUsbDevices = false;
                        netChannelBasePort = 0;
                        return new AggregateResult(ResultValue.RxRefused, nameof(AcceptConnectionFromRx), "Receiver not found in transmitter's white list");
                    }
                    // Runs synchronously, so the caller learns at once whether it became owner or
                    // guest and which net channel port to use.
                    return AcceptConnectionFromRxInternal(
                        receiverIpAddress,
                        receiverSerialNumber,
                        receiverUserName,
                        basePortLowerBound,
                        videoOutputInfoByOutputIndex,
                        decodeBudget,
                        usbDevices,
                        isRs232Enabled,
                        operationalMode,
                        true,
                        out isConnectedAsGuest,
                        out canConnectUsbDevices,
                        out netChannelBasePort);
                }
            }
        }

        /// <summary>
        /// Accepts the disconnection from Rx.
        /// </summary>
        /// <param name="receiverIpAddress">The receiver IP address.</param>
        /// <param name="receiverSerialNumber">The receiver serial number.</param>
        /// <param name="onlyMarkUsbAsDisconnected">Only tear down USB without caring of video/audio</param>
        /// <returns>
        /// A AggregateResult containing the results of the operation
        /// </returns>
        public AggregateResult AcceptDisconnectionFromRx(
            string receiverIpAddress,
            string receiverSerialNumber,
            bool onlyMarkUsbAsDisconnected)
        {
            using (new IntervalWatch())
            {
                lock (operationSyncLock)
                {
                    if (!IsPointToPointModeEnabled && !IsUnitAllowed(receiverSerialNumber))
                    {
                        return new AggregateResult(ResultValue.Error, nameof(AcceptDisconnectionFromRx), "Receiver not found in transmitter's white list");
                    }
                    // The disconnection is queued, so the caller gets OK before the teardown runs.
                    // The worker blocks on operationSyncLock until the current holder releases it.
                    ThreadPool.QueueUserWorkItem((_) =>
                    {
                        lock (operationSyncLock)
                        {
                            // The internal result is discarded, so a failure such as an already
                            // disconnected receiver never reaches the caller.
                            AcceptDisconnectionFromRxInternal(
                                receiverIpAddress,
                                receiverSerialNumber,
                                onlyMarkUsbAsDisconnected,
                                true);
                        }
                    });
                    return new AggregateResult(ResultValue.OK, nameof(AcceptDisconnectionFromRx));
                }
            }
        }

        /// <summary>
        /// Accepts the pre connection tear down from Rx.
        /// </summary>
        /// <param name="receiverIpAddress">The receiver IP address.</param>
        /// <param name="receiverSerialNumber">The receiver serial number.</param>
        /// <returns>
        /// A AggregateResult containing the results of the operation
        /// </returns>
        public AggregateResult AcceptPreConnectionTearDownFromRx(
            string receiverIpAddress,
            string receiverSerialNumber)
        {
            using (new IntervalWatch())
            {
                lock (operationSyncLock)
                {
                    if (!IsPointToPointModeEnabled && !IsUnitAllowed(receiverSerialNumber))
                    {
                        return new AggregateResult(ResultValue.Error, nameof(AcceptPreConnectionTearDownFromRx), "Receiver not found in transmitter's white list");
                    }
                    // As with disconnection, OK only means the teardown was queued.
                    ThreadPool.QueueUserWorkItem((_) =>
                    {
                        lock (operationSyncLock)
                        {
                            AcceptPreConnectionTearDownFromRxInternal(
                                receiverIpAddress,
                                receiverSerialNumber,
                                true);
                        }
                    });
                    return new AggregateResult(ResultValue.OK, nameof(AcceptPreConnectionTearDownFromRx));
                }
            }
        }

        /// <summary>
        /// Only the current owner can change the input EDIDs. For example, if receiver A owns the
        /// unit and B is a guest, B is refused because it differs from ConnectedReceiverUuid. If
        /// there is no owner at all, the first check passes, but hasHostControl is false and the
        /// result is Error.
        /// </summary>
        public AggregateResult UpdateEdidOverrideFromRx(
            string receiverIpAddress,
            string receiverSerialNumber,
            Dictionary<int, VideoOutputInformation> videoOutputInfoByOutputIndex,
            int decodeBudget)
        {
            lock (operationSyncLock)
            {
                // Refused when another receiver is recorded as connected owner. Accepted from a
                // non-owner only if it is also not the Connected non-guest in the list.
                if ((!IsPointToPointModeEnabled && !IsUnitAllowed(receiverSerialNumber)) ||
                    (!string.IsNullOrEmpty(transmitterInformation.ConnectedReceiverUuid)
                    && receiverSerialNumber != transmitterInformation.ConnectedReceiverUuid))
                {
                    return new AggregateResult(ResultValue.RxRefused);
                }

                bool hasHostControl = false;
                lock (receiversInfoSyncLock)
                {
                    ReceiverInfo connectionOwnerReceiver = receivers.Find(
                        (r) => r.ConnectionState == ConnectionState.Connected && !r.IsGuest);
                    hasHostControl = connectionOwnerReceiver != null && connectionOwnerReceiver.SerialNumber == receiverSerialNumber;
                }

                if (hasHostControl)
                {
                    return UpdateEdidOverrideFromRxInternal(
                        receiverIpAddress,
                        receiverSerialNumber,
                        videoOutputInfoByOutputIndex,
                        decodeBudget);
                }
                else
                {
                    return new AggregateResult(ResultValue.Error);
                }
            }
        }

        /// <summary>
        /// Sets the settings.
        /// </summary>
        /// <param name="updatedCommonSettings">The updated settings.</param>
        /// <returns>The result of the SetSettings operation</returns>
        public Tuple<AggregateResult, CommonSettings, TxSettings> SetSettings(
            CommonSettings updatedCommonSettings,
            TxSettings updatedTxSettings)
        {
            // The whole update runs under operationSyncLock, so it cannot interleave with
            // connections, disconnections or failure handling.
            lock (operationSyncLock)
            {
                // When both arguments are null the call is rejected as incomplete, and the current
                // settings are still returned.
                if (updatedCommonSettings == null && updatedTxSettings == null)
                {
                    return Tuple.Create<AggregateResult, CommonSettings, TxSettings>(
                        new AggregateResult(ResultValue.OperationIncomplete, nameof(SetSettings), "updatedCommonSettings and updatedTxSettings are null"),
                        GetCommonSettingsClone(),
                        GetTxSettingsClone());
                }

                // Once a reboot is pending, every further settings change is rejected.
                if (ServicesHelper.Instance.IsRebootPending)
                {
                    return Tuple.Create<AggregateResult, CommonSettings, TxSettings>(
                        new AggregateResult(ResultValue.RebootPending, nameof(SetSettings), "Unable to apply settings - reboot pending"),
                        GetCommonSettingsClone(),
                        GetTxSettingsClone());
                }

                // Flags collected while comparing: whether to save the file, rebuild streaming,
                // refresh the username and thumbnail, and raise the settings event.
                bool modifiedTxSettings = false;
                bool didMulticastAddressesChange = false;
                bool shouldUpdatePreviewsRevision = false;
                bool shouldUpdateAdvancedDisplayModes = false;
                var results = new List<Result>();

                if (updatedCommonSettings != null)
                {
                    // Receivers dropped from the allowed list are disconnected and un-preconnected
                    // before the new list is applied.
                    if (updatedCommonSettings.AllowedUnits != null
                        && !updatedCommonSettings.AllowedUnits.SetEquals(
                        CommonSettings.AllowedUnits))
                    {
                        // The receivers to remove are the old allow list minus the new one. For
                        // example, old {A, B, C} and new {A, C} gives {B}. Adding units never
                        // disconnects anyone.
                        HashSet<string> rxToRemove =
                            new HashSet<string>(CommonSettings.AllowedUnits);
                        rxToRemove.ExceptWith(updatedCommonSettings.AllowedUnits);

                        foreach (var receiverUuidToRemove in rxToRemove)
                        {
                            ReceiverInfo foundReceiver = null;
                            lock (receiversInfoSyncLock)
                            {
                                foundReceiver =
                                    receivers.Find((rx) => rx.SerialNumber == receiverUuidToRemove);
                            }
                            if (foundReceiver != null)
                            {
                                if (foundReceiver.ConnectionState == ConnectionState.StreamEstablished
                                    || foundReceiver.ConnectionState == ConnectionState.Connected)
                                {
                                    // The public call queues the disconnect, so it completes after
                                    // SetSettings releases operationSyncLock.
                                    results.AddRange(AcceptDisconnectionFromRx(foundReceiver.Address, foundReceiver.SerialNumber, false).Results);
                                }
                                if (foundReceiver.IsPreConnected)
                                {
                                    // The pre-connection teardown is called directly, so it runs
                                    // now under the lock, unlike the queued disconnection above.
                                    results.AddRange(AcceptPreConnectionTearDownFromRxInternal(foundReceiver.Address, foundReceiver.SerialNumber, true).Results);
                                }
                            }
                        }
                    }

                    // The base class applies the common settings. As used here, Item1 carries
                    // results, Item3 says whether a save is needed and Item4 whether a reboot is
                    // required.
                    var xtioCommonSettingsTuple = base.SetSettings(updatedCommonSettings);
                    if (xtioCommonSettingsTuple != null)
                    {
                        if (xtioCommonSettingsTuple.Item1 != null)
                        {
                            results.AddRange(xtioCommonSettingsTuple.Item1.Results);
                        }
                        modifiedTxSettings |= xtioCommonSettingsTuple.Item3;
                        // A pending reboot, once set, stays set. It is only ORed here.
                        ServicesHelper.Instance.IsRebootPending |= xtioCommonSettingsTuple.Item4;
                    }
                }

                // Tx fields are compared and copied one by one under the settings lock. TxSettings
                // fields not named below are never taken from the update.
                if (updatedTxSettings != null)
                {
                    lock (transmitterSettingsSyncLock)
                    {
                        // Any change to addresses or routing counts as a streaming change, which
                        // restarts streaming after the save.
                        if (!updatedTxSettings.MulticastAddresses.SequenceEqual(
                                transmitterSettings.MulticastAddresses) ||
                            updatedTxSettings.RoutingScheme != transmitterSettings.RoutingScheme)
                        {
                            didMulticastAddressesChange = true;
                            modifiedTxSettings = true;
                            // Unicast ignores the address list, so the scheme is taken without
                            // validation.
                            if (updatedTxSettings.RoutingScheme == RoutingScheme.Unicast)
                            {
                                transmitterSettings.RoutingScheme = updatedTxSettings.RoutingScheme;
                            }
                            else
                            {
                                bool allAddressesAreInvalid = true;
                                // Only positions present in both lists are considered, and only
                                // real multicast addresses replace existing ones. Invalid entries
                                // keep their old value.
                                for (int i = 0;
                                    i < updatedTxSettings.MulticastAddresses.Count && i < transmitterSettings.MulticastAddresses.Count;
                                    i++)
                                {
                                    // For example, with current [a, b] and submitted [x, m], where
                                    // only m is a multicast address, the result is [a, m].
                                    // Submitted entries beyond the current list's length are
                                    // ignored.
                                    if (IPAddressStringHelper.IsMulticastIPAddress(updatedTxSettings.MulticastAddresses[i], false))
                                    {
                                        transmitterSettings.MulticastAddresses[i] =
                                            updatedTxSettings.MulticastAddresses[i];
                                        allAddressesAreInvalid = false;
                                    }
                                }
                                // If no submitted address was valid, the change is dropped,
                                // including the routing scheme. Later checks below can still set
                                // the flags again.
                                if (allAddressesAreInvalid)
                                {
                                    didMulticastAddressesChange = false;
                                    modifiedTxSettings = false;
                                }
                                else
                                {
                                    transmitterSettings.RoutingScheme =
                                        updatedTxSettings.RoutingScheme;
                                }
                            }
                        }
                        // Encryption, quality and congestion changes all need the stream rebuilt,
                        // so they reuse didMulticastAddressesChange.
                        if (updatedTxSettings.IsStreamEncrypted != transmitterSettings.IsStreamEncrypted)
                        {
                            didMulticastAddressesChange = true;
                            modifiedTxSettings = true;
                            transmitterSettings.IsStreamEncrypted = updatedTxSettings.IsStreamEncrypted;
                        }

                        if (updatedTxSettings.EncodingQuality != transmitterSettings.EncodingQuality)
                        {
                            didMulticastAddressesChange = true;
                            modifiedTxSettings = true;
                            transmitterSettings.EncodingQuality = updatedTxSettings.EncodingQuality;
                        }

                        if (updatedTxSettings.NetworkCongestionControl !=
                            transmitterSettings.NetworkCongestionControl)
                        {
                            didMulticastAddressesChange = true;
                            modifiedTxSettings = true;
                            transmitterSettings.NetworkCongestionControl =
                                updatedTxSettings.NetworkCongestionControl;
                        }

                        // A guest constraint change is applied to the current guests immediately
                        // and needs no stream rebuild.
                        if (updatedTxSettings.GuestConstraint != transmitterSettings.GuestConstraint)
                        {
                            transmitterSettings.GuestConstraint = updatedTxSettings.GuestConstraint;
                            UpdateRxGuestConnectionConstraint(transmitterSettings.GuestConstraint);
                            modifiedTxSettings = true;
                        }

                        if (updatedTxSettings.ShowConnectedUser != transmitterSettings.ShowConnectedUser)
                        {
                            shouldUpdatePreviewsRevision = true;
                            modifiedTxSettings = true;
                            transmitterSettings.ShowConnectedUser = updatedTxSettings.ShowConnectedUser;
                        }

                        if (updatedTxSettings.ShowPreviewsWhenUserConnected != transmitterSettings.ShowPreviewsWhenUserConnected)
                        {
                            shouldUpdatePreviewsRevision = true;
                            modifiedTxSettings = true;
                            transmitterSettings.ShowPreviewsWhenUserConnected = updatedTxSettings.ShowPreviewsWhenUserConnected;
                        }

                        if (updatedTxSettings.IsAdvancedDisplayModesEnabled != transmitterSettings.IsAdvancedDisplayModesEnabled)
                        {
                            modifiedTxSettings = true;
                            // After initialization this setting needs a reboot to take effect.
                            // During Init it is applied directly through
                            // XtoEdid_SetFrameDecimationOption.
                            if (isTransmitterInitialized)
                            {
                                ServicesHelper.Instance.IsRebootPending = true;
                            }
                            transmitterSettings.IsAdvancedDisplayModesEnabled = updatedTxSettings.IsAdvancedDisplayModesEnabled;
                        }
                    }

                    // Settings-changed is signalled whenever Tx settings were supplied, even if
                    // nothing differed.
                    shouldUpdateAdvancedDisplayModes = true;
                }

                // The saved file combines common and Tx settings with the point-to-point flag,
                // read back as clones after all changes were applied.
                if (modifiedTxSettings)
                {
                    var txSavedSettings = new TxSavedSettings(
                        GetCommonSettingsClone(),
                        GetTxSettingsClone(),
                        IsPointToPointModeEnabled);
                    SettingsFileManager.Instance.Save(txSavedSettings);
                }

                if (shouldUpdatePreviewsRevision)
                {
                    // The username and thumbnail follow the new flags only while an owner is
                    // connected. Without one, the name is cleared and the live capture is shown.
                    bool hasHostControl = receivers.Find(
                         (r) => r.ConnectionState == ConnectionState.Connected && !r.IsGuest) != null;
                    // This branch runs only when updatedTxSettings was supplied, because
                    // shouldUpdatePreviewsRevision is set only inside that block.
                    if (hasHostControl)
                    {
                        if (updatedTxSettings.ShowConnectedUser)
                        {
                            UpdateConnectedUsername(pendingConnectedUsername);
                        }
                        else
                        {
                            UpdateConnectedUsername(string.Empty);
                        }

                        if (updatedTxSettings.ShowPreviewsWhenUserConnected)
                        {
                            mediaController?.ShowCaptureThumbnail();
                        }
                        else
                        {
                            mediaController?.ShowPrivacyThumbnail();
                        }
                    }
                    else
                    {
                        UpdateConnectedUsername(string.Empty);
                        mediaController?.ShowCaptureThumbnail();
                    }
                }

                // Before Init completes there is no settings event and no streaming rebuild; Init
                // reports the settings itself afterwards.
                if (isTransmitterInitialized)
                {
                    if (shouldUpdateAdvancedDisplayModes)
                    {
                        SignalTransmitterSettingsChangedAutonomously();
                    }

                    if (didMulticastAddressesChange)
                    {
                        // Streaming is rebuilt from a fresh clone after the file is saved.
                        mediaController.UpdateStreaming(GetTxSettingsClone());
                    }
                }

                // Any SetSettings call while a reboot is pending schedules the reboot 1 s later,
                // so the response can return first.
                if (ServicesHelper.Instance.IsRebootPending)
                {
                    // The reboot runs on the thread pool, so this call returns without waiting for
                    // the delay.
                    Task.Run(async () =>
                    {
                        await Task.Delay(1000).ConfigureAwait(false);
                        DeviceHelper.ExecuteProcess("/usr/local/bin/SolvitraReboot", string.Empty);
                    });
                }

                // Results hold the receiver removals and the base class results; Tx field changes
                // add none. The clones reflect the state after all changes.
                return Tuple.Create<AggregateResult, CommonSettings, TxSettings>(
                    new AggregateResult(results),
                    GetCommonSettingsClone(),
                    GetTxSettingsClone());
            }
        }

        /// <summary>
        /// A null device list withdraws USB from the receiver. Any non-null list, even an empty
        /// one, grants USB on the in-use interface. A receiver found by address in Locked or
        /// UsbOnly state is then promoted to Connected.
        /// </summary>
        public void UpdateRxGuestUSBConnections(
            string receiverIpAddress,
            string receiverSerialNumber,
            List<USBDeviceInfo> usbDevices)
        {
            if (!IsPointToPointModeEnabled && !IsUnitAllowed(receiverSerialNumber))
            {
                Log.Info(receiverIpAddress + " is not allowed.", nameof(UpdateRxGuestUSBConnections));
                return;
            }
            if (usbDevices == null)
            {
                usbController.TearDownConnectionFromRx(receiverSerialNumber);
            }
            else
            {
                var transmitterNetworkInterfaceName = GetCommonInformationClone()?.EthernetInterfaces
                    ?.FirstOrDefault((i) => i?.InUse ?? false)?.InterfaceID ?? string.Empty;
                usbController.AcceptConnectionToRx(receiverSerialNumber, transmitterNetworkInterfaceName);
            }

            lock (receiversInfoSyncLock)
            {
                // The receiver is looked up by address here, unlike most methods, which search by
                // serial number.
                ReceiverInfo existingRx = receivers.Find((r) => r.Address == receiverIpAddress);
                if ((existingRx != null && existingRx.ConnectionState == ConnectionState.Locked) ||
                    (existingRx != null && existingRx.ConnectionState == ConnectionState.UsbOnly))
                {
                    existingRx.ConnectionState = ConnectionState.Connected;
                }
            }
        }

        /// <summary>
        /// For allowed receivers this only logs the device changes and answers OK; nothing is
        /// stored.
        /// </summary>
        public AggregateResult UpdateUsbDeviceListFromRx(
            string receiverIpAddress,
            string receiverSerialNumber,
            List<USBDeviceInfo> addedDevices,
            List<USBDeviceInfo> removedDevices)
        {
            if (!IsPointToPointModeEnabled && !IsUnitAllowed(receiverSerialNumber))
            {
                return new AggregateResult(ResultValue.RxRefused);
            }
            foreach (var device in addedDevices)
            {
                Log.Debug($"Device added: {device}", nameof(UpdateUsbDeviceListFromRx));
            }
            // A null removed list is treated as empty.
            foreach (var device in removedDevices ?? Enumerable.Empty<USBDeviceInfo>())
            {
                Log.Debug($"Device removed: {device}", nameof(UpdateUsbDeviceListFromRx));
            }
            return new AggregateResult(new Result(ResultValue.OK, nameof(UpdateUsbDeviceListFromRx)));
        }

        /// <summary>
        /// Starts or stops RS-232 only when the caller is the connected owner. The result list
        /// stays empty, so the returned aggregate holds no results either way.
        /// </summary>
        public AggregateResult UpdateRS232SettingsFromRx(
            string receiverIpAddress,
            string receiverSerialNumber,
            bool isRS232Enabled)
        {
            List<Result> results = new List<Result>();

            var ownerReceiver = receivers.Find((r) => !r.IsGuest && r.ConnectionState == ConnectionState.Connected);
            if (ownerReceiver != null && ownerReceiver.SerialNumber == receiverSerialNumber)
            {
                if (isRS232Enabled)
                {
                    RS232Controller.Start(false);
                }
                else
                {
                    RS232Controller.Stop();
                }
            }

            return new AggregateResult(results);
        }

        /// <summary>
        /// The identification flag is published only when the LED controller reports success.
        /// </summary>
        public Result UpdateBoardIdentificationMode(bool isEnabled)
        {
            // If LedController is null, result is null here.
            var result = LedController?.SetBoardLedIdentifyMode(isEnabled);
            if (result.IsSuccess)
            {
                CommonInformation.IsIdentificationModeEnabled = isEnabled;
                ReportCommonInfoChanged();
            }

            return result;
        }

        /// <summary>
        /// The back channel uses the configured interface's IPv4 address and interface ID together
        /// with the receiver address.
        /// </summary>
        public void ConnectToRxAudioBackChannel(
            string receiverIpAddress,
            string receiverSerialNumber)
        {
            mediaController.ConnectToRxBackChannel(
                receiverIpAddress,
                CommonSettings?.EthernetInterface?.Ipv4Address,
                CommonSettings?.EthernetInterface?.InterfaceID);
        }

        public void DisconnectFromRxAudioBackChannel()
        {
            mediaController.DisconnectFromRxBackChannel();
        }

        /// <summary>
        /// Refuses when already in point-to-point mode. Otherwise it starts a background thread and
        /// returns OK at once, before any setting has changed.
        /// </summary>
        public AggregateResult ActivatePointToPoint()
        {
            if (IsPointToPointModeEnabled)
            {
                return new AggregateResult(ResultValue.Error, nameof(ActivatePointToPoint), "Already in point-to-point mode");
            }

            // Runs on a background thread so the caller gets "in progress" at once. The 1 s wait
            // comes before streaming stops.
            new Thread(() => {
                Log.Debug("Thread started.", nameof(ActivatePointToPoint));
                Thread.Sleep(1000);
                mediaController.StopStreaming();
                // Common settings come from ConfigureSettingsPointToPointMode, with forced reboot
                // allowed. The Tx settings are forced to very high quality, no congestion control
                // and unicast.
                var settings = ConfigureSettingsPointToPointMode();
                settings.AllowForceReboot = true;
                var savedSettings = GetTxSettingsClone();
                savedSettings.EncodingQuality = EncodingQualityLevel.VeryHigh;
                savedSettings.NetworkCongestionControl = NetworkCongestionControlLevel.Off;
                savedSettings.RoutingScheme = RoutingScheme.Unicast;
                // Set before SetSettings, so the saved settings record point-to-point mode.
                IsPointToPointModeEnabled = true;
                // The mode file and operational mode are recorded only if the settings apply
                // successfully. Streaming restarts either way when a network is present.
                if (SetSettings(settings, savedSettings).Item1)
                {
                    ActivatePointToPointModeFinished = true;
                    CommonInformation.OperationalMode = OperationalMode.PointToPointModel;
                    SettingsFileManager.Instance.CreatePointToPointModeFile();
                    ReportCommonInfoChanged();
                }
                if (IsNetworkDetected)
                {
                    // Streaming restarts on the interface ID of the new common settings.
                    mediaController.StartStreaming(settings.EthernetInterface.InterfaceID);
                }
            })
            { IsBackground = true, Name = "ActivateP2P.ProcReq" }.Start();
            Log.Debug("Passed.", nameof(ActivatePointToPoint));
            return new AggregateResult(ResultValue.OK, nameof(ActivatePointToPoint), "Point to Point activation in progress");
        }

        /// <summary>
        /// Moves every guest into the state that matches the new constraint. Constraints other than
        /// Muted, Locked and UsbOnly leave guests untouched. USB calls are made while
        /// receiversInfoSyncLock is held.
        /// </summary>
        public void UpdateRxGuestConnectionConstraint(
            GuestConnectionConstraint guestConnectionConstraint)
        {
            lock (receiversInfoSyncLock)
            {
                List<ReceiverInfo> guests = receivers.FindAll((r) => r.IsGuest);
                // Muted and Locked both strip guests of USB. UsbOnly grants USB again on the
                // in-use interface.
                if (guestConnectionConstraint == GuestConnectionConstraint.Muted)
                {
                    foreach (ReceiverInfo guest in guests)
                    {
                        guest.ConnectionState = ConnectionState.Muted;
                        usbController.TearDownConnectionFromRx(guest.SerialNumber);
                    }

                    return;
                }
                if (guestConnectionConstraint == GuestConnectionConstraint.Locked)
                {
                    foreach (ReceiverInfo guest in guests)
                    {
                        guest.ConnectionState = ConnectionState.Locked;
                        usbController.TearDownConnectionFromRx(guest.SerialNumber);
                    }

                    return;
                }
                if (guestConnectionConstraint == GuestConnectionConstraint.UsbOnly)
                {
                    foreach (ReceiverInfo guest in guests)
                    {
                        guest.ConnectionState = ConnectionState.UsbOnly;
                        // The in-use interface is looked up again for each guest.
                        var transmitterNetworkInterfaceName = GetCommonInformationClone()?.EthernetInterfaces
                            ?.FirstOrDefault((i) => i?.InUse ?? false)?.InterfaceID ?? string.Empty;
                        usbController.AcceptConnectionToRx(guest.SerialNumber, transmitterNetworkInterfaceName);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Returns TearDown unless the serial number has both a receiver entry and a keep-alive
        /// context. For example, a pre-connected receiver in Disconnected state gets Continue and
        /// its timer reset. A plain Disconnected one gets TearDown, and its timer is not reset.
        /// </summary>
        public KeepAliveAction RxKeepAliveHandler(string uuid)
        {
            ReceiverInfo rxInfo = null;

            KeepAliveAction action = KeepAliveAction.TearDown;

            lock (receiversInfoSyncLock)
            {
                if (receivers.Exists((r) => r.SerialNumber == uuid))
                {
                    rxInfo = receivers.Find((r) => r.SerialNumber == uuid);
                }

                KeepAliveContext keepAliveContext = null;
                if (aliveReceiversBySerial.TryGetValue(uuid, out keepAliveContext) &&
                    rxInfo != null)
                {
                    Log.Debug($"[RxKeepAliveHandler] unit {uuid} found and connection state is {rxInfo.ConnectionState}, " +
                        $"IsPreConnected {rxInfo.IsPreConnected} and IsGuest {rxInfo.IsGuest}.", nameof(RxKeepAliveHandler));

                    // Keep-alive replies: active or pre-connected receivers continue. Locked
                    // guests are told Mute, and UsbOnly guests are told Lock. Any other state, or
                    // an unknown UUID, gets TearDown.
                    if (rxInfo.ConnectionState == ConnectionState.Connected ||
                        rxInfo.ConnectionState == ConnectionState.StreamEstablished ||
                        rxInfo.ConnectionState == ConnectionState.Disconnecting ||
                        (rxInfo.ConnectionState == ConnectionState.Disconnected && rxInfo.IsPreConnected))
                    {
                        action = KeepAliveAction.Continue;
                    }
                    else if (rxInfo.ConnectionState == ConnectionState.Locked)
                    {
                        action = KeepAliveAction.Mute;
                    }
                    else if (rxInfo.ConnectionState == ConnectionState.UsbOnly)
                    {
                        action = KeepAliveAction.Lock;
                    }

                    // The timer is not refreshed for Tornado or plain Disconnected receivers, so
                    // their keep-alives do not prevent the timeout path.
                    if ((rxInfo.ConnectionState != ConnectionState.Tornado &&
                        rxInfo.ConnectionState != ConnectionState.Disconnected) ||
                        (rxInfo.ConnectionState == ConnectionState.Disconnected && rxInfo.IsPreConnected))
                    {
                        keepAliveContext.ResetTimer();
                    }

                    return action;
                }
                Log.Debug($"[RxKeepAliveHandler] Keep Alive request arrived on Txside but the Unit " +
                    uuid + " is unknown. " +
                    $"aliveReceiversBySerial.Count {aliveReceiversBySerial.Count} and receivers.Count {receivers.Count}.", nameof(RxKeepAliveHandler));
            }

            return action;
        }

        /// <summary>
        /// A null or empty map changes nothing and still returns OK. Otherwise the submitted
        /// entries are merged over the stored ones to check the all-empty rule before anything is
        /// stored.
        /// </summary>
        public AggregateResult SetFixedEDIDSettings(Dictionary<int, EdidSettings> edidSettingsByDisplayPortIndex)
        {
            // The null-conditional chain makes a null map compare as false, so it is treated like
            // an empty one.
            if (edidSettingsByDisplayPortIndex?.Keys?.Count > 0)
            {
                bool hasUpdatedEdidSettings = false;
                lock (fixedEdidSettingsByDisplayPortIndexSyncLock)
                {
                    // A new dictionary sharing its values with the stored map. Merging into it
                    // leaves the stored map unchanged.
                    var resultingEdids = new Dictionary<int, EdidSettings>(fixedEdidSettingsByDisplayPortIndex);
                    foreach (var pair in edidSettingsByDisplayPortIndex)
                    {
                        resultingEdids[pair.Key] = pair.Value;
                    }

                    // Refuses a change that would leave every port fixed to an empty EDID. An
                    // entry with null settings counts as not fixed, so it alone prevents the
                    // refusal.
                    if (resultingEdids.All((edidSettings) =>
                        (edidSettings.Value?.Information?.Edid?.SequenceEqual(EdidInformation.EmptyEDID) ?? true)
                        && (edidSettings.Value?.IsFixed ?? false)))
                    {
                        return new AggregateResult(ResultValue.OperationIncomplete, nameof(SetFixedEDIDSettings), "Cannot deactivate all monitors.");
                    }

                    // Null entries are skipped. Each non-null entry gets names and a recommended
                    // mode parsed from its EDID bytes, written into the caller's object.
                    foreach (var pair in edidSettingsByDisplayPortIndex)
                    {
                        if (pair.Value != null)
                        {
                            try
                            {
                                var edidParser = new EdidParser.EdidParser(pair.Value.Information.Edid);
                                pair.Value.Information.Manufacturer = edidParser.ManufacturerName;
                                pair.Value.Information.Model = edidParser.ModelName;
                                pair.Value.Information.SerialNumber = edidParser.SerialNumber;
                                if (edidParser.PreferredMode != null)
                                {
                                    var frameRate = edidParser.PreferredMode.GetVerticalRateInHz();
                                    var frameHeight = (int)edidParser.PreferredMode.GetVerticalActive();
                                    var frameWidth = (int)edidParser.PreferredMode.GetHorizontalActive();

                                    // A preferred mode with any zero value leaves RecommendedMode
                                    // as the caller submitted it.
                                    if (frameRate != 0 && frameHeight != 0 && frameWidth != 0)
                                    {
                                        pair.Value.Information.RecommendedMode = new VideoMode
                                        {
                                            FrameRate = new FrameRate(),
                                            FrameSize = new Solnerel.Types.Size()
                                        };

                                        pair.Value.Information.RecommendedMode.FrameRate.Numerator = (int)
                                            edidParser.PreferredMode.GetVerticalRateInHz();
                                        pair.Value.Information.RecommendedMode.FrameSize.Height = (int)
                                            edidParser.PreferredMode.GetVerticalActive();
                                        pair.Value.Information.RecommendedMode.FrameSize.Width = (int)
                                            edidParser.PreferredMode.GetHorizontalActive();
                                        pair.Value.Information.RecommendedMode.IsInterlaced = edidParser.PreferredMode.IsInterlaced();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warn("Error when parsing EDID - ignoring some or all of EDID info", ex);
                            }

                            // The stored entry is replaced, and the file saved, only when the
                            // fixed flag or the EDID bytes change. Parsed names alone never
                            // trigger a save.
                            if (fixedEdidSettingsByDisplayPortIndex[pair.Key].IsFixed != pair.Value.IsFixed
                                || !fixedEdidSettingsByDisplayPortIndex[pair.Key].Information.Edid.SequenceEqual(pair.Value.Information.Edid))
                            {
                                // The submitted key must already exist in the stored map, because
                                // the indexer above throws for a missing key; Init fills one key
                                // per input. A deep clone is stored, so later changes to the
                                // caller's object do not reach the stored settings.
                                fixedEdidSettingsByDisplayPortIndex[pair.Key] = pair.Value.DeepClone() as EdidSettings;
                                hasUpdatedEdidSettings = true;
                            }
                        }
                    }

                    if (hasUpdatedEdidSettings)
                    {
                        SaveEDIDSettingsToFile(fixedEdidSettingsByDisplayPortIndex);
                        // Reapplies the last receiver EDIDs so the fixed/unfixed change takes
                        // effect. It uses pending data when an update is in flight.
                        UpdateInputEdids(pendingEdidData ?? lastEdidData);
                    }
                }

                if (hasUpdatedEdidSettings)
                {
                    // Runs after the EDID lock is released, so the information event is raised
                    // without holding it.
                    UpdateFixedEdidInformation();
                }
            }

            return new AggregateResult(ResultValue.OK);
        }

        /// <summary>
        /// Returns deep copies, so callers cannot change stored EDID settings through the result.
        /// </summary>
        public Dictionary<int, EdidSettings> GetFixedEDIDSettings()
        {
            lock (fixedEdidSettingsByDisplayPortIndexSyncLock)
            {
                var edidSettingsClone = new Dictionary<int, EdidSettings>(fixedEdidSettingsByDisplayPortIndex.Count);
                foreach (var pair in fixedEdidSettingsByDisplayPortIndex)
                {
                    edidSettingsClone.Add(pair.Key, pair.Value.DeepClone() as EdidSettings);
                }

                return edidSettingsClone;
            }
        }

        /// <summary>
        /// Once Init has completed, every IP restart stops streaming and destroys the net channel
        /// server. OnEthernetInterfaceChanged brings both back.
        /// </summary>
        protected override void RestartModulesIP(bool interfaceIdChanged, bool fromFailSecure = false)
        {
            using (new IntervalWatch())
            {
                // Before initialization there is nothing to stop. Streaming is restarted later by
                // OnEthernetInterfaceChanged.
                if (isTransmitterInitialized)
                {
                    mediaController.StopStreaming();
                    dedicatedNetChannelServer?.Destroy();
                    dedicatedNetChannelServer = null;
                }
            }
        }

        protected override void OnBondingInterfaceDown()
        {
            lock (receiversInfoSyncLock)
            {
                // On bonding loss the owner's target is removed. Every keep-alive timer is
                // restarted so receivers are not timed out during recovery.
                var connectionOwnerReceiver = receivers.FirstOrDefault((r) => !r.IsGuest && r.ConnectionState == ConnectionState.Connected);
                if (connectionOwnerReceiver != null)
                {
                    RemoveBondingTarget(connectionOwnerReceiver.Address);
                }
            }

            lock (receiversInfoSyncLock)
            {
                foreach (var context in aliveReceiversBySerial.Values)
                {
                    context.ResetTimer();
                }
            }
        }

        /// <summary>
        /// Network loss stops streaming and drops the server. A detected network creates the server
        /// when none exists, applies default multicast addresses once and starts streaming.
        /// </summary>
        protected override void OnEthernetInterfaceChanged()
        {
            if (!IsNetworkDetected)
            {
                // This path does not wait for Init; the null-conditional calls cover a media
                // controller that does not exist yet.
                mediaController?.StopStreaming();
                dedicatedNetChannelServer?.Destroy();
                dedicatedNetChannelServer = null;
            }
            else
            {
                if (dedicatedNetChannelServer == null)
                {
                    // The net channel server is created at most once per network-up period, and
                    // destroyed when the network goes away.
                    CreateDedicatedNetChannelServer(out dedicatedNetChannelServer);
                }

                // Default multicast addresses must be in place before streaming starts on the
                // newly detected interface.
                OverrideDefaultMulticastAddesses();
                // StartStreaming is called on every detected change. It binds to the IPv4 address
                // while a P2P or fiber-node receiver is listed.
                mediaController?.StartStreaming(
                    swapInterfaceIdWithAddress ?
                    CommonSettings.EthernetInterface.Ipv4Address : CommonSettings.EthernetInterface.InterfaceID);
            }
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true, and the finalizer is suppressed on
        /// that path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            if (disposing)
            {
                // Handlers are detached before disposal so no event reaches a half-disposed
                // object.
                if (usbController != null)
                {
                    usbController.HostConnectivityChanged -= UsbController_HostConnectivityChanged;
                    usbController.Dispose();
                }
                if (ContentKeyController != null)
                {
                    ContentKeyController.ContentKeyStatusChanged -= ContentKeyController_ContentKeyStatusChangedHandler;
                }
                if (LowLevelFrontEnd != null)
                {
                    LowLevelFrontEnd.VinCableDetected -= LowLevelFrontEnd_VinCableDetectedHandler;
                    LowLevelFrontEnd.InputSignalChanged -= LowLevelFrontEnd_InputSignalChangedHandler;
                    LowLevelFrontEnd.AudioGlitchDetected -= LowLevelFrontEnd_AudioGlitchDetectedEventHandler;
                    // The front end is disposed only after its handlers have been detached.
                    LowLevelFrontEnd.Dispose();
                }
                dedicatedNetChannelServer?.Dispose();
                dedicatedNetChannelServer = null;
                GC.SuppressFinalize(this);
            }
            isDisposed = true;

            // The base is disposed on both paths. isDisposed prevents a second run.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Derives components and the detailed device type from the PCB number, the PCB revision
        /// and the video input count. For example, a board with another PCB number, one video input
        /// and revision 3 gets RS-232, is not an appliance, and becomes TransmitterSingle, Desktop
        /// and Unmanaged.
        /// </summary>
        protected override void CompleteCommonInformation()
        {
            // Every transmitter gets the identify LED component.
            CommonInformation.Components |= UnitComponents.IdentifyLed;

            // Boards whose PCB number starts with "7519" have a button and RS-232 and keep their
            // appliance flag.
            if (CommonInformation.PCBNumber.StartsWith("7519"))
            {
                CommonInformation.Components |= UnitComponents.Button | UnitComponents.Rs232;
            }
            else
            {
                // On other PCB numbers, exactly two video inputs mean RS-232 and no appliance
                // flag.
                if (CommonInformation.InputsInformation.Count(
                    (i) => i.AVSupport.HasFlag(AVCombination.Video)) == 2)
                {
                    CommonInformation.Components |= UnitComponents.Rs232;
                    CommonInformation.IsAppliance = false;
                }
                else
                {
                    // Other single-video boards get RS-232 only from PCB revision 3 up. An
                    // unparseable revision gets none.
                    if (double.TryParse(CommonInformation.PCBRevision, out var pcbRevision)
                        && pcbRevision >= 3)
                    {
                        CommonInformation.Components |= UnitComponents.Rs232;
                    }
                    CommonInformation.IsAppliance = false;
                }
            }

            // The detailed type is rebuilt from scratch here, replacing any previous value.
            DetailedDeviceType detailedDeviceType = DetailedDeviceType.None;
            var videoInputCount = CommonInformation.InputsInformation.Count(
                    (oi) => oi.AVSupport.HasFlag(AVCombination.Video));
            // More than two video inputs means dual; two or fewer means single.
            detailedDeviceType |= videoInputCount > 2 ? DetailedDeviceType.TransmitterDual : DetailedDeviceType.TransmitterSingle;
            detailedDeviceType |= CommonInformation.IsAppliance ? DetailedDeviceType.Appliance : DetailedDeviceType.Desktop;
            detailedDeviceType |= DetailedDeviceType.Unmanaged;
            CommonInformation.DetailedDeviceType = detailedDeviceType;
        }

        /// <summary>
        /// Collects pipeline and back-channel statistics and merges the audio glitch counters.
        /// Current counters track the running pipeline and are cleared when a port stops reporting
        /// audio. Global counters accumulate running time and glitches for the object's lifetime.
        /// Results go into statistics.TxStatistics and into the common totals.
        /// </summary>
        protected override void UpdateOtherStatistics(ref StatisticSample statistics)
        {
            var txStatistics = new TxStatistics();
            if (mediaController != null)
            {
                mediaController.GetTxPipelinesStatistics(ref txStatistics);
                mediaController.GetBackChannelStatistics(ref txStatistics);
            }

            lock (AudioGlitchesStatisticsByPortIndexSyncLock)
            {
                // Each port reported in this sample gets a current entry when it lacks one, so its
                // running time is tracked from now on. Existing counters keep their values.
                foreach (var statistic in txStatistics.InputsStatisticsByPortIndex)
                {
                    if (!(CurrentInputsAudioGlitchesStatisticsByPortIndex?.ContainsKey(statistic.Key) ?? false))
                    {
                        CurrentInputsAudioGlitchesStatisticsByPortIndex[statistic.Key] = new AudioGlitchesStatistics();
                    }
                }

                foreach (var statistic in txStatistics.OutputsStatisticsByPortIndex)
                {
                    if (!(CurrentOutputsAudioGlitchesStatisticsByPortIndex?.ContainsKey(statistic.Key) ?? false))
                    {
                        CurrentOutputsAudioGlitchesStatisticsByPortIndex[statistic.Key] = new AudioGlitchesStatistics();
                    }
                }

                // Inputs with audio in this sample add running time to their global entry. Inputs
                // without audio have their current counters cleared, which also resets the
                // duration baseline to 0.
                foreach (var statistic in CurrentInputsAudioGlitchesStatisticsByPortIndex)
                {
                    InputStatistics curInputStatistics = null;
                    if (txStatistics?.InputsStatisticsByPortIndex?.TryGetValue(statistic.Key, out curInputStatistics) == true &&
                        curInputStatistics.Audio != null)
                    {
                        ulong audioDurationDiff = 0;
                        // A duration below the stored one means the pipeline restarted, so the
                        // whole new duration is added. For example, stored 100 and now 130 adds
                        // 30; stored 100 and now 40 adds 40.
                        if (curInputStatistics.Audio.Duration > statistic.Value.TimeRunningAudio)
                        {
                            audioDurationDiff = curInputStatistics.Audio.Duration - statistic.Value.TimeRunningAudio;
                        }
                        else
                        {
                            audioDurationDiff = curInputStatistics.Audio.Duration;
                        }

                        AudioGlitchesStatistics globalInputStatistics = null;
                        if (!GlobalInputsAudioGlitchesStatisticsByPortIndex.TryGetValue(statistic.Key, out globalInputStatistics))
                        {
                            globalInputStatistics = new AudioGlitchesStatistics();
                            GlobalInputsAudioGlitchesStatisticsByPortIndex[statistic.Key] = globalInputStatistics;
                        }
                        // The global entry is created on demand and only gains running time here.
                        globalInputStatistics.TimeRunningAudio += audioDurationDiff;
                        // The stored value becomes the baseline for the next sample.
                        statistic.Value.TimeRunningAudio = curInputStatistics.Audio.Duration;
                        // Each input's statistics carry a copy of its current glitch counters.
                        curInputStatistics.Audio.AudioGlitches = statistic.Value.DeepClone() as AudioGlitchesStatistics;
                    }
                    else
                    {
                        statistic.Value.TimeRunningAudio = 0;
                        statistic.Value.XrunGlitchCount = 0;
                        statistic.Value.SamplesDroppedGlitchCount = 0;
                        statistic.Value.TotalSamplesDroppedCount = 0;
                    }
                }

                // Outputs follow the same rules as inputs. A port missing from the sample and a
                // port without audio are handled separately, but both are reset the same way.
                foreach (var statistic in CurrentOutputsAudioGlitchesStatisticsByPortIndex)
                {
                    OutputStatistics curOutputStatistics = null;
                    if (txStatistics?.OutputsStatisticsByPortIndex?.TryGetValue(statistic.Key, out curOutputStatistics) == true)
                    {
                        if (curOutputStatistics?.Audio != null)
                        {
                            ulong audioDurationDiff = 0;
                            if (curOutputStatistics.Audio.Duration > statistic.Value.TimeRunningAudio)
                            {
                                audioDurationDiff = curOutputStatistics.Audio.Duration - statistic.Value.TimeRunningAudio;
                            }
                            else
                            {
                                audioDurationDiff = curOutputStatistics.Audio.Duration;
                            }

                            AudioGlitchesStatistics globalOutputStatistics = null;
                            if (!GlobalOutputsAudioGlitchesStatisticsByPortIndex.TryGetValue(statistic.Key, out globalOutputStatistics))
                            {
                                globalOutputStatistics = new AudioGlitchesStatistics();
                                GlobalOutputsAudioGlitchesStatisticsByPortIndex[statistic.Key] = globalOutputStatistics;
                            }
                            globalOutputStatistics.TimeRunningAudio += audioDurationDiff;
                            statistic.Value.TimeRunningAudio = curOutputStatistics.Audio.Duration;
                            curOutputStatistics.Audio.AudioGlitches = statistic.Value.DeepClone() as AudioGlitchesStatistics;
                        }
                        else
                        {
                            statistic.Value.TimeRunningAudio = 0;
                            statistic.Value.XrunGlitchCount = 0;
                            statistic.Value.SamplesDroppedGlitchCount = 0;
                            statistic.Value.TotalSamplesDroppedCount = 0;
                        }
                    }
                    else
                    {
                        statistic.Value.TimeRunningAudio = 0;
                        statistic.Value.XrunGlitchCount = 0;
                        statistic.Value.SamplesDroppedGlitchCount = 0;
                        statistic.Value.TotalSamplesDroppedCount = 0;
                    }
                }

                foreach (var globalInputStatistics in GlobalInputsAudioGlitchesStatisticsByPortIndex)
                {
                    // Totals are added with Add, so the target dictionaries must start empty for
                    // each sample.
                    statistics.CommonStatistics?.TotalAudioInputGlitchesStatisticsByPortIndex?.Add(
                        globalInputStatistics.Key,
                        (AudioGlitchesStatistics)globalInputStatistics.Value.DeepClone());
                }
                foreach (var globalOutputStatistics in GlobalOutputsAudioGlitchesStatisticsByPortIndex)
                {
                    statistics.CommonStatistics?.TotalAudioOutputGlitchesStatisticsByPortIndex?.Add(
                        globalOutputStatistics.Key,
                        (AudioGlitchesStatistics)globalOutputStatistics.Value.DeepClone());
                }
            }

            statistics.TxStatistics = txStatistics;
        }

        /// <summary>
        /// Builds the published per-input EDID view under the EDID lock, swaps it into
        /// transmitterInformation under the information lock, then raises the information event. A
        /// monitor counts as present whenever its EDID differs from the empty EDID.
        /// </summary>
        private void UpdateFixedEdidInformation()
        {
            Dictionary<int, TxEdidInformation> edidInformationByInput = null;
            lock (fixedEdidSettingsByDisplayPortIndexSyncLock)
            {
                edidInformationByInput =
                    new Dictionary<int, TxEdidInformation>(fixedEdidSettingsByDisplayPortIndex.Count);
                foreach (var pair in fixedEdidSettingsByDisplayPortIndex)
                {
                    var txEdidInformation = new TxEdidInformation
                    {
                        IsFixed = pair.Value.IsFixed,
                        IsMonitorPresent = !pair.Value.Information.Edid.SequenceEqual(EdidInformation.EmptyEDID),
                        Manufacturer = pair.Value.Information.Manufacturer,
                        Model = pair.Value.Information.Model,
                        SerialNumber = pair.Value.Information.SerialNumber,
                        RecommendedMode = pair.Value.Information.RecommendedMode
                    };
                    edidInformationByInput.Add(
                        pair.Key,
                        txEdidInformation);
                }
            }

            lock (transmitterInformationSyncLock)
            {
                transmitterInformation.FixedEdidsByInput =
                    edidInformationByInput;
            }

            SignalTransmitterInfoChanged();
        }

        /// <summary>
        /// Builds and creates the net channel server bound to the current Ethernet interface. The
        /// out parameter is set before Create runs, so callers hold the server object even when
        /// creation returns an error code.
        /// </summary>
        private LowLevelReturnCode CreateDedicatedNetChannelServer(out XNetServer netServer)
        {
            XNetServer netChannelServer = new XNetServer(LowLevelFrontEndSessionData.Session)
            {
                Name = "NetChannel"
            };
            netServer = netChannelServer;

            var networkInterface = GetEthernetInterfaceClone();
            // In point-to-point mode the server binds to the IPv4 address instead of the interface
            // ID.
            string interfaceIdentifier = IsPointToPointModeEnabled ? networkInterface.Ipv4Address : networkInterface.InterfaceID;

            // RTSP over RTP, with no path and IPv4 only.
            netChannelServer.Parameters.m_eProtocol = Xmsl_NetProtocol.eMLP_RTSP_RTP;
            // Fixed ports: base 6090, RTSP 3049, net channel 8884. The multicast address is
            // all-zero and the TTL is 16.
            netChannelServer.Parameters.m_uiBasePort = Extio3Device.BasePortDedicatedNetChannel;
            netChannelServer.Parameters.m_uiRtspPort = 3049;
            netChannelServer.Parameters.m_szPath = string.Empty;
            netChannelServer.Parameters.m_auiMcastAddr = new byte[4];
            netChannelServer.Parameters.m_bUseIPv6 = false;
            netChannelServer.Parameters.m_uiMcastTTL = 16;
            netChannelServer.Parameters.m_szNetInterface = interfaceIdentifier;
            netChannelServer.Parameters.m_uiNetChannelPort = Extio3Device.ChannelPortDedicatedNetChannel;
            // The server runs without session management or content authentication and syncs on
            // the multicast layer.
            netChannelServer.Parameters.m_uiNetChannelOptions =
                NetChannelServerOptions.NoSessionManagement |
                NetChannelServerOptions.NoContentAuthentication |
                NetChannelServerOptions.CenterSyncOnMcastLayer;

            return netChannelServer.Create();
        }

        /// <summary>
        /// Observers receive a deep clone, so they never see later changes.
        /// </summary>
        private void SignalTransmitterInfoChanged()
        {
            // Silent until Init sets the flag. Init then sends the first report itself.
            if (!isTransmitterInitialized)
            {
                return;
            }

            var transmitterClone = GetTxInformationClone();

            TransmitterInformationChanged?.Invoke(
                this,
                new AppAndDevice.EventArgs<TxInformation>(transmitterClone));
        }

        private void SignalTransmitterSettingsChangedAutonomously()
        {
            if (!isTransmitterInitialized)
            {
                return;
            }

            var transmitterClone = GetTxSettingsClone();

            TransmitterSettingsChanged?.Invoke(
                this,
                new AppAndDevice.EventArgs<TxSettings>(transmitterClone));
        }

        /// <summary>
        /// Handles module failures under operationSyncLock. A session drop rebuilds the net channel
        /// after media recovery. Signal loss and other failures go to the media controller, and
        /// signal loss is reported only while an owner is connected.
        /// </summary>
        private void LowLevelFrontEnd_StoppedOnFailureHandler(object sender, XMSLModuleReturnCodeEventArgs e)
        {
            Log.Info($"StoppedOnFailureHandler: {e.ReturnCode}", nameof(LowLevelFrontEnd_StoppedOnFailureHandler));

            lock (operationSyncLock)
            {
                // For a session drop, the net channel server is torn down and rebuilt through the
                // Barrier rather than directly.
                if (e.ReturnCode == LowLevelReturnCode.XMSL_RC_FS_SessionDrop)
                {
                    Log.Debug(Environment.NewLine +
                        "*******************************" + Environment.NewLine +
                        "****** FailSecureSession ******" + Environment.NewLine +
                        "*******************************", nameof(LowLevelFrontEnd_StoppedOnFailureHandler));

                    // The server is destroyed before recovery, so the barrier action finds it null
                    // and can recreate it.
                    dedicatedNetChannelServer?.Destroy();
                    dedicatedNetChannelServer = null;

                    if (mediaController == null)
                    {
                        return;
                    }

                    // The Barrier's post-phase action recreates the net channel. It runs only
                    // after every registered participant has signalled. That includes any
                    // participants ProcessFailSecureSession adds, so the server is rebuilt after
                    // the media side has finished its recovery step.
                    Barrier recreatedNetChannel = new Barrier(1, (b) =>
                    {
                        if (IsNetworkDetected && dedicatedNetChannelServer == null)
                        {
                            CreateDedicatedNetChannelServer(out dedicatedNetChannelServer);
                        }
                    });
                    mediaController.ProcessFailSecureSession(recreatedNetChannel);
                    // This thread is the barrier's initial participant. The call blocks, under
                    // operationSyncLock, until the phase completes and the net channel has been
                    // recreated.
                    recreatedNetChannel.SignalAndWait();
                }
                else
                {
                    if (e.ReturnCode == LowLevelReturnCode.XMSL_RC_FS_Signal_Lost)
                    {
                        Log.Debug(Environment.NewLine +
                            "********************************" + Environment.NewLine +
                            "******** FailSecureLink ********" + Environment.NewLine +
                            "********************************", nameof(LowLevelFrontEnd_StoppedOnFailureHandler));
                    }

                    if (mediaController == null)
                    {
                        return;
                    }

                    ReceiverInfo rxInfo = null;

                    lock (receiversInfoSyncLock)
                    {
                        rxInfo = receivers.Find(
                            (r) => !r.IsGuest && r.ConnectionState == ConnectionState.Connected);
                    }

                    if (rxInfo != null)
                    {
                        // With no connected owner, signal loss is not passed on. Other failures
                        // still reach ProcessStoppedOnFailure below.
                        mediaController.ProcessSignalLost(e.ModuleHandle, e.ReturnCode);
                    }

                    if (e.ReturnCode != LowLevelReturnCode.XMSL_RC_FS_Signal_Lost)
                    {
                        mediaController.ProcessStoppedOnFailure(e.ModuleHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Marks inputs as streaming or not from net server readiness. A ready event's session
        /// description is scanned for video and audio media lines whose port maps to an input. A
        /// not-ready event uses the handle recorded earlier. The information event fires only when
        /// a stream entry changed.
        /// </summary>
        private void LowLevelFrontEnd_NetServerIsReadyHandler(object sender, XMSLNetServerEventArgs e)
        {
            Log.Info(
                $"Net server module handle = {e.ModuleHandle} , Net server is {(e.IsReady ? string.Empty : "not ")}ready" +
                ", Server URL = " + e.ServerURL +
                ", Session Protocol = " + e.SessionProtocol,
                nameof(LowLevelFrontEnd_NetServerIsReadyHandler));
            bool hasUpdate = false;
            if (e.IsReady)
            {
                if (!string.IsNullOrWhiteSpace(e.SessionProtocol))
                {
                    foreach (var line in e.SessionProtocol.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        Log.Debug("line " + line, nameof(LowLevelFrontEnd_NetServerIsReadyHandler));

                        bool isAudioLine = false;
                        string[] rtspLineComponents = null;

                        // Only lines starting with m=video or m=audio, in any letter case, are
                        // used. Lines are split on the platform newline.
                        if (line.StartsWithIgnoreCase("m=video"))
                        {
                            // The media prefix is removed and the rest is split on spaces. For
                            // example, "m=video 9229 RTP/AVP 96" gives port 9229, which maps to
                            // input (9229 - 9223) / 6 = 1.
                            rtspLineComponents = line.ReplaceFirst("m=video", string.Empty).Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else if (line.StartsWithIgnoreCase("m=audio"))
                        {
                            rtspLineComponents = line.ReplaceFirst("m=audio", string.Empty).Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                            isAudioLine = true;
                        }

                        if (rtspLineComponents != null && rtspLineComponents.Length > 0)
                        {
                            if (int.TryParse(rtspLineComponents[0], out var port))
                            {
                                int baseport = -1;
                                if (isAudioLine)
                                {
                                    // An audio media line sits 2 ports above the video line of the
                                    // same input, so subtracting 2 maps both lines to one index.
                                    port -= 2;
                                }

                                // Ports close to 9223 are mapped against base 9223. Ports from
                                // 9253 up are mapped against the owner receiver's base port. Ports
                                // below 9223 also take base 9223, but they give a negative index
                                // and are dropped by the range check.
                                if (port - 9223 < 30)
                                {
                                    baseport = 9223;
                                }
                                else
                                {
                                    // For example, with an owner whose base port is 10000, video
                                    // port 10012 lies beyond the 9223 range and maps to input
                                    // (10012 - 10000) / 6 = 2.
                                    lock (receiversInfoSyncLock)
                                    {
                                        ReceiverInfo activeReceiver = receivers.Find(
                                            (r) => r.ConnectionState == ConnectionState.Connected && !r.IsGuest);
                                        if (activeReceiver != null)
                                        {
                                            baseport = activeReceiver.BasePort;
                                        }
                                    }
                                }
                                // If the port is outside the 9223 range and no owner receiver is
                                // connected, baseport stays -1 and this line is ignored.
                                if (baseport > 0)
                                {
                                    // Each input uses a block of 6 ports. For example, video port
                                    // 9235 gives (9235 - 9223) / 6 = 2. Audio port 9237 is first
                                    // reduced by 2 to 9235, so it lands on the same input 2.
                                    int portIndex = (port - baseport) / 6;
                                    lock (transmitterInformationSyncLock)
                                    {
                                        // Indexes outside the stream array are dropped without a
                                        // log entry.
                                        if (portIndex >= 0 && portIndex < transmitterInformation.StreamsInformation.Length)
                                        {
                                            transmitterInformation.StreamsInformation[portIndex].IsPresent = e.IsReady;
                                            hasUpdate = true;

                                            // Remembers which input this net server module serves,
                                            // so a later "not ready" event for the same handle can
                                            // clear the right stream.
                                            activateNetServers[e.ModuleHandle] = portIndex;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // On "not ready", the handle is forgotten. The stream stays marked present only if
                // another still-registered module serves the same input.
                if (activateNetServers.TryGetValue(e.ModuleHandle, out int portIndex))
                {
                    activateNetServers.Remove(e.ModuleHandle);

                    var hasDuplicatePort = activateNetServers.Any(p => p.Key != e.ModuleHandle && p.Value == portIndex);
                    lock (transmitterInformationSyncLock)
                    {
                        transmitterInformation.StreamsInformation[portIndex].IsPresent = hasDuplicatePort;
                        hasUpdate = true;
                    }
                }
                else
                {
                    Log.Debug($"Net server module handle {e.ModuleHandle} is not found, canot update it.", nameof(LowLevelFrontEnd_NetServerIsReadyHandler));
                }
            }

            if (hasUpdate)
            {
                SignalTransmitterInfoChanged();
            }
        }

        /// <summary>
        /// Copies the detected signal state into the input's common information and then publishes
        /// it. It also refreshes the status LED from video presence on any input and passes the
        /// event to the media controller.
        /// </summary>
        private void LowLevelFrontEnd_InputSignalChangedHandler(object sender, InputSignalChangedEventArgs e)
        {
            CommonInformation commonInformation = null;
            bool hasChanged = false;
            // DetectionPerformed tells which parts of the event carry results. Parts not flagged
            // keep their stored values.
            bool isAudioDetectionPerformed = e.DetectionPerformed.HasFlag(AVCombination.Audio);
            bool isVideoDetectionPerformed = e.DetectionPerformed.HasFlag(AVCombination.Video);
            lock (CommonInformationSyncLock)
            {
                // Only updates for a valid, non-null input slot are applied. Other cases are
                // logged by reason.
                if (e.InputPortIndex < CommonInformation.InputsInformation.Length &&
                    CommonInformation.InputsInformation?[e.InputPortIndex] != null)
                {
                    if (isVideoDetectionPerformed)
                    {
                        CommonInformation.InputsInformation[e.InputPortIndex].Video.IsVideoSignalPresent =
                            e.IsVideoSignalPresent;
                        CommonInformation.InputsInformation[e.InputPortIndex].Video.VideoParameters =
                            e.VideoParameters;
                    }
                    if (isAudioDetectionPerformed)
                    {
                        CommonInformation.InputsInformation[e.InputPortIndex].Audio.IsAudioSignalPresent =
                            e.IsAudioSignalPresent;
                        // Any detected audio is marked compatible.
                        CommonInformation.InputsInformation[e.InputPortIndex].Audio.IsAudioSignalCompatible = true;
                        CommonInformation.InputsInformation[e.InputPortIndex].Audio.AudioParameters =
                            e.AudioParameters;
                        // For audio-only inputs, signal presence also counts as the cable being
                        // connected.
                        if (CommonInformation.InputsInformation[e.InputPortIndex].AVSupport == AVCombination.Audio)
                        {
                            CommonInformation.InputsInformation[e.InputPortIndex].IsConnected = e.IsAudioSignalPresent;
                        }
                    }

                    // The clone is taken under the lock, so the LED update below sees the state
                    // just written.
                    commonInformation = GetCommonInformationClone();
                    hasChanged = true;
                }
                else if (CommonInformation.InputsInformation == null)
                {
                    Log.Error($"InputsInformation is null - unable to update input signal presence.",
                        nameof(LowLevelFrontEnd_InputSignalChangedHandler));
                }
                else if (e.InputPortIndex >= CommonInformation.InputsInformation.Length)
                {
                    Log.Error($"Port index value '{e.InputPortIndex}' outside InputsInformation " +
                        $"array size of '{CommonInformation.InputsInformation.Length}' - unable to update input signal presence.",
                        nameof(LowLevelFrontEnd_InputSignalChangedHandler));
                }
                else if (CommonInformation.InputsInformation[e.InputPortIndex] == null)
                {
                    Log.Error($"InputsInformation[{e.InputPortIndex}] is null - unable to update input signal presence.",
                        nameof(LowLevelFrontEnd_InputSignalChangedHandler));
                }
            }

            if (hasChanged)
            {
                ReportCommonInfoChanged();
                // The third LED argument is true when any input has video, false when none has,
                // and null when the clone has no input array.
                LedController?.UpdatePowerAndStatusLeds(
                    null,
                    null,
                    commonInformation?.InputsInformation?.Any(
                        (info) => info.Video.IsVideoSignalPresent));
                mediaController?.ProcessInputSignalChange(e);
            }
        }

        /// <summary>
        /// Records whether a video input cable is plugged, and publishes common information when
        /// the index is valid.
        /// </summary>
        private void LowLevelFrontEnd_VinCableDetectedHandler(object sender, XMSLVinCableDetectedEventArgs e)
        {
            bool hasChanged = false;
            lock (CommonInformationSyncLock)
            {
                if (e.VideoInPortIndex < CommonInformation.InputsInformation.Length &&
                    CommonInformation.InputsInformation?[e.VideoInPortIndex] != null)
                {
                    // IsConnected follows the cable state for the given video input.
                    CommonInformation.InputsInformation[e.VideoInPortIndex].IsConnected = e.IsPlugged;

                    hasChanged = true;
                }
                else if (CommonInformation.InputsInformation == null)
                {
                    Log.Error($"InputsInformation is null - unable to update input cable presence.",
                        nameof(LowLevelFrontEnd_VinCableDetectedHandler));
                }
                else if (e.VideoInPortIndex >= CommonInformation.InputsInformation.Length)
                {
                    Log.Error($"Port index value '{e.VideoInPortIndex}' outside InputsInformation " +
                        $"array size of '{CommonInformation.InputsInformation.Length}' - unable to update input cable presence.",
                        nameof(LowLevelFrontEnd_VinCableDetectedHandler));
                }
                else if (CommonInformation.InputsInformation[e.VideoInPortIndex] == null)
                {
                    Log.Error($"InputsInformation[{e.VideoInPortIndex}] is null - unable to update input cable presence.",
                        nameof(LowLevelFrontEnd_VinCableDetectedHandler));
                }
            }

            if (hasChanged)
            {
                ReportCommonInfoChanged();
            }
        }

        /// <summary>
        /// Generates one default multicast address per input with MulticastHelper, replaces the
        /// list, rebuilds streaming and raises the settings event. It runs at most once per
        /// instance, and only when Init found no saved settings.
        /// </summary>
        private void OverrideDefaultMulticastAddesses()
        {
            // Runs once. The flag is cleared first, so later interface changes keep the user's
            // addresses.
            if (needToOverrideDefaultMulticastAddesses)
            {
                needToOverrideDefaultMulticastAddesses = false;

                int inputCount = CommonInformation.InputsInformation.Length;
                if (transmitterSettings == null)
                {
                    transmitterSettings = new TxSettings(inputCount);
                }
                transmitterSettings.MulticastAddresses?.Clear();
                byte[] address = new byte[4];
                List<string> multicastAddresses = new List<string>(inputCount);
                // The input index, as an unsigned value, selects the generated address for that
                // input.
                for (uint i = 0; i < inputCount; i++)
                {
                    MulticastHelper.GenerateMultiCastAddressBytes(i, ref address);
                    // Bytes are emitted in reverse order (address[3] first) to form the dotted
                    // string.
                    multicastAddresses.Add(string.Format("{0}.{1}.{2}.{3}",
                        address[3], address[2], address[1], address[0]));
                }
                transmitterSettings.MulticastAddresses = multicastAddresses;
                // The generated list is pushed to streaming but is not written to the settings
                // file here.
                mediaController?.UpdateStreaming(GetTxSettingsClone());
                SignalTransmitterSettingsChangedAutonomously();
            }
        }

        /// <summary>
        /// Only logs content key changes; transmitter state is not touched. Added keys,
        /// invalidations and switches to UUID are logged at info level twice, with and without the
        /// tag. Updates go to debug once, and unknown events are logged as warnings twice.
        /// </summary>
        private void ContentKeyController_ContentKeyStatusChangedHandler(
            object sender,
            ContentKeyStatusChangedEventArgs e)
        {
            // Key bytes are never logged, only their length.
            string address = e.Address.ToString();
            // An event without a UUID is logged as Unknown UUID.
            string uuid = string.IsNullOrWhiteSpace(e.UUID) ? "Unknown UUID" : e.UUID;
            // Key or keys follows the count, so a count of 0 or 1 reads as key.
            string extraInfo = $"Content key controller holds {e.ContentKeyCount} content " +
                $"{(e.ContentKeyCount > 1 ? "keys" : "key")}.";
            switch (e.EventType)
            {
                case ContentKeyStatusChangedEventType.NewContentKeyWithUUID:
                case ContentKeyStatusChangedEventType.NewContentKeyWithoutUUID:
                case ContentKeyStatusChangedEventType.UpdatedContentKeyWithUUID:
                case ContentKeyStatusChangedEventType.UpdatedContentKeyWithoutUUID:
                    {
                        // Both new-key event types count as added, and both updated types are
                        // logged as updates.
                        var isAdded = e.EventType == ContentKeyStatusChangedEventType.NewContentKeyWithUUID ||
                            e.EventType == ContentKeyStatusChangedEventType.NewContentKeyWithoutUUID;
                        var message = $"Content key from \"{uuid}\"({address}) has been " +
                            $"{(isAdded ? "added" : "updated")} " +
                            $"with a content key of {e.ContentKey?.Length ?? 0} B. {extraInfo}";
                        if (isAdded)
                        {
                            Log.Info($"[ContentKey] {message}", nameof(ContentKeyController_ContentKeyStatusChangedHandler));
                            Log.Info($"{message ?? ""}", nameof(ContentKeyController_ContentKeyStatusChangedHandler));
                        }
                        else
                        {
                            Log.Debug($"[ContentKey] {message}", nameof(ContentKeyController_ContentKeyStatusChangedHandler));
                        }
                    }
                    break;
                case ContentKeyStatusChangedEventType.InvalidatedContentKeyWithUUID:
                case ContentKeyStatusChangedEventType.InvalidatedContentKeyWithoutUUID:
                    {
                        // A reason is added only when the event carries a message.
                        string reason = string.IsNullOrWhiteSpace(e.AdditionalMessage) ? string.Empty :
                            $"The reason is: {e.AdditionalMessage}. ";
                        var message = $"Content key from \"{uuid}\"({address}) was invalidated. {reason}" +
                            $"Last update time was: {e.LastUpdateTime}. {extraInfo}";
                        Log.Info($"[ContentKey] {message}", nameof(ContentKeyController_ContentKeyStatusChangedHandler));
                        Log.Info($"{message ?? ""}", nameof(ContentKeyController_ContentKeyStatusChangedHandler));
                    }
                    break;
                case ContentKeyStatusChangedEventType.SwitchedFromAddressToUUID:
                    {
                        var message = $"Content key from {address} is now associated to " +
                            $"{uuid}. {extraInfo}";
                        Log.Info($"[ContentKey] {message}", nameof(ContentKeyController_ContentKeyStatusChangedHandler));
                        Log.Info($"{message ?? ""}", nameof(ContentKeyController_ContentKeyStatusChangedHandler));
                    }
                    break;
                default:
                    {
                        var message = $"An unknown situation occured: {e}.";
                        Log.Warn($"[ContentKey] {message}", nameof(ContentKeyController_ContentKeyStatusChangedHandler));
                        Log.Warn($"{message}", nameof(ContentKeyController_ContentKeyStatusChangedHandler));
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles the pre-connection accepting.
        /// </summary>
        /// <param name="receiverIpAddress">The receiver IP address.</param>
        /// <param name="receiverSerialNumber">The receiver serial number.</param>
        /// <param name="usbDevices">The USB devices.</param>
        /// <param name="saveSettings">If true saves the settings.</param>
        /// <returns></returns>
        private AggregateResult AcceptPreConnectionFromRxInternal(
            string receiverIpAddress,
            string receiverSerialNumber,
            string transmitterNetworkInterfaceName,
            List<USBDeviceInfo> usbDevices,
            long currentReceiverBootMark,
            bool saveSettings)
        {
            // Called with operationSyncLock held by the public method. Creates or refreshes the
            // receiver entry and its keep-alive timer, queues a disconnection when the boot mark
            // shows a reboot, and then grants the USB pre-connection. For example, an entry stored
            // with boot mark 5 that pre-connects with 6 gets a disconnection queued and then
            // stores 6.
            using (new IntervalWatch())
            {
                if (!isTransmitterInitialized)
                {
                    return new AggregateResult(ResultValue.TransmitterNotReady, nameof(AcceptPreConnectionFromRx), "Transmitter not initialized");
                }
                if (string.IsNullOrWhiteSpace(receiverIpAddress))
                {
                    return new AggregateResult(ResultValue.WrongInput, nameof(AcceptPreConnectionFromRx), "receiverIpAddress is null, empty of whitespace");
                }
                if (string.IsNullOrWhiteSpace(receiverSerialNumber))
                {
                    return new AggregateResult(ResultValue.WrongInput, nameof(AcceptPreConnectionFromRx), "receiverSerialNumber is null, empty of whitespace");
                }

                // The serial-to-address mapping is refreshed only when the address parses. An
                // address that does not parse still proceeds.
                if (IPAddressEx.TryParse(receiverIpAddress, out var addressEx))
                {
                    UuidAddressInterdependencyController.Update(receiverSerialNumber, addressEx);
                }

                List<Result> results = new List<Result>();
                lock (receiversInfoSyncLock)
                {
                    ReceiverInfo existingReceiver =
                                receivers.Find((r) => r.SerialNumber == receiverSerialNumber);
                    // A new entry is created pre-connected with the given boot mark. An existing
                    // entry keeps its connection state.
                    if (existingReceiver == null)
                    {
                        existingReceiver = new ReceiverInfo
                        {
                            SerialNumber = receiverSerialNumber,
                            Address = receiverIpAddress,
                            UsbDevices = usbDevices,
                            IsPreConnected = true,
                            BootMark = currentReceiverBootMark
                        };
                        Log.Debug("Added " + existingReceiver.SerialNumber + " in receivers", nameof(AcceptPreConnectionFromRxInternal));
                        receivers.Add(existingReceiver);
                    }
                    else
                    {
                        existingReceiver.IsPreConnected = true;
                        // -1 marks an entry created without a boot mark. The first real one is
                        // adopted instead of being treated as a reboot.
                        if (existingReceiver.BootMark == -1)
                        {
                            existingReceiver.BootMark = currentReceiverBootMark;
                        }
                    }

                    // An existing timer is reset instead of replaced, so a receiver never has two
                    // timers.
                    if (!aliveReceiversBySerial.ContainsKey(receiverSerialNumber))
                    {
                        aliveReceiversBySerial.Add(
                                receiverSerialNumber,
                                new KeepAliveContext(KeepAliveTimeoutHandler, receiverSerialNumber));
                        Log.Debug("Added " + receiverSerialNumber + " in aliveReceiversBySerial", nameof(AcceptPreConnectionFromRxInternal));
                    }
                    else
                    {
                        aliveReceiversBySerial[receiverSerialNumber].ResetTimer();
                        // A boot mark that differs from the stored one means the receiver
                        // restarted without tearing down. Its old connection is dropped before the
                        // new pre-connection proceeds.
                        if (currentReceiverBootMark != existingReceiver.BootMark)
                        {
                            // Receiver rebooted bypass any teardown it did not manage to perform.
                            AcceptDisconnectionFromRx(receiverIpAddress, receiverSerialNumber, false);
                            // The public disconnection call just made rechecks the allow list and
                            // queues the teardown on a worker. That worker waits for
                            // operationSyncLock, so it runs after this pre-connection completes,
                            // while the new boot mark is stored at once.
                            existingReceiver.BootMark = currentReceiverBootMark;
                        }
                    }
                }

                // USB pre-connection is granted on every accepted call, for new and existing
                // entries alike.
                usbController.AcceptPreconnectionToRx(receiverSerialNumber, transmitterNetworkInterfaceName);

                // Nothing is added to results, so the aggregate holds just the OK result.
                return new AggregateResult(new Result(ResultValue.OK), results);
            }
        }

        /// <summary>
        /// Handles the connection accepting.
        /// </summary>
        /// <param name="receiverIpAddress">The receiver IP address.</param>
        /// <param name="receiverSerialNumber">The receiver serial number.</param>
        /// <param name="receiverUserName">Name of the receiver user.</param>
        /// <param name="videoOutputInfoByOutputIndex">Info about capabilities of video outputs.</param>
        /// <param name="decodeBudget">Budget to give to decoder thread (CPU percentage).</param>
        /// <param name="usbDevices">The USB devices.</param>
        /// <param name="isRs232Enabled">If true the RS232 sideband channel is enabled.</param>
        /// <param name="basePortLowerBound">The multicast base port.</param>
        /// <param name="saveSettings">If true saves the settings.</param>
        /// <returns></returns>
        private AggregateResult AcceptConnectionFromRxInternal(
            string receiverIpAddress,
            string receiverSerialNumber,
            string receiverUserName,
            int basePortLowerBound,
            Dictionary<int, VideoOutputInformation> videoOutputInfoByOutputIndex,
            int decodeBudget,
            List<USBDeviceInfo> usbDevices,
            bool isRs232Enabled,
            OperationalMode operationalMode,
            bool saveSettings,
            out bool isConnectedAsGuest,
            out bool canConnectUsbDevices,
            out int netChannelBasePort)
        {
            // Stored before any validation, so it may hold the name from a refused attempt.
            pendingConnectedUsername = receiverUserName;
            // Validation failures return with both flags false and port 0. Past them, the receiver
            // is placed in the list as owner or guest, and EDIDs, USB, thumbnail and net channel
            // are set up. The receiver is then marked Connected before the keep-alive timer and
            // the published state are updated.
            using (new IntervalWatch())
            {
                isConnectedAsGuest = false;
                canConnectUsbDevices = false;
                netChannelBasePort = 0;
                if (!isTransmitterInitialized)
                {
                    return new AggregateResult(ResultValue.TransmitterNotReady, nameof(AcceptConnectionFromRx), "Transmitter not initialized");
                }
                if (string.IsNullOrWhiteSpace(receiverIpAddress))
                {
                    return new AggregateResult(ResultValue.WrongInput, nameof(AcceptConnectionFromRx), "receiverIpAddress is null, empty of whitespace");
                }
                if (string.IsNullOrWhiteSpace(receiverSerialNumber))
                {
                    return new AggregateResult(ResultValue.WrongInput, nameof(AcceptConnectionFromRx), "receiverSerialNumber is null, empty of whitespace");
                }

                if (IPAddressEx.TryParse(receiverIpAddress, out var addressEx))
                {
                    UuidAddressInterdependencyController.Update(receiverSerialNumber, addressEx);
                }

                bool isGuest = false;
                ReceiverInfo received = null;
                ReceiverInfo connectionOwnerReceiver = null;
                // The interface clone is taken once and used both for the streaming restart and
                // for the USB grant below.
                var ethernetInterface = GetEthernetInterfaceClone();
                bool shouldReconfigureVideoLink = false;
                lock (receiversInfoSyncLock)
                {
                    // The receiver's own entry and the current owner are both found under one
                    // lock.
                    received =
                        receivers.Find((r) => r.SerialNumber == receiverSerialNumber);
                    connectionOwnerReceiver = receivers.Find(
                        (r) => r.ConnectionState == ConnectionState.Connected && !r.IsGuest);
                    // An owner that reconnects is first torn down here, with USB only marked
                    // disconnected. The lists are then searched again, because the teardown may
                    // have removed the entry and cleared the owner.
                    if (received == connectionOwnerReceiver && received != null)
                    {
                        Log.Debug("ExistingReceiver and connectionOwnerReceiver are the same. " +
                            "Disconnecting and then proceed to the connection.", nameof(AcceptConnectionFromRxInternal));
                        // Called directly rather than queued, since operationSyncLock is already
                        // held by the public caller.
                        AcceptDisconnectionFromRxInternal(received.Address, receiverSerialNumber, true, false);
                        received = receivers.Find((r) => r.SerialNumber == receiverSerialNumber);
                        connectionOwnerReceiver = receivers.Find(
                            (r) => r.ConnectionState == ConnectionState.Connected && !r.IsGuest);
                        // A receiver that reconnects from a new address keeps its entry, but the
                        // entry's address is updated.
                        if (received != null && received.Address != receiverIpAddress)
                        {
                            received.Address = receiverIpAddress;
                        }
                    }

                    // Any receiver connecting while another non-guest is Connected becomes a
                    // guest. The first one to connect owns the transmitter.
                    isGuest = connectionOwnerReceiver != null;
                    if (transmitterSettings.GuestConstraint == GuestConnectionConstraint.Muted
                        && isGuest)
                    {
                        Log.Info($"Tx guest configuration is {transmitterSettings.GuestConstraint}", nameof(AcceptConnectionFromRxInternal));
                        // In Muted mode guests are refused outright. The owner check has already
                        // run, so an owner is never refused here.
                        return new AggregateResult(ResultValue.RejectedGuest, nameof(AcceptConnectionFromRx), "Guest connection refused");
                    }

                    // A receiver without a pre-connection gets a new entry here, with no boot mark
                    // set.
                    if (received == null)
                    {
                        received = new ReceiverInfo
                        {
                            Address = receiverIpAddress,
                            SerialNumber = receiverSerialNumber,
                            UsbDevices = usbDevices
                        };
                        Log.Debug("Added " + received.SerialNumber + " in receivers", nameof(AcceptConnectionFromRxInternal));
                        receivers.Add(received);
                    }

                    // StreamEstablished marks setup in progress until the state becomes Connected
                    // further down. Meanwhile keep-alive replies Continue, and a timeout only
                    // restarts the timer.
                    received.OperationalMode = operationalMode;
                    received.VideoOutputInfoByOutputIndex = videoOutputInfoByOutputIndex;
                    received.ConnectionState = ConnectionState.StreamEstablished;
                    received.BasePort = basePortLowerBound;
                    // With no owner, this receiver becomes the owner and is allowed USB.
                    if (connectionOwnerReceiver == null)
                    {
                        received.IsGuest = false;
                        isConnectedAsGuest = false;
                        canConnectUsbDevices = true;
                        // Only guests already in Connected state are affected when a new owner
                        // arrives.
                        List<ReceiverInfo> guests = receivers.FindAll(
                            (r) => r.ConnectionState == ConnectionState.Connected && r.IsGuest);
                        if (transmitterSettings.GuestConstraint == GuestConnectionConstraint.Muted)
                        {
                            foreach (var guest in guests.Where(
                                (g) => g.ConnectionState != ConnectionState.Muted))
                            {
                                guest.ConnectionState = ConnectionState.Muted;
                            }
                        }
                        else if (transmitterSettings.GuestConstraint == GuestConnectionConstraint.Locked)
                        {
                            foreach (var guest in guests.Where(
                                 (g) => g.ConnectionState != ConnectionState.Locked))
                            {
                                guest.ConnectionState = ConnectionState.Locked;
                            }
                        }
                    }
                    else
                    {
                        // With an owner present, this receiver is a guest and gets USB only under
                        // UsbOnly.
                        received.IsGuest = true;
                        isConnectedAsGuest = true;
                        canConnectUsbDevices = transmitterSettings.GuestConstraint
                            == GuestConnectionConstraint.UsbOnly;
                    }

                    var preConnectionPresent = receivers.Any(
                        (r) => r.OperationalMode == OperationalMode.P2P || r.OperationalMode == OperationalMode.FiberNode);
                    // XOR is true only when the "any P2P or fiber-node receiver" condition flips.
                    // Streaming is restarted only on that change, not on every connection.
                    shouldReconfigureVideoLink = swapInterfaceIdWithAddress ^ preConnectionPresent;
                    // For example, with no P2P receiver listed the flag is false. A P2P receiver
                    // connecting makes it true and restarts streaming on the IPv4 address. A
                    // second P2P receiver leaves it true, so no restart happens.
                    swapInterfaceIdWithAddress = preConnectionPresent;
                }

                if (shouldReconfigureVideoLink)
                {
                    mediaController.StopStreaming();
                    // Full-content receivers need streaming bound to the IPv4 address. Everyone
                    // else uses the interface ID.
                    mediaController.StartStreaming(
                        swapInterfaceIdWithAddress ?
                        ethernetInterface.Ipv4Address : ethernetInterface.InterfaceID);
                }

                if (connectionOwnerReceiver != null)
                {
                    Log.Info($"Master {connectionOwnerReceiver.SerialNumber}@{connectionOwnerReceiver.Address} " +
                        $"guest constraint = {transmitterSettings.GuestConstraint}",
                        nameof(AcceptConnectionFromRxInternal));
                }

                if (received != null)
                {
                    Log.Info($"Current receiver {received.SerialNumber}@{received.Address} " +
                        $"guest constraint = {transmitterSettings.GuestConstraint}, is guest = {received.IsGuest}, " +
                        $"operational mode = {received.OperationalMode}",
                        nameof(AcceptConnectionFromRxInternal));

                    if (IsBondingEnabled && !received.IsGuest)
                    {
                        // Flushes a bonding target left by a timed-out owner, unless the same
                        // address is reconnecting.
                        if (!string.IsNullOrWhiteSpace(bondingTargetToFlush) && receiverIpAddress != bondingTargetToFlush)
                        {
                            RemoveBondingTarget(bondingTargetToFlush);
                            bondingTargetToFlush = string.Empty;
                        }
                        AddBondingTarget(receiverIpAddress);
                    }
                }

                List<Result> results = new List<Result>();
                // Only an owner connection rewrites the input EDIDs from its monitors. Guest
                // connections leave them unchanged.
                if (connectionOwnerReceiver == null)
                {
                    var edidData = new EdidData(videoOutputInfoByOutputIndex, decodeBudget);
                    var result = UpdateInputEdids(edidData);
                    results.Add(result);
                }

                RoutingScheme routingScheme = RoutingScheme.Multicast;
                bool showPreviewsWhenUserConnected = false;
                // Routing scheme and the preview flag are read once under the settings lock for
                // the steps below.
                lock (transmitterSettingsSyncLock)
                {
                    routingScheme = transmitterSettings.RoutingScheme;
                    showPreviewsWhenUserConnected = transmitterSettings.ShowPreviewsWhenUserConnected;
                }

                // USB is granted to the owner, or to a guest only when the guest constraint is
                // UsbOnly.
                if (connectionOwnerReceiver == null || (isGuest && canConnectUsbDevices))
                {
                    usbController.AcceptConnectionToRx(receiverSerialNumber, ethernetInterface?.InterfaceID ?? string.Empty);
                }

                received.ConnectionState = ConnectionState.Connected;

                // With previews off, the privacy thumbnail is shown on every connection, guests
                // included.
                if (!showPreviewsWhenUserConnected)
                {
                    mediaController.ShowPrivacyThumbnail();
                }

                bool receiverHasFullContent =
                    received.OperationalMode == OperationalMode.P2P || received.OperationalMode == OperationalMode.FiberNode;
                // Multicast receivers without full content join the shared stream on fixed net
                // channel port 8809. All others get a dedicated client connection, and its port is
                // returned to the receiver.
                if (routingScheme == RoutingScheme.Multicast && !receiverHasFullContent)
                {
                    netChannelBasePort = 8809;
                }
                else
                {
                    // The client port chosen by the media controller goes back to the receiver
                    // through netChannelBasePort.
                    mediaController.ConnectClient(
                        receiverHasFullContent,
                        receiverIpAddress,
                        basePortLowerBound,
                        out var channelPort);
                    netChannelBasePort = channelPort;
                }

                lock (receiversInfoSyncLock)
                {
                    if (!aliveReceiversBySerial.ContainsKey(received.SerialNumber))
                    {
                        Log.Debug("[RxKeepAliveHandler] " + received.SerialNumber + " added to keepAliveByUuid.", nameof(AcceptConnectionFromRxInternal));
                        aliveReceiversBySerial.Add(
                                received.SerialNumber,
                                new KeepAliveContext(KeepAliveTimeoutHandler, receiverSerialNumber));
                    }
                    else
                    {
                        aliveReceiversBySerial[received.SerialNumber].ResetTimer();
                    }
                }

                // Only the owner's identity and user name are published. Guests only add their
                // UUID to the guest set.
                if (connectionOwnerReceiver == null)
                {
                    lock (transmitterInformationSyncLock)
                    {
                        transmitterInformation.ConnectedReceiverUuid = receiverSerialNumber;
                        // The user name is published only when ShowConnectedUser is on. It is
                        // still stored in pendingConnectedUsername, so turning the setting on
                        // later can show it.
                        if (transmitterSettings.ShowConnectedUser)
                        {
                            transmitterInformation.ConnectedUsername = receiverUserName;
                        }
                    }
                }
                else
                {
                    lock (transmitterInformationSyncLock)
                    {
                        // Guests appear in the published information only as UUIDs in the guest
                        // set.
                        transmitterInformation.ConnectedGuestReceiverUuids?.Add(receiverSerialNumber);
                    }
                }

                // RS-232 starts only on appliance units, and only for an owner connection.
                if (isRs232Enabled && CommonInformation.IsAppliance)
                {
                    if (connectionOwnerReceiver == null)
                    {
                        RS232Controller.Start(false);
                    }
                    else
                    {
                        Log.Debug("[RS232] RS232 settings not available for guest connections.", nameof(AcceptConnectionFromRxInternal));
                    }
                }

                SignalTransmitterInfoChanged();
                return new AggregateResult(new Result(ResultValue.OK), results);
            }
        }

        /// <summary>
        /// Handles the disconnection of a receiver.
        /// </summary>
        /// <param name="receiverSerialNumber">The receiver serial number.</param>
        /// <param name="receiverIpAddress">The receiver IP address.</param>
        /// <param name="saveSettings">If true saves the settings.</param>
        /// <returns>
        /// A AggregateResult containing the results of the operation
        /// </returns>
        private AggregateResult AcceptDisconnectionFromRxInternal(
            string receiverIpAddress,
            string receiverSerialNumber,
            bool onlyMarkUsbAsDisconnected,
            bool saveSettings)
        {
            // Marks the receiver Disconnecting and removes its dedicated client and USB link. For
            // an owner it also restores the thumbnail and closes the back channel, the bonding
            // target and RS-232. It then clears the published state and sets Disconnected. A
            // missing or already Disconnected entry returns Error without touching anything.
            using (new IntervalWatch())
            {
                if (!isTransmitterInitialized)
                {
                    return new AggregateResult(ResultValue.TransmitterNotReady, nameof(AcceptDisconnectionFromRx), "Transmitter not initialized");
                }
                if (string.IsNullOrWhiteSpace(receiverIpAddress))
                {
                    return new AggregateResult(ResultValue.WrongInput, nameof(AcceptDisconnectionFromRx), "receiverIpAddress is null, empty of whitespace");
                }
                if (string.IsNullOrWhiteSpace(receiverSerialNumber))
                {
                    return new AggregateResult(ResultValue.WrongInput, nameof(AcceptDisconnectionFromRx), "receiverSerialNumber is null, empty of whitespace");
                }
                ReceiverInfo existingRx = null;
                bool receiverWasOperatingAsFullContent = false;
                lock (receiversInfoSyncLock)
                {
                    existingRx = receivers.Find((r) => r.SerialNumber == receiverSerialNumber);
                    if (existingRx == null || existingRx.ConnectionState == ConnectionState.Disconnected)
                    {
                        return new AggregateResult(ResultValue.Error, nameof(AcceptDisconnectionFromRx), "Transmitter already disconnected");
                    }

                    // While the state is Disconnecting, keep-alive replies Continue and a timeout
                    // only restarts the timer.
                    existingRx.ConnectionState = ConnectionState.Disconnecting;

                    // The full-content flag is read before the mode is cleared, because the client
                    // removal below depends on it.
                    receiverWasOperatingAsFullContent = existingRx.OperationalMode == OperationalMode.P2P || existingRx.OperationalMode == OperationalMode.FiberNode;
                    existingRx.OperationalMode = OperationalMode.NotConnected;

                    // Recomputed only when set, and only after this receiver's mode was cleared to
                    // NotConnected. It can turn off here but never on.
                    if (swapInterfaceIdWithAddress)
                    {
                        // The recount runs after this receiver's mode was set to NotConnected, so
                        // it no longer counts.
                        swapInterfaceIdWithAddress = receivers.Any(
                            (r) => r.OperationalMode == OperationalMode.P2P || r.OperationalMode == OperationalMode.FiberNode);
                    }
                }

                RoutingScheme routingScheme = RoutingScheme.Multicast;
                lock (transmitterSettingsSyncLock)
                {
                    // With no settings object, routing is treated as multicast.
                    routingScheme = transmitterSettings?.RoutingScheme ?? RoutingScheme.Multicast;
                }

                // Dedicated clients exist only for unicast or full-content receivers. Multicast
                // viewers have nothing to disconnect.
                if (routingScheme == RoutingScheme.Unicast || receiverWasOperatingAsFullContent)
                {
                    mediaController.DisconnectClient(receiverIpAddress);
                }

                var results = new List<Result>();

                // USB is torn down for the receiver in every case that reaches this point.
                usbController.TearDownConnectionFromRx(receiverSerialNumber);

                lock (receiversInfoSyncLock)
                {
                    // Owner-only cleanup. The bonding target stays when a keep-alive timeout has
                    // already recorded one for later removal.
                    if (!existingRx.IsGuest)
                    {
                        mediaController.ShowCaptureThumbnail();
                        mediaController.DisconnectFromRxBackChannel();

                        // If a keep-alive timeout already set bondingTargetToFlush, removal is
                        // left to the next owner connection.
                        if (IsBondingEnabled && string.IsNullOrWhiteSpace(bondingTargetToFlush))
                        {
                            RemoveBondingTarget(existingRx.Address);
                        }

                        UpdateRS232SettingsFromRx(existingRx.Address, existingRx.SerialNumber, false);
                    }

                    // Pre-connected receivers keep their entry and timer after disconnecting. The
                    // pre-connection teardown removes them later.
                    if (!existingRx.IsPreConnected)
                    {
                        RemoveAliveReceiver(existingRx.SerialNumber);

                        // The entry object is still used after removal to update the published
                        // state.
                        receivers.Remove(existingRx);
                    }

                    if (CommonInformation.IsAppliance && !existingRx.IsGuest)
                    {
                        RS232Controller.Stop();
                    }
                }

                lock (transmitterInformationSyncLock)
                {
                    // An owner clears the published UUID and user name. A guest only leaves the
                    // guest set.
                    if (!existingRx.IsGuest)
                    {
                        transmitterInformation.ConnectedReceiverUuid = string.Empty;
                        transmitterInformation.ConnectedUsername = string.Empty;
                    }
                    else
                    {
                        transmitterInformation.ConnectedGuestReceiverUuids?.Remove(existingRx.SerialNumber);
                    }
                }

                // Set last, after cleanup. Keep-alive logic sees Disconnecting until then.
                existingRx.ConnectionState = ConnectionState.Disconnected;

                SignalTransmitterInfoChanged();

                return new AggregateResult(new Result(ResultValue.OK), results);
            }
        }

        /// <summary>
        /// Clears the pre-connected flag and the USB pre-connection. The entry and its timer are
        /// removed only when no stream connection remains; otherwise a later disconnection removes
        /// them. An entry that is missing or not pre-connected returns Error.
        /// </summary>
        private AggregateResult AcceptPreConnectionTearDownFromRxInternal(
            string receiverIpAddress,
            string receiverSerialNumber,
            bool saveSettings)
        {
            using (new IntervalWatch())
            {
                if (!isTransmitterInitialized)
                {
                    return new AggregateResult(ResultValue.TransmitterNotReady, nameof(AcceptPreConnectionTearDownFromRx), "Transmitter not initialized");
                }
                if (string.IsNullOrWhiteSpace(receiverIpAddress))
                {
                    return new AggregateResult(ResultValue.WrongInput, nameof(AcceptPreConnectionTearDownFromRx), "receiverIpAddress is null, empty of whitespace");
                }
                if (string.IsNullOrWhiteSpace(receiverSerialNumber))
                {
                    return new AggregateResult(ResultValue.WrongInput, nameof(AcceptPreConnectionTearDownFromRx), "receiverSerialNumber is null, empty of whitespace");
                }

                var results = new List<Result>();
                ReceiverInfo existingRx = null;
                lock (receiversInfoSyncLock)
                {
                    existingRx = receivers.Find((r) => r.SerialNumber == receiverSerialNumber);
                    // The error text names the disconnection method, although this is the
                    // pre-connection teardown.
                    if (existingRx == null || !existingRx.IsPreConnected)
                    {
                        return new AggregateResult(ResultValue.Error, nameof(AcceptDisconnectionFromRx), "Transmitter already not pre-connected");
                    }

                    existingRx.IsPreConnected = false;
                    // The entry is removed only when no stream connection remains. Otherwise
                    // disconnection removes it.
                    if (existingRx.ConnectionState == ConnectionState.Disconnected)
                    {
                        RemoveAliveReceiver(existingRx.SerialNumber);
                        Log.Debug("Removed " + existingRx.SerialNumber + " in receivers", nameof(AcceptPreConnectionTearDownFromRxInternal));
                        receivers.Remove(existingRx);
                    }
                }

                // The USB pre-connection is torn down whether or not the entry stayed in the list.
                usbController.TearDownPreconnectionFromRx(receiverSerialNumber);

                // Both flags only feed the debug log below.
                var noPreConnectionRemaining = false;
                var noConnectionRemaining = false;
                lock (receiversInfoSyncLock)
                {
                    noPreConnectionRemaining = !receivers.Any((rx) => rx.IsPreConnected);
                    noConnectionRemaining = !receivers.Any(
                        (rx) => rx.ConnectionState == ConnectionState.StreamEstablished ||
                        rx.ConnectionState == ConnectionState.Connected);
                    Log.Debug($"noPreConnectionRemaining={noPreConnectionRemaining} and noConnectionRemaining={noConnectionRemaining}",
                        nameof(AcceptPreConnectionTearDownFromRxInternal));
                }
                // No earlier step adds a result, so once validation passes the answer is a single
                // OK.
                if (results.Count == 0)
                {
                    results.Add(new Result(ResultValue.OK));
                }

                return new AggregateResult(results);
            }
        }

        /// <summary>
        /// Updates input edids when not connected to Rx.
        /// </summary>
        /// <param name="edidData">The EDID data to apply.</param>
        /// <returns>
        /// A AggregateResult containing the results of the operation
        /// </returns>
        private AggregateResult UpdateInputEdids(EdidData edidData)
        {
            // A null argument returns WrongInput. Otherwise the result is OK, even for callers
            // whose data is left to the running pass and even when the hardware rejects the EDIDs.
            using (new IntervalWatch())
            {
                if (edidData == null)
                {
                    return new AggregateResult(ResultValue.WrongInput);
                }

                Log.Info($"Updating Tx input edids for {CommonInformation.SerialNumber}", nameof(UpdateInputEdids));

                var results = new List<Result>();
                Log.Info($"Decoding budget: {edidData.DecodingBudget}", nameof(UpdateInputEdids));
                // Coalesces concurrent EDID updates. The caller that swaps a non-null value into
                // an empty pendingEdidData becomes the only one that applies EDIDs. Other callers
                // just replace the pending value and return at once. The applier keeps looping
                // until the value it applied is still the pending one.
                if (Interlocked.Exchange(ref pendingEdidData, edidData) == null)
                {
                    // The loop starts from the current pending value, which may already be newer
                    // than edidData.
                    EdidData pendingEdid = pendingEdidData;
                    while (pendingEdid != null)
                    {
                        // Arrays are sized for 4 inputs, so m_uiVinCount must not exceed 4. With
                        // no front end, 2 inputs are assumed.
                        EdidSettings[] newEdidSettingsArray = new EdidSettings[4];
                        bool[] areSourcesConnected = new bool[4];
                        bool edidDataChanged = false;
                        try
                        {
                            lock (fixedEdidSettingsByDisplayPortIndexSyncLock)
                            {
                                // The loop covers each hardware video input, or 2 without a front
                                // end.
                                for (int i = 0;
                                    i < (LowLevelFrontEnd?.DeviceInformation.m_uiVinCount ?? 2);
                                    i++)
                                {
                                    VideoOutputInformation videoOutputInfo = null;
                                    // A null dictionary makes the comparison null rather than
                                    // false, and videoOutputInfo then stays null anyway.
                                    if (pendingEdid.VideoOutputInfoByOutputIndex?.TryGetValue(i, out videoOutputInfo) == false)
                                    {
                                        videoOutputInfo = null;
                                    }
                                    // Fixed ports keep their stored EDID. Non-fixed ports follow
                                    // the receiver's monitor, and take the empty EDID when that
                                    // output is absent.
                                    if (fixedEdidSettingsByDisplayPortIndex.TryGetValue(i, out var settings))
                                    {
                                        if (!settings.IsFixed)
                                        {
                                            // For example, a non-fixed input whose receiver output
                                            // is now missing takes the empty EDID. If it held a
                                            // real EDID before, that counts as a change to save.
                                            if (!(settings.Information.Edid.SequenceEqual(
                                                videoOutputInfo?.Edid ?? EdidInformation.EmptyEDID)))
                                            {
                                                edidDataChanged = true;
                                            }
                                            // settings is the stored object itself, so these
                                            // assignments update the map in place.
                                            settings.IsFixed = false;
                                            settings.Information = new EdidInformation(videoOutputInfo?.Edid ?? EdidInformation.EmptyEDID)
                                            {
                                                Manufacturer = videoOutputInfo?.MonitorManufacturer,
                                                Model = videoOutputInfo?.MonitorModel,
                                                SerialNumber = videoOutputInfo?.MonitorSerialNumber
                                            };
                                            var recommendedMode = videoOutputInfo?.MonitorRecommendedMode;
                                            if (recommendedMode != null)
                                            {
                                                // A recommended mode with any zero value is not
                                                // copied, which leaves the new information without a
                                                // recommended mode.
                                                if (recommendedMode.FrameRate.Numerator != 0 &&
                                                    recommendedMode.FrameSize.Height != 0 &&
                                                    recommendedMode.FrameSize.Width != 0)
                                                {
                                                    settings.Information.RecommendedMode =
                                                    recommendedMode.DeepClone() as Solnerel.Types.VideoMode;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A port with no stored settings is created non-fixed and
                                        // counts as a change, so it is saved.
                                        settings = new EdidSettings()
                                        {
                                            Information = new EdidInformation(videoOutputInfo?.Edid ?? EdidInformation.EmptyEDID)
                                        };
                                        fixedEdidSettingsByDisplayPortIndex.Add(i, settings);
                                        edidDataChanged = true;
                                    }

                                    // A source counts as connected only when the receiver reports
                                    // that output as connected.
                                    areSourcesConnected[i] = videoOutputInfo?.IsConnected ?? false;
                                    // The hardware receives clones, so it never shares objects
                                    // with the stored map.
                                    newEdidSettingsArray[i] = settings.DeepClone() as EdidSettings;
                                }
                                if (edidDataChanged)
                                {
                                    SaveEDIDSettingsToFile(fixedEdidSettingsByDisplayPortIndex);
                                }

                                // The hardware return code is only logged and does not change the
                                // result.
                                var edidUpdateResult = LowLevelFrontEnd.SetVideoInputEdidOverride(
                                    newEdidSettingsArray,
                                    areSourcesConnected,
                                    pendingEdid.DecodingBudget);
                                Log.Info($"Tx input edid apply returned {edidUpdateResult}", nameof(UpdateInputEdids));

                                // If nobody posted newer data while this pass ran, clear
                                // pendingEdidData and stop. Otherwise CompareExchange returns the
                                // newer data, and the loop applies that next. No update is lost,
                                // and none is applied twice at the same time.
                                var newPending = Interlocked.CompareExchange(
                                    ref pendingEdidData,
                                    null,
                                    pendingEdid);
                                if (newPending == pendingEdid)
                                {
                                    // lastEdidData always holds the most recently applied data.
                                    // SetFixedEDIDSettings reapplies it when nothing is pending.
                                    lastEdidData = pendingEdid;
                                    break;
                                }
                                pendingEdid = newPending;
                            }
                        }
                        finally
                        {
                            // Runs even if applying throws, so the published fixed-EDID info
                            // matches what was saved.
                            if (edidDataChanged)
                            {
                                UpdateFixedEdidInformation();
                            }
                        }
                    }
                }
                results.Add(new Result(ResultValue.OK));

                return new AggregateResult(results);
            }
        }

        /// <summary>
        /// Updates the EDID override from Rx.
        /// </summary>
        /// <param name="receiverIpAddress">The receiver IP address.</param>
        /// <param name="receiverSerialNumber">The receiver serial number.</param>
        /// <param name="videoOutputInfoByOutputIndex">Info about capabilities of video outputs.</param>
        /// <param name="decodeBudget">Budget to give to decoder thread (CPU percentage).</param>
        /// <returns>
        /// A AggregateResult containing the results of the operation
        /// </returns>
        private AggregateResult UpdateEdidOverrideFromRxInternal(
            string receiverIpAddress,
            string receiverSerialNumber,
            Dictionary<int, VideoOutputInformation> videoOutputInfoByOutputIndex,
            int decodeBudget)
        {
            // Wraps the receiver's outputs and decode budget in EdidData and hands them to the
            // coalescing EDID update.
            Log.Debug($"Received edid update from Rx " + receiverSerialNumber, nameof(UpdateEdidOverrideFromRxInternal));

            EdidData edidData = new EdidData(videoOutputInfoByOutputIndex, decodeBudget);
            return new AggregateResult(UpdateInputEdids(edidData));
        }

        /// <summary>
        /// Called by the media controller for each thumbnail update. For example, input 1 at
        /// revision 4, with a global revision of 10, becomes 5 and 11.
        /// </summary>
        private void UpdatePreviewsRevision(int portIndex)
        {
            lock (transmitterInformationSyncLock)
            {
                ulong currentInputRevision = 0;
                transmitterInformation.ThumbnailRevisionByInput.TryGetValue(portIndex, out currentInputRevision);
                // A missing input starts at 0, so its first revision is 1. The global revision
                // rises on every thumbnail update.
                transmitterInformation.ThumbnailRevisionByInput[portIndex] = ++currentInputRevision;
                transmitterInformation.PreviewsRevision++;
            }

            SignalTransmitterInfoChanged();
        }

        private void UpdateConnectedUsername(string username)
        {
            // Reads ShowConnectedUser again, so a name passed in is still hidden when the setting
            // is off.
            string displayedUsername = transmitterSettings.ShowConnectedUser ? username : string.Empty;
            lock (transmitterInformationSyncLock)
            {
                transmitterInformation.ConnectedUsername = displayedUsername;
            }

            SignalTransmitterInfoChanged();
        }

        /// <summary>
        /// Keeps the alive timeout handler.
        /// </summary>
        /// <param name="state">The state.</param>
        private void KeepAliveTimeoutHandler(object state)
        {
            // state is the serial number given to KeepAliveContext at creation. The entry and the
            // context are looked up under receiversInfoSyncLock, and the decision then runs
            // outside it. A receiver without an entry or a context is left alone.
            string serialNumber = state as string;
            
            Log.Debug($"Reached keep-alive Timer limit for " + serialNumber, nameof(KeepAliveTimeoutHandler));
            ReceiverInfo rxInfo = null;
            KeepAliveContext context = null;
            lock (receiversInfoSyncLock)
            {
                rxInfo = receivers.Find((r) => r.SerialNumber == serialNumber);
                aliveReceiversBySerial.TryGetValue(serialNumber, out context);
            }
            if (rxInfo != null)
            {
                Log.Debug($"Receiver " + serialNumber + " found", nameof(KeepAliveTimeoutHandler));
                if (context != null)
                {
                    // In these transitional or restricted states the timeout is forgiven and the
                    // timer restarted, so such receivers are never dropped by timeout.
                    if (rxInfo.ConnectionState == ConnectionState.StreamEstablished ||
                        rxInfo.ConnectionState == ConnectionState.Disconnecting ||
                        rxInfo.ConnectionState == ConnectionState.Muted ||
                        rxInfo.ConnectionState == ConnectionState.Locked ||
                        rxInfo.ConnectionState == ConnectionState.UsbOnly)
                    {
                        Log.Debug($"Reset timer for " + serialNumber, nameof(KeepAliveTimeoutHandler));
                        context.ResetTimer();
                    }
                    else if (rxInfo.ConnectionState == ConnectionState.Connected ||
                        rxInfo.ConnectionState == ConnectionState.Tornado)
                    {
                        // TryEnter keeps the timer thread from blocking behind a long operation.
                        // If the lock is busy, this round is skipped, and the periodic timer fires
                        // again after its 20 s interval.
                        if (Monitor.TryEnter(operationSyncLock))
                        {
                            try
                            {
                                Log.Debug($"Disconnect receiver", nameof(KeepAliveTimeoutHandler));
                                // Marks the lost owner's bonding target for later removal.
                                // AcceptDisconnectionFromRxInternal then skips removing it. It is
                                // flushed when a different owner connects, or replaced if the same
                                // address returns.
                                bondingTargetToFlush = rxInfo.Address;
                                // A timed-out connected receiver gets both a disconnection and a
                                // pre-connection teardown, so it leaves the receiver list
                                // entirely.
                                AcceptDisconnectionFromRxInternal(rxInfo.Address, serialNumber, false, true);
                                AcceptPreConnectionTearDownFromRxInternal(rxInfo.Address, serialNumber, true);
                            }
                            finally
                            {
                                Monitor.Exit(operationSyncLock);
                            }
                        }
                    }
                    else if (rxInfo.IsPreConnected && rxInfo.ConnectionState == ConnectionState.Disconnected)
                    {
                        if (Monitor.TryEnter(operationSyncLock))
                        {
                            try
                            {
                                Log.Debug($"TearDown receiver", nameof(KeepAliveTimeoutHandler));
                                // A pre-connected receiver with no connection is torn down on
                                // timeout. As in the connected case, TryEnter skips the round when
                                // the lock is busy.
                                AcceptPreConnectionTearDownFromRxInternal(rxInfo.Address, serialNumber, true);
                            }
                            finally
                            {
                                Monitor.Exit(operationSyncLock);
                            }
                        }
                    }
                    else if (!rxInfo.IsPreConnected && rxInfo.ConnectionState == ConnectionState.Disconnected)
                    {
                        // A receiver that is neither connected nor pre-connected only loses its
                        // timer; its list entry stays.
                        lock (receiversInfoSyncLock)
                        {
                            RemoveAliveReceiver(serialNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a receiver from the receiver table.
        /// </summary>
        /// <param name="serialNumber">Serial number of the receiver to remove</param>
        private void RemoveAliveReceiver(string serialNumber)
        {
            // Does nothing when the serial number has no timer.
            KeepAliveContext context;
            if (aliveReceiversBySerial.TryGetValue(serialNumber, out context))
            {
                // The context lock keeps the timer from being reset while it is disposed and
                // removed. Callers must hold receiversInfoSyncLock.
                lock (context.SyncLock)
                {
                    context.Dispose();
                    aliveReceiversBySerial.Remove(serialNumber);
                    Log.Debug("Removed " + serialNumber + " in aliveReceiversBySerial", nameof(RemoveAliveReceiver));
                }
            }
        }

        /// <summary>
        /// Creates both folders if needed and rewrites the files for inputs 0 up to the front end's
        /// input count, or 2 without a front end. Only IOException and SecurityException are caught
        /// and logged. A failure partway leaves the files already written.
        /// </summary>
        private void SaveEDIDSettingsToFile(Dictionary<int, EdidSettings> edidInformationByIndex)
        {
            try
            {
                if (!Directory.Exists(CachedEdidFolderLocation))
                {
                    Directory.CreateDirectory(CachedEdidFolderLocation);
                }
                if (!Directory.Exists(FixedEdidFolderLocation))
                {
                    Directory.CreateDirectory(FixedEdidFolderLocation);
                }

                for (int i = 0;
                    i < (LowLevelFrontEnd?.DeviceInformation.m_uiVinCount ?? 2);
                    i++)
                {
                    EdidSettings edidSettings = null;

                    string monitorLocation =
                        $"{FixedEdidFolderLocation}{i}{EdidFileSuffix}";
                    string monitorCacheLocation =
                        $"{CachedEdidFolderLocation}{i}{EdidFileSuffix}";

                    // The cache file is always written for every input, with the empty EDID when
                    // none is known. The fixed file exists only while the port is fixed.
                    if (edidInformationByIndex?.TryGetValue(i, out edidSettings) == true
                        && edidSettings?.Information?.Edid != null)
                    {
                        // The cache copy is written for every input that has an EDID, fixed or
                        // not.
                        File.WriteAllBytes(monitorCacheLocation, edidSettings.Information.Edid);

                        if (edidSettings.IsFixed)
                        {
                            // A fixed input also has its fixed file rewritten. An unfixed one has
                            // any leftover fixed file deleted.
                            File.WriteAllBytes(monitorLocation, edidSettings.Information.Edid);
                        }
                        else if (File.Exists(monitorLocation))
                        {
                            File.Delete(monitorLocation);
                        }
                    }
                    else
                    {
                        File.WriteAllBytes(monitorCacheLocation, EdidInformation.EmptyEDID);

                        if (File.Exists(monitorLocation))
                        {
                            File.Delete(monitorLocation);
                        }
                    }
                }
            }
            catch (IOException ioEx)
            {
                Log.Error(ioEx);
            }
            catch (SecurityException secEx)
            {
                Log.Error(secEx);
            }
        }

        /// <summary>
        /// Builds the map for inputs 0 up to the front end's input count, or 2 without one. An
        /// input with both files takes the fixed EDID as fixed. An input with no cache file gets a
        /// non-fixed empty EDID and sets needToSave. An IOException or SecurityException is logged,
        /// and the entries loaded so far are returned.
        /// </summary>
        private Dictionary<int, EdidSettings> LoadEDIDSettingsFromFile(ref bool needToSave)
        {
            Dictionary<int, EdidSettings> edidSettingsByIndex = new Dictionary<int, EdidSettings>(4);
            try
            {
                if (!Directory.Exists(CachedEdidFolderLocation))
                {
                    Directory.CreateDirectory(CachedEdidFolderLocation);
                }
                if (!Directory.Exists(FixedEdidFolderLocation))
                {
                    Directory.CreateDirectory(FixedEdidFolderLocation);
                }

                needToSave = false;
                for (int i = 0;
                    i < (LowLevelFrontEnd?.DeviceInformation.m_uiVinCount ?? 2);
                    i++)
                {
                    EdidSettings edidSettings = null;
                    EdidSettings monitorEdid = null;

                    string monitorLocation =
                        $"{FixedEdidFolderLocation}{i}{EdidFileSuffix}";
                    string monitorCacheLocation =
                        $"{CachedEdidFolderLocation}{i}{EdidFileSuffix}";
                    if (File.Exists(monitorLocation))
                    {
                        monitorEdid = new EdidSettings()
                        {
                            Information = new EdidInformation(File.ReadAllBytes(monitorLocation)),
                            IsFixed = true
                        };
                    }

                    if (File.Exists(monitorCacheLocation))
                    {
                        edidSettings = new EdidSettings()
                        {
                            Information = new EdidInformation(File.ReadAllBytes(monitorCacheLocation))
                        };
                    }

                    // When both files exist the fixed EDID wins. A mismatch with the cache
                    // requests a re-save to resync the cache.
                    if (monitorEdid != null && edidSettings != null)
                    {
                        needToSave = !monitorEdid.Information.Edid.SequenceEqual(edidSettings?.Information?.Edid);
                        edidSettings = monitorEdid;
                    }
                    else if (edidSettings == null)
                    {
                        needToSave = true;
                        edidSettings = new EdidSettings()
                        {
                            Information = new EdidInformation(EdidInformation.EmptyEDID)
                        };
                    }

                    // Parse failures leave the EDID bytes in place but without names or a
                    // recommended mode.
                    try
                    {
                        var edidParser = new EdidParser.EdidParser(edidSettings.Information.Edid);
                        edidSettings.Information.Manufacturer = edidParser.ManufacturerName;
                        edidSettings.Information.Model = edidParser.ModelName;
                        edidSettings.Information.SerialNumber = edidParser.SerialNumber;
                        if (edidParser.PreferredMode != null)
                        {
                            var frameRate = edidParser.PreferredMode.GetVerticalRateInHz();
                            var frameHeight = (int)edidParser.PreferredMode.GetVerticalActive();
                            var frameWidth = (int)edidParser.PreferredMode.GetHorizontalActive();

                            // A preferred mode with any zero rate, height or width is treated as
                            // absent.
                            if (frameRate != 0 && frameHeight != 0 && frameWidth != 0)
                            {
                                edidSettings.Information.RecommendedMode = new VideoMode
                                {
                                    FrameRate = new FrameRate(),
                                    FrameSize = new Solnerel.Types.Size()
                                };

                                edidSettings.Information.RecommendedMode.FrameRate.Numerator = (int)
                                    edidParser.PreferredMode.GetVerticalRateInHz();
                                edidSettings.Information.RecommendedMode.FrameSize.Height = (int)
                                    edidParser.PreferredMode.GetVerticalActive();
                                edidSettings.Information.RecommendedMode.FrameSize.Width = (int)
                                    edidParser.PreferredMode.GetHorizontalActive();                                
                                edidSettings.Information.RecommendedMode.IsInterlaced = edidParser.PreferredMode.IsInterlaced();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Error when parsing EDID - ignoring some or all of EDID info", ex);
                    }

                    edidSettingsByIndex.Add(i, edidSettings);
                }
            }
            catch (IOException ioEx)
            {
                Log.Error(ioEx);
            }
            catch (SecurityException secEx)
            {
                Log.Error(secEx);
            }

            return edidSettingsByIndex;
        }
        /// <summary>
        /// Counts audio glitches for the input or output served by the module handle. Unknown
        /// handles, and handles that are neither input nor output, are only logged. The lifetime
        /// and the current counters get the same increments.
        /// </summary>
        private void LowLevelFrontEnd_AudioGlitchDetectedEventHandler(
            object sender,
            XMSLAudioGlitchedEventArgs e)
        {
            bool isInput = false;
            bool isOutput = false;
            // The port index is -1 when the media controller is null or does not know the handle.
            int portIndex = mediaController?.GetPortIndexOfAudioModuleHandle(
                e.ModuleHandle,
                out isInput,
                out isOutput) ?? -1;
            // Module handles not known to the media controller are logged and ignored.
            if (portIndex < 0)
            {
                Log.Info($"Audio glitch detected but cannot find corresponding Module : MODULE={e.ModuleHandle}, " +
                    $"TYPE={e.Type}{(e.Type == Xmsl_AudioGlitchType.eAgt_SamplesDropped ? $", SampleDropped={e.SampleDropped}" : string.Empty)}",
                    nameof(LowLevelFrontEnd_AudioGlitchDetectedEventHandler));
                return;
            }

            lock (AudioGlitchesStatisticsByPortIndexSyncLock)
            {
                Dictionary<int, AudioGlitchesStatistics> globalPortStatisticsByPortIndex = null;
                Dictionary<int, AudioGlitchesStatistics> currentPortStatisticsByPortIndex = null;

                if (isInput)
                {
                    globalPortStatisticsByPortIndex = GlobalInputsAudioGlitchesStatisticsByPortIndex;
                    currentPortStatisticsByPortIndex = CurrentInputsAudioGlitchesStatisticsByPortIndex;
                }
                else if (isOutput)
                {
                    globalPortStatisticsByPortIndex = GlobalOutputsAudioGlitchesStatisticsByPortIndex;
                    currentPortStatisticsByPortIndex = CurrentOutputsAudioGlitchesStatisticsByPortIndex;
                }
                else
                {
                    Log.Debug($"Audio glitch from MODULE={e.ModuleHandle} " +
                        $"from PORT={portIndex} " +
                        $"from TYPE={e.Type} (DROPPED={e.SampleDropped})",
                        nameof(LowLevelFrontEnd_AudioGlitchDetectedEventHandler));
                    return;
                }

                AudioGlitchesStatistics globalStatistics = null;
                AudioGlitchesStatistics currentStatistics = null;
                // Missing entries are created on first glitch, and both the lifetime and current
                // counters are incremented.
                if (!globalPortStatisticsByPortIndex.TryGetValue(portIndex, out globalStatistics))
                {
                    globalStatistics = new AudioGlitchesStatistics();
                }
                if (!currentPortStatisticsByPortIndex.TryGetValue(portIndex, out currentStatistics))
                {
                    currentStatistics = new AudioGlitchesStatistics();
                }

                switch (e.Type)
                {
                    case Xmsl_AudioGlitchType.eAgt_xrun:
                        {
                            globalStatistics.XrunGlitchCount++;
                            currentStatistics.XrunGlitchCount++;
                            break;
                        }
                    case Xmsl_AudioGlitchType.eAgt_SamplesDropped:
                        {
                            globalStatistics.SamplesDroppedGlitchCount++;
                            // A dropped-sample event adds one glitch and adds the number of
                            // dropped samples to the total.
                            globalStatistics.TotalSamplesDroppedCount += e.SampleDropped;
                            currentStatistics.SamplesDroppedGlitchCount++;
                            currentStatistics.TotalSamplesDroppedCount += e.SampleDropped;
                            break;
                        }
                    default:
                        break;
                }

                // Storing back creates any entries that were missing. Glitch types other than xrun
                // and dropped samples store the entries unchanged.
                globalPortStatisticsByPortIndex[portIndex] = globalStatistics;
                currentPortStatisticsByPortIndex[portIndex] = currentStatistics;
            }
        }

        /// <summary>
        /// Refreshes the power and status LEDs with the USB host connection state.
        /// </summary>
        private void UsbController_HostConnectivityChanged(
            object sender,
            XMSLUsbHostConnectedEventArgs e)
        {
            LedController.UpdatePowerAndStatusLeds(e.IsHostConnected);
        }

        #region KeepAliveContext class

        /// <summary>
        /// KeepAlive context.
        /// </summary>
        internal class KeepAliveContext
        {
            /// <summary>
            /// Periodic 20 s timer. If it is not reset within each interval,
            /// KeepAliveTimeoutHandler runs with the receiver UUID as state.
            /// </summary>
            private readonly TimeSpan timerInterval = TimeSpan.FromSeconds(20);
            private Timer timer;

            /// <summary>
            /// Serializes timer resets with disposal. RemoveAliveReceiver also holds it while it
            /// removes the context from the map.
            /// </summary>
            public object SyncLock { get; private set; } = new object();

            public KeepAliveContext(TimerCallback method, string receiverUuid)
            {
                // The timer first fires one interval after creation and then every interval,
                // passing the receiver UUID as state.
                this.timer = new Timer(method, receiverUuid, timerInterval, timerInterval);
                this.RxUuid = receiverUuid;
            }

            public string RxUuid { get; private set; }

            /// <summary>
            /// Restarts the full 20 s interval. It has no effect after Dispose.
            /// </summary>
            public void ResetTimer()
            {
                lock (SyncLock)
                {
                    this.timer?.Change(this.timerInterval, this.timerInterval);
                }
            }

            /// <summary>
            /// Disposes the timer and sets it to null, so a second call, or a later ResetTimer,
            /// does nothing.
            /// </summary>
            public void Dispose()
            {
                lock (SyncLock)
                {
                    this.timer?.Dispose();
                    this.timer = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Snapshot of the receiver's output EDIDs and decode budget that UpdateInputEdids applies
        /// or queues.
        /// </summary>
        internal class EdidData
        {
            /// <summary>
            /// The dictionary is stored by reference, not copied.
            /// </summary>
            public EdidData(Dictionary<int, VideoOutputInformation> videoOutputInfoByOutputIndex, int decodingBudget)
            {
                VideoOutputInfoByOutputIndex = videoOutputInfoByOutputIndex;
                DecodingBudget = decodingBudget;
            }

            private EdidData()
            {
            }

            public Dictionary<int, VideoOutputInformation> VideoOutputInfoByOutputIndex { get; private set; }

            public int DecodingBudget { get; private set; }
        }
    }
}
