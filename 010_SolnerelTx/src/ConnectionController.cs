/*
 * Manages receiver connections through a prioritized action queue. Public methods and event
 * handlers check their arguments, wrap each request in a nested action and enqueue it, and
 * ProcessConsumption later dispatches that action to a Process method that changes the state.
 * Receivers are kept by serial number; the first one admitted while no master is recorded becomes
 * master, and only the master drives EDID, RS232, back channel, bonding and multicast servers. A
 * connection takes BeginConnection then CompleteConnection, the second blocking until the queued
 * step reports what the first decided. Settings, network and mode changes are applied to live
 * receivers and to third-party unicast servers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.KeepAlive;
using Solnerel.Types;
using KVMClient;
using Matrox.VitalSigns;
using Nito.AsyncEx;
using NLog;
using ServiceStack;
using Utilities.Device;
using Utilities.Internal.Shared;

namespace Solnerel.Tx
{
    /// <summary>
    /// Implements the connection interfaces on top of ControllerBase with a single action queue.
    /// The private Process methods are reached only through ProcessConsumption, directly or through
    /// each other, so the dictionaries and fields below change in queue order and not on the
    /// threads that call the public methods or raise the events. The public methods themselves only
    /// validate arguments and enqueue, except BeginConnection, which also reads
    /// networkAddressInUse.
    /// </summary>
    internal class ConnectionController : ControllerBase<ConnectionState, TxConnectionPriority, BaseAction<TxConnectionPriority>>, ITxConnectionController, ITxConnectionControllerClient, ITxConnectionControllerEvents
    {
        #region Fields

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Connection state per receiver serial number, with room for three entries before the
        /// dictionary grows. ProcessBeginConnectionInternal adds entries, including refused ones,
        /// which stay until completion removes them; Disconnect drops them. Each change is mirrored
        /// to WriterAccess under a key that ends in the serial number in brackets.
        /// </summary>
        private readonly Dictionary<string, ClientConnectionState> receiverStateBySerialNumber = new Dictionary<string, ClientConnectionState>(3);
        /// <summary>
        /// Hands out net channel port ranges for receivers through ObtainRange and FreeRange, and
        /// single ports for third-party servers through Obtain and Free.
        /// </summary>
        private readonly NetChannelPortStore netChannelPortStore = new NetChannelPortStore();
        /// <summary>
        /// Base ports of third-party unicast servers, grouped by client IP address. Used to reject
        /// a duplicate client and base port pair; entries leave when the media controller reports a
        /// server destroyed or when a settings change forces third-party servers to be rebuilt.
        /// </summary>
        private readonly Dictionary<string, HashSet<int>> thirdPartyBasePortByIPAddress = new Dictionary<string, HashSet<int>>();
        /// <summary>
        /// Number of live third-party net client connections, by client IP and then by client name,
        /// so that a connected or disconnected guest entry is signalled only when a name's count
        /// leaves zero or returns to it.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, int>> thirdPartyConnectionCountByIP = new Dictionary<string, Dictionary<string, int>>();

        private readonly IAVController mediaController;
        private readonly IEdidController edidController;
        private readonly IUuidAddressInterdependencyController interdependencyController;
        private readonly IUsbXmslControllerConnection usbController;
        /// <summary>
        /// Keep-alive entries are keyed by a UUID made from a receiver's serial number and
        /// ConnectionType.Unicast; a timeout calls KeepAliveTimeoutHandler, which only queues a
        /// disconnection.
        /// </summary>
        private readonly IKeepAliveController<string, KeepAliveInfo> keepAliveController;
        /// <summary>
        /// Every use goes through the null-conditional operator, so a null bonding controller is
        /// accepted and the bonding steps are then skipped.
        /// </summary>
        private readonly IBondingController bondingController;
        private readonly IRS232Controller rs232Controller;

        /// <summary>
        /// Fixed at construction: canUseRs232 gates every RS232 request, isHdcpEnabled turns on the
        /// KSV count in ProcessBeginConnectionInternal, and inputsCount bounds the port index
        /// accepted for third-party servers.
        /// </summary>
        private readonly bool canUseRs232;
        private readonly bool isHdcpEnabled;
        private readonly int inputsCount;


        /// <summary>
        /// Current guest policy. RefuseNew refuses new non-master receivers and disconnects
        /// existing guests, UsbOnly takes the USB link away from guests, and only None lets guests
        /// get a USB connection.
        /// </summary>
        private GuestConnectionConstraint guestConstraint;
        /// <summary>
        /// Starts as the out-of-range value -1, so the first transmitter settings always count as a
        /// routing scheme change in ProcessUpdateTxSettings.
        /// </summary>
        private RoutingScheme routingScheme = (RoutingScheme)(-1);
        /// <summary>
        /// Set from common information; while it is NetworkBandwithTestRunning every new serial
        /// number is refused.
        /// </summary>
        private TemporaryOperationalMode temporaryOperationalMode;

        /// <summary>
        /// Multicast group addresses from transmitter settings. GetMulticastServers and the routing
        /// change in ProcessUpdateTxSettings pick the IPv4 or the IPv6 list by the family of
        /// networkAddressInUse.
        /// </summary>
        private List<string> multicastAddressesIpv4 = new List<string>();
        private List<string> multicastAddressesIpv6 = new List<string>();
        /// <summary>
        /// Only compared to detect a change, which forces every third-party server to be removed
        /// and forgotten.
        /// </summary>
        private bool isStreamEncrypted;

        /// <summary>
        /// Serial numbers that may connect; a "*" entry admits any receiver. The set is empty at
        /// start, so every queued connection request is dropped until common settings arrive.
        /// </summary>
        private HashSet<string> allowedUnits = new HashSet<string>();

        /// <summary>
        /// Serial number of the master receiver, or null when there is none. The first new receiver
        /// admitted while it is null takes it, and it is cleared when the master disconnects.
        /// </summary>
        private string serialNumberMaster;
        /// <summary>
        /// Transmitter interface name and address, taken from network change events.
        /// BeginConnection answers NotReady while the address is blank, and any change of either
        /// value disconnects all receivers.
        /// </summary>
        private string networkInterfaceNameInUse;
        private string networkAddressInUse;

        #endregion Fields

        #region Public methods

        /// <summary>
        /// Checks arguments and enqueues a BeginConnectAction, so Ok only means the request was
        /// queued. Admission, refusal and server setup happen later in
        /// ProcessBeginConnectionInternal, and their outcome is read back by CompleteConnection. A
        /// request dropped during processing, such as one from a unit outside the allowed list,
        /// leaves no state, so the later CompleteConnection answers NotFound.
        /// </summary>
        public AggregateResult BeginConnection(
            string receiverIpAddress,
            string receiverSerialNumber,
            string receiverUserName,
            string receiverFriendlyName,
            int basePortLowerBound,
            Dictionary<int, EdidSettings> edidSettingsByOutputIndex,
            int decodeBudget,
            bool isRs232Enabled,
            bool isCaptureDecimationForConnectionEnabled,
            OperationalMode operationalMode,
            NetworkCongestionControlLevel networkCongestionControlLevel,
            bool reduceOverInternetOptimizations)
        {
            if (string.IsNullOrWhiteSpace(receiverIpAddress))
            {
                return new AggregateResult(ResultValue.InvalidParameterValue,
                    nameof(BeginConnection),
                    $"{nameof(receiverIpAddress)} is null, empty of whitespace");
            }

            if (string.IsNullOrWhiteSpace(receiverSerialNumber))
            {
                return new AggregateResult(ResultValue.InvalidParameterValue,
                    nameof(BeginConnection),
                    $"{nameof(receiverSerialNumber)} is null, empty of whitespace");
            }

            // networkAddressInUse is read here outside the queue; USB acceptance and multicast
            // address selection both need the transmitter's own address, so connections are turned
            // away until a network event has set it.
            if (string.IsNullOrWhiteSpace(networkAddressInUse))
            {
                return new AggregateResult(ResultValue.NotReady, "Transmitter own IP address is not populated yet");
            }

            // The request is captured in a fresh state object. For a new serial number this object
            // is stored as is; for a known one, processing copies its values into the stored entry
            // instead of replacing it.
            ClientConnectionState connectionState = new ClientConnectionState(receiverSerialNumber, decodeBudget)
            {
                Address = receiverIpAddress,
                UserName = receiverUserName,
                FriendlyName = receiverFriendlyName,
                BasePort = basePortLowerBound,
                IsRs232Enabled = isRs232Enabled,
                EdidSettingsByOutputIndex = edidSettingsByOutputIndex,
                IsFrameRateDecimationEnabled = isCaptureDecimationForConnectionEnabled,
                OperationalMode = operationalMode,
                NetworkCongestionControlLevel = networkCongestionControlLevel,
                ReduceOverInternetOptimizations = reduceOverInternetOptimizations
            };

            AddAction(new BeginConnectAction(connectionState));
            return new AggregateResult(new Result(ResultValue.Ok));
        }

        /// <summary>
        /// Enqueues an EndConnectAction and blocks the caller for up to 45 seconds until
        /// ProcessCompleteConnectionInternal fills completionConnectionData and sets the handle.
        /// The outputs stay false and -1 unless data for the receiver was found. Results are Ok, a
        /// refusal code chosen by ConnectionRefusedSource, ConfigurationIssues for a port or
        /// address problem, NotFound when no state exists, or OperationTimedOut when the wait
        /// expires.
        /// </summary>
        public AggregateResult CompleteConnection(
            string receiverIpAddress,
            string receiverSerialNumber,
            out bool isConnectedAsGuest,
            out int netChannelBasePort)
        {
            isConnectedAsGuest = false;
            netChannelBasePort = -1;

            if (string.IsNullOrWhiteSpace(receiverIpAddress))
            {
                return new AggregateResult(ResultValue.InvalidParameterValue,
                    nameof(CompleteConnection),
                    $"{nameof(receiverIpAddress)} is null, empty of whitespace");
            }

            if (string.IsNullOrWhiteSpace(receiverSerialNumber))
            {
                return new AggregateResult(ResultValue.InvalidParameterValue,
                    nameof(CompleteConnection),
                    $"{nameof(receiverSerialNumber)} is null, empty of whitespace");
            }

            // The using block disposes the handle as soon as this method returns, even after a
            // timeout; that is why the processing side catches ObjectDisposedException when it
            // sets the handle late.
            using (ManualResetEvent waitHandle = new ManualResetEvent(false))
            {
                // Filled on the processing side; fields it does not write keep their defaults,
                // such as -1 for NetChannelBasePort.
                CompletionConnectionData completionConnectionData = new CompletionConnectionData();
                AddAction(new EndConnectAction(receiverSerialNumber, receiverIpAddress, waitHandle, completionConnectionData));

                // A timeout skips every branch and ends at OperationTimedOut, while the queued
                // action stays in the queue and can still run and change the state afterwards.
                if (waitHandle.WaitOne(TimeSpan.FromSeconds(45)))
                {
                    if (completionConnectionData.IsDataFound)
                    {
                        // Copied before the error check, so the caller gets them on failure too;
                        // for the three port and address errors processing leaves them at false
                        // and -1.
                        isConnectedAsGuest = completionConnectionData.IsConnectedAsGuest;
                        netChannelBasePort = completionConnectionData.NetChannelBasePort;

                        // Each of the three known errors maps to ConfigurationIssues with its own
                        // message.
                        if (completionConnectionData.ConnectionDataError != ConnectionDataError.NoError)
                        {
                            if (completionConnectionData.ConnectionDataError == ConnectionDataError.MismatchPort)
                            {
                                return new AggregateResult(ResultValue.ConfigurationIssues, nameof(CompleteConnection), "Mismatch between the base port and netchannel port.");
                            }
                            if (completionConnectionData.ConnectionDataError == ConnectionDataError.NetchannelPortFailure)
                            {
                                return new AggregateResult(ResultValue.ConfigurationIssues, nameof(CompleteConnection), "Invalid net channel port.");
                            }
                            if (completionConnectionData.ConnectionDataError == ConnectionDataError.ErrorUnicastAddress)
                            {
                                return new AggregateResult(ResultValue.ConfigurationIssues, nameof(CompleteConnection), "Receiver IP address has changed during the connection handshake.");
                            }
                        }
                        else
                        {
                            // ConnectionRefused is copied by processing only when no data error
                            // was found. The switch maps the refusal source to its result code;
                            // any other source leaves the NotReady default.
                            if (completionConnectionData.ConnectionRefused)
                            {
                                var result = new AggregateResult(ResultValue.NotReady);
                                switch (completionConnectionData.ConnectionRefusedSource)
                                {
                                    case ConnectionRefusedSource.GuestSetting: result = new AggregateResult(ResultValue.ConnectionRefusedGuestLimit); break;
                                    case ConnectionRefusedSource.KsvLimit: result = new AggregateResult(ResultValue.ConnectionRefusedTotalKsvLimit); break;
                                    case ConnectionRefusedSource.NetworkBandwithTest: result = new AggregateResult(ResultValue.ConnectionRefusedTestRunning); break;
                                    default:
                                        break;
                                }

                                return result;
                            }

                            return new AggregateResult(ResultValue.Ok);
                        }
                    }
                    else
                    {
                        // No state for this serial number at processing time, for example when the
                        // unit was not allowed or a previous completion already removed a refused
                        // entry.
                        return new AggregateResult(ResultValue.NotFound);
                    }
                }
            }

            return new AggregateResult(ResultValue.OperationTimedOut);
        }

        /// <summary>
        /// Enqueues the disconnection; KeepAliveTimeoutHandler also comes through here, so a
        /// keep-alive timeout disconnects in queue order like any other request. An unknown serial
        /// number is only logged when the action is processed.
        /// </summary>
        public AggregateResult Disconnect(string receiverSerialNumber)
        {
            if (string.IsNullOrWhiteSpace(receiverSerialNumber))
            {
                return new AggregateResult(ResultValue.InvalidParameterValue,
                    nameof(Disconnect),
                    $"{nameof(receiverSerialNumber)} is null, empty of whitespace");
            }

            // Ok means the request was queued, whether or not the receiver is connected.
            AddAction(new DisconnectAction(receiverSerialNumber));
            return new AggregateResult(ResultValue.Ok);
        }

        /// <summary>
        /// StartAudioBackChannel and StopAudioBackChannel enqueue a BackChannelAction with true or
        /// false. Processing stores the flag for any known receiver, but only a master's request
        /// reaches the media controller.
        /// </summary>
        public AggregateResult StartAudioBackChannel(string receiverSerialNumber)
        {
            if (string.IsNullOrWhiteSpace(receiverSerialNumber))
            {
                return new AggregateResult(ResultValue.InvalidParameterValue,
                    nameof(StartAudioBackChannel),
                    $"{nameof(receiverSerialNumber)} is null, empty of whitespace");
            }

            AddAction(new BackChannelAction(receiverSerialNumber, true));
            return new AggregateResult(ResultValue.Ok);
        }

        public AggregateResult StopAudioBackChannel(string receiverSerialNumber)
        {
            if (string.IsNullOrWhiteSpace(receiverSerialNumber))
            {
                return new AggregateResult(ResultValue.InvalidParameterValue,
                    nameof(StopAudioBackChannel),
                    $"{nameof(receiverSerialNumber)} is null, empty of whitespace");
            }

            AddAction(new BackChannelAction(receiverSerialNumber, false));
            return new AggregateResult(ResultValue.Ok);
        }

        /// <summary>
        /// Queues a name change; processing stores the name on a known receiver and signals the
        /// change, with no effect on streaming.
        /// </summary>
        public AggregateResult UpdateFriendlyName(string receiverSerialNumber, string friendlyName)
        {
            if (string.IsNullOrWhiteSpace(receiverSerialNumber))
            {
                return new AggregateResult(ResultValue.InvalidParameterValue,
                    nameof(UpdateEdid),
                    $"{nameof(receiverSerialNumber)} is null, empty of whitespace");
            }

            AddAction(new UpdateFriendlyNameAction(receiverSerialNumber, friendlyName));
            return new AggregateResult(ResultValue.Ok);
        }

        /// <summary>
        /// The EDID settings replace the stored ones for the receiver, but only a master's settings
        /// are pushed to the EDID controller; a guest's stored EDIDs still count in the KSV check
        /// of later connections.
        /// </summary>
        public AggregateResult UpdateEdid(string receiverSerialNumber, Dictionary<int, EdidSettings> edidSettingsByOutputIndex)
        {
            if (string.IsNullOrWhiteSpace(receiverSerialNumber))
            {
                return new AggregateResult(ResultValue.InvalidParameterValue,
                    nameof(UpdateEdid),
                    $"{nameof(receiverSerialNumber)} is null, empty of whitespace");
            }

            AddAction(new UpdateEdidAction(receiverSerialNumber, edidSettingsByOutputIndex));
            return new AggregateResult(ResultValue.Ok);
        }

        /// <summary>
        /// Processing ignores a value equal to the stored one; a change reaches the RS232
        /// controller only for the master and only when canUseRs232 is set.
        /// </summary>
        public AggregateResult UpdateRS232(string receiverSerialNumber, bool isRS232Enabled)
        {
            if (string.IsNullOrWhiteSpace(receiverSerialNumber))
            {
                return new AggregateResult(ResultValue.InvalidParameterValue,
                    nameof(UpdateRS232),
                    $"{nameof(receiverSerialNumber)} is null, empty of whitespace");
            }

            AddAction(new UpdateRs232Action(receiverSerialNumber, isRS232Enabled));
            return new AggregateResult(ResultValue.Ok);
        }

        /// <summary>
        /// Like the other update methods this only queues. Processing skips it with a warning when
        /// the receiver is unknown or the value is unchanged, and otherwise stores the flag and
        /// reapplies the receiver's server through ApplyConnectionToServer.
        /// </summary>
        public Result UpdateCaptureSignalsDecimation(string receiverSerialNumber, bool enableCaptureDecimationForClient)
        {
            if (string.IsNullOrWhiteSpace(receiverSerialNumber))
            {
                return new Result(ResultValue.InvalidParameterValue,
                    nameof(UpdateCaptureSignalsDecimation),
                    $"{nameof(receiverSerialNumber)} is null, empty of whitespace");
            }

            AddAction(new UpdateDecimationAction(receiverSerialNumber, enableCaptureDecimationForClient));
            return new Result(ResultValue.Ok);
        }

        /// <summary>
        /// Processing follows the same rule as the decimation update: unknown receiver or unchanged
        /// level gives a warning, otherwise the level is stored and ApplyConnectionToServer
        /// reapplies the server and, for the master, the back channel level.
        /// </summary>
        public Result UpdateNetworkCongestionControlLevelFromRx(string receiverSerialNumber, NetworkCongestionControlLevel networkCongestionControl)
        {
            if (string.IsNullOrWhiteSpace(receiverSerialNumber))
            {
                return new Result(ResultValue.InvalidParameterValue,
                    nameof(UpdateNetworkCongestionControlLevelFromRx),
                    $"{nameof(receiverSerialNumber)} is null, empty of whitespace");
            }

            AddAction(new UpdateCongestionControlAction(receiverSerialNumber, networkCongestionControl));
            return new Result(ResultValue.Ok);
        }

        /// <summary>
        /// An unchanged value is logged at information level rather than as a warning; a change is
        /// stored and reapplied through ApplyConnectionToServer.
        /// </summary>
        public Result UpdateReduceOverInternetOptimizationsFromRx(string receiverSerialNumber, bool reduceOverInternetOptimizations)
        {
            if (string.IsNullOrWhiteSpace(receiverSerialNumber))
            {
                return new Result(ResultValue.InvalidParameterValue,
                    nameof(UpdateReduceOverInternetOptimizationsFromRx),
                    $"{nameof(receiverSerialNumber)} is null, empty of whitespace");
            }

            AddAction(new UpdateReduceOverInternetOptimizations(receiverSerialNumber, reduceOverInternetOptimizations));
            return new Result(ResultValue.Ok);
        }

        /// <summary>
        /// Creates a unicast server streaming to a third party client.
        /// To create a stream the client need to get the RX base port AND the client to connect ip-address. When asking the client to
        /// connect it is required to provide the base port. You can specify any port from 1024-65535. If that particular port does
        /// not exist on the server it will be created.
        /// </summary>
        /// <param name="clientIpAddress">The client ip address that the stream should be sent to</param>
        /// <param name="portIndex">The port on the TX board we want to the stream get out on zero based</param>
        /// <param name="basePort">The rx desired Base port. This doesn't need to exist on the client for us create it</param>
        /// <param name="netChannelPort">The net channel port assigned to the client</param>
        /// <returns>Whether if it is a usable connection</returns>
        public AggregateResult CreateUnicastStreamToThirdParty(string clientIpAddress, int portIndex, int basePort, out int netChannelPort)
        {
            // The caller blocks with no timeout until ProcessThirdPartyUnicastServerCreation sets
            // this event in its finally block, so it returns on every processing path. All
            // argument checks happen on the processing side rather than here.
            AsyncManualResetEvent mre = new AsyncManualResetEvent(false);

            ThirdPartyUnicastResultData resultData = new ThirdPartyUnicastResultData();
            AddAction(new ThirdPartyUnicastServerAction(clientIpAddress, portIndex, basePort, mre, resultData));
            mre.Wait();
            // AssignedNetChannelPort keeps its default of 0 on every failure path, so it is only
            // meaningful when the result is Ok.
            netChannelPort = resultData.AssignedNetChannelPort;
            return resultData.Result;
        }

        #endregion Public methods

        /// <summary>
        /// Stores the collaborators and flags and subscribes to the media controller's
        /// ServerAutomaticallyDestroyed event. The queue passed to the base class is the one
        /// AddAction fills.
        /// </summary>
        public ConnectionController(
            IKeepAliveController<string, KeepAliveInfo> keepAliveController,
            IAVController mediaController,
            IEdidController edidController,
            IUuidAddressInterdependencyController interdependencyController,
            IUsbXmslControllerConnection usbXmslControllerConnection,
            IRS232Controller rs232Controller,
            IBondingController bondingController,
            int inputsCount,
            bool canUseRs232,
            bool isHdcpEnabled)
            : base(new ConnectionControllerQueue())
        {
            this.keepAliveController = keepAliveController;
            this.mediaController = mediaController;
            this.inputsCount = inputsCount;
            this.edidController = edidController;
            this.interdependencyController = interdependencyController;
            this.usbController = usbXmslControllerConnection;
            this.rs232Controller = rs232Controller;
            this.bondingController = bondingController;
            // The handler only enqueues a ServerAutomaticallyDestroyedAction, so the cleanup of
            // third-party servers runs in queue order.
            this.mediaController.ServerAutomaticallyDestroyed += ServerAutomaticallyDestroyedHandler;
            this.canUseRs232 = canUseRs232;
            this.isHdcpEnabled = isHdcpEnabled;
        }

        #region Properties

        protected override string ControllerTag => "[Connection]";

        #endregion Properties

        #region Private properties

        private static string GetEnabledText(bool isEnabled) => isEnabled ? "enabled" : "disabled";
        private static string GetMasterGuestText(bool isMaster) => isMaster ? "master" : "guest";

        #endregion Properties

        #region Private Methods

        /// <summary>
        /// Admits or refuses a receiver and sets up its streaming. A new serial number is stored,
        /// becomes master when none is recorded, and may be refused; a known one keeps its stored
        /// object, which takes the new values and a new net channel port when needed. Admitted
        /// receivers then get USB, a UUID/IP dependency, a unicast server when unicast applies,
        /// master-only outputs, and finally IsConnected with a change signal.
        /// </summary>
        private void ProcessBeginConnectionInternal(ClientConnectionState connectionState)
        {
            ClientConnectionState actualConnectionState = null;

            // A unit not listed, with no "*" wildcard, is dropped here: nothing is stored, so
            // completion later reports NotFound.
            if (!allowedUnits.Contains(connectionState.SerialNumber) && !allowedUnits.Contains("*"))
            {
                Log.Warn($"Unit {connectionState.SerialNumber} tried to connect but is not in the allowed units.");
                return;
            }

            // Just for logging
            Log.Info(
                $"Current master is {(!string.IsNullOrWhiteSpace(serialNumberMaster) ? serialNumberMaster : "Not assigned yet")}, " +
                $" guest constraint is {guestConstraint}");

            // First connection of this serial number, or a reconnection after Disconnect removed
            // the entry.
            if (!receiverStateBySerialNumber.TryGetValue(connectionState.SerialNumber, out ClientConnectionState existing))
            {
                bool isMaster = false;
                // The master slot is claimed before the refusal checks run.
                if (serialNumberMaster == null)
                {
                    serialNumberMaster = connectionState.SerialNumber;
                    WriterAccess.Instance.AddOrUpdate(
                        $"Controller.{nameof(ConnectionController)}.serialNumberMaster",
                        serialNumberMaster);
                    isMaster = true;
                }

                // Stored even when refused below, because ProcessCompleteConnectionInternal reads
                // ConnectionRefused and ConnectionRefusedSource from this entry and then removes
                // it.
                receiverStateBySerialNumber[connectionState.SerialNumber] = connectionState;
                WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(receiverStateBySerialNumber)}.[{connectionState.SerialNumber}]", connectionState.ToJson());

                // Set only for a new serial number; a known receiver keeps the role it got when
                // first admitted.
                connectionState.IsMaster = isMaster;

                // Only non-master receivers are refused by the RefuseNew policy; the master is
                // always allowed past this check.
                bool isGuestRefused = !isMaster && guestConstraint == GuestConnectionConstraint.RefuseNew;

                int hdcpAudioEdids = 0;
                int hdcpDisplay1Edids = 0;
                int hdcpDisplay2Edids = 0;

                // With HDCP enabled, non-empty EDIDs are counted per output index 0, 1 and 2
                // across the stored receivers and this request, and each count is compared with 3
                // below. With HDCP disabled all three counts stay 0 and this check never refuses.
                if (isHdcpEnabled)
                {
                    List<KeyValuePair<int, EdidSettings>> edidsUsed = new List<KeyValuePair<int, EdidSettings>>();
                    receiverStateBySerialNumber.Values.ForEach(s => edidsUsed.AddRange(s.EdidSettingsByOutputIndex.ToList()));
                    edidsUsed.AddRange(connectionState.EdidSettingsByOutputIndex.ToList());

                    // Keys 0, 1 and 2 are the counted output indexes; a key of 3 or more, or an
                    // EDID whose bytes equal EdidInformation.EmptyEDID, is left out.
                    IEnumerable<int> monitorIds = edidsUsed.Where(p => p.Key < 3 &&
                        !p.Value.Information.Edid.SequenceEqual(EdidInformation.EmptyEDID)).Select(p => p.Key);

                    hdcpAudioEdids = monitorIds.Count(p => p == 0);
                    hdcpDisplay1Edids = monitorIds.Count(p => p == 1);
                    hdcpDisplay2Edids = monitorIds.Count(p => p == 2);
                }

                // The limit is more than 3 for any single index: for example four non-empty EDIDs
                // on output 1 refuse the connection, while exactly three are still allowed.
                bool exceedKsvTotalAvaibility = hdcpAudioEdids > 3 ||
                    hdcpDisplay1Edids > 3 ||
                    hdcpDisplay2Edids > 3;

                // A running network bandwidth test refuses every new serial number, master or not.
                bool isTempModeRefused = temporaryOperationalMode == TemporaryOperationalMode.NetworkBandwithTestRunning;

                bool shouldRefuseConnection = isGuestRefused || exceedKsvTotalAvaibility || isTempModeRefused;

                // When several reasons apply, the recorded source follows the order bandwidth
                // test, then guest policy, then KSV limit. The return skips the keep-alive and all
                // server setup, so a refused receiver has nothing but its stored entry and flag.
                if (shouldRefuseConnection)
                {
                    if (isTempModeRefused)
                    {
                        Log.Info($"The connection is refused for {connectionState.SerialNumber}: network bandwidth test in progress.");
                        connectionState.ConnectionRefusedSource = ConnectionRefusedSource.NetworkBandwithTest;
                    }
                    else if (isGuestRefused)
                    {
                        Log.Info($"Guest connection refused for {connectionState.SerialNumber}.");
                        connectionState.ConnectionRefusedSource = ConnectionRefusedSource.GuestSetting;
                    }
                    else if (exceedKsvTotalAvaibility)
                    {
                        Log.Info($"The connection is refused for {connectionState.SerialNumber}: KSV limit not respected.");
                        connectionState.ConnectionRefusedSource = ConnectionRefusedSource.KsvLimit;
                    }

                    // The flag and source stay on the stored entry for
                    // ProcessCompleteConnectionInternal, which reports them to the caller and
                    // removes the entry.
                    connectionState.ConnectionRefused = true;
                    return;
                }

                // Multicast receivers share the fixed net channel port 8809; otherwise a range
                // comes from the port store, or -1 when none is left, which completion reports as
                // NetchannelPortFailure.
                connectionState.NetServerPort = GenerateNetChannelPortRange(connectionState.OperationalMode);

                actualConnectionState = connectionState;

                Log.Info($"Adding connection for {actualConnectionState.SerialNumber}@{actualConnectionState.Address} " +
                    $"in {actualConnectionState.OperationalMode} mode " +
                    $"named {actualConnectionState.UserName} is {GetMasterGuestText(actualConnectionState.IsMaster)} " +
                    $"with base port = {connectionState.BasePort}, net channel port {connectionState.NetServerPort} " +
                    $"Rs232 is {GetEnabledText(actualConnectionState.IsRs232Enabled)} " +
                    $"Decimation of captured video signals is {GetEnabledText(connectionState.IsFrameRateDecimationEnabled)} " +
                    $"Level of the network congestion control is {connectionState.NetworkCongestionControlLevel} " +
                    $"Reduce optimizations for \"over the internet\" link is {connectionState.ReduceOverInternetOptimizations}.");

                // Keep-alive starts only for an admitted receiver; on timeout
                // KeepAliveTimeoutHandler queues a Disconnect for it.
                KeepAliveInfo keepAliveInfo = new KeepAliveInfo(actualConnectionState.SerialNumber, actualConnectionState.Address, ConnectionType.Unicast);
                keepAliveController.StartKeepAlive(keepAliveInfo.KeepAliveUuid, keepAliveInfo, KeepAliveTimeoutHandler);
            }
            else
            {
                // Known receiver: keep its net channel port unless it no longer fits. Under
                // Multicast the port must be 8809 and under Unicast it must not, which catches
                // entries stored before a routing scheme change; a port of 0 or below means none
                // was obtained; a new base port first removes the old unicast server, keyed by the
                // old address and base port, and then takes a new range.
                int netChannelBasePort = existing.NetServerPort;
                if (routingScheme == RoutingScheme.Multicast && existing.NetServerPort != 8809 ||
                    (routingScheme == RoutingScheme.Unicast && existing.NetServerPort == 8809))
                {
                    // The routing scheme no longer matches the net channel port set up for this receiver
                    netChannelBasePort = GenerateNetChannelPortRange(connectionState.OperationalMode);
                }
                else if (existing.NetServerPort <= 0)
                {
                    // The net channel base port for this client hasn't been set up yet
                    netChannelBasePort = GenerateNetChannelPortRange(connectionState.OperationalMode);
                }
                else
                {
                    if (existing.BasePort != connectionState.BasePort)
                    {
                        // Base port has changed. We need to remove the server
                        mediaController.RequestRemoveUnicastServer(existing.Address, existing.BasePort);
                        netChannelBasePort = GenerateNetChannelPortRange(connectionState.OperationalMode);
                    }
                }

                Log.Info($"Updating connection for {existing.SerialNumber} in {existing.OperationalMode} mode," +
                    $" is {GetMasterGuestText(existing.IsMaster)}," +
                    $" IP address = {connectionState.Address} was {existing.Address}," +
                    $" name = {connectionState.UserName} was {existing.UserName}," +
                    $" with base port = {connectionState.BasePort} was {existing.BasePort} " +
                    $" net channel port = {netChannelBasePort} was {existing.NetServerPort}," +
                    $" Rs232 is {GetEnabledText(connectionState.IsRs232Enabled)} was {GetEnabledText(existing.IsRs232Enabled)}, +" +
                    $" decimation of captured video signals is {GetEnabledText(connectionState.IsFrameRateDecimationEnabled)} was {GetEnabledText(existing.IsFrameRateDecimationEnabled)}, +" +
                    $" level of the network congestion control is {connectionState.NetworkCongestionControlLevel} was {existing.NetworkCongestionControlLevel}," +
                    $" reduce optimizations for \"over the internet\" link is {connectionState.ReduceOverInternetOptimizations} was {existing.ReduceOverInternetOptimizations}.");

                // Compared before the copy below, which leaves Address untouched, so the old
                // address is still available to the branch that handles an address change.
                bool isNewIPAddress = existing.Address != connectionState.Address;

                // Copies the request's ports, names and streaming options; Address is handled
                // below, and the role, USB, back channel and decode budget values stay as stored.
                existing.BasePort = connectionState.BasePort;
                existing.NetServerPort = netChannelBasePort;
                existing.FriendlyName = connectionState.FriendlyName;
                existing.UserName = connectionState.UserName;
                existing.IsRs232Enabled = connectionState.IsRs232Enabled;
                existing.EdidSettingsByOutputIndex = connectionState.EdidSettingsByOutputIndex;
                existing.IsFrameRateDecimationEnabled = connectionState.IsFrameRateDecimationEnabled;
                existing.OperationalMode = connectionState.OperationalMode;
                existing.NetworkCongestionControlLevel = connectionState.NetworkCongestionControlLevel;
                existing.ReduceOverInternetOptimizations = connectionState.ReduceOverInternetOptimizations;

                // From here on the stored object is used, so the steps below see the merged
                // values.
                actualConnectionState = existing;

                // A changed address removes the servers for the old address, restarts the
                // keep-alive with the new address and, for the master, drops the old bonding
                // target; the new target is added later in the master block.
                if (isNewIPAddress)
                {
                    // Read before the assignment below overwrites it.
                    string oldAddress = existing.Address;

                    existing.Address = connectionState.Address;
                    KeepAliveInfo keepAliveInfo = new KeepAliveInfo(existing.SerialNumber, existing.Address, ConnectionType.Unicast);

                    mediaController.RequestRemoveSpecificServers(new List<string>() { oldAddress });
                    keepAliveController.StopKeepAlive(keepAliveInfo.KeepAliveUuid);
                    // Stopped and restarted so the keep-alive entry carries the new address.
                    keepAliveController.StartKeepAlive(keepAliveInfo.KeepAliveUuid, keepAliveInfo, KeepAliveTimeoutHandler);

                    if (existing.IsMaster)
                    {
                        bondingController?.RequestRemoveBondingTarget(oldAddress);
                    }
                }
                else
                {
                    // Same address: StartKeepAlive is called with only the UUID, the info and
                    // handler arguments left null.
                    string keepAliveUuid = KeepAliveInfoExtensions.CreateKeepAliveInfoUuid(existing.SerialNumber, ConnectionType.Unicast);
                    keepAliveController.StartKeepAlive(keepAliveUuid, null, null);
                }
            }

            // USB is offered to the master always, and to guests only when the guest policy is
            // None.
            bool isConnectUsb = actualConnectionState.IsMaster || guestConstraint == GuestConnectionConstraint.None;

            // If the receiver address does not parse, neither USB nor the UUID/IP dependency is
            // set up, but the streaming setup below still runs.
            if (IPAddressEx.TryParse(actualConnectionState.Address, out IPAddressEx address))
            {
                if (isConnectUsb)
                {
                    if (IPAddressEx.TryParse(networkAddressInUse, out IPAddressEx addressTx))
                    {
                        usbController.RequestAcceptConnectionFromRx(actualConnectionState.SerialNumber, addressTx, address);
                        // Recorded so that Disconnect and the UsbOnly policy handler know to tear
                        // the USB link down.
                        actualConnectionState.IsUsbConnected = true;
                    }
                    else
                    {
                        Log.Error("Error while parsing address TX=" + networkAddressInUse +
                            ". Could not accept USB connection.");
                    }
                }

                // Added for every admitted receiver whose address parses, master or guest.
                interdependencyController.AddInterdependency(actualConnectionState.SerialNumber, address, ConnectionType.Unicast);
            }
            else
            {
                Log.Error("Error while parsing address RX=" + actualConnectionState.Address +
                    ". Could not accept USB connection and update UUID/IP dependency.");
            }

            // The parameters depend on operational mode, routing scheme, decimation, master role
            // and the over-internet setting; they are rebuilt the same way by
            // ApplyConnectionToServer when one of these settings changes later.
            StreamingParameters streamingParameters = StreamingParametersFactory.GetStreamingParametersOrDefault(connectionState.OperationalMode,
                                                        routingScheme,
                                                        connectionState.IsFrameRateDecimationEnabled,
                                                        connectionState.IsMaster,
                                                        connectionState.ReduceOverInternetOptimizations);

            // Multicast streaming is set up through ApplyConnectionToServer for the master only,
            // and is skipped whenever a unicast server is created for this receiver.
            bool shouldApplyGlobalState = routingScheme == RoutingScheme.Multicast;

            // Unicast routing, or an operational mode that forces unicast, gives this receiver its
            // own server at its address, base port and net channel port.
            if (routingScheme == RoutingScheme.Unicast || connectionState.OperationalMode.IsUnicastForced())
            {
                shouldApplyGlobalState = false;

                // For a known receiver this request is repeated on every reconnection with the
                // current ports and parameters.
                mediaController.RequestAddUnicastServer(actualConnectionState.Address,
                                                            actualConnectionState.BasePort,
                                                            actualConnectionState.NetServerPort,
                                                            streamingParameters,
                                                            connectionState.NetworkCongestionControlLevel);
            }

            // Only the master's EDID and RS232 settings reach the devices, the thumbnail switches
            // to the generic one, and its address becomes a bonding target.
            if (actualConnectionState.IsMaster)
            {
                ApplyConnectionEdid(actualConnectionState);
                ApplyConnectionRS232(actualConnectionState);
                mediaController.UseGenericThumbnail();

                bondingController?.RequestAddBondingTarget(actualConnectionState.Address);

                if (shouldApplyGlobalState)
                {
                    // Reached only under Multicast without forced unicast; re-adds the multicast
                    // servers with the master's decimation choice.
                    ApplyConnectionToServer(actualConnectionState);
                }
            }

            // Set and signalled for both new and updated receivers.
            actualConnectionState.IsConnected = true;
            SignalBaseChanges(actualConnectionState);
        }

        /// <summary>
        /// Answers a waiting CompleteConnection from the stored state of the receiver. The first
        /// failing check sets the error: under Unicast an address other than the stored one, then a
        /// missing net channel port, then a base and net channel port pair that disagrees. A
        /// refused receiver is removed without the rest of Disconnect; any other error disconnects
        /// the receiver fully.
        /// </summary>
        private void ProcessCompleteConnectionInternal(string receiverSerialNumber, string receiverIpAddress, EventWaitHandle waitHandle, CompletionConnectionData completionConnectionData)
        {
            // A serial number with no state leaves IsDataFound false, and the caller gets
            // NotFound.
            if (receiverStateBySerialNumber.TryGetValue(receiverSerialNumber, out ClientConnectionState connection))
            {
                completionConnectionData.IsDataFound = true;

                // In multicast connection IP address of the server is not relevant
                if (routingScheme == RoutingScheme.Unicast && receiverIpAddress != connection.Address)
                {
                    // Receiver ip address has changed during the connection handshake
                    completionConnectionData.ConnectionDataError = ConnectionDataError.ErrorUnicastAddress;
                }
                else if (connection.NetServerPort <= 0)
                {
                    // A net channel port of 0 or below, such as the -1 returned when the port
                    // store is exhausted.
                    completionConnectionData.ConnectionDataError = ConnectionDataError.NetchannelPortFailure;
                }
                else if ((connection.BasePort == 9223) != (connection.NetServerPort == 8809))
                {
                    completionConnectionData.ConnectionDataError = ConnectionDataError.MismatchPort;
                }
                else
                {
                    // Filled only when every check passes; IsConnectedAsGuest is the stored role
                    // inverted.
                    completionConnectionData.NetChannelBasePort = connection.NetServerPort;
                    completionConnectionData.IsConnectedAsGuest = !connection.IsMaster;
                    completionConnectionData.ConnectionRefused = connection.ConnectionRefused;
                }

                // Checked whatever the error result, so a refused entry never stays stored after
                // completion.
                if (connection.ConnectionRefused)
                {
                    completionConnectionData.ConnectionRefusedSource = connection.ConnectionRefusedSource;

                    // Only the entry and its WriterAccess key go; a refused receiver never got a
                    // keep-alive, USB link, dependency or server.
                    receiverStateBySerialNumber.Remove(receiverSerialNumber);
                    WriterAccess.Instance.Remove($"Controller.{nameof(ConnectionController)}.{nameof(receiverStateBySerialNumber)}.[{connection.SerialNumber}]");

                    Log.Info($"Connection refused for {receiverSerialNumber} - removing its connection state.");
                }
                else if (completionConnectionData.ConnectionDataError != ConnectionDataError.NoError)
                {
                    // Something went wrong - fail the connection completion
                    Disconnect(connection, completionConnectionData.ConnectionDataError.ToString());
                }
            }

            Log.Info($"Data for {receiverSerialNumber} is found = {completionConnectionData.IsDataFound}, " +
                $"is in error = {completionConnectionData.ConnectionDataError}, " +
                $"is connection refused = {completionConnectionData.ConnectionRefused}, " +
                $"is master = {!completionConnectionData.IsConnectedAsGuest}, " +
                $"net channel base port = {completionConnectionData.NetChannelBasePort}.");

            // Set last, so the caller reads completionConnectionData only after every field above
            // is written.
            try
            {
                waitHandle?.Set();
            }
            catch (ObjectDisposedException)
            {
                // The handle could be destroyed as this point if the external host has timed out
                // during this completion event
            }
            Log.Info($"[STORY] Succesfully connected to Rx: {receiverSerialNumber}");
        }

        /// <summary>
        /// Processing side of Disconnect and of the cleanup loops in the settings handlers; an
        /// unknown serial number is only logged.
        /// </summary>
        private void ProcessDisconnectInternal(string receiverSerialNumber, string disconnectCause = null)
        {
            if (receiverStateBySerialNumber.TryGetValue(receiverSerialNumber, out ClientConnectionState connection))
            {
                Disconnect(connection, disconnectCause);
            }
            else
            {
                Log.Warn($"Unit {receiverSerialNumber} not found.");
            }
        }

        /// <summary>
        /// Used after a network settings change, with the cause added to each disconnection log
        /// line.
        /// </summary>
        private void DisconnectAll(string disconnectCause = null)
        {
            receiverStateBySerialNumber.Values.ForEach(r => Disconnect(r, disconnectCause));
        }

        /// <summary>
        /// Tears down what ProcessBeginConnectionInternal set up for a receiver, in this order:
        /// entry and WriterAccess key, master-only resources, keep-alive, unicast server and net
        /// channel range, UUID/IP dependency, then USB if it was connected. The object is then
        /// marked disconnected and signalled. After the master leaves the slot is free and the next
        /// new receiver admitted becomes master; remaining guests stay guests.
        /// </summary>
        private void Disconnect(ClientConnectionState connectionState, string disconnectCause = null)
        {
            // Removed first, so a later request for this serial number is treated as a new
            // receiver.
            receiverStateBySerialNumber.Remove(connectionState.SerialNumber);
            WriterAccess.Instance.Remove($"Controller.{nameof(ConnectionController)}.{nameof(receiverStateBySerialNumber)}.[{connectionState.SerialNumber}]");

            if (connectionState.IsMaster)
            {
                serialNumberMaster = null;
                WriterAccess.Instance.Remove($"Controller.{nameof(ConnectionController)}.serialNumberMaster");

                // The back channel and RS232 follow the master, so they stop when it leaves, and
                // the thumbnail returns to the captured one.
                mediaController.RequestDisconnectBackChannelFromClient();
                mediaController.UseCaptureThumbnail();

                if (canUseRs232)
                {
                    rs232Controller.RequestStop();
                }

                bondingController?.RequestRemoveBondingTarget(connectionState.Address);
            }

            string uuid = KeepAliveInfoExtensions.CreateKeepAliveInfoUuid(connectionState.SerialNumber, ConnectionType.Unicast);
            keepAliveController.StopKeepAlive(uuid);

            // Removed by address and base port, the same key used when the base port changes in
            // ProcessBeginConnectionInternal.
            mediaController.RequestRemoveUnicastServer(connectionState.Address, connectionState.BasePort);
            // Returns the receiver's net channel range to the store for reuse.
            netChannelPortStore.FreeRange(connectionState.NetServerPort);

            interdependencyController.RemoveInterdependency(connectionState.SerialNumber, ConnectionType.Network);

            // USB is torn down only if it was accepted, which depended on the guest policy and on
            // address parsing at connection time.
            if (connectionState.IsUsbConnected)
                usbController.RequestTearDownConnectionFromRx(connectionState.SerialNumber);

            connectionState.IsConnected = false;
            SignalBaseChanges(connectionState);

            var logMessage = $"[STORY] Disconnected unit {connectionState.SerialNumber}";

            if (!string.IsNullOrWhiteSpace(disconnectCause))
                logMessage += ". Cause: " + disconnectCause;

            Log.Info(logMessage);
        }

        /// <summary>
        /// Stores the requested back channel state for any known receiver, but only the master's
        /// request connects or disconnects the media controller's back channel.
        /// </summary>
        private void ProcessUpdateConnectionBackchannel(string receiverSerialNumber, bool isConnected)
        {
            if (receiverStateBySerialNumber.TryGetValue(receiverSerialNumber, out ClientConnectionState existing))
            {
                Log.Info($"Unit {receiverSerialNumber} is {GetMasterGuestText(existing.IsMaster)} changed" +
                    $" backchannel to {(isConnected ? "connected" : "disconnected")}" +
                    $" was {(existing.ConnectBackChannel ? "connected" : "disconnected")}.");
                existing.ConnectBackChannel = isConnected;

                if (existing.IsMaster)
                {
                    if (isConnected)
                    {
                        // Connects from the transmitter's networkAddressInUse to the receiver's
                        // address, using the receiver's congestion level.
                        mediaController.RequestConnectBackChannelToClient(existing.Address, networkAddressInUse, 6804, 8886, existing.NetworkCongestionControlLevel);
                    }
                    else
                    {
                        mediaController.RequestDisconnectBackChannelFromClient();
                    }
                }
            }
            else
            {
                Log.Warn($"Unit {receiverSerialNumber} not found.");
            }
        }

        private void ProcessUpdateConnectionFriendlyName(string receiverSerialNumber, string friendlyName)
        {
            if (receiverStateBySerialNumber.TryGetValue(receiverSerialNumber, out ClientConnectionState existing))
            {
                Log.Info($"Updating unit {receiverSerialNumber} name to {friendlyName} from {existing.FriendlyName}.");
                existing.FriendlyName = friendlyName;
                SignalBaseChanges(existing);
            }
            else
            {
                Log.Warn($"Unit {receiverSerialNumber} not found.");
            }
        }

        private void ProcessUpdateConnectionEdid(string receiverSerialNumber, Dictionary<int, EdidSettings> edidSettingsByOutputIndex)
        {
            if (receiverStateBySerialNumber.TryGetValue(receiverSerialNumber, out ClientConnectionState existing))
            {
                Log.Info($"Updating unit {receiverSerialNumber} EDIDs, unit is {GetMasterGuestText(existing.IsMaster)}.");

                // Stored for guests too, so a guest's EDIDs are counted by the KSV check of later
                // connections.
                existing.EdidSettingsByOutputIndex = edidSettingsByOutputIndex;
                ApplyConnectionEdid(existing);
            }
            else
            {
                Log.Warn($"Unit {receiverSerialNumber} not found.");
            }
        }

        private void ProcessUpdateConnectionRS232(string receiverSerialNumber, bool isEnabled)
        {
            if (receiverStateBySerialNumber.TryGetValue(receiverSerialNumber, out ClientConnectionState existing))
            {
                // An unchanged value is ignored silently, unlike the decimation and congestion
                // updates, which log a warning.
                if (isEnabled != existing.IsRs232Enabled)
                {
                    Log.Info($"Updating unit {receiverSerialNumber} Rs232 to {GetEnabledText(isEnabled)}" +
                        $" was {GetEnabledText(existing.IsRs232Enabled)}, unit is {GetMasterGuestText(existing.IsMaster)}");
                    existing.IsRs232Enabled = isEnabled;
                    ApplyConnectionRS232(existing);
                }
            }
            else
            {
                Log.Warn($"Unit {receiverSerialNumber} not found.");
            }
        }

        private void ProcessUpdateConnectionDecimation(string receiverSerialNumber, bool isEnabled)
        {
            // The else branch covers both an unknown receiver and an unchanged value.
            if (receiverStateBySerialNumber.TryGetValue(receiverSerialNumber, out ClientConnectionState existing)
                && existing.IsFrameRateDecimationEnabled != isEnabled)
            {
                Log.Info($"Updating unit {receiverSerialNumber} captured signals decimation to {GetEnabledText(isEnabled)}" +
                    $" was {GetEnabledText(existing.IsFrameRateDecimationEnabled)}, unit is {GetMasterGuestText(existing.IsMaster)}");
                existing.IsFrameRateDecimationEnabled = isEnabled;
                ApplyConnectionToServer(existing);
            }
            else
            {
                Log.Warn($"Unit {receiverSerialNumber} not found or value not changed.");
            }
        }

        /// <summary>
        /// No-op for a null or guest state; the budget passed is the decodeBudget given to
        /// BeginConnection.
        /// </summary>
        private void ApplyConnectionEdid(ClientConnectionState connectionState)
        {
            if (connectionState?.IsMaster == true)
            {
                edidController.Set(connectionState.EdidSettingsByOutputIndex, connectionState.DecodeDudget);
            }
        }

        /// <summary>
        /// Starts or stops RS232 from the master's flag; guests and transmitters without RS232 are
        /// ignored.
        /// </summary>
        private void ApplyConnectionRS232(ClientConnectionState connectionState)
        {
            if (canUseRs232 && connectionState?.IsMaster == true)
            {
                if (connectionState.IsRs232Enabled)
                {
                    rs232Controller.RequestStart();
                }
                else
                {
                    rs232Controller.RequestStop();
                }
            }
        }

        /// <summary>
        /// Reapplies streaming for a receiver after one of its settings changes. Under Multicast
        /// without forced unicast, only the master re-adds the multicast servers with the fixed
        /// 9223 and 8809 ports and a decimation override when it wants one; guests get nothing
        /// here. Otherwise the receiver's unicast server is requested again with freshly built
        /// parameters. The master's back channel then takes the receiver's congestion level.
        /// </summary>
        private void ApplyConnectionToServer(ClientConnectionState connectionState)
        {
            if (routingScheme == RoutingScheme.Multicast && !connectionState.OperationalMode.IsUnicastForced())
            {
                if (connectionState.IsMaster)
                {
                    // Only the decimation flag is given a value; the override is passed only when
                    // the master has decimation enabled, null otherwise.
                    var overideEncoding = new StreamingParameters(null, null, isFrameRateDecimationEnabled: true, null);
                    mediaController.RequestAddMulticastServers(GetMulticastServers(), 9223, 8809, (connectionState.IsFrameRateDecimationEnabled ? overideEncoding : null));
                }
            }
            else
            {
                StreamingParameters streamingParameters = StreamingParametersFactory.GetStreamingParametersOrDefault(connectionState.OperationalMode,
                                                            routingScheme,
                                                            connectionState.IsFrameRateDecimationEnabled,
                                                            connectionState.IsMaster,
                                                            connectionState.ReduceOverInternetOptimizations);
                mediaController.RequestAddUnicastServer(
                    connectionState.Address,
                    connectionState.BasePort,
                    connectionState.NetServerPort,
                    streamingParameters,
                    connectionState.NetworkCongestionControlLevel);
            }

            // Done in both branches, so a master's congestion level also reaches the back channel
            // under Multicast.
            if (connectionState.IsMaster)
            {
                mediaController.RequestUpdateBackChannelConnection(connectionState.NetworkCongestionControlLevel);
            }
        }

        /// <summary>
        /// Compares as sets, so order does not matter. Units in the old set but not the new one are
        /// disconnected; newly added units only take effect on their next connection request.
        /// </summary>
        private void ProcessUpdateCommonSettings(HashSet<string> allowedUnits)
        {
            if (!this.allowedUnits.SetEquals(allowedUnits))
            {
                Log.Info($"Allowed units now contains {(!allowedUnits.IsNullOrEmpty() ? string.Join(",", allowedUnits) : "null or empty")}. Previously was {(!this.allowedUnits.IsNullOrEmpty() ? string.Join(",", this.allowedUnits) : "null or empty")}.");

                // Except is evaluated lazily, but it captured the old set as its source before the
                // field is reassigned, so the loop still sees old minus new.
                var unitsToDisconnect = this.allowedUnits.Except(allowedUnits);
                this.allowedUnits = allowedUnits;

                foreach (var unit in unitsToDisconnect)
                {
                    ProcessDisconnectInternal(unit, "Receiver is no longer in the allowed unit list");
                }
            }
        }

        /// <summary>
        /// Applies transmitter settings in stages: a guest policy change acts on live receivers,
        /// then routing scheme, encryption and multicast list changes collect server addresses to
        /// remove and may force third-party servers to be rebuilt. Removal happens in one
        /// RequestRemoveSpecificServers call, followed by re-adding the multicast servers when the
        /// scheme is now Multicast. Receivers' own net channel ports are not changed here; one that
        /// no longer fits the scheme gets a new port on its next BeginConnection.
        /// </summary>
        private void ProcessUpdateTxSettings(RoutingScheme routingScheme, GuestConnectionConstraint guestConstraint, List<string> multicastAddressesIPv4, List<string> multicastAddressesIPv6, bool isStreamEncrypted)
        {
            // Each policy change acts on live receivers; the same policy sent again does nothing
            // here.
            if (this.guestConstraint != guestConstraint)
            {
                Log.Info($"Guest contraint is now {guestConstraint} was {this.guestConstraint}.");
                this.guestConstraint = guestConstraint;
                switch (guestConstraint)
                {
                    // Every guest goes through ProcessDisconnectInternal; the master stays
                    // connected.
                    case GuestConnectionConstraint.RefuseNew:
                        {
                            foreach (var receiver in receiverStateBySerialNumber.Values)
                            {
                                if (!receiver.IsMaster)
                                {
                                    ProcessDisconnectInternal(receiver.SerialNumber, "Guest receivers no longer allowed");
                                }
                            }
                            break;
                        }
                    // Guests lose their USB link but stay connected for streaming.
                    case GuestConnectionConstraint.UsbOnly:
                        {
                            foreach (var receiver in receiverStateBySerialNumber.Values)
                            {
                                if (!receiver.IsMaster && receiver.IsUsbConnected)
                                {
                                    usbController.RequestTearDownConnectionFromRx(receiver.SerialNumber);
                                    receiver.IsUsbConnected = false;
                                    WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(receiverStateBySerialNumber)}.[{receiver.SerialNumber}]", receiver);
                                }
                            }

                            break;
                        }
                    // Gives USB back to every receiver without it, guests included, when both the
                    // receiver and transmitter addresses parse.
                    case GuestConnectionConstraint.None:
                        {
                            foreach (var receiver in receiverStateBySerialNumber.Values)
                            {
                                // Connect USB if  no USB connection is present. This may be due to - client was in Refuse or USB only mode before
                                if (!receiver.IsUsbConnected)
                                {
                                    if (IPAddressEx.TryParse(receiver.Address, out IPAddressEx addressRx) && IPAddressEx.TryParse(networkAddressInUse, out IPAddressEx addressTx))
                                    {
                                        usbController.RequestAcceptConnectionFromRx(receiver.SerialNumber, addressTx, addressRx);
                                        receiver.IsUsbConnected = true;
                                    }
                                    else
                                    {
                                        Log.Error($"Error while parsing address RX={receiver.Address} TX={networkAddressInUse}. Could not accept USB connection.");
                                    }
                                }
                            }

                            break;
                        }
                }
            }

            // Addresses collected from the routing and multicast list changes below, removed in
            // one call at the end.
            List<string> serversToRemove = new List<string>();
            var shouldRemoveFirst = false;
            var shouldForceUpdates = false;

            // Leaving Multicast removes the group addresses of the family matching the transmitter
            // address, the IPv4 list also when the address parses as neither. Leaving Unicast, or
            // the initial -1, removes the addresses of receivers that do not force unicast and
            // forces third-party servers to be rebuilt.
            if (this.routingScheme != routingScheme)
            {
                IEnumerable<string> serversToRemoveFirst;
                if (this.routingScheme == RoutingScheme.Multicast)
                {
                    bool isIpv4 = IPV4Address.TryParse(networkAddressInUse, out int _);
                    bool isIpv6 = IPV6Address.TryParse(networkAddressInUse, out IPV6Address _);

                    serversToRemoveFirst = isIpv4 || !isIpv6 ? multicastAddressesIpv4.ToArray() : multicastAddressesIpv6.ToArray();
                }
                else
                {
                    serversToRemoveFirst = receiverStateBySerialNumber.Values.Where(v => !v.OperationalMode.IsUnicastForced()).Select(v => v.Address);
                    shouldForceUpdates = true;
                }

                serversToRemove.AddRange(serversToRemoveFirst);
                Log.Info($"Routing scheme is now {routingScheme} was {this.routingScheme}.");
                // Updated only after the old value has picked which servers to remove.
                this.routingScheme = routingScheme;
                shouldRemoveFirst = true;
            }

            // An encryption change only forces third-party servers to be rebuilt; receiver servers
            // are not touched here.
            if (this.isStreamEncrypted != isStreamEncrypted)
            {
                shouldForceUpdates = true;
                this.isStreamEncrypted = isStreamEncrypted;
            }

            // Only addresses dropped from a list are removed; newly added ones are picked up by
            // the multicast re-add at the end when the scheme is Multicast.
            if (!multicastAddressesIpv4.SequenceEqual(multicastAddressesIPv4))
            {
                Log.Info($"Multicast addresses now contains {(!multicastAddressesIPv4.IsNullOrEmpty() ? string.Join(",", multicastAddressesIPv4) : "null or empty")} was {(!multicastAddressesIpv4.IsNullOrEmpty() ? string.Join(",", multicastAddressesIpv4) : "null or empty")}.");
                serversToRemove.AddRange(multicastAddressesIpv4.Except(multicastAddressesIPv4));
                this.multicastAddressesIpv4 = multicastAddressesIPv4;
                shouldRemoveFirst = true;
            }

            if (!multicastAddressesIpv6.SequenceEqual(multicastAddressesIPv6))
            {
                Log.Info($"Multicast addresses now contains {(!multicastAddressesIPv6.IsNullOrEmpty() ? string.Join(",", multicastAddressesIPv6) : "null or empty")} was {(!multicastAddressesIpv6.IsNullOrEmpty() ? string.Join(",", multicastAddressesIpv6) : "null or empty")}.");
                serversToRemove.AddRange(multicastAddressesIpv6.Except(multicastAddressesIPv6));
                this.multicastAddressesIpv6 = multicastAddressesIPv6;
                shouldRemoveFirst = true;
            }

            // Every third-party server is removed and forgotten, in the dictionary and in
            // WriterAccess, so each client needs a new CreateUnicastStreamToThirdParty call.
            if (shouldForceUpdates)
            {
                // Needed to force an update of thirdparty servers in case there are already some true unicast and multicast were selected or encryption has changed
                foreach (var connexion in thirdPartyBasePortByIPAddress)
                {
                    foreach (var port in connexion.Value)
                    {
                        mediaController.RequestRemoveUnicastServer(connexion.Key, port);
                        netChannelPortStore.Free(port);
                    }
                }

                // Cleared after the loop, so the dictionary is not changed while it is enumerated.
                thirdPartyBasePortByIPAddress.Clear();

                WriterAccess.Instance.RemoveAllBeginningWith($"Controller.{nameof(ConnectionController)}.{nameof(thirdPartyBasePortByIPAddress)}");
            }

            if (shouldRemoveFirst)
            {
                Log.Info("Remove all servers to complete the update of transmitter settings.");
                // routingScheme here is the parameter, equal to the field by now.
                mediaController.RequestRemoveSpecificServers(serversToRemove);

                if (routingScheme == RoutingScheme.Multicast)
                {
                    // Reads the multicast lists already updated above.
                    mediaController.RequestAddMulticastServers(GetMulticastServers(), 9223, 8809, null);
                }
            }
        }

        /// <summary>
        /// Entering a bandwidth test disconnects every receiver, and ProcessBeginConnectionInternal
        /// refuses new ones until the mode changes again.
        /// </summary>
        private void ProcessUpdateTemporaryOperationalMode(TemporaryOperationalMode tempOperationalMode)
        {
            if (temporaryOperationalMode != tempOperationalMode)
            {
                Log.Info($"Temporary operational mode is now {tempOperationalMode} was {temporaryOperationalMode}.");
                this.temporaryOperationalMode = tempOperationalMode;

                // Disconnect clients for the entire time of the network test
                if (tempOperationalMode == TemporaryOperationalMode.NetworkBandwithTestRunning)
                {
                    foreach (var client in receiverStateBySerialNumber.Values)
                    {
                        ProcessDisconnectInternal(client.SerialNumber, $"Running network bandwidth test");
                    }
                }
            }
        }

        /// <summary>
        /// Any change of interface name or address, including to blank, disconnects all receivers;
        /// USB acceptance and multicast address selection both read networkAddressInUse.
        /// </summary>
        private void ProcessUpdateNetworkSettings(string networkInterface, string address)
        {
            bool shouldUpdate = false;

            if (networkInterfaceNameInUse != networkInterface)
            {
                Log.Info($"[STORY] Network interface used is now {(!string.IsNullOrWhiteSpace(networkInterface) ? networkInterface : "not defined")} was {(!string.IsNullOrWhiteSpace(networkInterfaceNameInUse) ? networkInterfaceNameInUse : "not defined")}");
                networkInterfaceNameInUse = networkInterface;
                shouldUpdate = true;
            }

            if (networkAddressInUse != address)
            {
                Log.Info($"[STORY] IP address of {networkInterface} is now {(!string.IsNullOrWhiteSpace(address) ? address : "not defined")} was {(!string.IsNullOrWhiteSpace(networkAddressInUse) ? networkAddressInUse : "not defined")}");
                networkAddressInUse = address;
                shouldUpdate = true;
            }

            // Each receiver then has to go through BeginConnection again against the new address.
            if (shouldUpdate)
            {
                Log.Info("[STORY] Disconnecting all clients to complete the update of network settings.");
                DisconnectAll("Needed to complete the update of network settings");
            }
        }

        /// <summary>
        /// Multicast without forced unicast gets the shared net channel port 8809, which pairs with
        /// base port 9223 in the completion check. Otherwise a range comes from the store, or -1
        /// when it has none left.
        /// </summary>
        private int GenerateNetChannelPortRange(OperationalMode operationalMode)
        {
            if (routingScheme == RoutingScheme.Multicast && !operationalMode.IsUnicastForced())
            {
                return 8809;
            }

            if (!netChannelPortStore.ObtainRange(out int basePort))
            {
                Log.Error($"Unable to obtain a range of net channel ports.");
                return -1;
            }

            return basePort;
        }

        /// <summary>
        /// Runs outside the queue. For a connection keep-alive it only queues a Disconnect by the
        /// device UUID; any other entry is stopped.
        /// </summary>
        private void KeepAliveTimeoutHandler(KeepAliveInfo keepAliveInfo)
        {
            Log.Debug($"Reached keep-alive Timer limit for {keepAliveInfo}.");

            if (keepAliveInfo.IsConnectionKeepAlive())
            {
                // The device UUID extracted here is passed to the public Disconnect as the
                // receiver serial number.
                string uuid = keepAliveInfo.ExtractDeviceUuid();
                Log.Debug($"[KeepAlive] Disconnect {uuid}.");
                Disconnect(uuid);
            }
            else
            {
                Log.Debug("[KeepAlive] doesn't match our pattern - remove this entry");
                keepAliveController.StopKeepAlive(keepAliveInfo.KeepAliveUuid);
            }
        }

        /// <summary>
        /// Maps list position to multicast group address, taking the IPv4 or IPv6 list by the
        /// family of networkAddressInUse; an address that parses as neither leaves the dictionary
        /// empty. For example, with IPv4 addresses A and B configured on an IPv4 transmitter the
        /// result is {0: A, 1: B}.
        /// </summary>
        private Dictionary<int, string> GetMulticastServers()
        {
            Dictionary<int, string> dictionary = new Dictionary<int, string>(5);

            // Multicast UDP addresses imply the Tx board IP address type
            bool isIpv4 = IPV4Address.TryParse(networkAddressInUse, out int _);
            bool isIpv6 = IPV6Address.TryParse(networkAddressInUse, out IPV6Address _);

            // Add multicast servers
            for (int i = 0; i < multicastAddressesIpv4.Count; ++i)
            {
                if (isIpv4)
                {
                    dictionary[i] = multicastAddressesIpv4[i];
                }
                else if (isIpv6)
                {
                    dictionary[i] = multicastAddressesIpv6[i];
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Checks, in order, a blank client address, Multicast routing, the port index, the base
        /// port range, a free net channel port and a duplicate client and base port pair, stopping
        /// at the first failure with its result. On success it records the base port, takes a net
        /// channel port and asks the media controller for a unicast server on the chosen input. The
        /// finally block sets the caller's event on every path, exceptions included.
        /// </summary>
        private void ProcessThirdPartyUnicastServerCreation(string clientIpAddress, int portIndex, int basePort, AsyncManualResetEvent manualResetEvent, ThirdPartyUnicastResultData resultData)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(clientIpAddress))
                {
                    resultData.Result = new AggregateResult(
                        ResultValue.InvalidParameterValue,
                        nameof(CreateUnicastStreamToThirdParty),
                        $"{nameof(clientIpAddress)} is null, empty or whitespace");
                    return;
                }

                // Third-party streams are refused only under Multicast; the initial unset scheme
                // passes this check.
                if (routingScheme == RoutingScheme.Multicast)
                {
                    resultData.Result = new AggregateResult(
                        ResultValue.PipelineError,
                        nameof(ProcessThirdPartyUnicastServerCreation),
                        $"Transmitter is streaming multicast");
                    return;
                }

                // Valid indexes run from 0 to inputsCount - 1; with two inputs, 0 and 1 pass and 2
                // returns NotFound.
                if (portIndex < 0 || portIndex >= inputsCount)
                {
                    resultData.Result = new AggregateResult(
                        ResultValue.NotFound,
                        nameof(ProcessThirdPartyUnicastServerCreation),
                        $"Port index must be between 0 and {inputsCount - 1}");
                    return;
                }

                // Both bounds are inclusive: 1024 and 65535 pass, 1023 and 65536 fail.
                if (basePort < 1024 || basePort > 65535)
                {
                    resultData.Result = new AggregateResult(
                        ResultValue.InvalidParameter,
                        nameof(CreateUnicastStreamToThirdParty),
                        $"Base port must be between 1024 and {ushort.MaxValue}");
                    return;
                }

                // Checked before anything is recorded; Obtain below still handles a failure.
                if (!netChannelPortStore.IsPortAvailable())
                {
                    resultData.Result = new AggregateResult(
                        ResultValue.ErrorInvalidOperation,
                        nameof(ProcessThirdPartyUnicastServerCreation),
                        $"Ports exhausted - no port for net channel to assign to client at address {clientIpAddress} with base port {basePort}.");
                    return;
                }

                // Test if the connection already exists
                if (thirdPartyBasePortByIPAddress.TryGetValue(clientIpAddress, out HashSet<int> basePortHashSet) && basePortHashSet?.Contains(basePort) == true)
                {
                    // Same client and base port already has a server; nothing is changed.
                    string message = $"Already added server for client at address {clientIpAddress} and base port {basePort}";
                    Log.Error(message);
                    resultData.Result = new AggregateResult(
                        ResultValue.PipelineError,
                        nameof(ProcessThirdPartyUnicastServerCreation),
                        message);
                    return;
                }

                StreamingParameters streamParameters = null;

                // Else add the server to our list
                if (basePortHashSet == null)
                {
                    // A new set only for a client without one; an existing set keeps its other
                    // base ports.
                    basePortHashSet = new HashSet<int>();
                }

                // Recorded before the port is obtained; if Obtain fails below, the base port is
                // taken back out of the set.
                basePortHashSet.Add(basePort);
                thirdPartyBasePortByIPAddress[clientIpAddress] = basePortHashSet;
                // Mirrored under a key ending in the client address in brackets.
                WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(thirdPartyBasePortByIPAddress)}.[{clientIpAddress}]", basePortHashSet);

                Log.Info($"Cache contains the following known base ports {string.Join(",", basePortHashSet)} for client {clientIpAddress}");

                if (!netChannelPortStore.Obtain(out int assignedNetChannelPort))
                {
                    basePortHashSet.Remove(basePort);
                    string message = $"Unable to obtain a free net channel port for client at address {clientIpAddress} and base port {basePort}";
                    Log.Error(message);
                    resultData.Result = new AggregateResult(
                        ResultValue.PipelineError,
                        nameof(ProcessThirdPartyUnicastServerCreation),
                        message);
                    return;
                }

                // Congestion control is disabled for third-party clients, and no streaming
                // parameters are given.
                mediaController.RequestAddUnicastServerOnSpecificInput(
                    portIndex,
                    clientIpAddress,
                    basePort,
                    assignedNetChannelPort,
                    true,
                    streamParameters,
                    NetworkCongestionControlLevel.Disabled);

                // Set only on success; every earlier return leaves the default 0.
                resultData.AssignedNetChannelPort = assignedNetChannelPort;
                resultData.Result = new AggregateResult(ResultValue.Ok, nameof(ProcessThirdPartyUnicastServerCreation));
            }
            finally
            {
                manualResetEvent?.Set();
            }
        }

        /// <summary>
        /// Runs when the media controller reports that it destroyed a server on its own. The base
        /// port leaves its client's set, the client entry goes when the set empties, and the net
        /// channel port returns to the store; for an unknown client nothing is freed.
        /// </summary>
        private void ProcessAutomaticServerDestruction(string clientIpAddress, int basePort, int netChannelPort)
        {
            // Let's us remove it from the cache the server was destroyed
            if (thirdPartyBasePortByIPAddress.TryGetValue(clientIpAddress, out HashSet<int> basePortHashSet))
            {
                // Remove the base port from the list
                basePortHashSet.Remove(basePort);
                // An empty set removes the client, so the lookups in this class only find clients
                // with at least one base port.
                if (basePortHashSet.Count == 0)
                {
                    // We we reached zero base port for this client we remove it from the dictionary
                    thirdPartyBasePortByIPAddress.Remove(clientIpAddress);
                    WriterAccess.Instance.Remove($"Controller.{nameof(ConnectionController)}.{nameof(thirdPartyBasePortByIPAddress)}.[{clientIpAddress}]");

                    Log.Info($"Removed client {clientIpAddress} from cache");
                }
                else
                {
                    // We're removing a base port only
                    Log.Info($"Cache now contains the following known base ports {string.Join(",", basePortHashSet)} for client {clientIpAddress} after removal of base port {basePort}");
                }

                // We free the net channel port used by the client
                netChannelPortStore.Free(netChannelPort);
            }
            else
            {
                Log.Info($"Client {clientIpAddress} with base port {basePort} not found in cache");
            }
        }

        private void ProcessUpdateConnectionNetworkControlCongestionLevel(string receiverSerialNumber, NetworkCongestionControlLevel level)
        {
            // Proceeds only for a known receiver with a different level; the server and, for the
            // master, the back channel then take the new level.
            if (receiverStateBySerialNumber.TryGetValue(receiverSerialNumber, out ClientConnectionState existing)
                && existing.NetworkCongestionControlLevel != level)
            {
                Log.Info($"Updating unit {receiverSerialNumber} the level of network congestion to {level} was {existing.NetworkCongestionControlLevel}, " +
                    $"unit is {GetMasterGuestText(existing.IsMaster)}");
                existing.NetworkCongestionControlLevel = level;

                ApplyConnectionToServer(existing);
            }
            else
            {
                Log.Warn($"Unit {receiverSerialNumber} not found or value not changed.");
            }
        }

        private void ProcessUpdateReduceOverInternetOptimizations(string receiverSerialNumber, bool reduceOverInternetOptimizations)
        {
            if (receiverStateBySerialNumber.TryGetValue(receiverSerialNumber, out ClientConnectionState existing))
            {
                // Same value: logged and nothing reapplied.
                if (existing.ReduceOverInternetOptimizations != reduceOverInternetOptimizations)
                    {
                    Log.Info($"Updating for unit {receiverSerialNumber} the value of {nameof(existing.ReduceOverInternetOptimizations)} to {reduceOverInternetOptimizations} was {existing.ReduceOverInternetOptimizations}, " +
                        $"unit is {GetMasterGuestText(existing.IsMaster)}");
                   existing.ReduceOverInternetOptimizations = reduceOverInternetOptimizations;

                   ApplyConnectionToServer(existing);
                }
                else
                {
                    Log.Info($"Updated value {reduceOverInternetOptimizations} is the same as the current value {existing.ReduceOverInternetOptimizations} for {receiverSerialNumber}.");
                }
            }
            else
            {
                Log.Warn($"Unit {receiverSerialNumber} not found in connected receivers.");
            }
        }

        /// <summary>
        /// Tracks third-party net clients so listeners see one guest entry per client name within
        /// each IP, however many connections it opens. Connect raises the count and signals a
        /// connected entry only on the first; Disconnect lowers it and signals a disconnected entry
        /// only when it reaches zero. For example, two connects then two disconnects from one name
        /// give counts 1, 2, 1, 0 and exactly two signals.
        /// </summary>
        private void ProcessNetClientConnectionState(ulong moduleHandle, NetClientConnectionState clientConnectionState, string clientIPaddress, string clientName)
        {
            // Events without a client name are dropped.
            if (string.IsNullOrEmpty(clientName))
            {
                Log.Info($"clientName is null or empty. Won't display guest information.");
                return;
            }

            // Let's make sure we don't display an entry if for some reason it's the same as one of the RX connection data, we don't display ourselves either
            if (receiverStateBySerialNumber.ContainsKey(clientName) // this is an RX connections information - not needed
                || clientName.EndsWith("-Extio3DeviceClient")) // This is ourselves - not needed
            {
                return;
            }

            // A missing IP gets a fresh dictionary, which is stored back only on a connect or a
            // non-final disconnect.
            if (!thirdPartyConnectionCountByIP.TryGetValue(clientIPaddress, out var clientCountByClientName))
            {
                clientCountByClientName = new Dictionary<string, int>();
            }

            // Stays null unless a count crosses between zero and one, so most events signal
            // nothing.
            ConnectionState externalEntryPosted = null;

            if (clientConnectionState == NetClientConnectionState.Connect)
            {
                // We need to check if the upper layer module is still valid, we've seen cases where an external application can quickly
                // destroy the the module and recreate thus the connection state event can be lost due to the former destruction
                var moduleHandlesInUse = mediaController.GetNetServerModuleHandles();
                // A connect whose module handle is no longer in use is dropped without counting.
                if (!moduleHandlesInUse.Contains(moduleHandle))
                {
                    return;
                }

                if (!clientCountByClientName.TryGetValue(clientName, out var connectionCount))
                {
                    externalEntryPosted = new ConnectionState(clientName)
                    {
                        FriendlyName = clientName,
                        IsConnected = true,
                        IsMaster = false,
                        UserName = clientName
                    };
                }

                // connectionCount is 0 when the name was absent, so the first connect stores 1.
                clientCountByClientName[clientName] = ++connectionCount;
                Log.Debug($"Adding connection of {clientName}, {connectionCount} client(s) present.");

                thirdPartyConnectionCountByIP[clientIPaddress] = clientCountByClientName;
            }
            else if (clientConnectionState == NetClientConnectionState.Disconnect)
            {
                // A disconnect for a name with no count is ignored.
                if (clientCountByClientName.TryGetValue(clientName, out int connectionCount))
                {
                    --connectionCount;
                    Log.Debug($"Removing connection of {clientName}, {connectionCount} client(s) remaining.");

                    // Still above zero: store the lower count back, no signal.
                    if (connectionCount > 0)
                    {
                        clientCountByClientName[clientName] = connectionCount;
                        thirdPartyConnectionCountByIP[clientIPaddress] = clientCountByClientName;
                    }
                    else
                    {
                        // Last connection for the name: remove it, drop the IP entry when no names
                        // are left, and signal a disconnected guest entry.
                        clientCountByClientName.Remove(clientName);
                        if (!clientCountByClientName.Any())
                            thirdPartyConnectionCountByIP.Remove(clientIPaddress);

                        externalEntryPosted = new ConnectionState(clientName)
                        {
                            FriendlyName = clientName,
                            IsConnected = false,
                            IsMaster = false,
                            UserName = clientName
                        };
                    }
                }
            }

            if (externalEntryPosted != null)
            {
                SignalBaseChanges(externalEntryPosted);
            }
        }

        #endregion Private Methods

        #region Public Event Handlers

        public void CommonSettingsChangedHandler(object sender, EventArgs e)
        {
            // Only AllowedUnits is taken from the common settings.
            AddAction(new UpdateCommonSettingsAction((e as EventArgs<CommonSettings>).Value.AllowedUnits));
        }

        public void TxSettingsChangedHandler(object sender, EventArgs<TxSettings> e)
        {
            // The whole settings snapshot is queued; ProcessUpdateTxSettings compares each part
            // with the current values.
            AddAction(new UpdateTransmitterSettingsAction(e.Value.RoutingScheme, e.Value.GuestConstraint, e.Value.MulticastAddresses, e.Value.MulticastAddressesIPv6, e.Value.IsStreamEncrypted));
        }

        public void CommonInformationChangedHandler(object sender, EventArgs e)
        {
            // Only TemporaryOperationalMode is taken from the common information.
            AddAction(new UpdateTransmitterTemporaryOperationalModeAction((e as EventArgs<CommonInformation>).Value.TemporaryOperationalMode));
        }

        public void NetworkChangedHandler(object sender, EventArgs e)
        {
            // Other argument types are ignored; the interface ID and the chosen IP address travel
            // in an UpdateNetworkAction.
            if (e is EventArgs<CompleteEthernetInterface> eventArgsCompleteEthernet)
            {
                EthernetInterface currentEthernetInterface = eventArgsCompleteEthernet.Value?.CurrentEthernetInterface;

                string ipAddressToUse = currentEthernetInterface.GetIPAddressToUse();
                AddAction(new UpdateNetworkAction(currentEthernetInterface?.InterfaceID, ipAddressToUse));
            }
        }

        public void NetClientConnectionChangedHandler(object sender, EventArgs e)
        {
            if (e is XMSLNetClientConnectionEventArgs eventArgsNetClientConnection)
            {
                // Only queued; ProcessNetClientConnectionState filters and counts when the action
                // is consumed.
                AddAction(new NetClientConnectionChangedAction(eventArgsNetClientConnection.ModuleHandle, eventArgsNetClientConnection.ConnectionState, eventArgsNetClientConnection.IPaddress, eventArgsNetClientConnection.Name));
            }
        }

        private void ServerAutomaticallyDestroyedHandler(object sender, ServerAutomaticallyDestroyedEventArgs e)
        {
            AddAction(new ServerAutomaticallyDestroyedAction(e.TargetIPAddress, e.BasePort, e.NetChannelPort));
        }

        #endregion Public Event Handlers

        #region ControllerBase virtual implementation

        /// <summary>
        /// Dispatches each dequeued action to its Process method by type, after writing the current
        /// queue length to WriterAccess; an unknown action is logged and dropped.
        /// </summary>
        protected override void ProcessConsumption(ReactiveQueueEntry<BaseAction<TxConnectionPriority>> entry)
        {
            WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.QueueCount", Queue.Count);

            switch (entry.Value)
            {
                // Connection actions change the receiver dictionary directly; settings, mode and
                // network actions may also disconnect receivers as a side effect.
                case BeginConnectAction ca:
                    ProcessBeginConnectionInternal(ca.ConnectionState);
                    break;

                case EndConnectAction ec:
                    ProcessCompleteConnectionInternal(ec.SerialNumber, ec.Address, ec.WaitHandle, ec.ConnectionData);
                    break;

                case DisconnectAction da:
                    ProcessDisconnectInternal(da.SerialNumber);
                    break;

                case BackChannelAction ba:
                    ProcessUpdateConnectionBackchannel(ba.SerialNumber, ba.IsConnected);
                    break;

                case UpdateCommonSettingsAction ua:
                    ProcessUpdateCommonSettings(ua.AllowedUnits);
                    break;

                case UpdateTransmitterSettingsAction ua:
                    ProcessUpdateTxSettings(ua.RoutingScheme, ua.GuestConstraint, ua.MulticastAddressesIPv4, ua.MulticastAddressesIPv6, ua.IsStreamEncrypted);
                    break;

                case UpdateTransmitterTemporaryOperationalModeAction ua:
                    ProcessUpdateTemporaryOperationalMode(ua.TemporaryOperationalMode);
                    break;

                case UpdateNetworkAction ua:
                    ProcessUpdateNetworkSettings(ua.NetworkInterface, ua.Address);
                    break;

                case UpdateFriendlyNameAction ua:
                    ProcessUpdateConnectionFriendlyName(ua.SerialNumber, ua.FriendlyName);
                    break;

                case UpdateEdidAction ua:
                    ProcessUpdateConnectionEdid(ua.SerialNumber, ua.EdidSettingsByOutputIndex);
                    break;

                case UpdateRs232Action ua:
                    ProcessUpdateConnectionRS232(ua.SerialNumber, ua.IsRS232Enabled);
                    break;

                case UpdateDecimationAction ua:
                    ProcessUpdateConnectionDecimation(ua.SerialNumber, ua.IsDecimationEnabled);
                    break;

                case ThirdPartyUnicastServerAction ts:
                    ProcessThirdPartyUnicastServerCreation(ts.ClientIpAddress, ts.PortIndex, ts.BasePort, ts.ManualResetEvent, ts.ResultData);
                    break;

                case ServerAutomaticallyDestroyedAction sd:
                    ProcessAutomaticServerDestruction(sd.ClientIpAddress, sd.BasePort, sd.NetChannelPort);
                    break;

                case UpdateCongestionControlAction ca:
                    ProcessUpdateConnectionNetworkControlCongestionLevel(ca.SerialNumber, ca.Level);
                    break;

                case UpdateReduceOverInternetOptimizations ua:
                    ProcessUpdateReduceOverInternetOptimizations(ua.SerialNumber, ua.ReduceOverInternetOptimizations);
                    break;

                case NetClientConnectionChangedAction na:
                    ProcessNetClientConnectionState(na.ModuleHandle, na.ConnectionState, na.IPaddress, na.Name);
                    break;

                default:
                    Log.Error($"Action {entry} is unknown and is ignored.");
                    break;
            }
        }

        /// <summary>
        /// Enqueues with the priority fixed by the action's constructor and publishes the new queue
        /// length, as ProcessConsumption does on each dequeue.
        /// </summary>
        private void AddAction(BaseAction<TxConnectionPriority> action)
        {
            // Common pattern - push the action to the queue
            Queue.EnqueueItem(action, action.PriorityInQueue);
            WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.QueueCount", Queue.Count);
        }

        #endregion ControllerBase virtual implementation

        #region Nested Type: Internal classes

        /// <summary>
        /// Result holder shared between CompleteConnection and ProcessCompleteConnectionInternal;
        /// written on the processing side and read by the caller only after the wait handle is set.
        /// </summary>
        internal class CompletionConnectionData
        {
            public bool IsConnectedAsGuest { get; set; }
            public bool IsDataFound { get; set; }
            public ConnectionDataError ConnectionDataError { get; set; }
            public bool ConnectionRefused { get; set; }
            internal ConnectionRefusedSource ConnectionRefusedSource { get; set; }
            /// <summary>
            /// Starts at -1, the same value CompleteConnection puts in its output before waiting.
            /// </summary>
            public int NetChannelBasePort { get; set; } = -1;
        }

        /// <summary>
        /// Queued at Connection priority. Its match values are a string of serial number and type
        /// name, no specific reference, and an int value of 0.
        /// </summary>
        internal class BeginConnectAction : BaseAction<TxConnectionPriority>, IMatchProperty, IMatchIntProperty, IMatchStringProperty
        {
            public BeginConnectAction(ClientConnectionState connectionState) : base(TxConnectionPriority.Connection)
            {
                ConnectionState = connectionState;
            }

            public ClientConnectionState ConnectionState { get; }
            public string StringValue { get => $"{ConnectionState?.SerialNumber}_{GetType()}"; }
            public bool SpecificReferenceUsed { get => false; set { } }
            public object SpecificReference { get => null; set { } }
            public int IntValue { get => 0; }
        }

        /// <summary>
        /// Connection priority with the same match values as BeginConnectAction, the serial number
        /// taken directly.
        /// </summary>
        internal class DisconnectAction : BaseAction<TxConnectionPriority>, IMatchProperty, IMatchIntProperty, IMatchStringProperty
        {
            public DisconnectAction(string receiverSerialNumber) : base(TxConnectionPriority.Connection)
            {
                SerialNumber = receiverSerialNumber;
            }

            public string SerialNumber { get; }
            public string StringValue { get => $"{SerialNumber}_{GetType()}"; }
            public bool SpecificReferenceUsed { get => false; set { } }
            public object SpecificReference { get => null; set { } }
            public int IntValue { get => 0; }
        }

        /// <summary>
        /// Carries the caller's wait handle and result holder to ProcessCompleteConnectionInternal,
        /// at Connection priority.
        /// </summary>
        internal class EndConnectAction : BaseAction<TxConnectionPriority>, IMatchProperty, IMatchIntProperty, IMatchStringProperty
        {
            public EndConnectAction(string receiverSerialNumber, string receiverIpAddress, ManualResetEvent waitHandle, CompletionConnectionData completionConnectionData) : base(TxConnectionPriority.Connection)
            {
                SerialNumber = receiverSerialNumber;
                Address = receiverIpAddress;
                WaitHandle = waitHandle;
                ConnectionData = completionConnectionData;
            }

            public string SerialNumber { get; }
            public string Address { get; }
            public EventWaitHandle WaitHandle { get; }
            public CompletionConnectionData ConnectionData { get; }
            public string StringValue { get => $"{SerialNumber}_{GetType()}"; }
            public bool SpecificReferenceUsed { get => false; set { } }
            public object SpecificReference { get => null; set { } }
            public int IntValue { get => 0; }
        }

        /// <summary>
        /// Carries the new allowed-unit set to ProcessUpdateCommonSettings at CommonSettings
        /// priority.
        /// </summary>
        internal class UpdateCommonSettingsAction : BaseAction<TxConnectionPriority>
        {
            public UpdateCommonSettingsAction(HashSet<string> allowedUnits) : base(TxConnectionPriority.CommonSettings)
            {
                AllowedUnits = allowedUnits;
            }

            public HashSet<string> AllowedUnits { get; }
        }

        /// <summary>
        /// Carries the transmitter settings snapshot at TxSettings priority.
        /// </summary>
        internal class UpdateTransmitterSettingsAction : BaseAction<TxConnectionPriority>
        {
            public UpdateTransmitterSettingsAction(RoutingScheme routingScheme, GuestConnectionConstraint guestConstraint, List<string> multicastAddressesIPv4, List<string> multicastAddressesIPv6, bool isStreamEncrypted) :
                base(TxConnectionPriority.TxSettings)
            {
                RoutingScheme = routingScheme;
                GuestConstraint = guestConstraint;
                MulticastAddressesIPv4 = multicastAddressesIPv4;
                MulticastAddressesIPv6 = multicastAddressesIPv6;
                IsStreamEncrypted = isStreamEncrypted;
            }

            public RoutingScheme RoutingScheme { get; }
            public GuestConnectionConstraint GuestConstraint { get; }
            public List<string> MulticastAddressesIPv4 { get; }
            public List<string> MulticastAddressesIPv6 { get; }
            public bool IsStreamEncrypted { get; }
        }

        /// <summary>
        /// Carries the temporary mode at CommonInformation priority.
        /// </summary>
        internal class UpdateTransmitterTemporaryOperationalModeAction : BaseAction<TxConnectionPriority>
        {
            public UpdateTransmitterTemporaryOperationalModeAction(TemporaryOperationalMode tempMode) :
                base(TxConnectionPriority.CommonInformation)
            {
                TemporaryOperationalMode = tempMode;
            }

            public TemporaryOperationalMode TemporaryOperationalMode { get; }
        }

        /// <summary>
        /// Carries the interface ID and the address at NetworkSettings priority; either may be
        /// null.
        /// </summary>
        internal class UpdateNetworkAction : BaseAction<TxConnectionPriority>
        {
            public UpdateNetworkAction(string interfaceId, string address) : base(TxConnectionPriority.NetworkSettings)
            {
                NetworkInterface = interfaceId;
                Address = address;
            }

            public string NetworkInterface { get; }
            public string Address { get; }
        }

        /// <summary>
        /// Update actions use UpdateConnection priority and a StringValue of serial number followed
        /// by the type name, so each receiver and action kind gives its own string.
        /// </summary>
        internal class UpdateEdidAction : BaseAction<TxConnectionPriority>, IMatchStringProperty
        {
            public UpdateEdidAction(string receiverSerialNumber, Dictionary<int, EdidSettings> edidSettingsByOutputIndex) :
                base(TxConnectionPriority.UpdateConnection)
            {
                SerialNumber = receiverSerialNumber;
                EdidSettingsByOutputIndex = edidSettingsByOutputIndex;
                StringValue = SerialNumber + GetType().ToString();
            }

            public string SerialNumber { get; }
            public Dictionary<int, EdidSettings> EdidSettingsByOutputIndex { get; }
            public string StringValue { get; }
        }

        internal class UpdateFriendlyNameAction : BaseAction<TxConnectionPriority>, IMatchStringProperty
        {
            public UpdateFriendlyNameAction(string receiverSerialNumber, string friendlyName) :
                base(TxConnectionPriority.UpdateConnection)
            {
                SerialNumber = receiverSerialNumber;
                FriendlyName = friendlyName;
                StringValue = SerialNumber + GetType().ToString();
            }

            public string SerialNumber { get; }
            public string FriendlyName { get; }
            public string StringValue { get; }
        }

        internal class UpdateRs232Action : BaseAction<TxConnectionPriority>, IMatchStringProperty
        {
            public UpdateRs232Action(string receiverSerialNumber, bool isRS232Enabled) :
                base(TxConnectionPriority.UpdateConnection)
            {
                SerialNumber = receiverSerialNumber;
                IsRS232Enabled = isRS232Enabled;
                StringValue = SerialNumber + GetType().ToString();
            }

            public string SerialNumber { get; }
            public bool IsRS232Enabled { get; }
            public string StringValue { get; }
        }

        internal class UpdateDecimationAction : BaseAction<TxConnectionPriority>, IMatchStringProperty
        {
            public UpdateDecimationAction(string receiverSerialNumber, bool enableCaptureDecimationForClient) :
                base(TxConnectionPriority.UpdateConnection)
            {
                SerialNumber = receiverSerialNumber;
                IsDecimationEnabled = enableCaptureDecimationForClient;
                StringValue = SerialNumber + GetType().ToString();
            }

            public string SerialNumber { get; }
            public bool IsDecimationEnabled { get; }
            public string StringValue { get; }
        }

        /// <summary>
        /// Unlike the other string-matched actions, StringValue is only the serial number, so start
        /// and stop requests for one receiver give equal strings.
        /// </summary>
        internal class BackChannelAction : BaseAction<TxConnectionPriority>, IMatchStringProperty
        {
            public BackChannelAction(string receiverSerialNumber, bool isConnected) :
              base(TxConnectionPriority.BackChannel)
            {
                SerialNumber = receiverSerialNumber;
                IsConnected = isConnected;
            }
            public string SerialNumber { get; }
            public bool IsConnected { get; }
            public string StringValue { get => SerialNumber; }
        }

        internal class UpdateCongestionControlAction : BaseAction<TxConnectionPriority>, IMatchStringProperty
        {
            public UpdateCongestionControlAction(string receiverSerialNumber, NetworkCongestionControlLevel level) :
                base(TxConnectionPriority.UpdateConnection)
            {
                SerialNumber = receiverSerialNumber;
                Level = level;
                StringValue = SerialNumber + GetType().ToString();
            }

            public string SerialNumber { get; }
            public NetworkCongestionControlLevel Level { get; }
            public string StringValue { get; }
        }

        /// <summary>
        /// Carries the caller's event and result holder, which
        /// ProcessThirdPartyUnicastServerCreation fills and signals.
        /// </summary>
        internal class ThirdPartyUnicastServerAction : BaseAction<TxConnectionPriority>
        {
            public ThirdPartyUnicastServerAction(string clientIpAddress, int portIndex, int basePort, AsyncManualResetEvent manualResetEvent, ThirdPartyUnicastResultData resultData) :
                base(TxConnectionPriority.ThirdPartyServer)
            {
                ClientIpAddress = clientIpAddress;
                PortIndex = portIndex;
                BasePort = basePort;
                ManualResetEvent = manualResetEvent;
                ResultData = resultData;
            }


            public string ClientIpAddress { get; }
            public int PortIndex { get; }
            public int BasePort { get; }
            public AsyncManualResetEvent ManualResetEvent { get; }
            public ThirdPartyUnicastResultData ResultData { get; }
        }

        /// <summary>
        /// Result stays null until processing sets it; AssignedNetChannelPort is set only on
        /// success.
        /// </summary>
        internal class ThirdPartyUnicastResultData
        {
            public AggregateResult Result { get; set; }
            public int AssignedNetChannelPort { get; set; }
        }

        /// <summary>
        /// Queued from the media controller's event with the destroyed server's client address,
        /// base port and net channel port.
        /// </summary>
        internal class ServerAutomaticallyDestroyedAction : BaseAction<TxConnectionPriority>
        {
            public ServerAutomaticallyDestroyedAction(string clientIpAddress, int basePort, int netChannelPort) :
                base(TxConnectionPriority.ServerAutomaticallyDestroyed)
            {
                ClientIpAddress = clientIpAddress;
                BasePort = basePort;
                NetChannelPort = netChannelPort;
            }

            public string ClientIpAddress { get; }
            public int BasePort { get; }
            public int NetChannelPort { get; }
        }

        internal class UpdateReduceOverInternetOptimizations : BaseAction<TxConnectionPriority>, IMatchStringProperty
        {
            public UpdateReduceOverInternetOptimizations(string receiverSerialNumber, bool reduceOverInternetOptimizations) :
                base(TxConnectionPriority.UpdateConnection)
            {
                SerialNumber = receiverSerialNumber;
                ReduceOverInternetOptimizations = reduceOverInternetOptimizations;
                StringValue = SerialNumber + GetType().ToString();
            }

            public string SerialNumber { get; }
            public bool ReduceOverInternetOptimizations { get; }
            public string StringValue { get; }
        }

        /// <summary>
        /// Carries one net client connect or disconnect event, with the module handle checked on
        /// connect.
        /// </summary>
        internal class NetClientConnectionChangedAction : BaseAction<TxConnectionPriority>
        {
            public NetClientConnectionChangedAction(ulong moduleHandle, NetClientConnectionState connectionState, string clientIPaddress, string clientName) :
                base(TxConnectionPriority.NetClientConnection)
            {
                ModuleHandle = moduleHandle;
                ConnectionState = connectionState;
                IPaddress = clientIPaddress;
                Name = clientName;
            }

            public ulong ModuleHandle { get; }
            public NetClientConnectionState ConnectionState { get; }
            public string IPaddress { get; }
            public string Name { get; }
        }

        #endregion Nested Type: Internal classes
    }
}
