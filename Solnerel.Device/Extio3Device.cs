using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using AppAndDevice;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using NLog;
using Array = System.Array;
using Exception = System.Exception;
using File = System.IO.File;
using Math = System.Math;
using Thread = System.Threading.Thread;
using Utilities.Device;

namespace Solnerel.Device
{
    /// <summary>
    /// The base class for all Solnerel Devices.
    /// </summary>
    public abstract class Extio3Device : IWebControllerCommon, IDisposable
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        #region Fields

        /// <summary>
        /// The PCB number used by the Tx board.
        /// </summary>
        internal const string TxBoardPCBNumber = "7514";
        internal const string RxAppliancePCBNumber = "7517";
        internal const string TxAppliancePCBNumber = "7519";

        /// <summary>
        /// The file system path of the network bonding enable file.
        /// </summary>
        /// <remarks>
        /// An empty file at this path tells the low-level stack to enable network bonding.
        /// </remarks>
        internal const string EnableNetworkBondingFile = "/rw/config/enable_network_bonding";

        internal const string ServiceControlCommand = "systemctl";
        internal const string ServiceInterfaceTool = "ifconfig";
        internal const string ServiceUpCommand = "up";
        internal const string ServiceDownCommand = "down";
        internal const string ServiceStartCommand = "start";
        internal const string ServiceRestartCommand = "restart";
        internal const string ServiceStopCommand = "stop";
        internal const string ServiceIsActiveCommand = "is-active";
        internal const string ServiceShowStateCommand = "show";
        internal const string ServiceShowActiveStateParameters = "-p ActiveState";
        internal const string ServiceHttpd = "httpd";

        internal const string ServiceIsEnabledCommand = "is-enabled";

        /// <summary>
        /// The first static address used by Rx in P2P.
        /// </summary>
        internal const string RxP2PStaticAddress1 = "10.0.0.101";
        /// <summary>
        /// The second static address used by Rx in P2P.
        /// </summary>
        internal const string RxP2PStaticAddress2 = "10.0.0.99";
        /// <summary>
        /// The static address used by Tx in P2P when there is a firmware version
        /// mismatch.
        /// </summary>
        internal const string TxP2PStaticAddressFirmwareVersionMismatch = "169.0.0.1";
        /// <summary>
        /// The first static address used by Tx in P2P.
        /// </summary>
        internal const string TxP2PStaticAddress1 = "10.0.0.102";
        /// <summary>
        /// The second static address used by Tx in P2P.
        /// </summary>
        internal const string TxP2PStaticAddress2 = "10.0.0.100";

        /// <summary>
        /// The address that used by Rx after a failure (failsecure scenario), 
        /// used to calculate php file paths.
        /// </summary>
        internal const string RxStaticAddress1AfterFailure = "10.0.0.200";
        /// <summary>
        /// The second address that used by Rx after a failure (failsecure scenario), 
        /// used to calculate php file paths.
        /// </summary>
        internal const string RxStaticAddress2AfterFailure = "10.0.0.202";

        /// <summary>
        /// The static network mask used by Tx/Rx in P2P.
        /// </summary>
        internal const string P2PIpv4NetMask = "255.255.255.0";
        /// <summary>
        /// The static network mask used by Tx in P2P when there is a firmware version
        /// mismatch.
        /// </summary>
        internal const string P2PIpv4NetMaskFirmwareVersionMismatch = "255.0.0.0";

        /// <summary>
        /// The destination UDP base port number to use with UDP dummy packets,
        /// which are used to pass the UDP firewall.
        /// </summary>
        internal const int BasePortDummy = 7130;
        /// <summary>
        /// The destination UDP base port number to use with multicast flows.
        /// </summary>
        internal const int BasePortMulticast = 9223;
        /// <summary>
        /// The destination UDP base port lower bound of the first range to use with unicast flows.
        /// </summary>
        internal const int FirstRangeLowerBoundOfBasePortUnicast = 12346;
        /// <summary>
        /// The destination UDP base port upper bound of the first range to use with unicast flows.
        /// </summary>
        internal const int FirstRangeUpperBoundBasePortUnicast = 12752;
        /// <summary>
        /// The destination UDP base port lower bound of the second range to use with unicast flows.
        /// </summary>
        internal const int SecondRangeLowerBoundOfBasePortUnicast = 13401;
        /// <summary>
        /// The destination UDP base port upper bound of the second range to use with unicast flows.
        /// </summary>
        internal const int SecondRangeUpperBoundBasePortUnicast = 13719;

        /// <summary>
        /// The destination UDP base port number offset separation by unit to use with unicast flows.
        /// </summary>
        internal const int UnicastBasePortByUnit = 30;

        /// <summary>
        /// The destination UDP base port number to use with dedicated network channel flows.
        /// </summary>
        /// <remarks>Same as AVIO Control</remarks>
        internal const int BasePortDedicatedNetChannel = 6090;

        /// <summary>
        /// The offset backward to use to calculate the following channel base port using the previous one.
        /// </summary>
        internal const int ChannelBasePortOffsetForNextClient = 5;

        /// <summary>
        /// The default channel client base port.
        /// </summary>
        internal const int ChannelClientBasePort = 8809;

        /// <summary>
        /// The destination UDP base port number to use with audio back channel flows.
        /// </summary>
        internal const int BasePortForAudioBackChannel = 6804;

        /// <summary>
        /// The destination UDP port number to use with dedicated network channel flows.
        /// </summary>
        /// <remarks>Same as AVIO Control</remarks>
        internal const int ChannelPortDedicatedNetChannel = 8884;

        /// <summary>
        /// The destination UDP port number to use with audio back channel flows.
        /// </summary>
        internal const int ChannelPortForAudioBackChannel = 8886;

        protected const string DisableMaQoSPath = "/rw/config/DisableMaQoS";
        protected const string EnableTimingLoggingPath = "/rw/config/EnableTimingLogging";
        private const string ResetOnLanFilePath = "/rw/config/SolvitraResetOnLan.txt";
        private const string ResetOnLanFileName = "SolvitraResetOnLan.txt";
        private const string ResetOnLanExeName = "SolvitraResetOnLan";
        private const string UPnPServiceName = "upnp";

        #endregion

        #region Properties

