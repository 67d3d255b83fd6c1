/*
 * Keeps the device's common settings (held in BaseObject) and a device-specific settings object of
 * type TDeviceSettings, applies requested changes to hardware, system services and the network
 * stack, and reports what changed. The public handlers and SetSettings change state under SyncLock
 * and then push (payload, ActionCode) entries onto a priority queue. ProcessConsumption later
 * drains those entries to raise change notifications, persist objects through FileManager, or
 * reboot. Network changes are gathered as a list of deferred actions that run after a delay, or at
 * once through the one-argument SetCommonNetworkSettings overload. Per-interface MTUs are kept in
 * a separate CompleteNetworkSettings object that is saved whenever an MTU changes.
 */
using AppAndDevice;
using DBus;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using Images;
using KVM.Types;
using NLog;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Device;

namespace Solnerel.Device
{
    using ActionResultBase = ValueTuple<AggregateResult, CommonSettings, bool>;
    using ActionResultNetwork = ValueTuple<AggregateResult, bool, bool>;

    /// <summary>
    /// Base controller for settings. Every queue entry is a pair of a payload and an ActionCode:
    /// the payload's runtime type (init string, CompleteNetworkSettings, CommonSettings,
    /// TDeviceSettings or null) selects the branch in ProcessConsumption, and the code selects the
    /// operation. TDeviceSettings must be deep-cloneable so that copies, not the live object, are
    /// signalled and saved.
    /// </summary>
    public abstract class SettingsController<TDeviceSettings> : ControllerBase<CommonSettings, SettingsPriority, ValueTuple<object, SettingsController<TDeviceSettings>.ActionCode>>,
        ISettingsController<TDeviceSettings>,
        ISettingsControllerClient<TDeviceSettings>,
        ISettingsControllerEvents<TDeviceSettings>
        where TDeviceSettings : class, IDeepCloneable, new()
    {
        /// <summary>
        /// Operation requested by a queue entry. Unknown is used only for the initialization entry
        /// queued by the constructor, where the payload alone decides the handling.
        /// </summary>
        public enum ActionCode
        {
            /// <summary>
            /// Carried by the initialization entry; ProcessConsumption matches that entry by its
            /// string payload, not by this code.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Raise a change notification with the payload (CommonSettings through
            /// SignalBaseChanges, device settings through DeviceSettingsChanged).
            /// </summary>
            Signal = 1,
            /// <summary>
            /// Persist the payload through FileManager.Save.
            /// </summary>
            Save = 2,
            /// <summary>
            /// Paired with a null payload; falls through to the default branch of
            /// ProcessConsumption, which starts RebootDevice.
            /// </summary>
            Reboot = 3
        }
        #region Private Fields

        /// <summary>
        /// MTU applied to every interface outside over-internet modes and used for every new entry
        /// in the per-interface MTU map.
        /// </summary>
        protected const int DefaultMTUValue = 1500;
        /// <summary>
        /// MTU applied to every interface when CommonInformationChangedHandler sees the mode move
        /// into an over-internet mode.
        /// </summary>
        protected const int DefaultMTUValueOverInternet = 1400;

        /// <summary>
        /// Prefix of the systemd unit name; the Ethernet interface name is appended, so for an
        /// interface named eth0 the unit checked is wpa_supplicant-wired@eth0.
        /// </summary>
        private const string WpaSupplicantServiceBase = "wpa_supplicant-wired@";

        /// <summary>
        /// Fixed addresses for point-to-point links. ConfigureSettingsPointToPointMode applies
        /// P2PInterface1StaticIP and P2PInterface2StaticIP, which derived types provide, together
        /// with P2PIpv4NetMask.
        /// </summary>
        internal const string RxP2PStaticAddress1 = "10.0.0.101";
        internal const string RxP2PStaticAddress2 = "10.0.0.99";
        internal const string TxP2PStaticAddress1 = "10.0.0.102";
        internal const string TxP2PStaticAddress2 = "10.0.0.100";
        internal const string P2PIpv4NetMask = "255.255.255.0";
        internal const string LoopBackInterfaceName = "lo";
        internal const string LoopBackIpAddress = "127.0.0.1";

        /// <summary>
        /// systemd unit name passed to systemctl is-enabled, start, stop and is-active when
        /// AllowForceReboot changes.
        /// </summary>
        private const string ResetOnLanExeName = "SolvitraResetOnLan";

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Hardware front end used to read and set the power button, Wake-on-LAN and power recovery
        /// policy; InitializeCommonSettingsWithHardwareSettings skips all reads when it is null.
        /// </summary>
        private readonly ILowLevelFrontEndClient lowLevelFrontEnd;
        /// <summary>
        /// Used synchronously (blocking on its tasks) to change the time zone and NTP state inside
        /// SetCommonSettings.
        /// </summary>
        private readonly ITimeDateController timeDateController;
        /// <summary>
        /// Flags fixed at construction; EAP-TLS changes are considered only when both the
        /// wpa_supplicant and certificate flags are set.
        /// </summary>
        private readonly SecurityRelatedFiles securityRelatedFilesPresent;

        /// <summary>
        /// Stored per-interface MTUs plus the DisableDhcpMtu flag. It is loaded or built in
        /// InitializeSettings, changed by SaveAndSetInterfaceMtu and SetAllMtu, and persisted as a
        /// whole on each MTU change.
        /// </summary>
        private CompleteNetworkSettings completeNetworkSettings;
        /// <summary>
        /// Current mode. It starts with the constructor value and is replaced only by
        /// CommonInformationChangedHandler; SetCommonNetworkSettings skips IP configuration in
        /// KvmoipAdvanced and Unknown.
        /// </summary>
        private OperationalMode operationalMode;
        /// <summary>
        /// Set only by NetworkChangedHandler and false until its first event, so SetAllMtu does
        /// nothing and bonding changes are ignored before any network event arrives.
        /// </summary>
        private bool isNetworkPresent;

        #endregion

        #region Protected Fields

        /// <summary>
        /// Shared FileManager singleton. The type of the object passed to Load and Save decides
        /// which stored file is read or written.
        /// </summary>
        protected FileManager FileManager { get; } = FileManager.Instance;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised only from ProcessConsumption, for the initialization entry and for
        /// device-settings entries with ActionCode.Signal, always with the object carried in the
        /// queue entry.
        /// </summary>
        public event EventHandler<EventArgs<TDeviceSettings>> DeviceSettingsChanged;

        #endregion

        #region Protected abstract Properties

        /// <summary>
        /// Static IPv4 address that ConfigureSettingsPointToPointMode gives the first ordered
        /// interface.
        /// </summary>
        protected abstract string P2PInterface1StaticIP { get; }
        /// <summary>
        /// Static IPv4 address that ConfigureSettingsPointToPointMode gives the second ordered
        /// interface on appliances.
        /// </summary>
        protected abstract string P2PInterface2StaticIP { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the dependencies before InitializeSettings, because initialization reads
        /// Components, DetailedDeviceType and lowLevelFrontEnd. Point-to-point configuration is
        /// enabled exactly when the mode is OperationalMode.Software.
        /// </summary>
        protected SettingsController(
            OperationalMode operationalMode,
            DetailedDeviceType detailedDeviceType,
            UnitComponents components,
            ILowLevelFrontEndClient lowLevelFrontEnd,
            ITimeDateController timeDateController,
            string serialNumber,
            SecurityRelatedFiles securityRelatedFilesPresent)
            : base(new BasicImplementationQueue<SettingsPriority, ValueTuple<object, ActionCode>>())
        {
            this.operationalMode = operationalMode;
            DetailedDeviceType = detailedDeviceType;
            Components = components;
            this.lowLevelFrontEnd = lowLevelFrontEnd;
            this.timeDateController = timeDateController;
            this.securityRelatedFilesPresent = securityRelatedFilesPresent;
            InitializeSettings(operationalMode, serialNumber, operationalMode == OperationalMode.Software);
            // Queues the initialization entry so the first consumption signals both the common
            // settings and the device settings that were just loaded or created.
            EnqueueItem(new ValueTuple<object, ActionCode>(InitializationString, ActionCode.Unknown), SettingsPriority.Initialization);
        }
        #endregion

        #region ControllerBase<CommonSettings,SettingsPriority,object> Properties

        /// <summary>
        /// SetSettings sets this when the applied changes need a reboot. While it is true,
        /// SetSettings and SetCommonSettings refuse changes and return BusyDeviceConfig.
        /// </summary>
        protected bool IsRebootPending { get; set; }

        protected override string ControllerTag => "[Settings]";

        #endregion

        #region Protected Properties

        protected UnitComponents Components { get; }

        /// <summary>
        /// Live device-specific settings. Outside code receives copies from GetDeviceSettingsClone,
        /// not this instance.
        /// </summary>
        protected TDeviceSettings DeviceSettings { get; set; }

        protected DetailedDeviceType DetailedDeviceType { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies the current, first and second interface descriptions from a
        /// CompleteEthernetInterface event into BaseObject and queues a Signal entry with a deep
        /// copy if any of the three changed. Events of any other type are ignored.
        /// CompleteNetworkChanged is called under the lock on every matching event, whether or not
        /// anything changed.
        /// </summary>
        public void NetworkChangedHandler(object sender, EventArgs e)
        {
            if (e is EventArgs<CompleteEthernetInterface> eventArgs)
            {
                lock (SyncLock)
                {
                    var signalCommonSettingsToClients = false;

                    // A null event value is read as "no network", which makes SetAllMtu and
                    // bonding changes skip until a later event reports a network.
                    isNetworkPresent = eventArgs.Value?.IsNetworkPresent ?? false;

                    var newCurrentInterface = eventArgs.Value?.CurrentEthernetInterface;
                    var newInterface1 = eventArgs.Value?.EthernetInterface1;
                    var newInterface2 = eventArgs.Value?.EthernetInterface2;

                    // Each field is compared separately so a single Signal entry is queued no
                    // matter how many of the three differ.
                    if (BaseObject.EthernetInterface != newCurrentInterface)
                    {
                        BaseObject.EthernetInterface = newCurrentInterface;
                        signalCommonSettingsToClients = true;
                    }

                    if (BaseObject.FirstEthernetInterface != newInterface1)
                    {
                        BaseObject.FirstEthernetInterface = newInterface1;
                        signalCommonSettingsToClients = true;
                    }

                    if (BaseObject.SecondEthernetInterface != newInterface2)
                    {
                        BaseObject.SecondEthernetInterface = newInterface2;
                        signalCommonSettingsToClients = true;
                    }

                    if (signalCommonSettingsToClients)
                    {
                        // A deep copy is queued so that later changes to BaseObject under the lock
                        // cannot alter what listeners receive.
                        EnqueueItem(new ValueTuple<object, ActionCode>(BaseObject.DeepClone() as CommonSettings, ActionCode.Signal), SettingsPriority.SignalCommonSettings);
                    }

                    CompleteNetworkChanged();
                }
            }
        }

        /// <summary>
        /// Mirrors time changes made outside this controller into BaseObject.TimeSettings and
        /// queues a Signal entry when anything changed. Null NTP state, blank time zone or blank
        /// server address mean "not reported" and leave the stored value alone; a time zone subpath
        /// that is not in TimeZoneBySubpath is ignored as well.
        /// </summary>
        public void DeviceTimeChangedHandler(object sender, TimeDateChangedEventArgs e)
        {
            lock (SyncLock)
            {
                var signalCommonSettingsToClients = false;

                if ((e.IsNtpEnabled != null) && (BaseObject.TimeSettings.NTPServerEnabled != e.IsNtpEnabled.GetValueOrDefault()))
                {
                    BaseObject.TimeSettings.NTPServerEnabled = e.IsNtpEnabled.Value;
                    signalCommonSettingsToClients = true;
                }

                if (!string.IsNullOrWhiteSpace(e.TimeZone) && DeviceTimeHelper.TimeZoneBySubpath.TryGetValue(e.TimeZone, out Solnerel.Types.DeviceTimeZone timeZone) && BaseObject.TimeSettings.TimeZone != timeZone)
                {
                    BaseObject.TimeSettings.TimeZone = timeZone;
                    // Clears the process's cached culture data, which also drops the cached local
                    // time zone, so later local-time conversions use the new zone.
                    System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
                    signalCommonSettingsToClients = true;
                }

                if (!string.IsNullOrWhiteSpace(e.NTPServerAddress) && BaseObject.TimeSettings.NTPServerAddress != e.NTPServerAddress)
                {
                    BaseObject.TimeSettings.NTPServerAddress = e.NTPServerAddress;
                    signalCommonSettingsToClients = true;
                }

                if (signalCommonSettingsToClients)
                {
                    EnqueueItem(new ValueTuple<object, ActionCode>(BaseObject.DeepClone() as CommonSettings, ActionCode.Signal), SettingsPriority.SignalCommonSettings);
                }
            }
        }

        /// <summary>
        /// Derives the physical connectivity from the reported operational mode and, when the mode
        /// moves into or out of an over-internet mode, resets all MTUs. Only a connectivity change
        /// queues a Signal entry; a mode change alone does not.
        /// </summary>
        public void CommonInformationChangedHandler(object sender, EventArgs e)
        {
            if (e is EventArgs<CommonInformation> eventArgs)
            {
                lock (SyncLock)
                {
                    var signalCommonSettingsToClients = false;

                    // Oob and Software map to their own connectivity values; every other mode,
                    // including Unknown, counts as InBand.
                    var newDeviceConnectivity = eventArgs.Value.OperationalMode switch
                    {
                        OperationalMode.Oob => DeviceConnectivity.Oob,
                        OperationalMode.Software => DeviceConnectivity.Software,
                        _ => DeviceConnectivity.InBand
                    };

                    if (BaseObject.PhysicalConnectivity != newDeviceConnectivity)
                    {
                        BaseObject.PhysicalConnectivity = newDeviceConnectivity;
                        signalCommonSettingsToClients = true;
                    }

                    var newOperationalMode = eventArgs.Value.OperationalMode;
                    if (operationalMode != newOperationalMode)
                    {
                        // Exactly one of these two flags can be true, and only when the
                        // over-internet state actually flips. Example: old mode over-internet and
                        // new mode not gives wasOverInternetMode true, so SetAllMtu(1500); the
                        // opposite change gives SetAllMtu(1400); a change between two modes of the
                        // same kind calls nothing.
                        var wasOverInternetMode = operationalMode.IsOverInternetMode() && !newOperationalMode.IsOverInternetMode();
                        var isOverInternetMode = !operationalMode.IsOverInternetMode() && newOperationalMode.IsOverInternetMode();
                        // Stored before SetAllMtu runs because SetAllMtu and
                        // SetCommonNetworkSettings read operationalMode.
                        operationalMode = newOperationalMode;

                        if (wasOverInternetMode || isOverInternetMode)
                        {
                            SetAllMtu(wasOverInternetMode ? DefaultMTUValue : DefaultMTUValueOverInternet);
                        }
                    }

                    if (signalCommonSettingsToClients)
                    {
                        EnqueueItem(new ValueTuple<object, ActionCode>(BaseObject.DeepClone() as CommonSettings, ActionCode.Signal), SettingsPriority.SignalCommonSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for applying both settings objects at once. Under the lock it rejects the
        /// request while a reboot is pending or when both arguments are null, runs subclass
        /// validation, applies common settings and then device settings, and returns the combined
        /// results, the resulting copies and whether a reboot will follow. Network actions and the
        /// reboot itself are started later on a background task.
        /// </summary>
        public ValueTuple<AggregateResult, CommonSettings, TDeviceSettings, bool> SetSettings(CommonSettings commonSettings, TDeviceSettings deviceSettings)
        {
            List<ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>> networkActionsToRun;
            bool rebootNeeded;
            lock (SyncLock)
            {
                if (IsRebootPending)
                {
                    return new ValueTuple<AggregateResult, CommonSettings, TDeviceSettings, bool>(new AggregateResult(new Result(ResultValue.BusyDeviceConfig, nameof(SetSettings), "Unable to apply settings - reboot pending")), null, default(TDeviceSettings), IsRebootPending);
                }
                // A single null argument is allowed: SetCommonSettings returns Unknown for null
                // common settings, and null device settings are passed on to the subclass hooks.
                if (commonSettings == null && deviceSettings == null)
                {
                    return new ValueTuple<AggregateResult, CommonSettings, TDeviceSettings, bool>(new AggregateResult(new Result(ResultValue.ParameterShouldNotBeNull, nameof(SetSettings), "Unable to apply settings - common and device settings are null")), null, default(TDeviceSettings), IsRebootPending);
                }
                // Subclass validation runs before anything is changed, so a failed validation
                // leaves both settings objects untouched.
                var aggregateResult = ValidateSpecificDeviceSettings(commonSettings, deviceSettings);
                if (!aggregateResult.IsSuccess)
                {
                    return new ValueTuple<AggregateResult, CommonSettings, TDeviceSettings, bool>(aggregateResult, null, default(TDeviceSettings), IsRebootPending);
                }

                // Common settings go first; they fill networkActionsToRun, which is run later by
                // the background task below.
                var setSettingsResult = SetCommonSettings(commonSettings, out networkActionsToRun);
                EditSpecificDeviceSettingsToBeSet(deviceSettings);
                var setSpecificSettingsResult = SetSpecificDeviceSettings(deviceSettings);
                // A reboot follows if either part asked for it. For common settings that is the
                // restart flag set by audio, HDCP, EAP-TLS, a bonding change or an IP
                // configuration change on the current interface.
                rebootNeeded = setSettingsResult.Item3 || setSpecificSettingsResult.Item3;

                // Runs outside the lock at least two seconds later, so by then SetSettings has
                // normally returned its result. Network actions run in the order they were added
                // and their boolean results are discarded.
                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);

                    if (networkActionsToRun?.Count > 0)
                    {
                        foreach (var actionAndParamPair in networkActionsToRun)
                        {
                            var actionToRun = actionAndParamPair.Item1;
                            var actionParameter = actionAndParamPair.Item2;
                            actionToRun(actionParameter);
                        }
                    }

                    if (rebootNeeded)
                    {
                        // After the reboot entry is queued, CompleteAdding closes the queue, so no
                        // later entry can be added behind the reboot.
                        EnqueueItem(new ValueTuple<object, ActionCode>(null, ActionCode.Reboot), SettingsPriority.Reboot);
                        Queue.CompleteAdding();
                    }
                }).FireAndForgetSafeAsync();

                // Set under the lock before returning, so a second SetSettings call made during
                // the two-second delay is already refused.
                IsRebootPending = rebootNeeded;
                // Results of both parts are concatenated into one AggregateResult. Example: a
                // FriendlyName success plus one failed device setting gives two results in that
                // order.
                var deviceSettingsToServer = new ValueTuple<AggregateResult, CommonSettings, TDeviceSettings, bool>(new AggregateResult(setSettingsResult.Item1.Results.Concat(setSpecificSettingsResult.Item1.Results)), setSettingsResult.Item2, setSpecificSettingsResult.Item2, rebootNeeded);
                return deviceSettingsToServer;
            }
        }

        #endregion
        #region ControllerBase<CommonSettings,SettingsPriority,object> Methods

        /// <summary>
        /// Handles one queue entry. The payload's runtime type and the ActionCode pick the work:
        /// the initialization string signals both settings, CompleteNetworkSettings with Save is
        /// persisted, CommonSettings and TDeviceSettings are signalled or saved, and an unmatched
        /// payload triggers a reboot when the code is Reboot or is only logged otherwise.
        /// </summary>
        protected override void ProcessConsumption(ReactiveQueueEntry<ValueTuple<object, ActionCode>> entry)
        {
            // Publishes the queue length to the shared metrics writer on every consumption, as
            // EnqueueItem does on every enqueue.
            WriterAccess.Instance.AddOrUpdate("Controller.SettingsController.QueueCount", Queue.Count);
            var action = entry.Value;

            switch (action.Item1)
            {
                // Matched by string equality with InitializationString. The settings are copied
                // here at consumption time, not at the time of queuing.
                case string s when s == InitializationString:
                    SignalBaseChanges(BaseObject.DeepClone() as CommonSettings);
                    SignalDeviceSettingsChanges(GetDeviceSettingsClone());
                    break;
                // CompleteNetworkSettings entries are handled only for Save; any other code for
                // this payload falls to the default branch and is only logged.
                case CompleteNetworkSettings networkSettings when action.Item2 == ActionCode.Save:
                    FileManager.Save(networkSettings);
                    break;
                // Codes other than Signal and Save for this payload are dropped without a log
                // entry.
                case CommonSettings commonSettings:
                    switch (action.Item2)
                    {
                        case ActionCode.Signal:
                            SignalBaseChanges(commonSettings);
                            break;
                        case ActionCode.Save:
                            FileManager.Save(commonSettings);
                            break;
                    }
                    break;
                case TDeviceSettings deviceSettings:
                    switch (action.Item2)
                    {
                        case ActionCode.Signal:
                            SignalDeviceSettingsChanges(deviceSettings);
                            break;
                        case ActionCode.Save:
                            FileManager.Save(deviceSettings);
                            break;
                    }
                    break;
                // Reached by the reboot entry, whose payload is null and so matches no type
                // pattern above.
                default:
                    if (action.Item2 == ActionCode.Reboot)
                    {
                        RebootDevice();
                    }
                    else
                    {
                        Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !");
                    }
                    break;
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Hook called once at the end of InitializeSettings, after common, device and network
        /// settings are in place; it receives whether point-to-point mode was applied and whether
        /// device settings were newly created with defaults.
        /// </summary>
        protected virtual void CompleteInitSpecificDeviceSettings(
            bool isPointToPointEnabled,
            bool isDefaultDeviceSettings)
        {
        }

        /// <summary>
        /// Hook called under SyncLock at the end of every CompleteEthernetInterface event, after
        /// BaseObject's interfaces have been updated.
        /// </summary>
        protected virtual void CompleteNetworkChanged()
        {
        }

        /// <summary>
        /// Hook run under the lock before any change in SetSettings; a result that is not a success
        /// makes SetSettings return it and change nothing. The default accepts everything.
        /// </summary>
        protected virtual AggregateResult ValidateSpecificDeviceSettings(CommonSettings commonSettings, TDeviceSettings deviceSettings)
        {
            return new AggregateResult(ResultValue.Success);
        }

        /// <summary>
        /// Applies device settings and returns the results, the resulting settings and whether a
        /// reboot is needed (the third item is OR-ed into the reboot decision).
        /// </summary>
        protected abstract ValueTuple<AggregateResult, TDeviceSettings, bool> SetSpecificDeviceSettings(TDeviceSettings settingsToSet);

        /// <summary>
        /// Hook that may adjust the requested device settings after common settings were applied
        /// and before SetSpecificDeviceSettings sees them.
        /// </summary>
        protected virtual void EditSpecificDeviceSettingsToBeSet(TDeviceSettings deviceSettings)
        {
        }

        protected abstract TDeviceSettings CreateDefaultSpecificDeviceSettings();

        /// <summary>
        /// Builds common settings for the first interface ConnMan reports, plus the other interface
        /// on appliances, then fills the hardware-backed fields. First() on the ordered interfaces
        /// throws when ConnMan reports none, so at least one interface is required.
        /// </summary>
        protected CommonSettings CreateDefaultCommonSettings()
        {
            var firstInterface = DBus.ConnManController.Instance.GetOrderedNetworkInterfaces().First().Ethernet.Interface;
            var commonSettings = new CommonSettings
            {
                FirstEthernetInterface = new EthernetInterface(firstInterface)
            };

            if (DetailedDeviceTypeExtensions.IsAppliance(DetailedDeviceType))
            {
                var secondInterfaceName = DBus.ConnManController.Instance.GetTheOtherNetworkInterfaceName(firstInterface);
                commonSettings.SecondEthernetInterface = new EthernetInterface(secondInterfaceName);
            }

            InitializeCommonSettingsWithHardwareSettings(commonSettings);

            return commonSettings;
        }

        protected CommonSettings ConfigureSettingsPointToPointMode()
        {
            var commonSettings = BaseObject.DeepClone() as CommonSettings;

            var orderedInterfaces = DBus.ConnManController.Instance.GetOrderedNetworkInterfaces();

            // ElementAtOrDefault leaves the interface name null instead of throwing when ConnMan
            // reports fewer interfaces.
            var firstInterfaceName = orderedInterfaces.ElementAtOrDefault(0)?.Ethernet?.Interface;

            var firstEthernetInterface = new EthernetInterface(firstInterfaceName)
            {
                IPv4Mode = IPv4Mode.Static,
                IpConfiguration = IpConfiguration.IPv4,
                Ipv4Address = P2PInterface1StaticIP,
                Ipv4NetMask = P2PIpv4NetMask
            };

            if (DetailedDeviceTypeExtensions.IsAppliance(DetailedDeviceType))
            {
                var secondInterfaceName = orderedInterfaces.ElementAtOrDefault(1)?.Ethernet?.Interface;
                var secondEthernetInterface = new EthernetInterface(secondInterfaceName)
                {
                    IPv4Mode = IPv4Mode.Static,
                    IpConfiguration = IpConfiguration.IPv4,
                    Ipv4Address = P2PInterface2StaticIP,
                    Ipv4NetMask = P2PIpv4NetMask
                };

                commonSettings.SecondEthernetInterface = secondEthernetInterface;
            }

            commonSettings.FirstEthernetInterface = firstEthernetInterface;
            commonSettings.AllowedUnits.Clear();
            commonSettings.AllowedUnits.Add("*");
            commonSettings.TimeSettings.NTPServerEnabled = false;

            return commonSettings;
        }

        /// <summary>
        /// Returns a deep copy, or null when no device settings exist, so callers cannot change the
        /// live object.
        /// </summary>
        protected TDeviceSettings GetDeviceSettingsClone() => DeviceSettings?.DeepClone() as TDeviceSettings;

        #endregion

        #region Private Methods

        /// <summary>
        /// All enqueues go through here so the published queue-length metric is updated each time.
        /// </summary>
        private void EnqueueItem(ValueTuple<object, ActionCode> o, SettingsPriority priority)
        {
            Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.SettingsController.QueueCount", Queue.Count);
        }

        /// <summary>
        /// Applies each supported common setting that differs from BaseObject, records a Result for
        /// each attempt, then delegates network settings to SetCommonNetworkSettings. BaseObject is
        /// changed only where the hardware or system call succeeded, except for the power button
        /// and power recovery fields, which are copied directly when the hardware path is not
        /// taken. When anything changed, one copy is queued for both Signal and Save. The third
        /// tuple item tells the caller whether controllers must restart.
        /// </summary>
        private ActionResultBase SetCommonSettings(CommonSettings commonSettings, out List<ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>> networkActionsToRun)
        {
            // Assigned first so the out parameter is set on the early returns below; the caller
            // treats null as "no network actions".
            networkActionsToRun = null;

            if (commonSettings == null)
            {
                return new ActionResultBase(new AggregateResult(ResultValue.Unknown, nameof(SetCommonSettings), "Common settings are null"), BaseObject.DeepClone() as CommonSettings, IsRebootPending);
            }

            if (IsRebootPending)
            {
                return new ActionResultBase(new AggregateResult(ResultValue.BusyDeviceConfig, nameof(SetCommonSettings), "Unable to apply settings - reboot pending"), BaseObject.DeepClone() as CommonSettings, IsRebootPending);
            }

            var restartControllersNeeded = false;
            var signalCommonSettingsToClients = false;

            var results = new List<Result>();

            // FriendlyName
            if (commonSettings.FriendlyName != BaseObject.FriendlyName)
            {
                // Checked only when the name differs. A null or blank name gives InvalidData; a
                // name of 31 or more characters gives InvalidData; in both cases the stored name
                // is kept.
                if (string.IsNullOrWhiteSpace(commonSettings.FriendlyName))
                {
                    results.Add(new Result(ResultValue.InvalidData, nameof(SetCommonSettings) + '.' + nameof(BaseObject.FriendlyName), "The friendly name cannot be null or empty."));
                }
                else if (commonSettings.FriendlyName.Length > 30)
                {
                    results.Add(new Result(ResultValue.InvalidData, nameof(SetCommonSettings) + '.' + nameof(BaseObject.FriendlyName), "The friendly name must be 30 characters or less."));
                }
                else
                {
                    BaseObject.FriendlyName = commonSettings.FriendlyName;
                    results.Add(new Result(ResultValue.Success, nameof(SetCommonSettings) + '.' + nameof(BaseObject.FriendlyName)));
                    signalCommonSettingsToClients |= true;
                }
            }

            // AllowedUnits
            if ((commonSettings.AllowedUnits != null) && !commonSettings.AllowedUnits.SetEquals(BaseObject.AllowedUnits))
            {
                BaseObject.AllowedUnits = new HashSet<string>(commonSettings.AllowedUnits);
                results.Add(new Result(ResultValue.Success, nameof(SetCommonSettings) + ".SetAllowedUnits"));
                signalCommonSettingsToClients = true;
            }

            // BaseObject's time zone changes only when the zone has a subpath, the controller's
            // task completed successfully and the subpath maps back to a zone. The failure result
            // is recorded only when ExternalProcessException is thrown.
            if (commonSettings.TimeSettings.TimeZone != BaseObject.TimeSettings.TimeZone)
            {
                try
                {
                    if (DeviceTimeHelper.SubpathByTimeZone.TryGetValue(commonSettings.TimeSettings.TimeZone, out var timeZoneSubpath))
                    {
                        var setTimezoneAsyncTask = timeDateController.SetTimezoneAsync(timeZoneSubpath);
                        // Blocks this thread, which still holds SyncLock when called from
                        // SetSettings, until the time zone change finishes.
                        setTimezoneAsyncTask.GetAwaiter().GetResult();
                        if (setTimezoneAsyncTask.IsCompletedSuccessfully)
                        {
                            if (DeviceTimeHelper.TimeZoneBySubpath.TryGetValue(timeZoneSubpath, out var tz))
                            {
                                BaseObject.TimeSettings.TimeZone = tz;
                            }
                        }
                    }

                    results.Add(new Result(ResultValue.Success, nameof(SetCommonSettings) + "." + nameof(TimeSettings) + "." + nameof(TimeSettings.TimeZone)));
                }
                catch (ExternalProcessException e)
                {
                    Log.Error($"Failed setting timezone to {commonSettings.TimeSettings.TimeZone}", e);
                    results.Add(new Result(ResultValue.Failed, nameof(SetCommonSettings) + "." + nameof(TimeSettings) + "." + nameof(TimeSettings.TimeZone)));
                }
            }

            // Runs when either the enabled flag or the server address differs; both are rewritten
            // together.
            if (commonSettings.TimeSettings.NTPServerEnabled != BaseObject.TimeSettings.NTPServerEnabled
                || commonSettings.TimeSettings.NTPServerAddress != BaseObject.TimeSettings.NTPServerAddress)
            {
                Log.Debug($"[Device/SetCommonSettings] Updating NTP...");

                // SafeWait returns false when setting the server address did not succeed; that
                // branch clears the stored address and reports NotApplicable for the missing
                // timesyncd.conf.
                if (timeDateController.SetNTPServerAddressAsync(commonSettings.TimeSettings.NTPServerAddress).SafeWait(Log))
                {
                    try
                    {
                        // NTP is always switched off first and is switched back on only when it
                        // was requested. The stored enabled flag takes the requested value.
                        timeDateController.SetNTPAsync(false).GetAwaiter().GetResult();
                        // Temporary workaround to change NTP server
                        if (commonSettings.TimeSettings.NTPServerEnabled)
                        {
                            timeDateController.SetNTPAsync(commonSettings.TimeSettings.NTPServerEnabled).SafeWait(Log);
                        }

                        BaseObject.TimeSettings.NTPServerEnabled = commonSettings.TimeSettings.NTPServerEnabled;

                        BaseObject.TimeSettings.NTPServerAddress = commonSettings.TimeSettings.NTPServerAddress;
                        results.Add(new Result(ResultValue.Success,
                                               nameof(SetCommonSettings) + "." + nameof(TimeSettings) + ".NTP"));
                        signalCommonSettingsToClients = true;
                    }
                    catch (ExternalProcessException e)
                    {
                        Log.Error("Failed setting NTP to " + (commonSettings.TimeSettings.NTPServerEnabled ? "enabled" : "disabled") + " " + commonSettings.TimeSettings.NTPServerAddress, e);
                        results.Add(new Result(ResultValue.Failed,
                                               nameof(SetCommonSettings) + "." + nameof(BaseObject.TimeSettings) + ".NTP"));
                    }
                }
                else
                {
                    BaseObject.TimeSettings.NTPServerAddress = string.Empty;
                    signalCommonSettingsToClients = true;
                    results.Add(new Result(ResultValue.NotApplicable,
                                           nameof(SetCommonSettings) + "." + nameof(BaseObject.TimeSettings) + ".NTP",
                                           "/etc/systemd/timesyncd.conf not found."));
                }
            }

            #region Physical Button

            // Applied to hardware only when the unit has buttons/LEDs and the value changed; the
            // front end takes "enabled", so the stored Disable flag is inverted for the call.
            if (Components.HasFlag(UnitComponents.ButtonsLed) &&
                commonSettings.DisablePowerButton != BaseObject.DisablePowerButton)
            {
                if (lowLevelFrontEnd.SetPowerButtonState(!commonSettings.DisablePowerButton))
                {
                    BaseObject.DisablePowerButton = commonSettings.DisablePowerButton;
                    results.Add(new Result(ResultValue.Success,
                                           nameof(SetCommonSettings) + '.' + nameof(BaseObject.DisablePowerButton)));
                    signalCommonSettingsToClients = true;
                }
                else
                {
                    results.Add(new Result(ResultValue.Failed,
                                           nameof(SetCommonSettings) + '.' + nameof(BaseObject.DisablePowerButton)));
                }
            }
            else
            {
                // Reached when the unit has no buttons/LEDs or the value is unchanged; the
                // requested value is copied without touching hardware and an Unknown result is
                // recorded, so every call adds a power-button result.
                BaseObject.DisablePowerButton = commonSettings.DisablePowerButton;
                results.Add(new Result(ResultValue.Unknown,
                                       nameof(SetCommonSettings) + '.' + nameof(BaseObject.DisablePowerButton)));
            }

            #endregion

            #region WakeOnLan

            // Considered only on units with the WakeOnLan component; otherwise the request is
            // ignored and no result is added.
            if (Components.HasFlag(UnitComponents.WakeOnLan))
            {
                if (commonSettings.EnableWakeOnLan != BaseObject.EnableWakeOnLan)
                {
                    if (lowLevelFrontEnd.SetWakeOnLanState(commonSettings.EnableWakeOnLan))
                    {
                        BaseObject.EnableWakeOnLan = commonSettings.EnableWakeOnLan;
                        results.Add(new Result(ResultValue.Success,
                                               nameof(SetCommonSettings) + '.' + nameof(BaseObject.EnableWakeOnLan)));
                        signalCommonSettingsToClients = true;
                    }
                    else
                    {
                        results.Add(new Result(ResultValue.Failed,
                                               nameof(SetCommonSettings) + '.' + nameof(BaseObject.EnableWakeOnLan)));
                    }
                }
            }
            #endregion

            #region PowerRecoveryPolicy

            // Sent to hardware only on appliances, when the policy changed and is not Unknown. In
            // every other case, Unknown included, the requested value is copied into BaseObject
            // without a hardware call and an Unknown result is recorded.
            if (DetailedDeviceTypeExtensions.IsAppliance(DetailedDeviceType) &&
                commonSettings.PowerRecoveryPolicy != BaseObject.PowerRecoveryPolicy &&
                commonSettings.PowerRecoveryPolicy != PowerRecoveryPolicy.Unknown)
            {
                if (lowLevelFrontEnd.SetPowerRecoveryPolicy(commonSettings.PowerRecoveryPolicy))
                {
                    BaseObject.PowerRecoveryPolicy = commonSettings.PowerRecoveryPolicy;
                    results.Add(new Result(ResultValue.Success,
                                           nameof(SetCommonSettings) + ".SetPowerRecoveryPolicy"));
                    signalCommonSettingsToClients = true;
                }
                else
                {
                    results.Add(new Result(ResultValue.Failed,
                                           nameof(SetCommonSettings) + ".SetPowerRecoveryPolicy"));
                }
            }
            else
            {
                BaseObject.PowerRecoveryPolicy = commonSettings.PowerRecoveryPolicy;
                results.Add(new Result(ResultValue.Unknown,
                                       nameof(SetCommonSettings) + ".SetPowerRecoveryPolicy"));
            }

            #endregion

            #region AllowForceReboot

            // Requires the reset-on-LAN unit to be enabled (systemctl is-enabled exit code 0);
            // otherwise the change fails and the stored flag stays as it was.
            if (commonSettings.AllowForceReboot != BaseObject.AllowForceReboot)
            {
                if (DeviceHelper.ExecuteProcess("systemctl",
                                                $"is-enabled {ResetOnLanExeName}",
                                                ProcessStartType.Console) == 0)
                {
                    if (commonSettings.AllowForceReboot)
                    {
                        // Enabling writes the config file first, starts the unit, waits, and
                        // counts success only if is-active then exits with 0.
                        WriteResetOnLanFile(commonSettings.AllowForceReboot);
                        Thread.Sleep(100);
                        DeviceHelper.ExecuteProcess("systemctl",
                                                    $"start {ResetOnLanExeName}",
                                                    ProcessStartType.Console);
                        Thread.Sleep(200);

                        if (DeviceHelper.ExecuteProcess("systemctl",
                                                        $"is-active {ResetOnLanExeName}",
                                                        ProcessStartType.Console) == 0)
                        {
                            BaseObject.AllowForceReboot = commonSettings.AllowForceReboot;
                            results.Add(new Result(ResultValue.Success,
                                                   nameof(SetCommonSettings) + '.' + nameof(BaseObject.AllowForceReboot)));
                            signalCommonSettingsToClients = true;
                        }
                        else
                        {
                            results.Add(new Result(ResultValue.Failed,
                                                   nameof(SetCommonSettings) + '.' + nameof(BaseObject.AllowForceReboot)));
                        }
                    }
                    else
                    {
                        // Disabling removes the config file (a failed delete is only logged at
                        // debug level), stops the unit, and counts success only if is-active then
                        // exits with a non-zero code.
                        if (File.Exists("/rw/config/SolvitraResetOnLan.txt"))
                        {
                            try
                            {
                                File.Delete("/rw/config/SolvitraResetOnLan.txt");
                            }
                            catch (Exception e)
                            {
                                Log.Debug(e);
                            }
                        }

                        Thread.Sleep(100);
                        DeviceHelper.ExecuteProcess("systemctl",
                                                    $"stop {ResetOnLanExeName}",
                                                    ProcessStartType.Console);
                        Thread.Sleep(200);

                        if (DeviceHelper.ExecuteProcess("systemctl",
                                                        $"is-active {ResetOnLanExeName}",
                                                        ProcessStartType.Console) != 0)
                        {
                            BaseObject.AllowForceReboot = commonSettings.AllowForceReboot;
                            results.Add(new Result(ResultValue.Success,
                                                   nameof(SetCommonSettings) + '.' + nameof(BaseObject.AllowForceReboot)));
                            signalCommonSettingsToClients = true;
                        }
                        else
                        {
                            results.Add(new Result(ResultValue.Failed,
                                                   nameof(SetCommonSettings) + '.' + nameof(BaseObject.AllowForceReboot)));
                        }
                    }
                }
                else
                {
                    results.Add(new Result(ResultValue.Failed,
                                           nameof(SetCommonSettings) + '.' + nameof(BaseObject.AllowForceReboot)));
                }
            }

            #endregion

            #region AudioAllowed

            // Success here also requests a controller restart, which SetSettings turns into a
            // reboot.
            if (commonSettings.DisableAudio != BaseObject.DisableAudio)
            {
                if (Sv2Configuration.EnableAudio(!commonSettings.DisableAudio))
                {
                    BaseObject.DisableAudio = commonSettings.DisableAudio;
                    results.Add(new Result(ResultValue.Success,
                                           nameof(SetCommonSettings) + '.' + nameof(BaseObject.DisableAudio)));
                    signalCommonSettingsToClients = true;
                    restartControllersNeeded = true;
                }
                else
                {
                    results.Add(new Result(ResultValue.Failed,
                                           nameof(SetCommonSettings) + '.' + nameof(BaseObject.DisableAudio)));
                }
            }

            // Compared with != and applied through the helper; on failure the helper's own result
            // value and details are recorded instead of a plain Failed.
            if (commonSettings.SyslogServerSettings != BaseObject.SyslogServerSettings)
            {
                var result = SyslogServerSettingsHelper.SetSyslogSettings(commonSettings.SyslogServerSettings);
                if (result.IsSuccess)
                {
                    BaseObject.SyslogServerSettings = commonSettings.SyslogServerSettings;
                    results.Add(new Result(ResultValue.Success,
                                           nameof(SetCommonSettings) + '.' + nameof(BaseObject.SyslogServerSettings)));
                    signalCommonSettingsToClients = true;
                }
                else
                {
                    results.Add(
                        new Result(
                            result.Value,
                            nameof(SetCommonSettings) + '.' + nameof(BaseObject.SyslogServerSettings),
                            result.Details));
                }
            }

            #endregion //AudioAllowed

            #region Hdcp

            // Considered only on units with the OemSettings component; success also requests a
            // controller restart.
            if (Components.HasFlag(UnitComponents.OemSettings) &&
                commonSettings.EnableHdcp != BaseObject.EnableHdcp)
            {
                if (Sv2Configuration.EnableHdcp(commonSettings.EnableHdcp))
                {
                    BaseObject.EnableHdcp = commonSettings.EnableHdcp;
                    results.Add(new Result(ResultValue.Success, nameof(SetCommonSettings) + '.' + nameof(BaseObject.EnableHdcp)));
                    signalCommonSettingsToClients = true;
                    restartControllersNeeded = true;
                }
                else
                {
                    results.Add(new Result(ResultValue.Failed, nameof(SetCommonSettings) + '.' + nameof(BaseObject.EnableHdcp)));
                }
            }

            #endregion //Hdcp
   
            #region EapTls
  
            // HasFlag with the two flags combined is true only when both bits are set, so a device
            // with only one of the files never changes EAP-TLS settings and gets no result for
            // them.
            if (securityRelatedFilesPresent.HasFlag(SecurityRelatedFiles.WpaSupplicantPresent | SecurityRelatedFiles.CertificateFilePresent))
            {
                if (commonSettings.EnableEapTls != BaseObject.EnableEapTls || commonSettings.EapolVersion != BaseObject.EapolVersion)
                {
                    // Deferred LINQ query: the systemctl check runs once per Ethernet interface
                    // when Any() evaluates it, and Any() stops at the first interface whose wired
                    // wpa_supplicant unit is enabled.
                    var networkInterfaces = from i in NetworkInterface.GetAllNetworkInterfaces()
                                            where i.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                                            where DeviceHelper.ExecuteProcess("systemctl", $"is-enabled {WpaSupplicantServiceBase}{i.Name}", ProcessStartType.Console) == 0
                                            select i;

                    if (networkInterfaces.Any())
                    {
                        var success = true;
                        var toUpdate = false;
                        // The 802.1X config is rewritten when the EAPOL version changed or the
                        // wpa_supplicant config file is missing; a change to EnableEapTls alone
                        // skips the rewrite.
                        if (commonSettings.EapolVersion != BaseObject.EapolVersion || !FileManager.WpaSupplicantConfFileExists())
                        {
                            var eapolLine = "eapol_version=";
                            switch (commonSettings.EapolVersion)
                            {
                                case EapolVersion.Eapol1:
                                    eapolLine += "1";
                                    break;
                                case EapolVersion.Eapol2:
                                    eapolLine += "2";
                                    break;
                                case EapolVersion.Unknown:
                                    // An Unknown version marks the whole EAP-TLS change as failed,
                                    // so neither the file nor the stored settings change.
                                    success = false; //should never happen but...
                                    break;
                            }
                            // The identity line quotes the contents loaded for
                            // FileCode.IeeeEmptySn.
                            var identityLine = "identity=\"" + FileManager.Load<string>(FileCode.IeeeEmptySn, default) + "\"";

                            if (success)
                            {
                                var builder = new StringBuilder();

                                var lines = FileManager.Load<string>(FileCode.Ieee8021x);
                                // Rebuilds the file line by line: the eapol_version, identity and
                                // certificate/key lines are replaced with the required values and
                                // all other lines are kept. Example: with Eapol2 requested, a
                                // stored "eapol_version=1" becomes "eapol_version=2" and sets
                                // toUpdate. Empty lines are dropped because of RemoveEmptyEntries.
                                foreach (var line in lines.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    if (line.Contains("eapol_version="))
                                    {
                                        if (!line.Contains(eapolLine))
                                        {
                                            toUpdate = true;
                                        }

                                        builder.AppendLine(eapolLine);
                                    }
                                    else if (line.Contains("identity="))
                                    {
                                        if (!line.Contains(identityLine))
                                        {
                                            toUpdate = true;
                                        }
                                        builder.AppendLine(identityLine);
                                    }
                                    else if (line.Contains("ca_cert=") || line.Contains("client_cert=") || line.Contains("private_key="))
                                    {

                                        // Keeps the key before the first '=' and points it at the
                                        // fixed certificate path, so ca_cert, client_cert and
                                        // private_key all name the same PEM file.
                                        string correctLine = line.Split("=", StringSplitOptions.RemoveEmptyEntries)[0] + "=\"/rw/config/wpa_supplicant/eaptls_cert.pem\"";
                                        if (!line.Contains(correctLine))
                                        {
                                            toUpdate = true;
                                        }
                                        builder.AppendLine(correctLine);
                                    }
                                    else
                                    {
                                        builder.AppendLine(line);
                                    }
                                }
                                // Saved only when a line actually differed, so an unchanged file
                                // is not rewritten.
                                if (toUpdate)
                                {
                                    FileManager.Save((FileCode.Ieee8021x, (object)builder.ToString()));
                                }
                            }
                        }
                        if (success)
                        {
                            // The marker file /rw/config/Ieee8021xEapTlsEnabled holds the on/off
                            // state: it is deleted when EAP-TLS is turned off and created when
                            // EAP-TLS is on and either it is being turned on or the config was
                            // just rewritten. A failed delete or create marks the change as
                            // failed.
                            if (commonSettings.EnableEapTls != BaseObject.EnableEapTls || toUpdate)
                            {
                                if ((!commonSettings.EnableEapTls && BaseObject.EnableEapTls) || (toUpdate && commonSettings.EnableEapTls))
                                {
                                    if (!commonSettings.EnableEapTls && File.Exists("/rw/config/Ieee8021xEapTlsEnabled"))
                                    {
                                        try
                                        {
                                            File.Delete("/rw/config/Ieee8021xEapTlsEnabled");
                                        }
                                        catch (Exception e)
                                        {
                                            success = false;
                                            Log.Error(e);
                                        }
                                    }
                                }

                                if ((commonSettings.EnableEapTls && !BaseObject.EnableEapTls) || (toUpdate && commonSettings.EnableEapTls))
                                {
                                    if (commonSettings.EnableEapTls && !File.Exists("/rw/config/Ieee8021xEapTlsEnabled"))
                                    {
                                        try
                                        {
                                            File.Create("/rw/config/Ieee8021xEapTlsEnabled").Dispose();
                                        }
                                        catch (Exception e)
                                        {
                                            success = false;
                                            Log.Error(e);
                                        }
                                    }
                                }
                            }
                        }

                        // Both fields are stored together and a controller restart is requested;
                        // any earlier failure leaves both unchanged and records Failed.
                        if (success)
                        {
                            BaseObject.EnableEapTls = commonSettings.EnableEapTls;
                            BaseObject.EapolVersion = commonSettings.EapolVersion;
                            results.Add(new Result(ResultValue.Success,
                                                   nameof(SetCommonSettings) + ".EapTls"));
                            signalCommonSettingsToClients = true;
                            restartControllersNeeded = true;
                        }
                        else
                        {
                            results.Add(new Result(ResultValue.Failed,
                                                   nameof(SetCommonSettings) + ".EapTls"));
                        }
                    }
                    else
                    {
                        results.Add(new Result(ResultValue.Failed,
                                               nameof(SetCommonSettings) + ".EapTls"));
                    }
                }
            }

            #endregion //EapTls

            // Network settings are applied last; their change and restart flags are OR-ed into
            // this method's flags, but their results are not added to this method's result list.
            var networkResult = SetCommonNetworkSettings(commonSettings, out networkActionsToRun);

            signalCommonSettingsToClients |= networkResult.Item2;
            restartControllersNeeded |= networkResult.Item3;

            // One copy is made after every change, used for both queued entries and returned to
            // the caller.
            var newSettings = BaseObject.DeepClone() as CommonSettings;

            if (signalCommonSettingsToClients)
            {
                // The Signal entry is queued with its own priority before the Save entry; the
                // order of consumption follows those priorities.
                EnqueueItem(new ValueTuple<object, ActionCode>(newSettings, ActionCode.Signal), SettingsPriority.SignalCommonSettings);
                EnqueueItem(new ValueTuple<object, ActionCode>(newSettings, ActionCode.Save), SettingsPriority.SaveCommonSettings);
            }

            return new ActionResultBase(new AggregateResult(results), newSettings, restartControllersNeeded);
        }

        /// <summary>
        /// Writes a single ResetOnLan=true or ResetOnLan=false line to the file FileManager keeps
        /// for FileCode.ResetOnLanFile.
        /// </summary>
        private void WriteResetOnLanFile(bool enable)
        {
            var line = enable ? "ResetOnLan=true" : "ResetOnLan=false";
            FileManager.Save((FileCode.ResetOnLanFile, (object)line));
        }

        private void RebootDevice()
        {
            // Started on the thread pool and not awaited, so ProcessConsumption returns at once
            // and the exit code is ignored.
            Task.Run(() => DeviceHelper.ExecuteProcess("/usr/local/bin/SolvitraReboot", string.Empty, ProcessStartType.Shell));
        }

        private void SignalDeviceSettingsChanges(TDeviceSettings deviceSettings)
        {
            DeviceSettingsChanged?.Invoke(this, new EventArgs<TDeviceSettings>(deviceSettings));
        }

        /// <summary>
        /// Overwrites the hardware-backed fields with values read from the device. It does nothing
        /// for null settings, a missing front end, or a unit with no features. Without buttons/LEDs
        /// the power recovery policy is set to AlwaysOn; the audio flag is read from the
        /// configuration on every other call.
        /// </summary>
        private void InitializeCommonSettingsWithHardwareSettings(CommonSettings commonSettings)
        {
            if (commonSettings == null || lowLevelFrontEnd == null || Components == UnitComponents.NoFeatures)
            {
                return;
            }

            if (Components.HasFlag(UnitComponents.ButtonsLed))
            {
                // The front end reports whether the button is enabled; the stored field is its
                // inverse.
                commonSettings.DisablePowerButton = !lowLevelFrontEnd.IsPowerButtonEnabled();
                commonSettings.PowerRecoveryPolicy = lowLevelFrontEnd.GetPowerRecoveryPolicy();
            }
            else
            {
                commonSettings.PowerRecoveryPolicy = PowerRecoveryPolicy.AlwaysOn;
            }

            if (Components.HasFlag(UnitComponents.WakeOnLan))
            {
                commonSettings.EnableWakeOnLan = lowLevelFrontEnd.IsWakeOnLanEnabled();
            }

            commonSettings.DisableAudio = !Sv2Configuration.IsAudioEnabled();
        }

        /// <summary>
        /// Builds the starting state from stored files. Stored common settings are refreshed from
        /// hardware, or new ones are made with the serial number as the friendly name. Stored
        /// device settings are used, or subclass defaults are created. The network MTU map is
        /// loaded, or built with every ConnMan interface set to DHCP, IPv6 disabled and MTU 1500.
        /// Ends by calling the subclass hook.
        /// </summary>
        private void InitializeSettings(OperationalMode operationalMode, string serialNumber, bool isPointToPointEnabled)
        {
            var commonSettings = FileManager.Load<CommonSettings>(null);
            var deviceSettings = FileManager.Load<TDeviceSettings>(null);
            var completeNetworkSettings = FileManager.Load<CompleteNetworkSettings>();

            InitializeCommonSettingsWithHardwareSettings(commonSettings);

            var isDefaultDeviceSettings = deviceSettings == null;

            if (commonSettings == null)
            {
                BaseObject = new CommonSettings
                {
                    FriendlyName = serialNumber
                };
            }
            else
            {
                BaseObject = commonSettings;
                // Point-to-point configuration is applied only when stored common settings exist;
                // newly created settings keep their defaults.
                if (isPointToPointEnabled)
                {
                    BaseObject = ConfigureSettingsPointToPointMode();
                }
            }

            if (isDefaultDeviceSettings)
            {
                DeviceSettings = CreateDefaultSpecificDeviceSettings();
            }
            else
            {
                DeviceSettings = deviceSettings;

                // In Software mode NTP is turned off, but only on this path where stored device
                // settings were found.
                if (operationalMode == OperationalMode.Software)
                {
                    BaseObject.TimeSettings.NTPServerEnabled = false;
                }
            }

            if (completeNetworkSettings == null)
            {
                var ethernetInterfaces = new Dictionary<string, EthernetInterfaceSettings>();
                var orderedInterfaces = DBus.ConnManController.Instance.GetOrderedNetworkInterfaces();

                foreach (var interfaceName in orderedInterfaces.Select(x => x.Ethernet.Interface))
                {
                    ethernetInterfaces[interfaceName] = new EthernetInterfaceSettings(DefaultMTUValue);
                    ConnManController.Instance.SetIPv4DHCP(interfaceName);
                    ConnManController.Instance.DisableIPv6(interfaceName);
                }

                // With more than one interface the bond interface also gets an MTU entry, which
                // bonding and SaveAndSetInterfaceMtu look up later.
                if (orderedInterfaces.Count > 1)
                {
                    ethernetInterfaces[ConnManService.BondingInterfaceName] = new EthernetInterfaceSettings(DefaultMTUValue);
                }

                this.completeNetworkSettings = new CompleteNetworkSettings(this.operationalMode.IsOverInternetMode(),
                                                                           ethernetInterfaces);
            }
            else
            {
                this.completeNetworkSettings = completeNetworkSettings;
            }

            // Checks the loaded object, not the field, so this runs when nothing was stored as
            // well as when the stored DisableDhcpMtu is null. The flag follows the current mode,
            // is saved, and connman is restarted only in over-internet modes.
            if (completeNetworkSettings?.DisableDhcpMtu == null)
            {
                var isOverInternetMode = operationalMode.IsOverInternetMode();
                this.completeNetworkSettings.DisableDhcpMtu = isOverInternetMode;
                FileManager.Save(this.completeNetworkSettings);
                if (isOverInternetMode)
                {
                    DeviceHelper.ExecuteProcess("systemctl", "restart connman", ProcessStartType.Console);
                }
            }
            CompleteInitSpecificDeviceSettings(isPointToPointEnabled, isDefaultDeviceSettings);
        }

        /// <summary>
        /// Sets the same MTU on the current, first and (when present) second interface of a copy of
        /// BaseObject, then applies it with the overload that runs network actions at once. Does
        /// nothing until a network event has reported a network. Example: entering an over-internet
        /// mode sets DisableDhcpMtu true and gives all interfaces MTU 1400.
        /// </summary>
        private void SetAllMtu(int mtu)
        {
            if (!isNetworkPresent)
            {
                return;
            }

            completeNetworkSettings.DisableDhcpMtu = operationalMode.IsOverInternetMode();
            var commonSettings = BaseObject.DeepClone() as CommonSettings;
            commonSettings.EthernetInterface.MTU = mtu;
            commonSettings.FirstEthernetInterface.MTU = mtu;
            if (commonSettings.SecondEthernetInterface != null)
            {
                commonSettings.SecondEthernetInterface.MTU = mtu;
            }

            SetCommonNetworkSettings(commonSettings);
        }

        /// <summary>
        /// Applies interface addressing and MTU changes from the requested settings. Unless the
        /// mode is KvmoipAdvanced or Unknown, it handles bonding (returning early when the bonding
        /// state flips), aligns the IP families of both interfaces, and collects ConnMan actions
        /// into networkActionsToRun while updating BaseObject's interfaces. MTU changes are applied
        /// in every mode. Returns the results plus whether clients should be signalled and
        /// controllers restarted.
        /// </summary>
        protected ActionResultNetwork SetCommonNetworkSettings(CommonSettings commonSettings, out List<ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>> networkActionsToRun)
        {
            // Stays null in KvmoipAdvanced and Unknown modes and on the early bonding return;
            // callers check for null before running actions.
            networkActionsToRun = null;

            var signalCommonSettingsToClients = false;
            var restartControllersNeeded = false;

            var results = new List<Result>();

            var currentNetworkInterfaceID = BaseObject.EthernetInterface?.InterfaceID;

            // Position of the current interface in ConnMan's ordering; 0 and 1 select the first or
            // second interface below, and other values skip interface-specific steps.
            var currentInterfaceIndex = ConnManController.Instance.GetNetworkInterfaceIndex(currentNetworkInterfaceID);

            // Cases where AllowNetworkSettingsChange is TRUE AND BaseObject.EthernetInterface is NULL (when a network iface is added)
            if (commonSettings.FirstEthernetInterface == null && commonSettings.SecondEthernetInterface == null && currentNetworkInterfaceID != null)
            {
                // Example: with no first or second interface supplied and the current interface at
                // index 1, the requested current interface is used as the second interface.
                if (currentInterfaceIndex == 0)
                {
                    commonSettings.FirstEthernetInterface = commonSettings.EthernetInterface;
                }
                else if (currentInterfaceIndex == 1)
                {
                    commonSettings.SecondEthernetInterface = commonSettings.EthernetInterface;
                }
            }

            if (operationalMode != OperationalMode.KvmoipAdvanced && operationalMode != OperationalMode.Unknown)
            {
                if (DetailedDeviceTypeExtensions.IsAppliance(DetailedDeviceType) &&
                    commonSettings.EnableNetworkBonding != BaseObject.EnableNetworkBonding && isNetworkPresent)
                {
                    // Bonding is changed only on appliances, when the requested state differs and
                    // a network is present. The marker file /rw/config/enable_network_bonding is
                    // then made to match the new state.
                    if (DBus.ConnManController.Instance.ModifyBondingServiceFile(commonSettings.EnableNetworkBonding, commonSettings.EthernetInterface.InterfaceID))
                    {
                        BaseObject.EnableNetworkBonding = commonSettings.EnableNetworkBonding;
                        var doesXmlFileExist = File.Exists("/rw/config/enable_network_bonding");
                        // When the marker file already matched, the method goes on to the other
                        // network settings; only an actual marker change records success, requests
                        // a restart and returns without touching addresses or MTUs.
                        if (BaseObject.EnableNetworkBonding != doesXmlFileExist)
                        {
                            if (doesXmlFileExist)
                            {
                                File.Delete("/rw/config/enable_network_bonding");
                            }
                            else
                            {
                                File.AppendAllText("/rw/config/enable_network_bonding", $"interface={BaseObject.EthernetInterface?.InterfaceID}");
                            }

                            results.Add(new Result(ResultValue.Success,
                                                   nameof(SetCommonNetworkSettings) + '.' + nameof(BaseObject.EnableNetworkBonding)));
                            signalCommonSettingsToClients = true;
                            restartControllersNeeded = true;
                            Log.Info("Change in link redundancy state, other network settings will be ignored.");
                            return new ActionResultNetwork(new AggregateResult(results), signalCommonSettingsToClients, restartControllersNeeded);
                        }
                    }
                    else
                    {
                        results.Add(new Result(ResultValue.Failed,
                                               nameof(SetCommonNetworkSettings) + '.' + nameof(BaseObject.EnableNetworkBonding)));
                    }
                }

                // Both interfaces must use the same IP family; when they differ, both (and the
                // current interface) take the current interface's family, or IPv4 when no current
                // interface is given.
                if (commonSettings.SecondEthernetInterface != null)
                {
                    // Don't allow a mixture of DHCP and static on each interface - Will happen if the user wants to switch from one mode to the other
                    if (commonSettings.FirstEthernetInterface?.IpConfiguration !=
                        commonSettings.SecondEthernetInterface.IpConfiguration)
                    {
                        var mainInterfaceIpConfiguration = commonSettings.EthernetInterface?.IpConfiguration ?? IpConfiguration.IPv4;
                        Log.Warn($"[Device/SetSettingsAsync] IpConfiguration for both interfaces do not match! Synchronizing both to the " +
                            $"main interface ({currentNetworkInterfaceID}) value of {mainInterfaceIpConfiguration}...");
                        if (commonSettings.EthernetInterface != null)
                        {
                            commonSettings.EthernetInterface.IpConfiguration = mainInterfaceIpConfiguration;
                        }
                        commonSettings.FirstEthernetInterface.IpConfiguration = mainInterfaceIpConfiguration;
                        commonSettings.SecondEthernetInterface.IpConfiguration = mainInterfaceIpConfiguration;
                    }
                }

                // A change of IP family on the interface currently in use requests a restart and a
                // client signal, even though the addresses themselves are handled below.
                if (currentInterfaceIndex == 0 &&
                    commonSettings.FirstEthernetInterface.IpConfiguration != IpConfiguration.Unknown &&
                    commonSettings.FirstEthernetInterface.IpConfiguration != BaseObject.FirstEthernetInterface.IpConfiguration)
                {
                    signalCommonSettingsToClients = true;
                    restartControllersNeeded = true;
                }
                else if (currentInterfaceIndex == 1 &&
                        commonSettings.SecondEthernetInterface != null && commonSettings.SecondEthernetInterface.IpConfiguration != IpConfiguration.Unknown &&
                        commonSettings.SecondEthernetInterface.IpConfiguration != BaseObject.SecondEthernetInterface.IpConfiguration)
                {
                    signalCommonSettingsToClients = true;
                    restartControllersNeeded = true;
                }

                // Actions are appended in call order, and that order is the order in which they
                // later run.
                networkActionsToRun = new List<ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>>();

                // With bonding on, only the current (bonded) interface is configured and no other
                // interface is checked for address clashes.
                if (BaseObject.EnableNetworkBonding)
                {
                    var desiredInterface = BaseObject.EthernetInterface;
                    signalCommonSettingsToClients |= SetEthernetInterfaceSettings(commonSettings.EthernetInterface, ref desiredInterface, null, ref networkActionsToRun);
                    BaseObject.EthernetInterface = desiredInterface;
                }
                else if (DetailedDeviceTypeExtensions.IsAppliance(DetailedDeviceType))
                {
                    if (currentNetworkInterfaceID != null)
                    {
                        // The interface not in use is configured first and the current one last,
                        // each checked against the other for a clashing static address; the
                        // current interface's entry is also stored as
                        // BaseObject.EthernetInterface.
                        if (currentInterfaceIndex == 0) // Two Ethernet interfaces configurable
                        {
                            var desiredInterface = BaseObject.SecondEthernetInterface;
                            signalCommonSettingsToClients |= SetEthernetInterfaceSettings(commonSettings.SecondEthernetInterface, ref desiredInterface, BaseObject.FirstEthernetInterface, ref networkActionsToRun);
                            BaseObject.SecondEthernetInterface = desiredInterface;

                            desiredInterface = BaseObject.FirstEthernetInterface;
                            signalCommonSettingsToClients |= SetEthernetInterfaceSettings(commonSettings.FirstEthernetInterface, ref desiredInterface, BaseObject.SecondEthernetInterface, ref networkActionsToRun);
                            BaseObject.EthernetInterface = BaseObject.FirstEthernetInterface = desiredInterface;
                            results.Add(new Result(ResultValue.Success,
                                                   nameof(SetCommonNetworkSettings) + ".SetFirstNetworkInterfaceSettings"));
                        }
                        else if (currentInterfaceIndex == 1) // Two Ethernet interfaces configurable
                        {
                            var desiredInterface = BaseObject.FirstEthernetInterface;
                            signalCommonSettingsToClients |= SetEthernetInterfaceSettings(commonSettings.FirstEthernetInterface, ref desiredInterface, BaseObject.SecondEthernetInterface, ref networkActionsToRun);
                            BaseObject.FirstEthernetInterface = desiredInterface;

                            desiredInterface = BaseObject.SecondEthernetInterface;
                            signalCommonSettingsToClients |= SetEthernetInterfaceSettings(commonSettings.SecondEthernetInterface, ref desiredInterface, BaseObject.FirstEthernetInterface, ref networkActionsToRun);
                            BaseObject.EthernetInterface = BaseObject.SecondEthernetInterface = desiredInterface;
                            results.Add(new Result(ResultValue.Success,
                                                   nameof(SetCommonNetworkSettings) + ".SetSecondNetworkInterfaceSettings"));
                        }
                    }
                } // Device with one Ethernet port
                else
                {
                    // Single-port devices configure only the first interface, which also becomes
                    // the current interface.
                    var desiredInterface = BaseObject.FirstEthernetInterface;
                    signalCommonSettingsToClients |= SetEthernetInterfaceSettings(commonSettings.FirstEthernetInterface, ref desiredInterface, BaseObject.SecondEthernetInterface, ref networkActionsToRun);
                    BaseObject.EthernetInterface = BaseObject.FirstEthernetInterface = desiredInterface;
                    results.Add(new Result(ResultValue.Success,
                                           nameof(SetCommonNetworkSettings) + ".SetFirstNetworkInterfaceSettings"));
                }
            }

            // With bonding on, the requested current-interface MTU is applied to the bond
            // interface when it differs from the stored one and the bond has an MTU entry.
            if (BaseObject.EnableNetworkBonding)
            {
                var bondingInterfaceName = ConnManService.BondingInterfaceName;
                if (commonSettings.EthernetInterface?.MTU != null &&
                    completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName.TryGetValue(bondingInterfaceName, out var bondingInterfaceSettings))
                {
                    if (bondingInterfaceSettings.MTU != commonSettings.EthernetInterface.MTU.GetValueOrDefault())
                    {
                        SaveAndSetInterfaceMtu(bondingInterfaceName, commonSettings.EthernetInterface.MTU.GetValueOrDefault());
                        signalCommonSettingsToClients |= true;
                        results.Add(new Result(ResultValue.Success,
                                               nameof(SetCommonNetworkSettings) + ".SetNetworkBondingInterfaceMTU"));
                    }
                }
            }
            else
            {
                if (commonSettings.FirstEthernetInterface != null)
                {
                    var interfaceID = commonSettings.FirstEthernetInterface.InterfaceID;
                    // The first interface's MTU is applied only when it is the interface in use
                    // and it has a stored entry; MTU changes for an interface not in use are
                    // skipped here.
                    if ((commonSettings.FirstEthernetInterface.MTU != null) && 
                        (commonSettings.FirstEthernetInterface.InterfaceID == currentNetworkInterfaceID) &&
                        completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName.TryGetValue(interfaceID, out var firstInterfaceSettings))
                    {
                        if (firstInterfaceSettings.MTU != commonSettings.FirstEthernetInterface.MTU.GetValueOrDefault())
                        {
                            SaveAndSetInterfaceMtu(interfaceID, commonSettings.FirstEthernetInterface.MTU.GetValueOrDefault());
                            signalCommonSettingsToClients |= true;
                            results.Add(new Result(ResultValue.Success,
                                                   nameof(SetCommonNetworkSettings) + ".SetFirstInterfaceMTU"));
                        }
                    }
                }

                if (DetailedDeviceTypeExtensions.IsAppliance(DetailedDeviceType) && commonSettings.SecondEthernetInterface != null)
                {
                    var interfaceID = commonSettings.SecondEthernetInterface.InterfaceID;
                    if (commonSettings.FirstEthernetInterface != null && commonSettings.SecondEthernetInterface != null)
                    {
                        if (commonSettings.FirstEthernetInterface.MTU != null)
                        {
                            // In KvmoipAdvanced mode both interfaces are kept at one MTU. When the
                            // first interface is in use, the second's stored MTU is made equal to
                            // the requested first MTU. When the second is in use and its requested
                            // MTU differs from its stored one, that value is applied to the second
                            // and then the first interface.
                            if (operationalMode == OperationalMode.KvmoipAdvanced) // Redundancy features are used in shared mode
                            {
                                // Prevent a discrepancy between first interface and second interface if in shared mode
                                if ((currentNetworkInterfaceID == commonSettings.FirstEthernetInterface.InterfaceID) &&
                                    completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName.TryGetValue(interfaceID, out var secondInterfaceSettings) &&
                                    commonSettings.FirstEthernetInterface.MTU.Value != secondInterfaceSettings.MTU)
                                {
                                    SaveAndSetInterfaceMtu(interfaceID, commonSettings.FirstEthernetInterface.MTU.Value);
                                    signalCommonSettingsToClients |= true;
                                }
                                else if ((currentNetworkInterfaceID == interfaceID) &&
                                         (commonSettings.SecondEthernetInterface.MTU != null) &&
                                         completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName.TryGetValue(interfaceID, out var firstInterfaceSettings) &&
                                         (commonSettings.SecondEthernetInterface.MTU.Value != firstInterfaceSettings.MTU))
                                {
                                    SaveAndSetInterfaceMtu(interfaceID, commonSettings.SecondEthernetInterface.MTU.Value);
                                    if (!string.IsNullOrWhiteSpace(commonSettings.FirstEthernetInterface.InterfaceID))
                                    {
                                        SaveAndSetInterfaceMtu(commonSettings.FirstEthernetInterface.InterfaceID, commonSettings.SecondEthernetInterface.MTU.Value);
                                    }

                                    signalCommonSettingsToClients |= true;
                                }
                            }
                            else if (commonSettings.SecondEthernetInterface.MTU != null &&
                                     completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName.TryGetValue(interfaceID, out var secondInterfaceSettings) &&
                                     secondInterfaceSettings.MTU != commonSettings.SecondEthernetInterface.MTU.Value)
                            {
                                SaveAndSetInterfaceMtu(interfaceID, commonSettings.SecondEthernetInterface.MTU.Value);
                                signalCommonSettingsToClients |= true;
                            }

                            // This success result is added whenever the first interface has a
                            // requested MTU, whether or not any MTU was changed.
                            results.Add(new Result(ResultValue.Success,
                                                   nameof(SetCommonNetworkSettings) + ".SetSecondInterfaceMTU"));
                        }
                    }
                }
            }

            return new ActionResultNetwork(new AggregateResult(results), signalCommonSettingsToClients, restartControllersNeeded);
        }

        /// <summary>
        /// Same as the two-argument overload, but runs the collected network actions at once on the
        /// calling thread, in order, ignoring their boolean results. Used by SetAllMtu.
        /// </summary>
        protected ActionResultNetwork SetCommonNetworkSettings(CommonSettings commonSettings)
        {
            var result = SetCommonNetworkSettings(commonSettings, out var networkActionsToRun);
            if (networkActionsToRun?.Count > 0)
            {
                foreach (var actionAndParamPair in networkActionsToRun)
                {
                    var actionToRun = actionAndParamPair.Item1;
                    var actionParameter = actionAndParamPair.Item2;
                    actionToRun(actionParameter);
                }
            }

            return result;
        }

        private bool SetEthernetInterfaceSettings(EthernetInterface updatedEthernetInterface, ref EthernetInterface ethernetInterfaceToUpdate,
            EthernetInterface otherEthernetInterface, ref List<ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>> networkActionsToRun)
        {
            var updated = false;

            // All three interfaces must be IPv4 for an IPv4 clash to count; a request that also
            // changes the family is not blocked by this check.
            var sameIpv4StaticAddress = updatedEthernetInterface is not null &&
                                        updatedEthernetInterface.IpConfiguration == IpConfiguration.IPv4 &&
                                        otherEthernetInterface is not null &&
                                        otherEthernetInterface.IpConfiguration == IpConfiguration.IPv4 &&
                                        ethernetInterfaceToUpdate?.IpConfiguration == IpConfiguration.IPv4 &&
                                        updatedEthernetInterface?.Ipv4Address == otherEthernetInterface?.Ipv4Address;

            var sameIpv6StaticAddress = otherEthernetInterface is not null &&
                                        otherEthernetInterface.IpConfiguration == IpConfiguration.IPv6 &&
                                        ethernetInterfaceToUpdate?.IpConfiguration == IpConfiguration.IPv6 &&
                                        updatedEthernetInterface is not null &&
                                        updatedEthernetInterface.IpConfiguration == IpConfiguration.IPv6 &&
                                        updatedEthernetInterface?.Ipv6Address == otherEthernetInterface?.Ipv6Address;

            var ethernetInterfaceIpConfigurationChanged = updatedEthernetInterface?.IpConfiguration != ethernetInterfaceToUpdate?.IpConfiguration;

            if (updatedEthernetInterface == null || sameIpv4StaticAddress || sameIpv6StaticAddress)
            {
                return false;
            }

            // Within the same family a static request with changed addressing gets only the
            // static-address action. A family change or a static/DHCP mode change gets the static
            // or DHCP action followed by disabling the other family. The same family and mode with
            // DHCP queues nothing.
            if (updatedEthernetInterface.IpConfiguration == IpConfiguration.IPv6)
            {
                if (!ethernetInterfaceIpConfigurationChanged &&
                    updatedEthernetInterface.IPv6Mode == IPv6Mode.Static &&
                    IPv6EthernetInterfacePropertiesModified(updatedEthernetInterface, ethernetInterfaceToUpdate))
                {
                    networkActionsToRun.Add(
                        new ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>(
                            SetStaticIpv6Address, updatedEthernetInterface));
                    updated = true;
                    Log.Debug("[Device/SetSettingsAsync] Updated Ethernet interface, IPv6 static mode changes ...");
                }
                else
                {
                    if (ethernetInterfaceIpConfigurationChanged ||
                        updatedEthernetInterface.IPv6Mode != ethernetInterfaceToUpdate?.IPv6Mode)
                    {
                        Log.Debug(
                            $"[Device/SetSettingsAsync] Updated Ethernet interface, IPv6 mode changed: " +
                            $"{ethernetInterfaceToUpdate?.IpConfiguration} to {updatedEthernetInterface.IpConfiguration}, " +
                            $"{ethernetInterfaceToUpdate?.IPv6Mode} to {updatedEthernetInterface.IPv6Mode}");

                        if (updatedEthernetInterface.IPv6Mode == IPv6Mode.Static)
                        {
                            networkActionsToRun.Add(
                                new ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>(
                                    SetStaticIpv6Address, updatedEthernetInterface));
                            updated = true;
                        }
                        else
                        {
                            networkActionsToRun.Add(
                                new ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>(
                                    SetIPv6DHCP, updatedEthernetInterface));
                            updated = true;
                        }

                        networkActionsToRun.Add(
                            new ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>(
                                DisableIPv4, updatedEthernetInterface));
                        updated = true;
                    }
                }
            }
            else
            {
                // IPv4 mirror of the IPv6 branch: static changes queue only SetStaticIpv4Address,
                // while a family or mode change queues static or DHCP setup and then DisableIPv6.
                if (!ethernetInterfaceIpConfigurationChanged &&
                    updatedEthernetInterface.IPv4Mode == IPv4Mode.Static &&
                    IPv4EthernetInterfacePropertiesModified(updatedEthernetInterface, ethernetInterfaceToUpdate))
                {
                    networkActionsToRun.Add(
                        new ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>(
                            SetStaticIpv4Address, updatedEthernetInterface));
                    updated = true;
                    Log.Debug("[Device/SetSettingsAsync] Updated Ethernet interface, IPv4 static mode changes ...");
                }
                else
                {
                    if (ethernetInterfaceIpConfigurationChanged ||
                        updatedEthernetInterface.IPv4Mode != ethernetInterfaceToUpdate?.IPv4Mode)
                    {
                        Log.Debug(
                            $"[Device/SetSettingsAsync] Updated Ethernet interface, IPv4 mode changed: " +
                            $"{ethernetInterfaceToUpdate?.IpConfiguration} to {updatedEthernetInterface.IpConfiguration}, " +
                            $"{ethernetInterfaceToUpdate?.IPv4Mode} to {updatedEthernetInterface.IPv4Mode}");

                        if (updatedEthernetInterface.IPv4Mode == IPv4Mode.Static)
                        {
                            networkActionsToRun.Add(
                                new ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>(
                                    SetStaticIpv4Address, updatedEthernetInterface));
                            updated = true;
                        }
                        else
                        {
                            networkActionsToRun.Add(
                                new ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>(
                                    SetIPv4DHCP, updatedEthernetInterface));
                            updated = true;
                        }

                        networkActionsToRun.Add(
                            new ValueTuple<Func<EthernetInterface, bool>, EthernetInterface>(
                                DisableIPv6, updatedEthernetInterface));
                        updated = true;
                    }
                }
            }

            // The requested object itself is assigned, so the caller's BaseObject field refers to
            // that instance after the update.
            if (updated)
            {
                ethernetInterfaceToUpdate = updatedEthernetInterface;
            }

            // Logged on every call that gets past the early return, including when nothing was
            // updated.
            Log.Info($"[STORY] Ethernet interface settings updated. New settings: {updatedEthernetInterface}");

            return updated;
        }

        private bool IPv4EthernetInterfacePropertiesModified(EthernetInterface newEthernetInterface, EthernetInterface oldEthernetInterface) =>
            EthernetInterfacePropertiesModified(newEthernetInterface, oldEthernetInterface, IpConfiguration.IPv4);

        private bool IPv6EthernetInterfacePropertiesModified(EthernetInterface newEthernetInterface, EthernetInterface oldEthernetInterface) =>
            EthernetInterfacePropertiesModified(newEthernetInterface, oldEthernetInterface, IpConfiguration.IPv6);

        /// <summary>
        /// True when any address, mask or prefix, gateway or DNS field of the chosen family
        /// differs. A null old interface counts as modified unless the new field is null as well.
        /// </summary>
        private bool EthernetInterfacePropertiesModified(EthernetInterface newEthernetInterface, EthernetInterface oldEthernetInterface, IpConfiguration ipConfig)
        {
            bool result = false;

            if (ipConfig == IpConfiguration.IPv4)
            {
                result |= (newEthernetInterface.Ipv4Address != oldEthernetInterface?.Ipv4Address) ||
                          (newEthernetInterface.Ipv4NetMask != oldEthernetInterface?.Ipv4NetMask) ||
                          (newEthernetInterface.Ipv4Gateway != oldEthernetInterface?.Ipv4Gateway) ||
                          (newEthernetInterface.DnsServers != oldEthernetInterface?.DnsServers);
            }

            if (ipConfig == IpConfiguration.IPv6)
            {
                result |= (newEthernetInterface.Ipv6Address != oldEthernetInterface?.Ipv6Address) ||
                          (newEthernetInterface.Ipv6PrefixLength != oldEthernetInterface?.Ipv6PrefixLength) ||
                          (newEthernetInterface.Ipv6Gateway != oldEthernetInterface?.Ipv6Gateway) ||
                          (newEthernetInterface.Ipv6DnsServers != oldEthernetInterface?.Ipv6DnsServers);
            }

            return result;
        }

        private bool SetStaticIpv4Address(EthernetInterface interfaceToUpdate)
        {
            return DBus.ConnManController.Instance.SetStaticIPv4Address(
                interfaceToUpdate.InterfaceID,
                interfaceToUpdate.Ipv4Address,
                interfaceToUpdate.Ipv4NetMask,
                interfaceToUpdate.Ipv4Gateway,
                interfaceToUpdate.DnsServers);
        }

        private bool SetStaticIpv6Address(EthernetInterface interfaceToUpdate)
        {
            // The prefix length is cast to byte to match the ConnMan call's parameter.
            return DBus.ConnManController.Instance.SetStaticIPv6Address(
                interfaceToUpdate.InterfaceID,
                interfaceToUpdate.Ipv6Address,
                (byte)interfaceToUpdate.Ipv6PrefixLength,
                interfaceToUpdate.Ipv6Gateway,
                interfaceToUpdate.Ipv6DnsServers);
        }

        private bool SetIPv4DHCP(EthernetInterface interfaceToUpdate)
        {
            return DBus.ConnManController.Instance.SetIPv4DHCP(interfaceToUpdate.InterfaceID);
        }

        private bool SetIPv6DHCP(EthernetInterface interfaceToUpdate)
        {
            return DBus.ConnManController.Instance.SetIPv6DHCP(interfaceToUpdate.InterfaceID);
        }

        private bool DisableIPv4(EthernetInterface interfaceToUpdate)
        {
            return DBus.ConnManController.Instance.DisableIPv4(interfaceToUpdate.InterfaceID);
        }

        private bool DisableIPv6(EthernetInterface interfaceToUpdate)
        {
            return DBus.ConnManController.Instance.DisableIPv6(interfaceToUpdate.InterfaceID);
        }

        /// <summary>
        /// Copies stored MTUs from the map into the interfaces of a network event. With bonding on,
        /// only the current interface is filled, from the bond entry. Otherwise the current
        /// interface's name must already have an entry, and missing entries for interface 1 and 2
        /// are added with MTU 1500 in memory without being saved.
        /// </summary>
        private void SetMtuToCompleteEthernetInterface(CompleteEthernetInterface completeEthernetInterface)
        {
            if (completeEthernetInterface?.CurrentEthernetInterface == null)
            {
                return;
            }

            var ethernetInterfaceSettingsByInterfaceName = completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName;

            if (BaseObject.EnableNetworkBonding)
            {
                completeEthernetInterface.CurrentEthernetInterface.MTU = ethernetInterfaceSettingsByInterfaceName[ConnManService.BondingInterfaceName].MTU;
                return;
            }

            var interfaceName = completeEthernetInterface.CurrentEthernetInterface.InterfaceID;
            completeEthernetInterface.CurrentEthernetInterface.MTU = ethernetInterfaceSettingsByInterfaceName[interfaceName].MTU;

            if (completeEthernetInterface.EthernetInterface1 != null)
            {
                if (!ethernetInterfaceSettingsByInterfaceName.ContainsKey(completeEthernetInterface.EthernetInterface1.InterfaceID))
                {
                    ethernetInterfaceSettingsByInterfaceName[completeEthernetInterface.EthernetInterface1.InterfaceID] =
                        new EthernetInterfaceSettings(DefaultMTUValue);
                }

                completeEthernetInterface.EthernetInterface1.MTU =
                    ethernetInterfaceSettingsByInterfaceName[completeEthernetInterface.EthernetInterface1.InterfaceID].MTU;
            }

            if (completeEthernetInterface.EthernetInterface2 != null)
            {
                if (!ethernetInterfaceSettingsByInterfaceName.ContainsKey(completeEthernetInterface.EthernetInterface2.InterfaceID))
                {
                    ethernetInterfaceSettingsByInterfaceName[completeEthernetInterface.EthernetInterface2.InterfaceID] =
                        new EthernetInterfaceSettings(DefaultMTUValue);
                }

                completeEthernetInterface.EthernetInterface2.MTU =
                    ethernetInterfaceSettingsByInterfaceName[completeEthernetInterface.EthernetInterface2.InterfaceID].MTU;
            }
        }

        /// <summary>
        /// Updates the map entry for the interface (the entry must already exist), saves the whole
        /// network settings, then sets the live MTU with ifconfig. Only for the bond interface, and
        /// only when ifconfig exits with 0, does it wait for a bonded member to come up and then
        /// fire an "online" service-changed event for the bond.
        /// </summary>
        private void SaveAndSetInterfaceMtu(string interfaceName, int mtu)
        {
            completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName[interfaceName].MTU = mtu;
            FileManager.Save(completeNetworkSettings);
            if (DeviceHelper.ExecuteProcess("ifconfig", $"{interfaceName} mtu {mtu}", ProcessStartType.Console) == 0
                && interfaceName == ConnManService.BondingInterfaceName)
            {
                ConnManController.Instance.WaitUntilOneBondedInterfaceBecomesUp(10);
                ConnManController.Instance.ManuallyFireServiceChangedEvent("online", ConnManService.BondingInterfaceName);
            }
        }

        #endregion
    }
}
