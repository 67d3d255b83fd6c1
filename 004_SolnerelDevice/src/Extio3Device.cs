/*
 * Defines an abstract device base that opens a low-level front-end session on device 0, builds a
 * set of controllers, and then initializes and starts them in a fixed order. Subclasses supply the
 * controllers the base does not create, through InitializeChildControllers and the Instantiate
 * helpers, and hook in through StartControllers and the attach/detach handler methods. Each
 * controller sits in a private field behind a protected property that throws until it is set and
 * refuses a second non-null value, so InitializeDevice, the subclass hooks and
 * AttachDeviceHandlers must run in that order. Static flags, read from marker files when the type
 * loads, switch bonding, the second Ethernet interface and the QoS-related controllers on or off.
 * The class also exposes test helpers and a remote firmware update launcher, and Dispose tears the
 * controllers down once, releasing the front end last.
 */
namespace Solnerel.Device
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using AppAndDevice;
    using DBus;
    using Solnerel.Device.Interfaces;
    using Solnerel.KeepAlive;
    using Solnerel.Types;
    using global::KVMClient;
    using NLog;
    using Utilities.Device;

    public abstract partial class Extio3Device : IDisposable, IExtio3DeviceController
    {
        /// <summary>
        /// To facilitate the identification of QUALETRO clients among ma.Io clients.
        /// </summary>
        public const string Extio3ClientNameSuffix = "-Extio3DeviceClient";

        internal const string TxBoardPCBNumber = "7514";

        internal const string RxAppliancePCBNumber     = "7517";
        internal const string TxAppliancePCBNumber     = "7519";
        /// <summary>
        /// Tool name and verbs for building systemctl command lines, such as the tool, then
        /// is-active, then a unit name like httpd; they are internal so other classes in the
        /// assembly can share them.
        /// </summary>
        internal const string ServiceControlCommand = "systemctl";

        /// <summary>
        /// The ifconfig tool name and the up and down verbs are kept apart from the systemctl verbs
        /// below, since each tool has its own argument set.
        /// </summary>
        internal const string ServiceInterfaceTool = "ifconfig";
        internal const string UPnPServiceName = "upnp";
        internal const string ConnManServiceName = "connman";
        internal const string ServiceUpCommand = "up";
        internal const string ServiceDownCommand = "down";
        internal const string ServiceStartCommand = "start";
        internal const string ServiceRestartCommand = "restart";
        internal const string ServiceStopCommand = "stop";
        internal const string ServiceIsActiveCommand = "is-active";
        internal const string ServiceShowStateCommand = "show";
        /// <summary>
        /// Passed after the show verb so that systemctl prints only the ActiveState property of the
        /// unit instead of its full property list.
        /// </summary>
        internal const string ServiceShowActiveStateParameters = "-p ActiveState";
        internal const string ServiceHttpd = "httpd";
        internal const string ServiceIsEnabledCommand = "is-enabled";
        /// <summary>
        /// A marker file: the static constructor tests only whether it exists and never reads its
        /// contents.
        /// </summary>
        internal const string EnableSecondEthernetInterfacePath = "/rw/config/EnableSecondEthernetInterface";
        private static readonly LoggerExt log = new LoggerExt(LogManager.GetCurrentClassLogger());
        /// <summary>
        /// Holds 0 while the object is live and 1 once Dispose(bool) has claimed teardown; it is an
        /// int so that Interlocked.Exchange can flip it atomically.
        /// </summary>
        private int isDisposed;
        private IController ledController;
        private IController criticalModuleController;
        private IController usbController;
        private IController bondingController;
        private IController connectionController;
        private IController settingsController;
        private IController statsController;
        private IController edidController;
        private IController mediaController;
        private IController commonInformationController;
        private IController deviceInformationController;
        private IController networkController;
        private IController preConnectionController;
        private IController uuidAddressInterdependencyController;
        private IController rs232Controller;
        private ITimeDateController deviceTimeController;
        private IController authenticationController;
        private INetworkProfilerPseudoController networkProfilerPseudoController;
        private IController hotkeysController;
        private ISecretPseudoController deviceSecretPseudoController;
        private IVpnClient vpn;
        /// <summary>
        /// Copied from the persistent settings in InitializeDevice and handed to the
        /// NetworkController constructor there.
        /// </summary>
        private EthernetPortPriority ethernetPortPriority;

        /// <summary>
        /// Runs once per process before the type is first used, so the flags reflect the marker
        /// files present at that moment; this process does not see later changes to the files. The
        /// second Ethernet interface is forced off whenever bonding is on: if both files are
        /// present, IsBondingEnabled is true and IsSecondEthernetInterfaceEnabled is false.
        /// </summary>
        static Extio3Device()
        {
            DisableMaQoS = File.Exists("/rw/config/DisableMaQoS");
            IsBondingEnabled = File.Exists("/rw/config/enable_network_bonding");
            IsSecondEthernetInterfaceEnabled = !IsBondingEnabled && File.Exists(EnableSecondEthernetInterfacePath);
        }

        /// <summary>
        /// Constructor for SOLNEREL devices.
        /// </summary>
        protected Extio3Device(DeviceType deviceType)
        {
            this.DeviceType = deviceType;
        }

        /// <summary>
        /// Destroys the instance.
        /// </summary>
        ~Extio3Device()
        {
            // Passes false, so the finalizer only sets the disposed flag and never touches
            // controllers or the front end.
            this.Dispose(false);
        }

        /// <summary>
        /// The false initializers run before the static constructor body, so the file checks there
        /// decide the final values.
        /// </summary>
        public static bool DisableMaQoS { get; private set; } = false;

        public static bool IsBondingEnabled { get; private set; } = false;

        public static bool IsSecondEthernetInterfaceEnabled { get; }

        /// <summary>
        /// Optional: AttachDeviceHandlers skips it when a subclass has not assigned it, unlike the
        /// guarded controller properties.
        /// </summary>
        public IKeepAliveController<string, KeepAliveInfo> KeepAliveController { get; protected set; }

        public DeviceType DeviceType { get; private set; }

        public ILowLevelFrontEndSessionData LowLevelFrontEndSessionData
        {
            // Returns the same object as LowLevelFrontEnd, seen through its session-data
            // interface; it is null before InitializeDevice and after Dispose.
            get { return this.LowLevelFrontEnd; }
        }

        /// <summary>
        /// Filled from the out value of the CommonInformationController constructor in
        /// InitializeDevice. Dispose reads its DeviceType to decide whether the EDID and
        /// authentication controllers are torn down.
        /// </summary>
        public IConstantCommonInformation CommonInformationSessionData { get; private set; }

        /// <summary>
        /// Every controller property from here to DeviceSecretPseudoController follows this
        /// pattern. Reading it before assignment throws NullReferenceException instead of returning
        /// null. A non-null value is accepted only while the field is empty, and null is always
        /// accepted so that Dispose can clear it. Replacing controller A with controller B
        /// therefore needs a null assignment in between.
        /// </summary>
        protected IController LedController
        {
            get { return this.ledController ?? throw new System.NullReferenceException("LedController is not initialized."); }

            set
            {
                if ((this.ledController == null) || (value == null))
                {
                    this.ledController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("LedController already initialized.");
                }
            }
        }

        protected IController CriticalModuleController
        {
            get { return this.criticalModuleController ?? throw new System.NullReferenceException("CriticalModuleController is not initialized."); }

            set
            {
                if ((this.criticalModuleController == null) || (value == null))
                {
                    this.criticalModuleController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("CriticalModuleController already initialized.");
                }
            }
        }

        protected IController UsbController
        {
            get { return this.usbController ?? throw new System.NullReferenceException("UsbController is not initialized."); }

            set
            {
                if ((this.usbController == null) || (value == null))
                {
                    this.usbController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("UsbController already initialized.");
                }
            }
        }

        protected IController BondingController
        {
            get { return this.bondingController ?? throw new System.NullReferenceException("BondingController is not initialized."); }

            set
            {
                if ((this.bondingController == null) || (value == null))
                {
                    this.bondingController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("BondingController already initialized.");
                }
            }
        }

        protected IController ConnectionController
        {
            get { return this.connectionController ?? throw new System.NullReferenceException("ConnectionController is not initialized."); }

            set
            {
                if ((this.connectionController == null) || (value == null))
                {
                    this.connectionController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("ConnectionController already initialized.");
                }
            }
        }

        protected IController SettingsController
        {
            get { return this.settingsController ?? throw new System.NullReferenceException("SettingsController is not initialized."); }

            set
            {
                if ((this.settingsController == null) || (value == null))
                {
                    this.settingsController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("SettingsController already initialized.");
                }
            }
        }

        protected IController StatsController
        {
            get { return this.statsController ?? throw new System.NullReferenceException("StatsController is not initialized."); }

            set
            {
                if ((this.statsController == null) || (value == null))
                {
                    this.statsController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("StatsController already initialized.");
                }
            }
        }

        protected IController EdidController
        {
            get { return this.edidController ?? throw new System.NullReferenceException("EdidController is not initialized."); }

            set
            {
                if ((this.edidController == null) || (value == null))
                {
                    this.edidController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("EdidController already initialized.");
                }
            }
        }

        protected IController RS232Controller
        {
            get { return this.rs232Controller ?? throw new System.NullReferenceException("RS232Controller is not initialized."); }

            set
            {
                if ((this.rs232Controller == null) || (value == null))
                {
                    this.rs232Controller = value;
                }
                else
                {
                    throw new System.InvalidOperationException("RS232Controller already initialized.");
                }
            }
        }

        protected IController MediaController
        {
            get { return this.mediaController ?? throw new System.NullReferenceException("MediaController is not initialized."); }

            set
            {
                if ((this.mediaController == null) || (value == null))
                {
                    this.mediaController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("MediaController already initialized.");
                }
            }
        }

        protected IController HotkeysController
        {
            get { return this.hotkeysController ?? throw new System.NullReferenceException("HotkeysController is not initialized."); }

            set
            {
                if ((this.hotkeysController == null) || (value == null))
                {
                    this.hotkeysController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("HotkeysController already initialized.");
                }
            }
        }

        protected IController CommonInformationController
        {
            get { return this.commonInformationController ?? throw new System.NullReferenceException("CommonInformationController is not initialized."); }

            set
            {
                if ((this.commonInformationController == null) || (value == null))
                {
                    this.commonInformationController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("CommonInformationController already initialized.");
                }
            }
        }

        protected IController DeviceInformationController
        {
            // The messages for this property, and for a few below, spell the backing field name in
            // lower case; the behaviour matches the other properties.
            get { return this.deviceInformationController ?? throw new System.NullReferenceException("deviceInformationController is not initialized."); }

            set
            {
                if ((this.deviceInformationController == null) || (value == null))
                {
                    this.deviceInformationController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("deviceInformationController already initialized.");
                }
            }
        }

        protected IController NetworkController
        {
            get { return this.networkController ?? throw new System.NullReferenceException("NetworkController is not initialized."); }

            set
            {
                if ((this.networkController == null) || (value == null))
                {
                    this.networkController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("NetworkController already initialized.");
                }
            }
        }

        protected IController PreConnectionController
        {
            get { return this.preConnectionController ?? throw new System.NullReferenceException("PreConnectionController is not initialized."); }

            set
            {
                if ((this.preConnectionController == null) || (value == null))
                {
                    this.preConnectionController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("PreConnectionController already initialized.");
                }
            }
        }

        protected IController UuidAddressInterdependencyController
        {
            get { return this.uuidAddressInterdependencyController ?? throw new System.NullReferenceException("UuidAddressInterdependencyController is not initialized."); }

            set
            {
                if ((this.uuidAddressInterdependencyController == null) || (value == null))
                {
                    this.uuidAddressInterdependencyController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("UuidAddressInterdependencyController already initialized.");
                }
            }
        }

        protected ITimeDateController DeviceTimeController
        {
            get { return this.deviceTimeController ?? throw new System.NullReferenceException("deviceTimeController is not initialized."); }

            set
            {
                if ((this.deviceTimeController == null) || (value == null))
                {
                    this.deviceTimeController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("deviceTimeController already initialized.");
                }
            }
        }

        protected IController AuthenticationController
        {
            get { return this.authenticationController ?? throw new System.NullReferenceException("AuthenticationController is not initialized."); }

            set
            {
                if ((this.authenticationController == null) || (value == null))
                {
                    this.authenticationController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("AuthenticationController already initialized.");
                }
            }
        }

        protected INetworkProfilerPseudoController NetworkProfilerPseudoController
        {
            get { return this.networkProfilerPseudoController ?? throw new System.NullReferenceException("networkProfilerPseudoController is not initialized."); }

            set
            {
                if ((this.networkProfilerPseudoController == null) || (value == null))
                {
                    this.networkProfilerPseudoController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("networkProfilerPseudoController already initialized.");
                }
            }
        }

        protected ISecretPseudoController DeviceSecretPseudoController
        {
            get { return this.deviceSecretPseudoController ?? throw new System.NullReferenceException("deviceSecretPseudoController is not initialized."); }

            set
            {
                if ((this.deviceSecretPseudoController == null) || (value == null))
                {
                    this.deviceSecretPseudoController = value;
                }
                else
                {
                    throw new System.InvalidOperationException("deviceSecretPseudoController already initialized.");
                }
            }
        }

        /// <summary>
        /// Unlike the controller properties, the getter returns null when no client has been set,
        /// so callers must check it; the setter keeps the same set-once-or-clear rule.
        /// </summary>
        public IVpnClient Vpn
        {
            get => this.vpn;

            protected set
            {
                if ((this.vpn == null) || (value == null))
                {
                    this.vpn = value;
                }
                else
                {
                    throw new System.InvalidOperationException("Vpn already initialized.");
                }
            }
        }

        /// <summary>
        /// Created directly in InitializeDevice rather than through a guarded property, so nothing
        /// stops it being overwritten.
        /// </summary>
        protected ContentKeyController ContentKeyController { get; private set; }

        /// <summary>
        /// Resolves the shared FileManager instance on every read; the device keeps no reference of
        /// its own.
        /// </summary>
        protected FileManager FileManager { get => FileManager.Instance; }

        protected LowLevelFrontEnd LowLevelFrontEnd { get; private set; }

        protected LiberatusBoardInformation LiberatusBoardInfo { get; private set; }

        /// <summary>
        /// Guards InitializeDevice against running twice; it is set only after every step,
        /// including AttachDeviceHandlers, has completed.
        /// </summary>
        private bool IsDeviceInitialized { get; set; }

        /// <summary>
        /// Checks if device is Alive. If yes, return true.
        /// </summary>
        public bool IsAlive()
        {
            // Performs no check: any caller that can reach the method gets true.
            return true;
        }

        /// <summary>
        /// For testing only: Create a secure link error.
        /// </summary>
        public void CreateSecureLinkError()
        {
            // This helper and the two below dereference LowLevelFrontEnd, so they throw
            // NullReferenceException if called before InitializeDevice or after Dispose.
            this.LowLevelFrontEnd.ForceSecureLinkError();
        }

        /// <summary>
        /// For testing only: Create a secure session error.
        /// </summary>
        public void CreateSecureSessionError()
        {
            this.LowLevelFrontEnd.ForceSecureSessionError();
        }

        /// <summary>
        /// For testing only: Create the specified error.
        /// </summary>
        /// <param name="moduleHandle">Handle of module to create the error for.</param>
        /// <param name="returnCode">The error code to create.</param>
        public void CreateFailure(ulong moduleHandle, LowLevelReturnCode returnCode)
        {
            // Forwards the module handle and return code unchanged to the front end, which
            // produces the failure.
            this.LowLevelFrontEnd.CreateError(moduleHandle, returnCode);
        }

        /// <summary>
        /// Simulates a hotkey event, useful when not using a keyboard, or for testing.
        /// </summary>
        public Result SimulateHotKeyPress(KeyCombination key)
        {
            // The HotkeysController getter already throws when the controller is unset, so the
            // InternalError branch is reached only when the assigned controller does not implement
            // IHotkeysController.
            if (!(this.HotkeysController is IHotkeysController hotkeysController))
            {
                return new Result(ResultValue.InternalError, nameof(this.SimulateHotKeyPress), "HotkeysController is null");
            }

            // Invokes the handler directly and synchronously, with this device as sender; Success
            // means only that the handler returned without throwing.
            hotkeysController.HotkeyPressedHandler(this, new XMSLReceiveUsbHotkeyEventArgs(key));
            return new Result(ResultValue.Success);
        }

        /// <summary>
        /// Runs the web update tool through bash against the given address and maps its exit status
        /// to a Result. The address is checked first because it is pasted unquoted into a bash -c
        /// string.
        /// </summary>
        public Result LaunchFirmwareInstallationForRemoteDevice(string deviceAddress)
        {
            if (string.IsNullOrWhiteSpace(deviceAddress))
            {
                log.Error("Cannot launch the firmware update for the remote device, address is not specified");
                return new Result(ResultValue.SubsystemFailure, nameof(this.LaunchFirmwareInstallationForRemoteDevice), $"{nameof(deviceAddress)} is null or empty.");
            }

            if (deviceAddress.Any(ch => !(char.IsLetterOrDigit(ch) || ch == '.' || ch == ':' || ch == '-' || ch == '_' || ch == '[' || ch == ']' || ch == '%')))
            {
                log.Error("Cannot launch the firmware update for the remote device, address is not valid");
                return new Result(ResultValue.SubsystemFailure, nameof(this.LaunchFirmwareInstallationForRemoteDevice), $"{nameof(deviceAddress)} is not valid.");
            }

            string output, error;
            // The command changes into the new-firmware folder and ends with echo $?, so the
            // tool's exit status becomes the last line of the captured output; error text arrives
            // in a separate string.
            DeviceHelper.ExecuteProcess("/bin/bash", "-c \"cd /rw/firmware/new/" +
                                                     $" ; /usr/bin/dotnet /usr/local/bin/WebUpdate.Core/WebUpdateTest.Core.dll -a={deviceAddress} -u=4 -s=./ ; echo $?\"", ProcessStartType.LoadProfile, out output, true, out error);

            // Takes the last non-empty line, which is the echoed exit status: output
            // "Updating...\n0\n" yields "0". A null output gives null, which the check below
            // treats as failure. Lines are split on Environment.NewLine, which on Linux is "\n"
            // alone.
            var result = output?.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)?.LastOrDefault();

            // Temporary deal with backward compatibility with webupdater.core version up to v4.12.00
            const string mtxp2pAdmin = "mtxp2pAdmin";
            const string mtxp2pPassword = "PASSWORD_PLACEHOLDER";
            // A status of "7" from the first run triggers exactly one retry with extra -n and -p
            // arguments, and the retry's status replaces the first; any other status goes straight
            // to the check below.
            if (result == "7")
            {
                output = string.Empty;
                error = string.Empty;
                DeviceHelper.ExecuteProcess("/bin/bash", $"-c \"cd /rw/firmware/new/" +
                                                         $" ; /usr/bin/dotnet /usr/local/bin/WebUpdate.Core/WebUpdateTest.Core.dll -a={deviceAddress} -n={mtxp2pAdmin} -p={mtxp2pPassword} -s=./ -u=4 ; echo $?\"",
                ProcessStartType.LoadProfile, out output, true, out error);

                result = output?.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)?.LastOrDefault();
            }

            // Anything other than the literal "0" counts as failure, including null when nothing
            // was printed.
            if (result != "0")
            {
                if (!string.IsNullOrWhiteSpace(output))
                {
                    log.Error($"Failure to update device {deviceAddress} firmware output: {output}");
                }

                if (!string.IsNullOrWhiteSpace(error))
                {
                    log.Error($"Failure to update device {deviceAddress} firmware error: {error}");
                }

                // The whole captured output, not just the status line, goes into the result
                // message.
                return new Result(ResultValue.FirmwareWebUpdaterError, nameof(this.LaunchFirmwareInstallationForRemoteDevice), $"Web updater returned {output}.");
            }

            return new Result(ResultValue.Success);
        }

        /// <summary>
        /// Dispose of the object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Full disposal has already run, so the finalizer is suppressed instead of making a
            // second, no-op pass.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of the object, but only if not yet disposed.
        /// </summary>
        /// <param name="disposing"><c>true</c> if called from the <see cref="Dispose()"/> method, <c>false</c> if called from the destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Exchange returns the previous value, so only the first caller, across all threads,
            // sees 0 and proceeds; every later call, including the finalizer's, returns here.
            if (Interlocked.Exchange(ref this.isDisposed, 1) == 1)
            {
                return;
            }

            // With disposing false, which comes from the finalizer, nothing else happens and the
            // controllers are left alone.
            if (disposing)
            {
                try
                {
                    // Handlers are detached before any controller is disposed. A failure here is
                    // logged and teardown continues, so the controllers are still released.
                    this.DetachDeviceHandlers();
                }
                catch (Exception ex)
                {
                    log.Error($"Detaching device handlers failed: {ex}");
                }

                // Each controller is disposed and then cleared with null, which its setter always
                // accepts. A controller that was never set is skipped.
                this.ContentKeyController?.Dispose();
                this.ContentKeyController = null;

                this.networkController?.Dispose();
                this.NetworkController = null;

                this.deviceTimeController?.Dispose();
                this.DeviceTimeController = null;

                this.criticalModuleController?.Dispose();
                this.CriticalModuleController = null;

                this.settingsController?.Dispose();
                this.SettingsController = null;

                this.statsController?.Dispose();
                this.StatsController = null;

                // The EDID controller is torn down only when the common information reports a Tx
                // device; for other types, or when the common information was never set, the field
                // keeps its value.
                if (this.CommonInformationSessionData?.DeviceType == DeviceType.Tx)
                {
                    this.edidController?.Dispose();
                    this.EdidController = null;
                }

                this.mediaController?.Dispose();
                this.MediaController = null;

                this.commonInformationController?.Dispose();
                this.CommonInformationController = null;

                this.usbController?.Dispose();
                this.UsbController = null;

                this.connectionController?.Dispose();
                this.ConnectionController = null;

                this.preConnectionController?.Dispose();
                this.PreConnectionController = null;

                // Uses the same static flag that decided whether InitializeDevice created a
                // BondingController.
                if (IsBondingEnabled)
                {
                    this.bondingController?.Dispose();
                    this.BondingController = null;
                }

                this.uuidAddressInterdependencyController?.Dispose();
                this.UuidAddressInterdependencyController = null;

                this.rs232Controller?.Dispose();
                this.RS232Controller = null;

                this.ledController?.Dispose();
                this.LedController = null;

                this.deviceInformationController?.Dispose();
                this.DeviceInformationController = null;

                // Authentication is released only when the reported type is Rx, mirroring the
                // Tx-only rule used for EDID above.
                if (this.CommonInformationSessionData?.DeviceType == DeviceType.Rx)
                {
                    this.authenticationController?.Dispose();
                    this.AuthenticationController = null;
                }

                // The front end is released last, after every controller that was built on its
                // session.
                this.LowLevelFrontEnd?.Dispose();
                this.LowLevelFrontEnd = null;
            }
        }

        /// <summary>
        /// Called from InitializeDevice after the base controllers exist and before
        /// CriticalModuleController is built. Implementations must assign the controllers the base
        /// does not create, including MediaController, which the CriticalModuleController
        /// constructor reads.
        /// </summary>
        protected abstract void InitializeChildControllers(OperationalMode operationalMode);

        /// <summary>
        /// Invoked from AttachDeviceHandlers once the preconnection, bonding, connection and
        /// settings controllers are running, and before the USB, EDID, stats and hotkeys
        /// controllers start.
        /// </summary>
        protected abstract void StartControllers();

        /// <summary>
        /// Invoked as the last step of AttachDeviceHandlers, after the media controller has
        /// started.
        /// </summary>
        protected abstract void AttachChildHandlers();

        protected abstract void DetachChildHandlers();

        /// <summary>
        /// Attach handlers inside the controllers
        /// </summary>
        protected void AttachDeviceHandlers()
        {
            // Every controller used here must already be assigned, because the getters throw
            // otherwise; InitializeDevice calls this method after InitializeChildControllers. Each
            // controller is initialized with the shared session data and, where needed, the
            // persistent settings singleton, and then started in the order below.
            DevicePersistentInfo pi = DevicePersistentInfo.Instance;

            // Preconnection starts first because the bonding controller is given it next and the
            // LED controller receives it later.
            this.PreConnectionController.Initialize(this.LowLevelFrontEndSessionData, pi, this.DeviceType, this.CommonInformationSessionData.DetailedDeviceType, this.LowLevelFrontEnd.DeviceInformation.m_uiVideoInitCount);
            this.PreConnectionController.StartController();
            if (IsBondingEnabled)
            {
                this.BondingController.Initialize(this.LowLevelFrontEndSessionData, pi, this.PreConnectionController);
                this.BondingController.StartController();
            }

            // Connection and settings are both started in either case; the setting decides only
            // which goes first, with connection first when automatic connection is on.
            if (pi.AutomaticConnectionWhenAvailable)
            {
                this.ConnectionController.Initialize(this.LowLevelFrontEndSessionData, pi);
                this.ConnectionController.StartController();
                this.SettingsController.Initialize(this.LowLevelFrontEndSessionData, pi);
                this.SettingsController.StartController();
            }
            else
            {
                this.SettingsController.Initialize(this.LowLevelFrontEndSessionData, pi);
                this.SettingsController.StartController();
                this.ConnectionController.Initialize(this.LowLevelFrontEndSessionData, pi);
                this.ConnectionController.StartController();
            }

            // The subclass hook runs after connection and settings are started and before the
            // QoS-related block.
            this.StartControllers();

            // Most of these use the _settingsController, so start it first.
            if (!DisableMaQoS)
            {
                // UsbController and EdidController responsible for initial ma.Io client and device stats queues,
                // uses _connectionObserver && _statsController
                this.UsbController.Initialize(this.LowLevelFrontEndSessionData);

                // Appliance types start only the USB controller. Other types also need an
                // EdidController, normally set through InstantiateEdidController, or the getter
                // throws.
                if (this.CommonInformationSessionData.DetailedDeviceType.IsAppliance())
                {
                    this.UsbController.StartController();
                }
                else
                {
                    this.UsbController.StartController();
                    this.EdidController.Initialize(this.LowLevelFrontEndSessionData);
                    this.EdidController.StartController();
                }

                this.StatsController.Initialize(this.LowLevelFrontEndSessionData);

                // Depend on _connectionObserver, depends on edid and usb, so StartController after Edid and Usb controllers.
                this.HotkeysController.Initialize(this.LowLevelFrontEndSessionData);
                this.HotkeysController.StartController();
                // Stats is initialized before hotkeys but started only after the hotkeys
                // controller.
                this.StatsController.StartController();
            }

            this.NetworkController.Initialize(this.LowLevelFrontEndSessionData);
            this.NetworkController.StartController();
            this.DeviceInformationController.Initialize(this.LowLevelFrontEndSessionData);
            this.DeviceInformationController.StartController();

            // KeepAliveController is the only optional step: when it is unset, it is skipped
            // instead of throwing.
            if (this.KeepAliveController != null)
            {
                this.KeepAliveController.Initialize(this.LowLevelFrontEndSessionData, pi);
                this.KeepAliveController.Start();
            }

            // ContentKeyController gets no Initialize call, because its front end and UUID map
            // came in through its constructor.
            this.ContentKeyController.StartController();
            this.RS232Controller.Initialize(this.LowLevelFrontEndSessionData);
            this.RS232Controller.StartController();
            this.UuidAddressInterdependencyController.Initialize(this.LowLevelFrontEndSessionData, pi);
            this.UuidAddressInterdependencyController.StartController();

            // Start LED controller before AuthenticationController,
            // because the first may use the last form the second
            this.LedController.Initialize(this.LowLevelFrontEndSessionData, pi, this.PreConnectionController as IPreConnectionController);
            // The as cast hands null to the LED controller when the preconnection controller does
            // not implement IPreConnectionController.
            this.LedController.StartController();

            // Depends on _hotkeysController (start it first)
            this.CommonInformationController.Initialize(this.LowLevelFrontEndSessionData);
            this.CommonInformationController.StartController();

            // The two pseudo controllers are initialized but have no start step.
            this.NetworkProfilerPseudoController.Initialize(this.LowLevelFrontEndSessionData);

            this.DeviceSecretPseudoController.Initialize(this.LowLevelFrontEndSessionData);

            // Authentication runs only at Level2; at other levels the controller is never read, so
            // it need not exist.
            if (pi.AuthenticationLevel == AuthenticationLevel.Level2)
            {
                this.AuthenticationController.Initialize(this.LowLevelFrontEndSessionData, pi);
                this.AuthenticationController.StartController();
            }

            // Wait until almost the end to ensure no data is received before all controllers are ready.
            this.MediaController.Initialize(this.LowLevelFrontEndSessionData, pi, null);
            this.MediaController.StartController();

            // Subclass handlers are attached last, after every base controller has started.
            this.AttachChildHandlers();
        }

        protected bool InitializeDevice()
        {
            // Repeat calls return true at once. There is no false path, so failures surface as
            // exceptions.
            if (this.IsDeviceInitialized)
            {
                return true;
            }

            this.LowLevelFrontEnd = new LowLevelFrontEnd(0); // Using devices beyond 0 has never been tested (and never will ^^).
            // A library version other than 1.132 is only logged as a warning, and initialization
            // continues.
            NativeMethods.Xmsl_Version version = NativeMethods.Xmsl_GetVersion();
            if ((version.m_uiMajor != 1) ||
                    (version.m_uiMinor != 132))
            {
                log.Warn($"XMSL library version mismatch: v{version.m_uiMajor}.{version.m_uiMinor}, " +
                        "expected 1.132.");
            }

            var pi = DevicePersistentInfo.Instance;

            // The persistent settings are read once here into locals and fields that the
            // constructors below use.
            this.ethernetPortPriority = pi.EthernetPortPriority;

            // Pushes the stored certificate-validation string into the shared UnitAccess instance
            // before the session starts.
            UnitAccess.Instance.AlternateCertificateValidationString = pi.ProvidedSelfSignedCertificateValidation;

            // LowLevelFrontEnd.StartSession() creates ip addresses zeroconf link lib adds primary/secondary addresses to NLA
            this.LowLevelFrontEnd.StartSession();

            // To avoid a client, ma.core, from trying to connect to an unauthenticated device, SerialNumber is used as the node name for network profiling.
            // SerialNumber + "-Extio3DeviceClient" is used as a node name for network profiling so we know it is an QUALETRO Device.
            NativeMethods.Xmsl_SetSecureNodeName(pi.SerialNumber + Extio3ClientNameSuffix);

            // this uses a lot of the info gathered in the XMSL initialization, so must be created after
            this.LiberatusBoardInfo = new LiberatusBoardInformation();
            log.Info(this.LiberatusBoardInfo.ToString());

            // Besides building the controller, the constructor returns the operational mode and
            // the constant common information through out parameters. The mode is later passed to
            // InitializeChildControllers, and the information supplies every detailed-device-type
            // argument below.
            this.CommonInformationController = new CommonInformationController(
                this.DeviceType,
                this.LowLevelFrontEnd,
                pi,
                this.LiberatusBoardInfo,
                IsBondingEnabled,
                out OperationalMode operationalMode,
                out IConstantCommonInformation constantCommonInformation);
            this.CommonInformationSessionData = constantCommonInformation;

            var uuidAddressInterdependency = new UuidAddressInterdependencyController();
            uuidAddressInterdependency.AddInterdependency(
                this.CommonInformationSessionData.SerialNumber,
                IPAddressEx.Parse("0.0.0.0"),
                ConnectionType.Unknown);

            this.ContentKeyController = new ContentKeyController(this.LowLevelFrontEnd, uuidAddressInterdependency);

            this.UuidAddressInterdependencyController = uuidAddressInterdependency;

            this.LedController = new LedController(this.CommonInformationSessionData.DetailedDeviceType.IsAppliance());

            this.NetworkController = new NetworkController(this.ethernetPortPriority);

            this.RS232Controller = new RS232Controller<Rs232Settings>(this.CommonInformationSessionData.DetailedDeviceType);
            this.DeviceTimeController = new TimeDateController();

            if (IsBondingEnabled)
            {
                // The bonding controller is created only with the static bonding flag, matching
                // the guarded initialize and dispose steps.
                this.BondingController = new BondingController(this.LowLevelFrontEndSessionData.Session);
            }

            this.NetworkProfilerPseudoController = new NetworkProfilerPseudoController();

            // Device Secret controller initialization
            this.DeviceSecretPseudoController = new SecretPseudoController(this.CommonInformationSessionData.DetailedDeviceType);

            // Subclass controllers are created here, after the shared base controllers they may
            // depend on.
            this.InitializeChildControllers(operationalMode);

            // Built after the child controllers because it takes MediaController. The getter
            // throws if no media controller was set, and the as cast passes null when it does not
            // implement IErrorModule.
            this.CriticalModuleController = new CriticalModuleController(
                this.CommonInformationSessionData.DetailedDeviceType,
                this.LowLevelFrontEndSessionData.Session,
                this.MediaController as IErrorModule,
                this.LowLevelFrontEnd);

            // Initialization and starting both happen here, so one InitializeDevice call leaves
            // every controller running.
            this.AttachDeviceHandlers();

            this.IsDeviceInitialized = true;
            return true;
        }

        /// <summary>
        /// A helper for subclasses that needs the common information and front end to exist;
        /// calling it twice throws from the setter unless the property was cleared in between.
        /// </summary>
        protected void InstantiateEdidController()
        {
            this.EdidController = new EdidController(this.CommonInformationSessionData.DetailedDeviceType, this.LowLevelFrontEnd);
        }

        /// <summary>
        /// Generic over the stats type. The front end's thermometer table, its thermometer count
        /// and four audio port indexes (microphone, line-in, headphone, line-out) are read at call
        /// time, so this must run after InitializeDevice has created the front end, for example
        /// from InitializeChildControllers.
        /// </summary>
        protected void InstantiateStatsController<TStats>()
            where TStats : class, IDeepCloneable
        {
            this.StatsController = new StatsController<TStats>(
                    this.LowLevelFrontEndSessionData.DeviceIndex,
                    this.LowLevelFrontEndSessionData.Session,
                    this.CommonInformationSessionData.DetailedDeviceType,
                    this.LowLevelFrontEnd.DeviceInformation.m_aoThermoInfo,
                    this.LowLevelFrontEnd.DeviceInformation.m_uiThermometerCount,
                    (this.LowLevelFrontEnd.MicrophoneInputPortIndex,
                     this.LowLevelFrontEnd.LineInInputPortIndex,
                     this.LowLevelFrontEnd.HeadphoneOutputPortIndex,
                     this.LowLevelFrontEnd.LineOutOutputPortIndex));
        }
    }
}