        /// <summary>
        /// <see cref="Solnerel.ServiceInterface.SystemInformation.LiberatusBoardInfo"/>.
        /// </summary>
        protected LiberatusBoardInformation LiberatusBoardInfo { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the common information of a device changes.
        /// <para>Callers are free to handle this event whenever they want.</para>
        /// </summary>
        public event EventHandler<EventArgs<CommonInformation>> CommonInformationChanged;

        /// <summary>
        /// Occurs when the common settings of the device change autonomously, 
        /// without a related call from external callers.
        /// </summary>
        public event EventHandler<EventArgs<CommonSettings>> CommonSettingsChangedAutonomously;

        /// <summary>
        /// Occurs when the common settings of the device change.
        /// <para>Callers are free to handle this event whenever they want.</para>
        /// </summary>
        public event EventHandler<EventArgs<CommonSettings>> CommonSettingsChanged;

        /// <summary>
        /// Occurs when new performance statistics data is available.
        /// <para>Callers are free to handle this event whenever they want.</para>
        /// </summary>
        public event EventHandler<EventArgs<StatisticSample>> StatisticsCreated;

        /// <summary>
        /// Occurs when the EthernetInterface from API have changed
        /// <para>Callers are free to handle this event whenever they want.</para>
        /// </summary>
        public static event EventHandler<System.EventArgs> EthernetInterfaceChangedFromAPI;
        #endregion

        /// <summary>
        /// Initializes the static flags read from the configuration files.
        /// </summary>
        static Extio3Device()
        {
            // These flags are read once, when the type loads. Creating or deleting the files
            // later, as SetSettings does for bonding, has no effect until the process restarts,
            // which is why those changes set a pending reboot.
            DisableMaQoS = File.Exists(DisableMaQoSPath);
            EnableTimingLogging = File.Exists(EnableTimingLoggingPath);
            XDirect.XSession.EnableTimingLogging = EnableTimingLogging;
            IsBondingEnabled = File.Exists(EnableNetworkBondingFile);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Extio3Device"/> class.
        /// </summary>
        /// <param name="deviceType">The device type.</param>
        protected Extio3Device(DeviceType deviceType)
        {
            DeviceType = deviceType;
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before
        /// the <see cref="Extio3Device"/> is reclaimed by garbage collection.
        /// </summary>
        ~Extio3Device()
        {
            Dispose(false);
        }

        /// <summary>
        /// The device type.
        /// </summary>
        public DeviceType DeviceType { get; private set; }

        /// <summary>
        /// <see cref="Solnerel.Device.ContentKeyController" />.
        /// </summary>
        public ContentKeyController ContentKeyController { get; private set; }

        /// <summary>
        /// <see cref="Solnerel.ServiceInterface.IWebControllerCommon.IsPointToPointModeEnabled"/>
        /// </summary>
        public bool IsPointToPointModeEnabled { get; protected set; }

        /// <summary>
        /// Tells whether network interfaces are present
        /// </summary>
        public bool IsNetworkDetected
        {
            get
            {
                lock (commonSettingsSyncLock)
                {
                    // The network counts as detected only when the current interface has a
                    // non-blank IPv4 address.
                    return string.IsNullOrWhiteSpace(CommonSettings?.EthernetInterface?.Ipv4Address) == false;
                }
            }
        }

        /// <summary>
        /// IsBondingEnabled
        /// </summary>
        public static bool IsBondingEnabled { get; private set; } = false;

        /// <summary>
        /// Tell if ActivatePointToPointMode have ended.
        /// </summary>
        public bool ActivatePointToPointModeFinished { get; protected set; }

        /// <summary>
        /// <see cref="Members.LowLevelFrontEnd"/>
        /// </summary>
        public ILowLevelFrontEndSessionData LowLevelFrontEndSessionData => LowLevelFrontEnd;

        public static bool DisableMaQoS { get; private set; } = false;

        public static bool EnableTimingLogging { get; private set; } = false;

        protected internal SettingsFileManager FileManager => SettingsFileManager.Instance;

        private bool isDisposed = false;

        private EthernetPortPriority ethernetPortPriority;
        private IOPortRanges portRanges;

        private bool isDeviceInitialized;
        private CompleteNetworkSettings completeNetworkSettings;

        /// <summary>
        /// The <see cref="NetworkController"/> instance.
        /// </summary>
        protected NetworkController NetworkController { get; private set; }

        /// <summary>
        /// The <see cref="Members.LowLevelFrontEnd"/> instance.
        /// </summary>
        protected LowLevelFrontEnd LowLevelFrontEnd { get; private set; }

        /// <summary>
        /// The <see cref="UuidAddressInterdependencyController"/> instance.
        /// </summary>
        protected UuidAddressInterdependencyController UuidAddressInterdependencyController { get; private set; }

        /// <summary>
        /// Private use member. Common information of the device.
        /// </summary>
        /// <remarks>
        /// Use <see cref="Extio3Device.GetCommonInformationClone"/> to get a clone of this member.
        /// </remarks>
        protected Types.CommonInformation CommonInformation { get; private set; } = new Types.CommonInformation();

        /// <summary>
        /// Private use member. Mutable common settings of the device like the friendly name or
        /// the allowed UUIDs.
        /// </summary>
        /// <remarks>
        /// Use <see cref="Extio3Device.GetCommonSettingsClone"/> or <see cref="Extio3Device.GetEthernetInterfaceClone"/>
        /// to get a clone of this member.
        /// </remarks>
        protected Types.CommonSettings CommonSettings { get; private set; }

        /// <summary>
        /// Private use member. Sync lock covering <see cref="Extio3Device.CommonInformation"/>. 
        /// </summary>
        protected object CommonInformationSyncLock { get; private set; } = new object();

        /// <summary>
        /// Private use member. Sync lock covering <see cref="Extio3Device.CommonSettings"/> and
        /// the <see cref="Members.LowLevelFrontEnd"/> calls that affect it.
        /// Use this sync lock also to protect your member from concurrent read/write access.
        /// </summary>
        private object commonSettingsSyncLock = new object();

        /// <summary>
        /// Private use member. A dictionary containing the state of a video input signal at the current
        /// point in time.
        /// 
        /// <para>To read the associated
        /// video input signal state, you must lock on the <see cref="commonSettingsSyncLock"/> member.</para>
        /// </summary>
        protected Dictionary<int, bool> VideoSignalChangeIgnoreByPortIndex { get; private set; } =
            new Dictionary<int, bool>(4);

        /// <summary>
        /// Private use member. A dictionary containing the state of the audio input signal at the current
        /// point in time.
        /// 
        /// <para>To read the associated
        /// audio input signal state, you must lock on the <see cref="commonSettingsSyncLock"/> member.</para>
        /// </summary>
        protected Dictionary<int, bool> AudioSignalChangeIgnoreByPortIndex { get; private set; } =
            new Dictionary<int, bool>(4);

        /// <summary>
        /// Private use member. The audio glitches statistics, for each input, of the current
        /// streaming session.
        /// </summary>
        /// <remarks>
        /// To modify this member in a thread safe way, you must lock on the <see cref="AudioGlitchesStatisticsByPortIndexSyncLock"/>
        /// member.
        /// </remarks>
        protected Dictionary<int, AudioGlitchesStatistics> CurrentInputsAudioGlitchesStatisticsByPortIndex { get; private set; } =
            new Dictionary<int, AudioGlitchesStatistics>(4);

        /// <summary>
        /// Private use member. The audio glitches statistics, for each output, of the current
        /// streaming session.
        /// </summary>
        /// <remarks>
        /// To modify this member in a thread safe way, you must lock on the <see cref="AudioGlitchesStatisticsByPortIndexSyncLock"/>
        /// member.
        /// </remarks>
        protected Dictionary<int, AudioGlitchesStatistics> CurrentOutputsAudioGlitchesStatisticsByPortIndex { get; private set; } =
            new Dictionary<int, AudioGlitchesStatistics>(4);

        /// <summary>
        /// Private use member. The audio glitches statistics, for each input, of the current
        /// device session.
        /// </summary>
        /// <remarks>
        /// To modify this member in a thread safe way, you must lock on the <see cref="AudioGlitchesStatisticsByPortIndexSyncLock"/>
        /// member.
        /// </remarks>
        protected Dictionary<int, AudioGlitchesStatistics> GlobalInputsAudioGlitchesStatisticsByPortIndex { get; private set; } =
            new Dictionary<int, AudioGlitchesStatistics>(4);

        /// <summary>
        /// Private use member. The audio glitches statistics, for each output, of the current
        /// device session.
        /// </summary>
        /// <remarks>
        /// To modify this member in a thread safe way, you must lock on the <see cref="AudioGlitchesStatisticsByPortIndexSyncLock"/>
        /// member.
        /// </remarks>
        protected Dictionary<int, AudioGlitchesStatistics> GlobalOutputsAudioGlitchesStatisticsByPortIndex { get; private set; } =
            new Dictionary<int, AudioGlitchesStatistics>(4);


        /// <summary>
        /// Private use member. A task completion source that tells whether the devices have
        /// got the initial input states.
        /// </summary>
        /// <remarks>Will be true if the device had no inputs.</remarks>
        protected TaskCompletionSource<bool> InitialInputDetectionCompletionSource { get; private set; } =
            new TaskCompletionSource<bool>();

        /// <summary>
        /// Private use member. The sync lock object to modify the
        /// <see cref="CurrentInputsAudioGlitchesStatisticsByPortIndex"/>
        /// and <see cref="GlobalInputsAudioGlitchesStatisticsByPortIndex"/> members.
        /// </summary>
        protected object AudioGlitchesStatisticsByPortIndexSyncLock { get; private set; } = new object();

        /// <summary>
        /// Private use member. Flag that indicates if the eth0 is available (if detected by modprobe).
        /// </summary>
        protected bool MainNetworkInterfacePluggedIn { get; set; } = false;

        /// <summary>
        /// Private use member. Flag that indicates if the eth1 is available (if detected by modprobe).
        /// </summary>
        protected bool OtherNetworkInterfacePluggedIn { get; set; } = false;

        /// <summary>
        /// Private use member. The LED controller.
        /// </summary>
        protected LedController LedController { get; private set; }

        /// <summary>
        /// Clone the given settings to a copy-only structure that is usefull for aiding mirroring in P2P.
        /// </summary>
        /// <param name="commonSettings"></param>
        /// <returns></returns>
        public static MirrorSettingsInPointToPoint GetMirrorSettingsClone(CommonSettings commonSettings)
        {
            return new MirrorSettingsInPointToPoint()
            {
                DisableAudio = commonSettings.DisableAudio,
                DisablePowerButton = commonSettings.DisablePowerButton,
                PowerRecoveryPolicy = commonSettings.PowerRecoveryPolicy,
                EnableNetworkBonding = commonSettings.EnableNetworkBonding,
                EnableHdcp = commonSettings.EnableHdcp
            };
        }

        #region Public Methods
        /// <summary>
        /// <see cref="IWebControllerCommon.WaitForInitialInputDetectionToComplete"/>
        /// </summary>
        public bool WaitForInitialInputDetectionToComplete(TimeSpan giveUpOnInputDetectAfterDuration)
        {
            // Returns false when the timeout passes before the initial input states are known.
            return InitialInputDetectionCompletionSource.Task.Wait(giveUpOnInputDetectAfterDuration);
        }

        /// <summary>
        /// <see cref="IWebControllerCommon.IsAlive"/>
        /// </summary>
        public bool IsAlive()
        {
            return true;
        }
        /// <summary>
        /// <see cref="IWebControllerCommon.GetCommonInformationClone"/>
        /// </summary>
        public CommonInformation GetCommonInformationClone()
        {
            lock (CommonInformationSyncLock)
            {
                return CommonInformation.DeepClone() as CommonInformation;
            }
        }

        /// <summary>
        /// <see cref="IWebControllerCommon.GetCommonSettingsClone"/>
        /// </summary>
        public CommonSettings GetCommonSettingsClone()
        {
            lock (commonSettingsSyncLock)
            {
                return
                    CommonSettings.DeepClone() as CommonSettings;
            }
        }

        /// <summary>
        /// <see cref="IWebControllerCommon.GetEthernetInterfaceClone"/>
        /// </summary>
        public EthernetInterface GetEthernetInterfaceClone()
        {
            lock (commonSettingsSyncLock)
            {
                return CommonSettings?.EthernetInterface?.DeepClone() as EthernetInterface;
            }
        }

        /// <summary>
        /// Unlike the static overload, this copy does not include EnableHdcp.
        /// </summary>
        public MirrorSettingsInPointToPoint GetMirrorSettingsClone()
        {
            lock (commonSettingsSyncLock)
            {
                return new MirrorSettingsInPointToPoint()
                {
                    DisableAudio = CommonSettings.DisableAudio,
                    DisablePowerButton = CommonSettings.DisablePowerButton,
                    PowerRecoveryPolicy = CommonSettings.PowerRecoveryPolicy,
                    EnableNetworkBonding = CommonSettings.EnableNetworkBonding
                };
            }
        }

        public void CreateSecureLinkError()
        {
            LowLevelFrontEnd.ForceSecureLinkError();
        }

        public void CreateSecureSessionError()
        {
            LowLevelFrontEnd.ForceSecureSessionError();
        }

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Callback whenever an Ethernet interface is configured or reconfigured.
        /// </summary>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="e">The Ethernet interface, or a null reference if no Ethernet interface could be selected automatically.</param>
        public void OnEthernetInterfaceChangedOptimized(object sender, EventArgs<CompleteEthernetInterface> e)
        {
            var newCompleteEthernetInterface = e.Value;

            // The hardware modules are restarted only after initialization, and only when the
            // selected interface or its address actually changed.
            if (isDeviceInitialized && newCompleteEthernetInterface.CurrentEthernetInterface != null)
            {
                if (CommonSettings.EthernetInterface?.InterfaceID != newCompleteEthernetInterface.CurrentEthernetInterface.InterfaceID ||
                    CommonSettings.EthernetInterface?.Ipv4Address != newCompleteEthernetInterface.CurrentEthernetInterface.Ipv4Address)
                {
                    // Failsecure errors raised while IP-dependent modules restart are suppressed.
                    // The flag is lowered again after the restart.
                    LowLevelFrontEnd.IgnoreFailSecureErrors(true);
                    // UPnP is restarted before the modules so that it is not restarted too early.
                    RestartUpnpService(); // If we restart this too early we will directly get new events 
                    // The interface ID is compared before CommonSettings is overwritten below, so
                    // the old and new IDs are still both available.
                    RestartModulesIP(CommonSettings.EthernetInterface?.InterfaceID != newCompleteEthernetInterface.CurrentEthernetInterface?.InterfaceID );
                    LowLevelFrontEnd.IgnoreFailSecureErrors(false);
                }
            }

            lock (commonSettingsSyncLock)
            {
                // The MTUs are filled from the stored network settings before the interfaces are
                // published, because the controller's interface objects do not carry the
                // configured MTU.
                SetMtuToCompleteEthernetInterface(newCompleteEthernetInterface);

                CommonSettings.EthernetInterface = newCompleteEthernetInterface.CurrentEthernetInterface;
                CommonSettings.FirstEthernetInterface = newCompleteEthernetInterface.EthernetInterface1;
                CommonSettings.SecondEthernetInterface = newCompleteEthernetInterface.EthernetInterface2;

                OnEthernetInterfaceChanged();
            }

            var allInformation = new List<Types.EthernetInterfaceInformation> { newCompleteEthernetInterface.EthernetInterface1Information, newCompleteEthernetInterface.EthernetInterface2Information };
            lock (CommonInformationSyncLock)
            {
                CommonInformation.EthernetInterfaces = allInformation.ToArray();
            }

            // The status LEDs follow IsNetworkDetected, meaning whether the current interface has
            // an IPv4 address.
            LedController.UpdatePowerAndStatusLeds(null, null, null, null, IsNetworkDetected);

            // The events are raised outside the locks. Handlers get clones, so they cannot change
            // the device state.
            ReportCommonSettingsChangedAutonomously();
            ReportCommonInfoChanged();
            Log.Debug(newCompleteEthernetInterface?.ToString() ?? "No network!");
        }

        /// <summary>
        /// Add an IP target to the network bonding active backup ARP target 
        /// so that the detection is faster in case the link is down, and 
        /// then no ARP anymore are sent on this interface
        /// </summary>
        /// <param name="ipAddress"></param>
        protected void AddBondingTarget(string ipAddress)
        {
            // Blank addresses are ignored, and the native call is made only for a real target.
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return;
            }

            var returnCode = NativeMethods.Xmsl_AddNetBondingArpTarget(LowLevelFrontEndSessionData.Session.Handle, ipAddress);
            Log.Info($"{nameof(AddBondingTarget)} {ipAddress} returned {returnCode}.");
        }

        /// <summary>
        /// Remove a previously added IP target address to the to the network bonding active backup ARP target 
        /// so that now ARP start to be sent on this interface
        /// </summary>
        /// <param name="ipAddress"></param>
        protected void RemoveBondingTarget(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return;
            }

            var returnCode = NativeMethods.Xmsl_RemoveNetBondingArpTarget(LowLevelFrontEndSessionData.Session.Handle, ipAddress);
            Log.Info($"{nameof(RemoveBondingTarget)} {ipAddress} returned {returnCode}.");
        }

        #endregion

        #region Non-public Methods
        /// <summary>
        /// Called when the bonding interface goes down.
        /// </summary>
        protected abstract void OnBondingInterfaceDown();

        /// <summary>
        /// Completes the common information with the device specific data.
        /// </summary>
        protected abstract void CompleteCommonInformation();

        /// <summary>
        /// Called when the Ethernet interface settings have changed.
        /// </summary>
        protected abstract void OnEthernetInterfaceChanged();

        /// <summary>
        /// Restarts the modules that depend on the IP address.
        /// </summary>
        /// <param name="interfaceIdChanged">Whether the interface ID has changed.</param>
        /// <param name="fromFailSecure">Whether the restart comes from a failsecure scenario.</param>
        protected abstract void RestartModulesIP(bool interfaceIdChanged, bool fromFailSecure = false);

        /// <summary>
        /// Adds the device specific statistics to the given sample.
        /// </summary>
        /// <param name="statistics">The statistics sample to update.</param>
        protected abstract void UpdateOtherStatistics(ref StatisticSample statistics);

        /// <summary>
        /// Core dispose method. Check applied device pattern https://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.110).aspx.
        /// Disposes also all managed resources. It is safe to call Dispose here, because the process is stopping.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose can be called more than once. Only the first call does anything.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // free managed resources
                NetworkController.EthernetInterfaceChangedOptimized -= OnEthernetInterfaceChangedOptimized;
                NetworkController?.Dispose();
                NetworkController = null;

                ContentKeyController?.Dispose();
            }

