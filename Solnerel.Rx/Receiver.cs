/*
 * Holds receiver-side state for the Receiver partial class and implements point-to-point
 * operations that contact a transmitter directly over HTTPS. SwitchToPointToPoint blocks on
 * ActivatePointToPointAsync under a one-minute limit. That method chooses a receiver-only or a
 * transmitter-and-receiver activation from what TransmitterMonitor found, and progress returns
 * through the PointToPointModeRequested event. The reboot, mirror, EDID and advanced-display-mode
 * commands all work the same way. Each checks point-to-point mode, looks up the transmitter's
 * address in presentTransmitterIpAddressAndIPv4ModeByUuids, and sends one request through
 * UnitAccess.Instance.SV2Controller with loggedInUserCredentials and a short timeout. Any
 * exception becomes a failure result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Solnerel.Device;
using KeepAliveInfo = Solnerel.Device.KeepAliveInfo;
using Solnerel.Device.XDirect;
using Solnerel.KeepAlive;
using Solnerel.ServiceInterface;
using Solnerel.ServiceInterface.WebServiceModel;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using Images;
using KVMClient;
using NLog;
using Utilities.Device;
using AppAndDevice;
using Utilities.Internal.Shared;
using Application = Gtk.Application;
using Button = Gtk.Button;
using CheckButton = Gtk.CheckButton;
using CheckMenuItem = Gtk.CheckMenuItem;
using ComboBox = Gtk.ComboBox;
using DateTime = System.DateTime;
using Dialog = Gtk.Dialog;
using Frame = Gtk.Frame;
using HBox = Gtk.HBox;
using HButtonBox = Gtk.HButtonBox;
using Label = Gtk.Label;
using Menu = Gtk.Menu;
using MenuItem = Gtk.MenuItem;
using ProgressBar = Gtk.ProgressBar;
using RigidRectangle = Solnerel.Types.Rectangle;
using RigidResult = Solnerel.Types.Result;
using Timer = System.Threading.Timer;
using TreeView = Gtk.TreeView;

namespace Solnerel.Rx
{
    public partial class Receiver : Extio3Device, IWebControllerReceiver
    {
        /// <summary>
        /// This is the key (in settings.xml) to save ethernet connection parameters (IPV4 & NetMask) used in point to point mode
        /// </summary>
        public static readonly string PointToPointConnectionSettingsKey = "P2P";

        /// <summary>
        /// Default OSD colours. The static constructor replaces either one when the persisted hex
        /// value parses. Static readonly fields may be assigned there because field initializers
        /// run before the static constructor body.
        /// </summary>
        public static readonly Color OsdBackgroundColor = new Color(0, 0, 128, 255);
        public static readonly Color TextOnOsdBackgroundColor = new Color(255, 255, 255, 255);
        /// <summary>
        /// Singleton of persisted device data, read by both constructors for the manufacturer and
        /// the OSD colour strings.
        /// </summary>
        public static readonly DevicePersistentInfo PersistentInfo = DevicePersistentInfo.Instance;

        internal const string UsersPasswordFile = "/rw/config/Solnerel.Users.dat";
        internal const string VolatileAutomaticLoginFile = "/rw/config/Solnerel.User.dat";
        internal const string EnvironmentFile = "/rw/config/Solnerel.env";
        internal const string TxZipFolderPath = "/tmp/tx_zip/logs/";
        private const string CurrentConnectionParametersFile = "/tmp/current_connection_parameters";
        private const string InvalidCredentialLdapCode = "49";

        /// <summary>
        /// Assigned once in the static constructor, before any instance exists.
        /// </summary>
        private static readonly LoggerExt Log;

        private readonly KeepAliveController<string, KeepAliveInfo> keepAliveController = new KeepAliveController<string, KeepAliveInfo>();

        private readonly object receiverInformationSyncLock = new object();
        private readonly object receiverSettingsSyncLock = new object();

        /// <summary>
        /// The capacity of 25 only sizes the initial buckets; it does not limit how many UUIDs can
        /// be stored.
        /// </summary>
        private readonly Dictionary<string, XNetClient> netChannelByUuid = new Dictionary<string, XNetClient>(25);

        private readonly object operationSyncLock = new object();

        private readonly List<string> uuidInvolvedFailSecureLink = new List<string>();

        private LocalSettings localSettings = new LocalSettings
        {
            AnalogAudioInSettings = new AnalogAudioInSettings(),
            AnalogAudioOutSettings = new AnalogAudioOutSettings()
        };
        private TimeSpan saveLocalSettingsTimerInterval = TimeSpan.FromSeconds(3);

        private Dictionary<int, long> displayLastKnownInstanceIdByPortIndex = new Dictionary<int, long>(4);

        // Latency statistics
        private object worstLatencyByPortIndexSyncLock = new object();
        private Dictionary<int, ulong> worstLatencyByPortIndex = new Dictionary<int, ulong>(4);

        // Frame skipping statistics
        private object frameSkipCountByPortIndexSyncLock = new object();
        private Dictionary<int, ulong> frameSkipCountByPortIndex = new Dictionary<int, ulong>(4);

        private Credentials loggedInUserCredentials = new Credentials();
        private object autoLoginUserNameSyncLock = new object();

        private TransmitterMonitorQueue<BaseAction<ActionCode, TransmitterMonitorPriority>> transmitterMonitorQueue = new TransmitterMonitorQueue<BaseAction<ActionCode, TransmitterMonitorPriority>>();
        /// <summary>
        /// Maps transmitter UUID to its address and IPv4 mode. The point-to-point commands read the
        /// address from here. When the UUID is absent, TryGetValue leaves the tuple at its default
        /// with a null address, and those commands refuse to send.
        /// </summary>
        private Dictionary<string, (string, IPv4Mode)> presentTransmitterIpAddressAndIPv4ModeByUuids = new Dictionary<string, (string, IPv4Mode)>(7);
        private Dictionary<string, long> bootMarkByUuids = new Dictionary<string, long>(7);

        private object protectedFileSyncLock = new object();

        private Dictionary<string, EstablishedConnectionState> establishedConnectionServerStateByUuids = new Dictionary<string, EstablishedConnectionState>(5);
        private HashSet<string> establishedPreConnectedUuids = new HashSet<string>();
        private object establishedPreConnectedUuidsSyncLock = new object();
        private object dedicatedNetChannelSyncLock = new object();
        private object aggregationsUpdateSyncLock = new object();
        private BasePortStore basePortStore = new BasePortStore();

        public bool IsOsdVisible { get; private set; } = true;
        /// <summary>
        /// Stays at -1 until a boot mark is assigned.
        /// </summary>
        public long BootMark { get; private set; } = -1;

        // Do not remove empty getter!
        internal ConnectionsController ConnectionsController { get; } = new ConnectionsController();

        #region Constructors

        public Receiver() : base(DeviceType.ExtioRX)
        {
            // Certificate validation uses the manufacturer name in upper case, converted with the
            // invariant culture so the result does not depend on the device locale.
            UnitAccess.Instance.AlternateCertificateValidationString = PersistentInfo.Manufacturer.ToUpperInvariant();
        }

        #endregion Constructors

        static Receiver()
        {
            // Created before the colour parsing, so the logger exists before any instance is
            // built.
            Log = new LoggerExt(LogManager.GetCurrentClassLogger());

            // If parsing fails, the initializer's default colour stays in place; the foreground
            // colour below follows the same rule.
            if (Color.TryParseRGB(Receiver.PersistentInfo.BackgroundColorRGBHex, out Color deviceOsdBackgroundColor))
                Receiver.OsdBackgroundColor = deviceOsdBackgroundColor;
            if (Color.TryParseRGB(Receiver.PersistentInfo.ForegroundColorRGBHex, out Color deviceTextOnOsdBackgroundColor))
                Receiver.TextOnOsdBackgroundColor = deviceTextOnOsdBackgroundColor;
        }

        #region Device interfaces implementation

        #region IDisposable

        ~Receiver()
        {
            // Passes false, the conventional flag for a call from the finalizer rather than from
            // Dispose().
            Dispose(false);
        }

        #endregion IDisposable

        #endregion Device interfaces implementation

        #region Events

        public event EventHandler DomainListChanged;
        public event EventHandler<AppAndDevice.EventArgs<RxInformation>> ReceiverInformationChanged;
        public event EventHandler<AppAndDevice.EventArgs<RxSettings>> ReceiverSettingsChanged;
        public event EventHandler<EventArgs> NetworkScanRequested;
        public event EventHandler<PointToPointModeRequestedEventArgs> PointToPointModeRequested;
        public event EventHandler<AppAndDevice.EventArgs<AutoLoginChange>> AutoLoginChanged;
        public event EventHandler<UserMessageDialogEventArgs> ShowMessageToUser;
        public event EventHandler<EventArgs> HideMessageToUser;
        public event EventHandler<RemoteLoginRequestedEventArgs> RemoteLoginRequested;
        public event EventHandler<AppAndDevice.EventArgs<bool>> OSDVisibilityChanged;
        public event EventHandler<EventArgs> QuickViewRequested;

        #endregion Events

        #region Properties

        private bool isDisposed;
        private RxInformation receiverInformation;
        private RxSettings receiverSettings;

        private AVController mediaController;
        private Timer saveLocalSettingsTimer;
        private string autoLoginUserName;
        private bool isOsdShownWithHotKey;
        private AggregationsController aggregationsController;
        private System.Timers.Timer inactivityTimer;
        private PhysicalMonitorsLayout physicalMonitorsLayout;
        private Connection currentConnection;
        private bool isReceiverInitialized;
        private Dictionary<int, bool> monitors;
        private bool monitorsInitDone;
        private Dictionary<int, DisplayOutputLayoutRegions> layoutRegionsByLayoutId;

        #endregion Properties

        /// <summary>
        /// Synchronous entry point for point-to-point activation. It returns the activation result,
        /// a timeout failure after one minute, or Undefined when the mode is already on.
        /// </summary>
        public AggregateResult SwitchToPointToPoint()
        {
            if (IsPointToPointModeEnabled)
            {
                // This early return also skips the null-args event below, so subscribers are not
                // told of a failure in this case.
                return new AggregateResult(resultValue: ResultValue.Undefined, resultTitle: "SwitchToPointToPoint", resultDescription: "Already in point-to-point mode");
            }

            AggregateResult result;
            // The same one-minute token both bounds the activation task and cancels the wait. When
            // it fires, the cancellation of the wait or of the task leads to the timeout branch
            // below.
            using(CancellationTokenSource taskCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(1)))
            {
                // Progress<T> captures the SynchronizationContext current at construction and
                // posts each report there. Every step therefore raises PointToPointModeRequested
                // with the index, UUID and address carried by the report.
                Progress<PointToPointProgressInfo> progress = new Progress<PointToPointProgressInfo>(message => PointToPointModeRequested?.Invoke(this, new PointToPointModeRequestedEventArgs(message.Index, message.Uuid, message.IPAddress)));
                Task<AggregateResult> activateTask = this.ActivatePointToPointAsync(taskCancellationTokenSource.Token, progress, cancelOnError: true);
                int completedIndex;
                try
                {
                    // WaitAny throws OperationCanceledException when the token fires before the
                    // task finishes; the catch maps that to -1.
                    completedIndex = Task.WaitAny(new Task[] { activateTask }, taskCancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    completedIndex = -1;
                }
                // A task that finished by being canceled (for example because it observed the same
                // token) is treated as a timeout, just like index -1.
                if (completedIndex == 0 && !activateTask.IsCanceled)
                {
                    result = activateTask.Result;
                }
                else
                {
                    result = new AggregateResult(resultValue: ResultValue.FailureDevice, resultTitle: "SwitchToPointToPoint", resultDescription: "The operation has timed out.");
                }
            }

            if (!result.IsSuccess)
            {
                // Null event args tell subscribers that activation ended without success,
                // including on timeout.
                PointToPointModeRequested?.Invoke(this, null);
            }
            return result;
        }

        /// <summary>
        /// Chooses the activation path. When TransmitterMonitor found a point-to-point transmitter
        /// at the fixed address, only the receiver side is activated; otherwise both transmitter
        /// and receiver are.
        /// </summary>
        public async Task<AggregateResult> ActivatePointToPointAsync(CancellationToken cancellationToken, IProgress<PointToPointProgressInfo> progress, bool cancelOnError = false)
        {
            if (IsPointToPointModeEnabled)
            {
                return new AggregateResult(resultValue: ResultValue.Undefined, resultTitle: "ActivatePointToPointAsync", resultDescription: "Already in point-to-point mode");
            }

            AggregateResult result;
            if (TransmitterMonitor.P2PTXFoundAtFixedAddress)
            {

                // ConfigureAwait(false) lets the continuation run without the caller's context.
                // SwitchToPointToPoint keeps its calling thread blocked in WaitAny, so a
                // continuation that needed that context could not run.
                result = await this.ActivateRxPointToPointAsync(cancellationToken, progress).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                result = await this.ActivateTxRxPointToPointAsync(cancellationToken, progress, cancelOnError).ConfigureAwait(continueOnCapturedContext: false);
            }

            return result;
        }

        /// <summary>
        /// Logs entry and forwards to the overload that takes progress first and the token last;
        /// cancelOnError is passed through unchanged.
        /// </summary>
        public async Task<AggregateResult> ActivateTxRxPointToPointAsync(CancellationToken cancellationToken, IProgress<PointToPointProgressInfo> progress, bool cancelOnError)
        {
            Log.Debug($"{nameof(ActivateTxRxPointToPointAsync)} begins");

            return await ActivateTxRxPointToPointAsync(progress, cancelOnError, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Logs entry and forwards to the overload that takes progress first and the token last.
        /// </summary>
        public async Task<AggregateResult> ActivateRxPointToPointAsync(CancellationToken cancellationToken, IProgress<PointToPointProgressInfo> progress)
        {
            Log.Debug($"{nameof(ActivateRxPointToPointAsync)} begins");

            return await ActivateRxPointToPointAsync(progress, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Acts only in point-to-point mode, and only for a transmitter found outside the subnet
        /// whose address starts with "169.". In every other case it just logs begin and end.
        /// </summary>
        public async Task ActivateTxPointToPointAsync()
        {
            Log.Debug($"{nameof(ActivateTxPointToPointAsync)} begins");

            if (IsPointToPointModeEnabled && TransmitterMonitor.P2PTXFoundOutOfSubnet && TransmitterMonitor.P2PAddressOfTXOutOfSubnet.StartsWith("169."))
            {
                //!!!Since Tx are in autoconfigured mode in RX-centric topology, we are sure RX can login in tx with velnovex
                LoginUser("defaultAdmin", "DEFAULT_ADMIN_PASSWORD_PLACEHOLDER");
                // Null progress means PreparePointToPoint reports nothing here.
                this.PreparePointToPoint(progress: null);
                AggregateResult txActivationResult;
                try
                {
                    Log.Debug($"Activating point to point on TX {TransmitterMonitor.P2PSnapshotfTXOutOfSubnet?.Uuid} at {TransmitterMonitor.P2PSnapshotfTXOutOfSubnet?.Uri.Host}");
                    // A null out-of-subnet snapshot yields an InvalidArgument result rather than
                    // an exception.
                    txActivationResult = await ActivatePointToPointOnTransmitterAsync(TransmitterMonitor.P2PSnapshotfTXOutOfSubnet).ConfigureAwait(false);
                    Log.Debug($"{nameof(ActivatePointToPointOnTransmitterAsync)} returned {txActivationResult}");
                }
                catch (Exception e)
                {
                    // The inner method catches only web exceptions, so any other exception thrown
                    // by it lands here and becomes a plain Failure.
                    Log.Warn("Exception occurred while contacting the transmitter " + TransmitterMonitor.P2PSnapshotfTXOutOfSubnet?.Uuid + " to activate point-to-point", e);
                    txActivationResult = new AggregateResult(ResultValue.Failure);
                }
                // Runs whether activation succeeded or failed, so the receiver always leaves this
                // block logged in with this second account.
                LoginUser("velnovexAdmin", "P2P_ADMIN_PASSWORD_PLACEHOLDER");

                if (!txActivationResult)
                {
                    // On failure, the out-of-subnet transmitter data is cleared in
                    // TransmitterMonitor.
                    TransmitterMonitor.ResetOutOfSubnetTransmitterInfo();
                }
            }
            Log.Debug($"Completed {nameof(ActivateTxPointToPointAsync)}");
        }

        /// <summary>
        /// Reconfigures TransmitterMonitor for point-to-point discovery and reports step 0 through
        /// progress, if progress is given.
        /// </summary>
        public void PreparePointToPoint(IProgress<PointToPointProgressInfo> progress)
        {
            // Works on a clone of the common settings, so reading the Ethernet interface leaves
            // shared settings untouched. A missing interface turns the address and mask below into
            // null.
            EthernetInterface pointToPointEthernetInterfaceSettings = this.GetCommonSettingsClone().EthernetInterface;

            TransmitterMonitor.UpdateWhiteList(true, null);
            TransmitterMonitor.UpdateSubnetInformation(true, this.IsPointToPointModeEnabled, pointToPointEthernetInterfaceSettings?.Ipv4Address, pointToPointEthernetInterfaceSettings?.Ipv4NetMask);

            progress?.Report(new PointToPointProgressInfo(index: 0, uuid: null, iPAddress: null));
        }

        /// <summary>
        /// Sends a reboot request straight to the transmitter's point-to-point address. Any failure
        /// comes back as a result, never as an exception.
        /// </summary>
        public RigidResult RebootConnectedTxInPointToPoint(string transmitterUuid)
        {
            this.presentTransmitterIpAddressAndIPv4ModeByUuids.TryGetValue(transmitterUuid, out (string transmitterPointToPointIPAddress, IPv4Mode mode) tuple);
            // With no stored address, it falls back to the out-of-subnet transmitter's address,
            // when one was found.
            if (TransmitterMonitor.P2PTXFoundOutOfSubnet && string.IsNullOrWhiteSpace(tuple.transmitterPointToPointIPAddress))
            {
                tuple.transmitterPointToPointIPAddress = TransmitterMonitor.P2PAddressOfTXOutOfSubnet;
            }

            // A transmitter known to be lost is still accepted if it was found out of subnet.
            // Example: mode on, UUID "a" marked lost, out-of-subnet transmitter found, so the
            // fallback address is used and the request is sent.
            if (!this.IsPointToPointModeEnabled || string.IsNullOrWhiteSpace(transmitterUuid) || (this.IsKnownToBeLost(transmitterUuid) && !TransmitterMonitor.P2PTXFoundOutOfSubnet) || string.IsNullOrWhiteSpace(tuple.transmitterPointToPointIPAddress))
            {
                Log.Error("[MainWindow] Point to point mode is disabled, unable to reboot Tx");

                return new RigidResult(ResultValue.FailureDomain, nameof(RebootConnectedTxInPointToPoint), "Not in point-to-point or not connected");
            }

            try
            {
                RebootRequest request = new RebootRequest();

                // POST with a two-second timeout.
                ResultResponse response = UnitAccess.Instance.SV2Controller.SendRequest<ResultResponse>(
                    request,
                    method: "POST",
                    uri: new Uri("https://" + tuple.transmitterPointToPointIPAddress),
                    credentials: this.loggedInUserCredentials,
                    timeout: TimeSpan.FromSeconds(2));

                if (response.Result.IsSuccess)
                {
                    Log.Debug("[MainWindow] Reboot PostAsync successfully completed on Tx " + transmitterUuid);
                    // After a successful reboot, the OSD no longer counts as opened by hot key.
                    this.isOsdShownWithHotKey = false;
                }
                else
                {
                    Log.Error("[MainWindow] Reboot PostAsync failed on Tx " + transmitterUuid);
                }
                return response.Result;
            }
            catch (Exception e)
            {
                // Web exceptions are returned without a warning in the log; every other exception
                // type is also logged. All of them produce FailureDevice below.
                if (!(e is WebException) && !(e is ServiceStack.WebServiceException))
                {
                    Log.Warn("Failed to reboot point-to-point TX " + (string.IsNullOrWhiteSpace(transmitterUuid) ? "unknown UUID" : transmitterUuid), e);
                }

                return new RigidResult(ResultValue.FailureDevice, nameof(RebootConnectedTxInPointToPoint), e.ToString());
            }
        }

        /// <summary>
        /// Sends mirror settings to a point-to-point transmitter. Checks run in order: null
        /// settings, blank UUID, mode off, transmitter lost, then no address. Each check returns
        /// its own result value.
        /// </summary>
        public AggregateResult UpdateTxMirrorSettings(string transmitterUuid, MirrorSettingsInPointToPoint mirrorSettings)
        {
            if (mirrorSettings == null)
            {
                Log.Error("[MainWindow] mirrorSettings is null, impossible to proceed");
                return new AggregateResult(ResultValue.NullArgument);
            }

            if (string.IsNullOrWhiteSpace(transmitterUuid))
            {
                Log.Error("[MainWindow] transmitterUuid is null or only whitespaces, impossible to proceed");
                return new AggregateResult(ResultValue.InvalidArgument);
            }

            if (!this.IsPointToPointModeEnabled)
            {
                Log.Error("[MainWindow] Point to point mode is disabled, impossible to proceed");
                return new AggregateResult(ResultValue.Failure);
            }

            AggregateResult result;

            this.presentTransmitterIpAddressAndIPv4ModeByUuids.TryGetValue(transmitterUuid, out (string transmitterPointToPointIPAddress, IPv4Mode) tuple);

            if (this.IsKnownToBeLost(transmitterUuid))
            {
                Log.Error("[MainWindow] Unable to contact Tx " + transmitterUuid + " - known to be lost");
                return new AggregateResult(ResultValue.FeatureUnavailable);
            }

            if (string.IsNullOrWhiteSpace(tuple.transmitterPointToPointIPAddress))
            {
                Log.Error("[MainWindow] Unable to contact Tx " + transmitterUuid + " - address is null or only whitespaces");
                return new AggregateResult(ResultValue.FeatureUnavailable);
            }

            try
            {
                MirrorSettingsPointToPointRequest request = new MirrorSettingsPointToPointRequest
                {
                    MirrorSettings = mirrorSettings
                };

                // PUT with a 500 ms timeout; a timeout surfaces as an exception and becomes
                // Failure.
                AggregateResultResponse response = UnitAccess.Instance.SV2Controller.SendRequest<AggregateResultResponse>(
                    request,
                    method: "PUT",
                    uri: new Uri("https://" + tuple.transmitterPointToPointIPAddress),
                    credentials: this.loggedInUserCredentials,
                    timeout: TimeSpan.FromMilliseconds(500));
                Log.Debug("Setting mirror settings in point to point returned " + (response.AggregateResult.IsSuccess ? "success" : "fail"));

                // Ask for a new status before PropertyInfoArrived of actual PropertyInfo.DISPLAYADDINTXMIRRORED,
                TransmitterMonitor.RequestImmediateSnapshot(transmitterUuid);

                // The transmitter's result is returned as received, success or not; the snapshot
                // request above is made in both cases.
                result = response.AggregateResult;
            }
            catch (Exception e)
            {
                Log.Info("Exception thrown", e);
                result = new AggregateResult(ResultValue.Failure);
            }
            return result;
        }

        /// <summary>
        /// Sends EDID settings derived from outputInformation to the transmitter, either for one
        /// display port or, with the default portIndex -1, for the ports produced by EDID
        /// replication.
        /// </summary>
        public AggregateResult SetEdidSettingsOnTx(string transmitterUuid, OutputInformation outputInformation, bool isFixed, int portIndex = -1)
        {
            // The EDID conversion needs the video part, so a missing Video counts as a null
            // argument too.
            if (outputInformation?.Video == null)
            {
                Log.Error("[MainWindow] outputInformation is null, impossible to proceed");
                return new AggregateResult(ResultValue.NullArgument);
            }

            this.presentTransmitterIpAddressAndIPv4ModeByUuids.TryGetValue(transmitterUuid, out (string transmitterPointToPointIPAddress, IPv4Mode) tuple);

            if (!this.IsPointToPointModeEnabled)
            {
                Log.Error("[MainWindow] Point to point mode is disabled, unable to proceed");
                return new AggregateResult(ResultValue.FailureDomain);
            }

            if (this.IsKnownToBeLost(transmitterUuid))
            {
                Log.Error($"[MainWindow] Transmitter {transmitterUuid} is known to be lost, unable to proceed");
                return new AggregateResult(ResultValue.FeatureUnavailable);
            }

            if (string.IsNullOrWhiteSpace(tuple.transmitterPointToPointIPAddress))
            {
                Log.Error($"[MainWindow] Transmitter {transmitterUuid} address is null or all whitespaces, unable to proceed");
                return new AggregateResult(ResultValue.FeatureUnavailable);
            }

            AggregateResult result;
            try
            {
                UpdateFixedEdidSettingsRequest request = new UpdateFixedEdidSettingsRequest()
                {
                    EdidByDisplayPortIndex = new Dictionary<int, EdidSettings>(capacity: 4)
                };

                // -1 selects every port that replication returns instead of a single port.
                if (portIndex == -1)
                {
                    // Builds a map of deep clones of the video-capable outputs keyed by port
                    // index. A duplicate index makes Add throw, which the catch below turns into
                    // FailureDevice.
                    Dictionary<int, OutputInformation> dict = new Dictionary<int, OutputInformation>(capacity: 4);

                    this.CommonInformation.OutputsInformation.Where(o => o.AVSupport.HasFlag(AVCombination.Video))
                        .ForEach(d => dict.Add(d.PortIndex, d.DeepClone() as OutputInformation));

                    // Replication starts from the local-link output; without it, or without its
                    // video, the request goes out with an empty map.
                    if (dict.TryGetValue(RxDisplayOutputId.LocalLink.ToIndex(), out var sourceOut)
                        && sourceOut.Video != null)
                    {
                        // Only the keys of the replicated map are used here; the setting for each
                        // port comes from outputInformation, not from the replicated value.
                        IDictionary<int, OutputInformation> newEdids = this.LowLevelFrontEnd.ReplicateEdid(dict, sourceOut);
                        if (newEdids != null)
                        {
                            // Example: replicated keys 0 and 1 give two entries, each converted
                            // afresh from outputInformation with the same IsFixed value.
                            newEdids.ForEach(pair =>
                            {
                                EdidSettings setting = EdidMapping.ConvertOutputInformationToEdidSettings(outputInformation);
                                setting.IsFixed = isFixed;
                                request.EdidByDisplayPortIndex.Add(pair.Key, setting);
                            });
                        }
                    }
                }
                else
                {
                    EdidSettings setting = EdidMapping.ConvertOutputInformationToEdidSettings(outputInformation);
                    setting.IsFixed = isFixed;
                    request.EdidByDisplayPortIndex.Add(portIndex, setting);
                }

                // PUT with a ten-second timeout, longer than the other point-to-point requests
                // here.
                UpdateFixedEdidSettingsResponse response = UnitAccess.Instance.SV2Controller.SendRequest<UpdateFixedEdidSettingsResponse>(
                    request,
                    method: "PUT",
                    uri: new Uri("https://" + tuple.transmitterPointToPointIPAddress),
                    credentials: this.loggedInUserCredentials,
                    timeout: TimeSpan.FromSeconds(10));

                result = response.Result;
            }
            catch (Exception e)
            {
                Log.Info("SetEdidSettingsByDisplayPortIndex failed", e);
                result = new AggregateResult(ResultValue.FailureDevice, nameof(SetEdidSettingsOnTx), e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Turns advanced display modes on or off on a point-to-point transmitter, with the same
        /// checks and result values as the other commands, in a similar order.
        /// </summary>
        public AggregateResult UpdateAdvancedDisplayModesState(string transmitterUuid, bool isAdvancedDisplayModesEnabled)
        {
            if (string.IsNullOrWhiteSpace(transmitterUuid))
            {
                Log.Error("[MainWindow] transmitterUuid is null or all whitespaces, impossible to proceed");
                return new AggregateResult(ResultValue.InvalidArgument);
            }

            if (!this.IsPointToPointModeEnabled)
            {
                Log.Error("[MainWindow] Point to point mode is disabled, impossible to proceed");
                return new AggregateResult(ResultValue.FailureDomain);
            }

            AggregateResult result;

            this.presentTransmitterIpAddressAndIPv4ModeByUuids.TryGetValue(transmitterUuid, out (string transmitterPointToPointIPAddress, IPv4Mode) tuple);

            if (this.IsKnownToBeLost(transmitterUuid))
            {
                Log.Error("[MainWindow] Transmitter transmitterUuid is know to be lost, unable to proceed");
                return new AggregateResult(ResultValue.FeatureUnavailable);
            }

            if (string.IsNullOrWhiteSpace(tuple.transmitterPointToPointIPAddress))
            {
                Log.Error("[MainWindow] Transmitter transmitterUuid address is null or all whitespaces, unable to proceed");
                return new AggregateResult(ResultValue.FeatureUnavailable);
            }

            try
            {
                UpdateAdvancedDisplayModesRequest request = new UpdateAdvancedDisplayModesRequest
                {
                    IsAdvancedDisplayModesEnabled = isAdvancedDisplayModesEnabled
                };

                // PUT with a 500 ms timeout; exceptions become Failure below.
                AggregateResultResponse response = UnitAccess.Instance.SV2Controller.SendRequest<AggregateResultResponse>(
                    request,
                    method: "PUT",
                    uri: new Uri("https://" + tuple.transmitterPointToPointIPAddress),
                    credentials: this.loggedInUserCredentials,
                    timeout: TimeSpan.FromMilliseconds(500));

                Log.Debug("Setting advanced display modes in point to point returned " + (response.AggregateResult.IsSuccess
                        ? "success"
                        : "fail"));
                // The refresh is requested through the KVMClient monitor, not through
                // TransmitterMonitor as in UpdateTxMirrorSettings. It runs whatever the
                // transmitter answered.
                KVMClient.UnitAccess.Instance.Monitor.RequestImmediateSnapshotUpdate();

                result = response.AggregateResult;
            }
            catch (Exception e)
            {
                Log.Info("Exception thrown", e);
                result = new AggregateResult(ResultValue.Failure);
            }

            return result;
        }

        /// <summary>
        /// Without a detected network, returns an already completed task with FailureDomain instead
        /// of trying any download.
        /// </summary>
        public Task<AggregateResult> GetTxLogsAsync()
        {
            if (!this.IsNetworkDetected)
            {
                Log.Debug("Impossible to download transmitter logs: no network detected.");
                return Task.FromResult(new AggregateResult(ResultValue.FailureDomain, "No network detected"));
            }

            // Passes the transmitter UUIDs of the current connection. With no connection or no
            // transmitter map, the argument is null.
            return TransmitterMonitor.DownloadLogsAsync(this.currentConnection?.TransmittersByUuid?.Keys.ToList());
        }

        /// <summary>
        /// Asks one transmitter to switch to point-to-point mode. Only web exceptions are converted
        /// to results; any other exception reaches the caller.
        /// </summary>
        private async Task<AggregateResult> ActivatePointToPointOnTransmitterAsync(TxUnitSnapshot transmitterSnapshot)
        {
            if (transmitterSnapshot == null)
            {
                return new AggregateResult(resultValue: ResultValue.InvalidArgument, resultTitle: nameof(ActivatePointToPointOnTransmitterAsync), resultDescription: "transmitterSnapshot is null");
            }

            AggregateResult result = null;
            try
            {
                Log.Debug($"Sending request to {transmitterSnapshot.Uri.Host}.");
                // No cancellation token is passed, so only the ten-second timeout limits this
                // request.
                AggregateResultResponse response = await UnitAccess.Instance.SV2Controller.SendRequestAsync<AggregateResultResponse>(
                        new PointToPointModeRequest(),
                        method: "PUT",
                        uri: transmitterSnapshot.Uri,
                        credentials: this.loggedInUserCredentials,
                        cancelToken: null,
                        timeout: TimeSpan.FromSeconds(10))
                    .ConfigureAwait(false);
                result = response.AggregateResult;
            }
            catch (Exception e) when (e is WebException || e is ServiceStack.WebServiceException)
            {
                // Keeps the exception text, trimmed, as the description.
                result = new AggregateResult(resultValue: ResultValue.FailureDevice, resultTitle: nameof(ActivatePointToPointAsync), resultDescription: e.ToString()?.Trim());

                Log.Warn($"Failed to configure transmitter {transmitterSnapshot.Uuid}@{transmitterSnapshot.Uri?.Host} in point-to-point mode", e);
            }

            // A failed result from the transmitter and a caught web exception both reach this
            // warning, so the web-exception case is logged twice.
            if (!result)
            {
                Log.Warn($"Failed to configure transmitter {transmitterSnapshot.Uuid}@{transmitterSnapshot.Uri?.Host} in point-to-point mode: {result}");
            }

            return result;
        }
    }
}