            isDisposed = true;
        }

        /// <summary>
        /// Method that should be called by derived classes to initialize the device.
        /// </summary>
        /// <returns></returns>
        protected void InitHardwareComponents()
        {
            // For devices that are locked to a specific board we need to manualy check if audio is on or off.
            CommonSettings.DisableAudio = !Sv2Configuration.IsAudioEnabled();

            CommonSettings.EnableHdcp = LowLevelFrontEnd.IsHdcpEnabled;

            CommonSettings.SyslogServerSettings = SyslogServerSettingsHelper.GetSyslogServerSettings();

            // Update device settings
            try
            {
                // If the time zone, NTP state or NTP server cannot be read, the matching default
                // is used: UTC, disabled, or an empty address.
                CommonSettings.TimeSettings.TimeZone = DeviceTime.RetrieveTimeZone();
            }
            catch (ExternalProcessException ex)
            {
                Log.Error("Unable to retrieve time zone.", ex);
                // just set to default
                CommonSettings.TimeSettings.TimeZone = DeviceTimeZone.UTC;
            }

            try
            {
                CommonSettings.TimeSettings.NTPServerEnabled = DeviceTime.IsNtpEnabled();
            }
            catch (ExternalProcessException ex)
            {
                Log.Error("Unable to get the status of NTP.", ex);
                // just set to default
                CommonSettings.TimeSettings.NTPServerEnabled = false;
            }
            try
            {
                CommonSettings.TimeSettings.NTPServerAddress = DeviceTime.GetNTPServerAddress();
            }
            catch (ExternalProcessException ex)
            {
                Log.Error("Unable to get the NTP server address.", ex);
                // just set to default
                CommonSettings.TimeSettings.NTPServerAddress = string.Empty;
            }

            // Forced reboot is reported as allowed only when the service is both enabled and
            // running. Exit code 0 means yes for both queries.
            int isEnabledRetVal = DeviceHelper.ExecuteProcess(ServiceControlCommand, "is-enabled SolvitraResetOnLan", ProcessStartType.Quiet);
            var forceRebootEnabled = isEnabledRetVal == 0;
                
            int isActiveRetVal = DeviceHelper.ExecuteProcess(ServiceControlCommand, "is-active SolvitraResetOnLan", ProcessStartType.Quiet);
            var forceRebootStarted = isActiveRetVal == 0;

            CommonSettings.AllowForceReboot = forceRebootEnabled && forceRebootStarted;
        }

        /// <summary>
        /// Core device initialization.
        /// </summary>
        protected bool DeviceInit(bool isPointToPointEnabled)
        {
            // Initialization runs once. If a LowLevelException is thrown, isDeviceInitialized
            // stays false, so a later call starts over from the beginning.
            if (isDeviceInitialized)
            {
                return true;
            }

            UuidAddressInterdependencyController = new UuidAddressInterdependencyController();

            LowLevelFrontEnd = new LowLevelFrontEnd(0);

            IsPointToPointModeEnabled = isPointToPointEnabled;
            ActivatePointToPointModeFinished = isPointToPointEnabled;

            // VERSION CHECK
            NativeMethods.Xmsl_Version version = NativeMethods.Xmsl_GetVersion();
            // A mismatch with library version 1.94 is only logged; initialization goes on.
            if (version.m_uiMajor != 1 || version.m_uiMinor != 94)
            {
                Log.Warn("XMSL library version mismatch: " +
                $"v{version.m_uiMajor}.{version.m_uiMinor}, " +
                "expected 1.94.");
            }

            DevicePersistentInfo consistantDevice = DevicePersistentInfo.Instance;
            try
            {
                ethernetPortPriority = consistantDevice.EthernetPortPriority;

                ContentKeyController = new ContentKeyController(LowLevelFrontEnd, UuidAddressInterdependencyController);

                // This call retrieves all fixed device information and needs to be called at a very early stage.
                // Attention: Calls that needs the LowLevelFrontEndSessionInfo needs to be done after this call
                // otherwhise LowLevelException(LowLevelReturnCode.ErrorLowLevelLibraryNotInitialized) would be thrown.
                LowLevelFrontEnd.StartSession();

                // Common information (updated with low level data).
                // Will be updated after hardware initialization
                EnsureFixedInputInfoIsRetrieved();
                EnsureFixedOutputInfoIsRetrieved();

                LiberatusBoardInfo = new LiberatusBoardInformation();

                Log.Info(LiberatusBoardInfo.ToString());

                CommonInformation.DeviceType = DeviceType;
                CommonInformation.AVProcCount = (int)LowLevelFrontEnd.DeviceInformation.m_uiChipCount;
                CommonInformation.AVProcRevision = (int)LowLevelFrontEnd.DeviceInformation.m_uiAsicRev;
                CommonInformation.DeviceID = LowLevelFrontEnd.DeviceInformation.m_uiDeviceId;
                CommonInformation.DeviceIndex = (int)LowLevelFrontEnd.DeviceInformation.m_uiChipIndex;
                CommonInformation.FirmwareRevision = DeviceType == DeviceType.Rx ? consistantDevice.Extio3RxFirmwareVersion : consistantDevice.Extio3TxFirmwareVersion;   
                var usbFirmwareRev = DeviceType == DeviceType.Rx ? consistantDevice.UsbRxVersion : consistantDevice.UsbTxVersion;

                Log.Info($"Firmware: {CommonInformation.FirmwareRevision}, USB: {usbFirmwareRev}, File system: {consistantDevice.FileSystemVersion}");
                
                CommonInformation.CPUConfiguration = LowLevelFrontEnd.CPUConfiguration;
                CommonInformation.LocalMemorySize = (int)LowLevelFrontEnd.DeviceInformation.m_uiLocalMemorySize;
                CommonInformation.MaximumApertureSize = (int)LowLevelFrontEnd.DeviceInformation.m_uiMaxApertureSize;
                CommonInformation.PCBNumber = LowLevelFrontEnd.DeviceInformation.m_szPcbNumber;
                // The PCB revision packs major into bits 8-15 and minor into bits 0-7. For example
                // 0x0203 gives major 2 and minor 3, reported as "2.3".
                var majorPCBrev = (int)(LowLevelFrontEnd.DeviceInformation.m_uiPcbRev >> 8) & 0x00FF;
                var minorPCBrev = (int)(LowLevelFrontEnd.DeviceInformation.m_uiPcbRev) & 0x00FF;
                CommonInformation.PCBRevision = majorPCBrev.ToString() + "." + minorPCBrev.ToString();
                CommonInformation.PINSReleaseDate = LowLevelFrontEnd.DeviceInformation.m_szPinsReleaseDate;
                CommonInformation.ProductName = consistantDevice.ModelName;
                CommonInformation.SerialNumber = consistantDevice.SerialNumber;
                CommonInformation.SubsystemID = (int)LowLevelFrontEnd.DeviceInformation.m_uiSubSystemId;
                CommonInformation.SystemMemorySize = (int)LowLevelFrontEnd.DeviceInformation.m_uiSystemMemorySize;
                CommonInformation.VendorID = LowLevelFrontEnd.DeviceInformation.m_uiVendorId;
                CommonInformation.EncodeBudget = LiberatusBoardInfo.EncodeBudget;
                CommonInformation.DecodeBudget = LiberatusBoardInfo.DecodeBudget;

                // Only the HDCP flag is set here. The PowerButton and WakeOnLan flags checked
                // below have to come from CompleteCommonInformation, which runs first.
                CommonInformation.Components = 0;
                if (LowLevelFrontEnd.IsHdcpCapable)
                {
                    CommonInformation.Components |= UnitComponents.HdcpCapable;
                }

                CompleteCommonInformation();

                UuidAddressInterdependencyController.Update(CommonInformation.SerialNumber, IPAddressEx.Parse("0.0.0.0"));

                // Start logging thread
                StartLogStaticticsThread();

                // Start Led thread
                LedController = new LedController(CommonInformation.IsAppliance);

                // Common settings
                CommonSettings = new CommonSettings()
                {
                    FriendlyName = consistantDevice.SerialNumber
                };

                if (CommonInformation.Components.HasFlag(UnitComponents.PowerButton))
                {
                    CommonSettings.DisablePowerButton = !LowLevelFrontEnd.IsPowerButtonEnabled();
                    CommonSettings.PowerRecoveryPolicy = LowLevelFrontEnd.GetPowerRecoveryPolicy();
                }
                else
                {
                    CommonSettings.PowerRecoveryPolicy = PowerRecoveryPolicy.None;
                }

                if (CommonInformation.Components.HasFlag(UnitComponents.WakeOnLan))
                {
                    CommonSettings.EnableWakeOnLan = LowLevelFrontEnd.IsWakeOnLanEnabled();
                }

                // Two slots are reserved for the two Ethernet ports. They are filled when the
                // network controller reports its interfaces.
                CommonInformation.EthernetInterfaces = new EthernetInterfaceInformation[2];

                // Start network controller
                NetworkController.EthernetInterfaceChangedOptimized += OnEthernetInterfaceChangedOptimized;

                NetworkController = new NetworkController(ethernetPortPriority, IsPointToPointModeEnabled, IsBondingEnabled, CommonInformation.DetailedDeviceType);
   
                // Stored network settings must be loaded before any interface event needs the MTU
                // table.
                InitializeCompleteNetworkSettings();

                // A bonding-down handler is attached only when bonding was active when the process
                // started.
                if (IsBondingEnabled)
                    NetworkController.BondingInterfaceDown += OnBondingInterfaceDown;
            }
            catch (LowLevelException)
            {
                return false;
            }
            isDeviceInitialized = true;
            return true;
        }

        /// <summary>
        /// Quick method to check if an UUID is allowed.
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        protected bool IsUnitAllowed(string uuid)
        {
            lock (commonSettingsSyncLock)
            {
                return CommonSettings.AllowedUnits.Contains(uuid);
            }
        }

        /// <summary>
        /// Core settings setter.
        /// Apply setttings and setup messages to return. 
        /// </summary>
        /// <param name="updatedCommonSettings"></param>
        protected Tuple<AggregateResult, Types.CommonSettings, bool, bool> SetSettings(
            CommonSettings updatedCommonSettings)
        {
            // Invalid input and a pending reboot both return the current settings unchanged, with
            // both flags false.
            if (updatedCommonSettings == null)
            {
                return Tuple.Create(
                    new AggregateResult(
                        new Types.Result(ResultValue.InvalidArguments, "SetSettingsAsync.CommonSettings",
                            "updatedCommonSettings is null")), GetCommonSettingsClone(), false, false);
            }
            if (ServicesHelper.Instance.IsRebootPending)
            {
                return Tuple.Create(
                    new AggregateResult(new Types.Result(ResultValue.RebootPending,
                        "SetSettingsAsync.CommonSettings", "Unable to apply settings - reboot pending")),
                    GetCommonSettingsClone(), false, false);
            }

            lock (commonSettingsSyncLock)
            {
                bool result = false;
                bool requireMtuKernelUpdate = false;
                var messages = new List<Types.Result>();
                if (updatedCommonSettings.FriendlyName != CommonSettings.FriendlyName)
                {
                    CommonSettings.FriendlyName = updatedCommonSettings.FriendlyName;
                    messages.Add(new Types.Result(ResultValue.Success, "SetSettingsAsync.FriendlyName"));
                    result = true;
                }

                if (updatedCommonSettings.AllowedUnits != null &&
                    !updatedCommonSettings.AllowedUnits.SetEquals(CommonSettings.AllowedUnits))
                {
                    CommonSettings.AllowedUnits = new HashSet<string>(updatedCommonSettings.AllowedUnits);
                    messages.Add(new Types.Result(ResultValue.Success, "SetSettingsAsync.SetAllowedUnits"));
                    result = true;
                }

                if (updatedCommonSettings.TimeSettings.TimeZone != CommonSettings.TimeSettings.TimeZone)
                {
                    try
                    {
                        DeviceTime.ChangeTimeZone(updatedCommonSettings.TimeSettings.TimeZone);
                        CommonSettings.TimeSettings.TimeZone = DeviceTime.RetrieveTimeZone();
                        // The cached culture data is cleared so local time conversions in this
                        // process use the new zone.
                        CultureInfo.CurrentCulture.ClearCachedData();
                        result = true;
                    }
                    catch (ExternalProcessException ex)
                    {
                        messages.Add(new Types.Result(ResultValue.Error, "Apply.TimeSettings.TimeZone",
                            ex.ToString()));
                    }
                }

                if (updatedCommonSettings.TimeSettings.NTPServerEnabled !=
                    CommonSettings.TimeSettings.NTPServerEnabled ||
                    updatedCommonSettings.TimeSettings.NTPServerAddress != CommonSettings.TimeSettings.NTPServerAddress)
                {
                    Log.Debug("[Device/SetSettingsAsync] Updating NTP...");
                    if (DeviceTime.SetNTPServerAddress(updatedCommonSettings.TimeSettings.NTPServerAddress))
                    {
                        try
                        {
                            // Let the Disable/Enable throw if it fails.
                            DeviceTime.EnableNTP(false);
                            DeviceTime.EnableNTP(updatedCommonSettings.TimeSettings.NTPServerEnabled);
                            CommonSettings.TimeSettings.NTPServerEnabled = DeviceTime.IsNtpEnabled();
                            CommonSettings.TimeSettings.NTPServerAddress = DeviceTime.GetNTPServerAddress();
                            messages.Add(new Types.Result(ResultValue.Success, "Apply.TimeSettings.NTP"));
                            result = true;

                        }
                        catch (ExternalProcessException ex)
                        {
                            messages.Add(new Types.Result(ResultValue.Error, "Apply.TimeSettings.NTP",
                                ex.ToString()));
                        }
                    }
                    else
                    {
                        // When the time sync config is missing, the reported address is emptied to
                        // match what the device can actually use.
                        CommonSettings.TimeSettings.NTPServerAddress = string.Empty;
                        messages.Add(new Types.Result(ResultValue.NotSupported, "Apply.TimeSettings.NTP",
                            "/etc/systemd/timesyncd.conf not found."));
                    }
                }

                if (CommonInformation.Components.HasFlag(UnitComponents.PowerButton) &&
                    updatedCommonSettings.DisablePowerButton != CommonSettings.DisablePowerButton)
                {
                    if (LowLevelFrontEnd.SetPowerButtonState(!updatedCommonSettings.DisablePowerButton))
                    {
                        CommonSettings.DisablePowerButton = updatedCommonSettings.DisablePowerButton;
                        messages.Add(new Types.Result(ResultValue.Success, "SetSettingsAsync.DisablePowerButton"));
                        result = true;
                    }
                    else
                    {
                        messages.Add(new Types.Result(ResultValue.Error, "SetSettingsAsync.DisablePowerButton"));
                    }
                }
                else
                {
                    // Without a power button, or when the value is unchanged, the requested value
                    // is still copied, and NotModified is reported.
                    CommonSettings.DisablePowerButton = updatedCommonSettings.DisablePowerButton;
                    messages.Add(new Types.Result(ResultValue.NotModified, "SetSettingsAsync.DisablePowerButton"));
                }

                if (CommonInformation.Components.HasFlag(UnitComponents.WakeOnLan) &&
                    updatedCommonSettings.EnableWakeOnLan != CommonSettings.EnableWakeOnLan)
                {
                    if (LowLevelFrontEnd.SetWakeOnLanState(updatedCommonSettings.EnableWakeOnLan))
                    {
                        CommonSettings.EnableWakeOnLan = updatedCommonSettings.EnableWakeOnLan;
                        messages.Add(new Types.Result(ResultValue.Success, "SetSettingsAsync.EnableWakeOnLan"));
                        result = true;
                    }
                    else
                    {
                        messages.Add(new Types.Result(ResultValue.Error, "SetSettingsAsync.EnableWakeOnLan"));
                    }
                }

                // The default policy value is never sent to the hardware. The else branch still
                // copies whatever value was requested, including the default, and reports
                // NotModified.
                if (CommonInformation.IsAppliance &&
                    (updatedCommonSettings.PowerRecoveryPolicy != CommonSettings.PowerRecoveryPolicy) &&
                    updatedCommonSettings.PowerRecoveryPolicy != default(PowerRecoveryPolicy))
                {
                    if (LowLevelFrontEnd.SetPowerRecoveryPolicy(updatedCommonSettings.PowerRecoveryPolicy))
                    {
                        CommonSettings.PowerRecoveryPolicy = updatedCommonSettings.PowerRecoveryPolicy;
                        messages.Add(new Types.Result(ResultValue.Success,
                            "SetSettingsAsync.SetPowerRecoveryPolicy"));
                        result = true;
                    }
                    else
                    {
                        messages.Add(new Types.Result(ResultValue.Error,
                            "SetSettingsAsync.SetPowerRecoveryPolicy"));
                    }
                }
                else
                {
                    CommonSettings.PowerRecoveryPolicy = updatedCommonSettings.PowerRecoveryPolicy;
                    messages.Add(new Types.Result(ResultValue.NotModified,
                        "SetSettingsAsync.SetPowerRecoveryPolicy"));
                }

                if (updatedCommonSettings.AllowForceReboot != CommonSettings.AllowForceReboot)
                {
                    // The service must be enabled (exit code 0). Otherwise the request fails
                    // without touching the file or the service.
                    int returnCode = DeviceHelper.ExecuteProcess(ServiceControlCommand, $"is-enabled {ResetOnLanExeName}", ProcessStartType.Quiet);
                    if (returnCode == 0)
                    {
                        if (updatedCommonSettings.AllowForceReboot)
                        {
                            // The config file is written before the service starts so the service
                            // reads the new value. The short sleeps give systemd time to act
                            // before the state is queried.
                            WriteResetOnLanFile(updatedCommonSettings.AllowForceReboot);

                            Thread.Sleep(100);
                            DeviceHelper.ExecuteProcess(ServiceControlCommand, $"{ServiceStartCommand} {ResetOnLanExeName}", ProcessStartType.Quiet);

                            Thread.Sleep(200);
                            // Success is judged from the service's real state, not from the start
                            // command's exit code.
                            if (DeviceHelper.ExecuteProcess(ServiceControlCommand, $"{ServiceIsActiveCommand} {ResetOnLanExeName}", ProcessStartType.Quiet) == 0)
                            {
                                CommonSettings.AllowForceReboot = updatedCommonSettings.AllowForceReboot;
                                messages.Add(new Types.Result(ResultValue.Success, "Apply.AllowForceReboot"));
                                result = true;
                            }
                            else
                            {
                                messages.Add(new Types.Result(ResultValue.Error, "Apply.AllowForceReboot"));
                            }
                        }
                        else
                        {
                            // When disabling, the file is removed before the stop. Success means
                            // is-active reports a nonzero code, that is, the service is no longer
                            // active.
                            File.Delete(ResetOnLanFilePath);
                            Thread.Sleep(100);

                            DeviceHelper.ExecuteProcess(ServiceControlCommand, $"{ServiceStopCommand} {ResetOnLanExeName}", ProcessStartType.Quiet);

                            Thread.Sleep(200);
                            if (DeviceHelper.ExecuteProcess(ServiceControlCommand, $"{ServiceIsActiveCommand} {ResetOnLanExeName}", ProcessStartType.Quiet) != 0)
                            {
                                CommonSettings.AllowForceReboot = updatedCommonSettings.AllowForceReboot;
                                messages.Add(new Types.Result(ResultValue.Success, "Apply.AllowForceReboot"));
                                result = true;

                            }
                            else
                            {
                                messages.Add(new Types.Result(ResultValue.Error, "Apply.AllowForceReboot"));
                            }
                        }
                    }
                    else
                    {
                        messages.Add(new Types.Result(ResultValue.Error, "Apply.AllowForceReboot"));
                    }
                }

                if (updatedCommonSettings.DisableAudio != CommonSettings.DisableAudio)
                {
                    if (Sv2Configuration.EnableAudio(!updatedCommonSettings.DisableAudio))
                    {
                        CommonSettings.DisableAudio = updatedCommonSettings.DisableAudio;
                        messages.Add(new Types.Result(ResultValue.Success, "SetSettingsAsync.DisableAudio"));
                        result = true;
                        // Audio enable and disable take effect only after a reboot, so once this
                        // succeeds further SetSettings calls are refused.
                        ServicesHelper.Instance.IsRebootPending = true;
                    }
                    else
                    {
                        messages.Add(new Types.Result(ResultValue.Error, "SetSettingsAsync.DisableAudio"));
                    }
                }

                if (updatedCommonSettings.SyslogServerSettings != CommonSettings.SyslogServerSettings)
                {
                    var syslogResult = SyslogServerSettingsHelper.SetSyslogSettings(updatedCommonSettings.SyslogServerSettings);
                    if (syslogResult.IsSuccess)
                    {
                        CommonSettings.SyslogServerSettings = updatedCommonSettings.SyslogServerSettings;
                        messages.Add(new Types.Result(ResultValue.Success, "SetSettingsAsync.SyslogServerSettings"));
                        result = true;
                    }
                    else
                    {
                        messages.Add(new Types.Result(syslogResult.Value, "SetSettingsAsync.SyslogServerSettings", syslogResult.Details));
                    }
                }

                if (CommonInformation.IsAppliance && updatedCommonSettings.EnableNetworkBonding != CommonSettings.EnableNetworkBonding)
                {
                    CommonSettings.EnableNetworkBonding = updatedCommonSettings.EnableNetworkBonding;
                    // The file on disk is checked here, not the flag read at startup, because an
                    // earlier call may already have changed it.
                    var forceBonding = File.Exists(EnableNetworkBondingFile);

                    // The enable file's presence is what the stack reads at boot. It is only
                    // created or deleted when it disagrees with the requested state, and any
                    // change needs a reboot.
                    if (CommonSettings.EnableNetworkBonding != forceBonding)
                    {
                        if (forceBonding)
                        {
                            File.Delete(EnableNetworkBondingFile);
                        }
                        else
                        {
                            // AppendAllText creates the file if it is missing. It records the
                            // current interface ID, which is empty when no interface is known.
                            File.AppendAllText(EnableNetworkBondingFile, $"interface={CommonSettings.EthernetInterface?.InterfaceID}");
                        }
                        result = true;
                        ServicesHelper.Instance.IsRebootPending = true;
                    }
                    if (IsNetworkDetected)
                    {
                        EthernetInterface settings;
                        if (updatedCommonSettings.EthernetInterface == null)
                        {
                            settings = CommonSettings.EthernetInterface;
                        }
                        else
                        {
                            settings = updatedCommonSettings.EthernetInterface.DeepClone() as EthernetInterface;
                            CommonSettings.EthernetInterface = settings;
                        }

                        NetworkHelper.ModifyConnmanNetworkServiceFiles(NetworkController.IsSecondEthernetInterfaceEnabled, CommonSettings.EnableNetworkBonding, settings);
                        // The request's EthernetInterface is cleared so that the bonding branch
                        // below applies nothing more for it, since the service files were already
                        // rewritten here.
                        updatedCommonSettings.EthernetInterface = null;
                    }    
                }
                else
                {
                    CommonSettings.EnableNetworkBonding = updatedCommonSettings.EnableNetworkBonding;
                    messages.Add(new Types.Result(ResultValue.NotModified, "SetSettingsAsync.EnableNetworkBonding"));
                }

                EthernetInterfaceInformation mainEthernetInformation = CommonInformation.EthernetInterfaces?.FirstOrDefault(ei => ei?.InUse ?? false);
                // This is the position of the in-use interface in NetworkHelper.InterfacesName: 0
                // for the first, 1 for the second, or -1 when no interface is in use.
                int mainEthernetInformationID = mainEthernetInformation != null ? NetworkHelper.InterfacesName.IndexOf(mainEthernetInformation.InterfaceID) : -1;

                // If we are in streaming mode and expert mode wasn't enabled only settings for EthernetInterface are submitted, deduct links
                if (updatedCommonSettings.FirstEthernetInterface == null && updatedCommonSettings.SecondEthernetInterface == null && mainEthernetInformation != null)
                {
                    if (mainEthernetInformationID == 0)
                    {
                        updatedCommonSettings.FirstEthernetInterface = updatedCommonSettings.EthernetInterface;
                    }
                    else if (mainEthernetInformationID == 1)
                    {
                        updatedCommonSettings.SecondEthernetInterface = updatedCommonSettings.EthernetInterface;
                    }
                }
                
                EthernetInterface ethernetInterfaceToUpdate = null;     

                if (CommonSettings.EnableNetworkBonding)
                {
                    ethernetInterfaceToUpdate = CommonSettings.EthernetInterface;
                    result |= SetEthernetInterfaceSettings(updatedCommonSettings.EthernetInterface, ref ethernetInterfaceToUpdate, null);

                    // Mark additional MTU update
                    if (updatedCommonSettings.EthernetInterface?.MTU != null)
                    {
                        // The MTU for the bond is kept under the bonding interface name. Changing
                        // it marks the settings for saving and needs a reboot.
                        if (completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName[NetInterfaceMonitor.BondingInterfaceName].MTU != updatedCommonSettings.EthernetInterface.MTU)
                        {
                            completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName[NetInterfaceMonitor.BondingInterfaceName].MTU = updatedCommonSettings.EthernetInterface.MTU.Value;
                            requireMtuKernelUpdate = true;
                            ServicesHelper.Instance.IsRebootPending = true;
                        }
                    }
                }
                else
                {
                    if (CommonInformation.DetailedDeviceType.IsAppliance())
                    {
                        if (mainEthernetInformation != null)
                        {
                            // The interface that is not the main one is updated first, checked
                            // against the main interface's current settings. Its new value is
                            // stored before the main interface is updated. The main interface is
                            // then checked against that new value, so an address just given to the
                            // other port cannot be reused.
                            if (mainEthernetInformationID == 0)
                            {
                                ethernetInterfaceToUpdate = CommonSettings.SecondEthernetInterface;
                                result |= SetEthernetInterfaceSettings(updatedCommonSettings.SecondEthernetInterface, ref ethernetInterfaceToUpdate, CommonSettings.FirstEthernetInterface);
                                CommonSettings.SecondEthernetInterface = ethernetInterfaceToUpdate;

                                // The result for the main interface is not stored back into
                                // CommonSettings here. It is written when the network controller
                                // reports the change through OnEthernetInterfaceChangedOptimized.
                                ethernetInterfaceToUpdate = CommonSettings.FirstEthernetInterface;
                                result |= SetEthernetInterfaceSettings(updatedCommonSettings.FirstEthernetInterface, ref ethernetInterfaceToUpdate, CommonSettings.SecondEthernetInterface);
                            }
                            else if (mainEthernetInformationID == 1)
                            {
                                ethernetInterfaceToUpdate = CommonSettings.FirstEthernetInterface;
                                result |= SetEthernetInterfaceSettings(updatedCommonSettings.FirstEthernetInterface, ref ethernetInterfaceToUpdate, CommonSettings.SecondEthernetInterface);
                                CommonSettings.FirstEthernetInterface = ethernetInterfaceToUpdate;

                                ethernetInterfaceToUpdate = CommonSettings.SecondEthernetInterface;
                                result |= SetEthernetInterfaceSettings(updatedCommonSettings.SecondEthernetInterface, ref ethernetInterfaceToUpdate, CommonSettings.FirstEthernetInterface);
                            }
                        }
                    }
                    else
                    {
                        ethernetInterfaceToUpdate = CommonSettings.FirstEthernetInterface;
                        result |= SetEthernetInterfaceSettings(updatedCommonSettings.FirstEthernetInterface, ref ethernetInterfaceToUpdate, CommonSettings.SecondEthernetInterface);
                    }

                    // Mark additional MTU update
                    if (updatedCommonSettings.FirstEthernetInterface != null)
                    {
                        var information = completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName[updatedCommonSettings.FirstEthernetInterface.InterfaceID];
                        if (updatedCommonSettings.FirstEthernetInterface.MTU != null)
                        {
                            if (information.MTU != updatedCommonSettings.FirstEthernetInterface.MTU)
                            {
                                information.MTU = updatedCommonSettings.FirstEthernetInterface.MTU.Value;
                                requireMtuKernelUpdate = true;
                                // A reboot is needed only when the MTU change concerns the
                                // interface in use. Other MTU changes are just saved.
                                ServicesHelper.Instance.IsRebootPending |= mainEthernetInformation?.InterfaceID == updatedCommonSettings.FirstEthernetInterface.InterfaceID;
                            }
                        }
                    }

                    if (CommonInformation.DetailedDeviceType.IsAppliance() && updatedCommonSettings.SecondEthernetInterface != null)
                    {
                        var information = completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName[updatedCommonSettings.SecondEthernetInterface.InterfaceID];
                        // The second interface's MTU is applied only when both interfaces were
                        // sent an MTU and the two values are equal.
                        if (updatedCommonSettings.FirstEthernetInterface?.MTU != null && updatedCommonSettings.SecondEthernetInterface.MTU != null && updatedCommonSettings.FirstEthernetInterface.MTU == updatedCommonSettings.SecondEthernetInterface.MTU)
                        {
                            if (information.MTU != updatedCommonSettings.SecondEthernetInterface.MTU)
                            {
                                information.MTU = updatedCommonSettings.SecondEthernetInterface.MTU.Value;
                                requireMtuKernelUpdate = true;
                                ServicesHelper.Instance.IsRebootPending |= mainEthernetInformation?.InterfaceID == updatedCommonSettings.SecondEthernetInterface.InterfaceID;
                            }
                        }
                    }
                }

                // Network settings go to disk only when an MTU changed, so a plain address change
                // leaves the file alone.
                if (requireMtuKernelUpdate)
                {
                    FileManager.Save(completeNetworkSettings);
                }

                if (LowLevelFrontEnd.IsHdcpCapable && updatedCommonSettings.EnableHdcp != CommonSettings.EnableHdcp)
                {
                    if (Sv2Configuration.EnableHdcp(updatedCommonSettings.EnableHdcp))
                    {
                        CommonSettings.EnableHdcp = updatedCommonSettings.EnableHdcp;
                        messages.Add(new Types.Result(ResultValue.Success, "SetSettingsAsync.EnableHdcp"));

                        result = true;
                        ServicesHelper.Instance.IsRebootPending = true;
                    }
                    else
                    {
                        messages.Add(new Types.Result(ResultValue.Error, "SetSettingsAsync.EnableHdcp"));
                    }
                }

                // The change event fires on every call, even when nothing was modified.
                ReportCommonSettingsChanged();
                // Item3 tells whether anything changed. Item4 tells whether a reboot is now
                // pending, which may have been set by an earlier call.
                return Tuple.Create(new AggregateResult(messages), 
                    CommonSettings.DeepClone() as Types.CommonSettings, result, 
                    ServicesHelper.Instance.IsRebootPending);
            }
        }

        /// <summary>
        /// A helper method to report that the common information of the device has changed.
        /// <para>Derived classes may hook this method
        /// to intercept when the <see cref="Extio3Device.CommonInformation"/> member changes.</para>
        /// </summary>
        protected void ReportCommonInfoChanged()
        {
            // No events are raised before initialization completes.
            if (!isDeviceInitialized)
            {
                return;
            }
            var clone = GetCommonInformationClone();
            CommonInformationChanged?.Invoke(this, new EventArgs<Types.CommonInformation>(clone));
        }

        /// <summary>
        /// A helper method to report that the common settings of the device has changed.
        /// <para>Derived classes may hook this method
        /// to intercept when the <see cref="Extio3Device.CommonSettingsChanged"/> member changes.</para>
        /// </summary>
        protected void ReportCommonSettingsChanged()
        {
            if (!isDeviceInitialized)
            {
                return;
            }
            var clone = GetCommonSettingsClone();
            CommonSettingsChanged?.Invoke(this, new EventArgs<Types.CommonSettings>(clone));
        }

        /// <summary>
        /// Update common settings to the point to point mode.
        /// </summary>
        protected Types.CommonSettings ConfigureSettingsPointToPointMode()
        {
            var clone = GetCommonSettingsClone();
            // FirstEthernetInterface must be set, or this throws. A missing second interface still
            // yields a static entry, with a null ID.
            var iface1 = new EthernetInterface(clone.FirstEthernetInterface.InterfaceID)
            {
                IPv4Mode = IPv4Mode.Static
            };
            var iface2 = new EthernetInterface(clone.SecondEthernetInterface?.InterfaceID)
            {
                IPv4Mode = IPv4Mode.Static
            };
            if (DeviceType == DeviceType.Rx)
            {
                iface1.Ipv4Address = RxP2PStaticAddress1;
                iface2.Ipv4Address = RxP2PStaticAddress2;
            }
            else
            {
                iface1.Ipv4Address = TxP2PStaticAddress1;
                iface2.Ipv4Address = TxP2PStaticAddress2;
                // A Tx in point-to-point mode always has wake-on-LAN turned on.
                clone.EnableWakeOnLan = true;
            }
            // Both ports use the /24 mask, so each address sits in its own 10.0.0.x network with
            // the peer.
            iface1.Ipv4NetMask = P2PIpv4NetMask;
            iface2.Ipv4NetMask = P2PIpv4NetMask;
            clone.FirstEthernetInterface = iface1;
            clone.SecondEthernetInterface = iface2;

            return clone;
        }

        /// <summary>
        /// Update Input detection for init process. 
        /// Used to know if TV input are ignored by init.
        /// First usage is for the hotplug detection.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="videoChanged"></param>
        /// <param name="audioChanged"></param>
        /// <returns>true if detection is complete</returns>
        protected bool UpdateInputStateForInit (int index, bool videoChanged, bool audioChanged)
        {
            if (isDeviceInitialized)
            {
                return true;
            }

            var isVideoSignalChangeIgnored = false;
            var isAudioSignalChangeIgnored = false;

            if (videoChanged && VideoSignalChangeIgnoreByPortIndex.TryGetValue(index, out isVideoSignalChangeIgnored))
            {
                if (isVideoSignalChangeIgnored)
                {
                    VideoSignalChangeIgnoreByPortIndex[index] = false;
                }
            }

            if (audioChanged && AudioSignalChangeIgnoreByPortIndex.TryGetValue(index, out isAudioSignalChangeIgnored))
            {
                if (isAudioSignalChangeIgnored)
                {
                    AudioSignalChangeIgnoreByPortIndex[index] = false;
                }
            }

            // Returns true only when this change cleared at least one ignore flag and no video or
            // audio port is still flagged. TrySetResult succeeds only once, so only the call that
            // finishes detection returns true; later calls return false. After initialization the
            // method always returns true.
            return (isVideoSignalChangeIgnored || isAudioSignalChangeIgnored) && !VideoSignalChangeIgnoreByPortIndex.ContainsValue(true) && !AudioSignalChangeIgnoreByPortIndex.ContainsValue(true) && InitialInputDetectionCompletionSource.TrySetResult(true);
        }

        /// <summary>
        /// Apply the static IP settings of the given interface.
        /// </summary>
        /// <returns></returns>
        protected bool SetStaticIpAddress(EthernetInterface interfaceToUpdate)
        {
            // The static address, mask and gateway are applied in a single call for the given
            // interface.
            return DeviceNetworkSettings.SetStaticIP(interfaceToUpdate.InterfaceID, interfaceToUpdate.Ipv4Address, interfaceToUpdate.Ipv4NetMask, interfaceToUpdate.Ipv4Gateway);
        }

        /// <summary>
        /// <see cref="CommonSettingsChangedAutonomously"/> helper function.
        /// </summary>
        protected void ReportCommonSettingsChangedAutonomously()
        {
            if (!isDeviceInitialized)
            {
                return;
            }

            var clone = GetCommonSettingsClone();
            CommonSettingsChangedAutonomously?.Invoke(this, new EventArgs<Types.CommonSettings>(clone));
        }
        #endregion
        #region Private Methods

        private bool SetEthernetInterfaceSettings(EthernetInterface updatedEthernetInterface, ref EthernetInterface ethernetInterfaceToUpdate, EthernetInterface otherEthernetInterface)
        {
            bool result = false;
            if (updatedEthernetInterface != null)
            {
                // Nothing is applied when the requested address equals the other interface's
                // current address, so both ports never get the same IPv4 address from this path.
                if (updatedEthernetInterface.Ipv4Address != otherEthernetInterface?.Ipv4Address)
                {
                    bool sendEvent = true;
                    // A mode change is applied whatever the addresses are. Within the same mode,
                    // only a static change of address, mask or gateway is reapplied. A
                    // DHCP-to-DHCP request changes nothing here.
                    if (updatedEthernetInterface.IPv4Mode != ethernetInterfaceToUpdate?.IPv4Mode)
                    {
                        Log.Debug("[Device/SetSettingsAsync] Update Ethernet interface, mode changed ...");
                        Log.Debug($"New settings: {updatedEthernetInterface}");

                        if (updatedEthernetInterface.IPv4Mode == IPv4Mode.DHCP)
                        {
                            // When the changed interface is the current main one, the API event is
                            // raised instead of rewriting the connman files below. sendEvent then
                            // stays false, and ethernetInterfaceToUpdate is left unchanged.
                            if (SetDHCP(updatedEthernetInterface) && CommonSettings.EthernetInterface.InterfaceID == updatedEthernetInterface.InterfaceID)
                            {
                                EthernetInterfaceChangedFromAPI.Invoke(this, System.EventArgs.Empty);
                                sendEvent = false;
                            }
                            result = true;
                        }
                        else if (updatedEthernetInterface.IPv4Mode == IPv4Mode.Static)
                        {
                            if (SetStaticIpAddress(updatedEthernetInterface) && CommonSettings.EthernetInterface.InterfaceID == updatedEthernetInterface.InterfaceID)
                            {
                                EthernetInterfaceChangedFromAPI.Invoke(this, System.EventArgs.Empty);
                                sendEvent = false;
                            }
                            result = true;
                        }
                    }
                    else if (updatedEthernetInterface.IPv4Mode == IPv4Mode.Static)
                    {
                        if ((updatedEthernetInterface.Ipv4Address != ethernetInterfaceToUpdate?.Ipv4Address) || 
                            (updatedEthernetInterface.Ipv4NetMask != ethernetInterfaceToUpdate?.Ipv4NetMask) || 
                            (updatedEthernetInterface.Ipv4Gateway != ethernetInterfaceToUpdate?.Ipv4Gateway))
                        {
                            Log.Debug("[Device/SetSettingsAsync] Update Ethernet interface, static mode changes ...");
                            Log.Debug($"New settings:{updatedEthernetInterface}");

                            if (SetStaticIpAddress(updatedEthernetInterface) && CommonSettings.EthernetInterface.InterfaceID == updatedEthernetInterface.InterfaceID)
                            {
                                EthernetInterfaceChangedFromAPI.Invoke(this, System.EventArgs.Empty);
                                sendEvent = false;
                            }
                            result = true;
                        }
                    }

                    // In static mode, DNS is rewritten even when the server list is unchanged,
                    // because applying a static address may reset name servers.
                    if (!string.Equals(updatedEthernetInterface.DnsServers, ethernetInterfaceToUpdate?.DnsServers,
                            StringComparison.InvariantCultureIgnoreCase) || updatedEthernetInterface.IPv4Mode == IPv4Mode.Static)
                    {
                        SetDnsServers(updatedEthernetInterface);
                        result = true;
                    }

                    // The connman service files and the caller's reference are updated only when
                    // no API event was raised for this change.
                    if (sendEvent)
                    {
                        var physicalAddress = CommonInformation.EthernetInterfaces?.FirstOrDefault(ei => ei.InterfaceID == updatedEthernetInterface.InterfaceID)?.PhysicalAddress;
                        NetworkHelper.ModifyConnmanNetworkServiceFiles(NetworkController.IsSecondEthernetInterfaceEnabled, CommonSettings.EnableNetworkBonding, updatedEthernetInterface, physicalAddress);
                        ethernetInterfaceToUpdate = updatedEthernetInterface;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This adapts the controller's event signature to the abstract handler.
        /// </summary>
        private void OnBondingInterfaceDown(object sender, System.EventArgs e)
        {
            OnBondingInterfaceDown();
        }

        private void RestartUpnpService()
        {
            DeviceHelper.ExecuteProcess(ServiceControlCommand, "restart upnp", ProcessStartType.Quiet);
        }

        /// <summary>
        /// Assign value to input port information. Create a new instance if it's a new port. The first X ports will be video/audio unless monitored by audio detection
        /// (Monitored ports are at the end after video ports). Video/audio have high priority (lock ports to video/audio depending on the set).
        /// </summary>
        private void EnsureFixedInputInfoIsRetrieved()
        {
            // The input array is sized to the larger of the video and audio input counts. Video
            // entries are filled first. Analog inputs are then written at their own port index, so
            // an analog port sharing an index with a video input replaces that entry.
            CommonInformation.InputsInformation = new InputInformation[Math.Max(LowLevelFrontEnd.DeviceInformation.m_uiVinCount, LowLevelFrontEnd.DeviceInformation.m_uiAinCount)];

            for (var index = 0; index < LowLevelFrontEnd.DeviceInformation.m_uiVinCount; index++)
            {
                // Every input port starts flagged as ignored. Detection is complete once each one
                // has seen a first signal change.
                VideoSignalChangeIgnoreByPortIndex.Add(index, true);
            }

            for (var index = 0; index < LowLevelFrontEnd.DeviceInformation.m_uiAinCount; index++)
            {
                AudioSignalChangeIgnoreByPortIndex.Add(index, true);
            }

            // First video inputs, then analog audio inputs.
            for (var index = 0; index < LowLevelFrontEnd.DeviceInformation.m_uiVinCount; index++)
            {
                CommonInformation.InputsInformation[index] = new InputInformation
                {
                    PortIndex = index,
                    AVSupport = AVCombination.AVSync,
                    Video = new VideoInputInformation(),
                    Audio = new AudioInputInformation
                    {
                        AudioSignalType = AudioSignalType.Embedded,
                    },
                };
            }

            // Check only analog aduio pin for the moment
            if (LowLevelFrontEnd.HasAnalogAudioInputs)
            {
                foreach (int inputPortIndex in LowLevelFrontEnd.AnalogAudioInputPortIndices)
                {
                    // The microphone port reports its own capture formats. The other analog inputs
                    // share the line-in formats.
                    var supportedSamplingFormats = (inputPortIndex == LowLevelFrontEnd.MicrophoneInputPortIndex) ?
                        LowLevelFrontEnd.SupportedMicrophoneCaptureFormats : 
                        LowLevelFrontEnd.SupportedAnalogInputCaptureFormats;

                    var inputInformation = new InputInformation
                    {
                        PortIndex = inputPortIndex,
                        AVSupport = AVCombination.AudioOnly,
                        IsConnected = false,
                        Video = new VideoInputInformation(),
                        Audio = new AudioInputInformation
                        {
                            AudioSignalType = AudioSignalType.Analog,
                            SupportedAudioSamplingFormats = new AudioSamplingFormat[supportedSamplingFormats.Length],
                            IsGainAdjustable = true
                        }
                    };

                    for (var i = 0; i < supportedSamplingFormats.Length; i++)
                    {
                        inputInformation.Audio.SupportedAudioSamplingFormats[i] =
                            NativeConverters.ToManaged(supportedSamplingFormats[i]);
                    }

                    // When the stack gives no range or default for a port, its gain fields keep
                    // their default values.
                    if (LowLevelFrontEnd.GainRangesByInputPortIndex.
                        TryGetValue(inputPortIndex, out var gainRange))
                    {
                        inputInformation.Audio.MinGain = gainRange.MinGain;
                        inputInformation.Audio.MaxGain = gainRange.MaxGain;
                        inputInformation.Audio.MinGainInDb = gainRange.MinGainInDb;
                        inputInformation.Audio.MaxGainInDb = gainRange.MaxGainInDb;
                    }
                    if (LowLevelFrontEnd.DefaultGainByInputPortIndex.
                        TryGetValue(inputPortIndex, out var gainState))
                    {
                        inputInformation.Audio.CurrentGain = gainState.Gain;
                        inputInformation.Audio.CurrentGainInDb = gainState.GainInDb;
                        inputInformation.Audio.Mute = gainState.Muted;
                    }
                    CommonInformation.InputsInformation[inputPortIndex] = inputInformation;
                }
            }
        }

        private void EnsureFixedOutputInfoIsRetrieved()
        {
            // The output array is sized to the larger of the audio and video output counts. Analog
            // outputs are written at their own port index and replace any video entry at the same
            // index.
            CommonInformation.OutputsInformation = new OutputInformation[Math.Max(LowLevelFrontEnd.DeviceInformation.m_uiAoutCount, LowLevelFrontEnd.DeviceInformation.m_uiVoutCount)];

            // First video outputs, then analog audio outputs.
            for (var outputPortIndex = 0; outputPortIndex < LowLevelFrontEnd.DeviceInformation.m_uiVoutCount; outputPortIndex++)
            {
                var outputInformation = new OutputInformation
                {
                    PortIndex = outputPortIndex,
                    AVSupport = AVCombination.AVSync,
                    Video = new VideoOutputInformation(),
                    Audio = new AudioOutputInformation
                    {
                        AudioSignalType = AudioSignalType.Embedded,
                    },
                };

                CommonInformation.OutputsInformation[outputPortIndex] = outputInformation;
            }

            if (LowLevelFrontEnd.HasAnalogAudioOutputs)
            {
                foreach (var outputPortIndex in LowLevelFrontEnd.AnalogAudioOutputPortIndices)
                {
                    OutputInformation outputInformation = null;

                    outputInformation = new OutputInformation
                    { 
                        PortIndex = outputPortIndex,
                        AVSupport = AVCombination.AudioOnly,
                        Audio = new AudioOutputInformation()
                        {
                            AudioSignalType = AudioSignalType.Analog,
                        },
                        Video = new VideoOutputInformation()
                    };

                    if (LowLevelFrontEnd.VolumeRangesByOutputPortIndex.
                        TryGetValue(outputPortIndex, out var volumeRange))
                    {
                        outputInformation.Audio.IsGainAdjustable = true;
                        outputInformation.Audio.MinGain = volumeRange.MinVolume;
                        outputInformation.Audio.MaxGain = volumeRange.MaxVolume;
                        outputInformation.Audio.MinGainInDb = volumeRange.MinVolumeInDb;
                        outputInformation.Audio.MaxGainInDb = volumeRange.MaxVolumeInDb;
                    }

                    if (LowLevelFrontEnd.DefaultVolumeByOutputPortIndex.
                        TryGetValue(outputPortIndex, out var volumeState))
                    {
                        outputInformation.Audio.CurrentGain = volumeState.Volume;
                        outputInformation.Audio.CurrentGainInDb = volumeState.VolumeInDb;
                        outputInformation.Audio.Mute = volumeState.Muted;
                    }

                    CommonInformation.OutputsInformation[outputPortIndex] = outputInformation;
                }
            }

            // In case of 72xx - add HDMI 1 only analog outputs
            if ((LowLevelFrontEnd.DeviceInformation.m_uiOnBoardVoutCount > 0) && LowLevelFrontEnd.HasAnalogAudioOutputs)
            {
                const int hdmiPortIndex1 = 1;
                OutputInformation outputInformation = null;

                outputInformation = new OutputInformation
                                        {
                                            PortIndex = hdmiPortIndex1,
                                            AVSupport = AVCombination.AVSync,
                                            Video = new VideoOutputInformation(),
                                            Audio = new AudioOutputInformation()
                                                        {
                                                            AudioSignalType = AudioSignalType.Embedded,
                                                        },
                                        };

                CommonInformation.OutputsInformation[hdmiPortIndex1] = outputInformation;
            }
        }

        private bool SetDHCP(EthernetInterface interfaceToUpdate)
        {
            // DNS names are cleared before switching to DHCP so that the server-provided names
            // take over. If the switch fails, the previous names are put back.
            var dnsAddresses = interfaceToUpdate.DnsServers;
            DeviceNetworkSettings.SetDNSServerNames(interfaceToUpdate.InterfaceID, string.Empty);

            if (!DeviceNetworkSettings.SetDHCP(interfaceToUpdate.InterfaceID))
            {
                DeviceNetworkSettings.SetDNSServerNames(interfaceToUpdate.InterfaceID, dnsAddresses);
                return false;
            }
            return true;
        }

        private Types.Result SetDnsServers(EthernetInterface interfaceToUpdate)
        {
            // In DHCP mode nothing is written. The result values returned here are not read by the
            // shown callers.
            if (interfaceToUpdate.IPv4Mode == IPv4Mode.DHCP)
            {
                return new Types.Result(ResultValue.RebootPending, "SetDnsServers", "Cannot set the DNS addresses when the mode is DHCP");
            }

            if (!DeviceNetworkSettings.SetDNSServerNames(interfaceToUpdate.InterfaceID, interfaceToUpdate.DnsServers))
            {
                return new Types.Result(ResultValue.Success, "SetDnsServers", "DNS server addresses not set");
            }

            var interfaceList = DeviceNetworkSettings.GetNetworkInterfaces();
            // The DNS list shown in settings is read back from the system after writing, so it
            // reflects what the system accepted.
            var settings = interfaceList.FirstOrDefault(i => i.Ethernet.Interface == CommonSettings.EthernetInterface?.InterfaceID);

            if (CommonSettings.EthernetInterface != null)
            {
                CommonSettings.EthernetInterface.DnsServers = settings.Nameserversettings.Nameservers;
            }

            return new Types.Result(ResultValue.Success, "SetDnsServers", "DNS server addresses set");
        }

        /// <summary>
        /// Write errors are ignored. The caller finds out whether the change worked from the
        /// service state afterwards.
        /// </summary>
        private void WriteResetOnLanFile(bool enable)
        {
            var value = enable ? "ResetOnLan=true" : "ResetOnLan=false";
            try
            {
                using (var fs = new StreamWriter(ResetOnLanFilePath, false))
                {
                    fs.WriteLine(value);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (SecurityException)
            {
            }
        }

        private void StartLogStaticticsThread()
        {
            // The thread runs for the whole process lifetime. As a background thread it does not
            // keep the process alive.
            int processId = Process.GetCurrentProcess().Id;
            var logThread = new Thread(() =>
            {
                // Create CPUUsage to initialize counters
                var cpuUsage = new CPUUsage(processId);
                // The first CPU update only primes the counters. The 500 ms pause gives the first
                // real sample a time window to measure.
                cpuUsage.Update();
                Thread.Sleep(500);

                while (true)
                {
                    // Retrieve all stats
                    cpuUsage.Update();
                    var tempResult = LowLevelFrontEnd.RetrieveThermometers();
                    var stats = new StatisticSample()
                    {
                        CommonStatistics = new CommonStatistics()
                        {
                            CpuUsage = cpuUsage.TotalCPUUsage,
                            ProcessUsage = cpuUsage.ProcessCPUUsage,
                            Thermometers = tempResult.Item2.ToArray(),
                        }
                    };

                    UpdateOtherStatistics(ref stats);

                    StatisticsCreated?.Invoke(this, new EventArgs<StatisticSample>(stats));

                    // Log here
                    LogStats(stats);
                    // One statistics sample is published and logged about every second.
                    Thread.Sleep(1000);
                }
            })
            {
                Name = "StatsLogThread",
                IsBackground = true
            };
            logThread.Start();
        }

        private void LogStats(StatisticSample statisticSample)
        {
            // Port ranges are computed once, on the first sample, and reused for every CSV line so
            // that the columns stay stable.
            if (portRanges == null)
            {
                var audioInputsIndices = new HashSet<int>();
                var videoInputsIndices = new HashSet<int>();
                var audioOutputsIndices = new HashSet<int>();
                var videoOutputsIndices = new HashSet<int>();

                int[] portsIndices

                    ;
                // Units whose largest video port count is 2 log ports 0 and 1. All others log
                // ports 0 to 3.
                if (Math.Max(LowLevelFrontEnd.DeviceInformation.m_uiVinCount, LowLevelFrontEnd.DeviceInformation.m_uiVoutCount) == 2)
                {
                    portsIndices = new[]
                    {
                        0, 1
                    };
                }
                else
                {
                    portsIndices = new[]
                    {
                        0, 1, 2, 3
                    };
                }

                if (DeviceType == DeviceType.Rx)
                {
                    audioOutputsIndices.UnionWith(portsIndices);
                    videoOutputsIndices.UnionWith(portsIndices);
                }
                else if (DeviceType == DeviceType.Tx)
                {
                    audioInputsIndices.UnionWith(portsIndices);
                    videoInputsIndices.UnionWith(portsIndices);
                }

                if (LowLevelFrontEnd.HasAnalogAudioInputs)
                {
                    audioInputsIndices.UnionWith(LowLevelFrontEnd.AnalogAudioInputPortIndices);
                }

                if (LowLevelFrontEnd.HasLineOutOutput)
                {
                    audioOutputsIndices.Add(LowLevelFrontEnd.LineOutOutputPortIndex);
                }

                if (LowLevelFrontEnd.HasHeadphoneOutput)
                {
                    audioOutputsIndices.Add(LowLevelFrontEnd.HeadphoneOutputPortIndex);
                }

                // Each maximum is the highest index used, or 0 when the set is empty. For example,
                // inputs {0,1,2,3} plus an analog input at 5 give AudioInputPortIndexMax 5.
                portRanges = new IOPortRanges
                {
                    AudioInputPortIndexMin = 0,
                    AudioInputPortIndexMax = audioInputsIndices.Count > 0 ? audioInputsIndices.Max() : 0,
                    VideoInputPortIndexMin = 0,
                    VideoInputPortIndexMax = videoInputsIndices.Count > 0 ? videoInputsIndices.Max() : 0,
                    AudioOutputPortIndexMin = 0,
                    AudioOutputPortIndexMax = audioOutputsIndices.Count > 0 ? audioOutputsIndices.Max() : 0,
                    VideoOutputPortIndexMin = 0,
                    VideoOutputPortIndexMax = videoOutputsIndices.Count > 0 ? videoOutputsIndices.Max() : 0
                };
            }

            if (statisticSample.RxStatistics != null || statisticSample.TxStatistics != null)
            {
                // The CSV header is written only while neither the Rx nor the Tx header log file
                // exists.
                if (!File.Exists("/tmp/logs/Solnerel.Rx.StatsHeader.log") &&
                    !File.Exists("/tmp/logs/Solnerel.Tx.StatsHeader.log"))
                {
                    Log.InfoRaw(statisticSample.ToCsvHeaderString(portRanges));
                }
            }

            Log.InfoRaw(statisticSample.ToCsvString(portRanges));
        }

        private void SetMtuToCompleteEthernetInterface(CompleteEthernetInterface completeEthernetInterface)
        {
            // Without a current interface, no MTU is filled in.
            if (completeEthernetInterface.CurrentEthernetInterface == null)
            {
                return;
            }

            var informationByName = completeNetworkSettings.EthernetInterfaceSettingsByInterfaceName;
            // With bonding, only the current interface gets an MTU, the bond's value. The early
            // return leaves the MTUs of EthernetInterface1 and EthernetInterface2 untouched.
            if (IsBondingEnabled)
            {
                completeEthernetInterface.CurrentEthernetInterface.MTU = informationByName[NetInterfaceMonitor.BondingInterfaceName].MTU;
                return;
            }
            else
            {
                var mainInterfaceName = completeEthernetInterface.CurrentEthernetInterface.InterfaceID;

                completeEthernetInterface.CurrentEthernetInterface.MTU = informationByName[mainInterfaceName].MTU;
            }

            // Each interface ID must have an entry in the settings dictionary, or the indexer
            // throws KeyNotFoundException.
            completeEthernetInterface.EthernetInterface1.MTU = informationByName[completeEthernetInterface.EthernetInterface1.InterfaceID].MTU;

            if (completeEthernetInterface.EthernetInterface2 != null)
            {
                completeEthernetInterface.EthernetInterface2.MTU = informationByName[completeEthernetInterface.EthernetInterface2.InterfaceID].MTU;
            }
        }

        private void InitializeCompleteNetworkSettings()
        {
            // Saved settings, when present, are used as they are. Defaults are built only when
            // nothing is saved.
            var loadSettings = FileManager.Load<CompleteNetworkSettings>();
            if (loadSettings == null)
            {
                var settingsByNames = new Dictionary<string, EthernetInterfaceSettings>();
                foreach (var interfaceName in NetworkHelper.InterfacesName)
                {
                    // Each known interface defaults to an MTU of 1500. A bonding entry is added
                    // only when there is more than one interface to bond.
                    settingsByNames[interfaceName] = new EthernetInterfaceSettings(1500);
                }

                if (NetworkHelper.InterfacesName.Count > 1)
                {
                    settingsByNames[NetInterfaceMonitor.BondingInterfaceName] = new EthernetInterfaceSettings(1500);
                }

                loadSettings = new CompleteNetworkSettings(settingsByNames);
            }

            completeNetworkSettings = loadSettings;
        }

        #endregion
    }
}
