/*
 * Drives this receiver's connections to transmitters and aggregations through one prioritised
 * queue. Event handlers and connect/disconnect calls hand their work to the queue, and
 * ProcessConsumption sends each item, by its runtime type, to a Process method that changes the
 * controller's state. Connect builds a Connection from a ConnectionItem.
 * CompleteConnectionParametersAndConnectCore then begins and completes the transmitter sessions
 * kept in establishedConnectionServerStateByUuids, and the result goes to the media, USB and
 * RS-232 controllers; Disconnect and DisestablishTxToConformToConnection undo this. Settings,
 * network, user and item events rebuild the live connection through UpdateCurrentConnection, which
 * drops it and queues an auto-connect when it can no longer be made. The connected id is saved to
 * a file for later restore, and a timer keeps checking that every connectable transmitter still
 * has a session.
 */
namespace Solnerel.Rx;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppAndDevice;
using FrameworkHelper;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using KVMClient;
using Nito.AsyncEx;
using ServiceStack;
using Utilities.Device;
using Utilities.Internal.Shared;
using SyscallNative = Mono.Unix.Native.Syscall;

/// <summary>
/// Queue items are plain objects ordered by RxConnectionPriority. ConnectionStateData is the
/// snapshot published through SignalBaseChanges whenever the connected id, name, mapping or guest
/// state changes.
/// </summary>
public class ConnectionController : ControllerBase<ConnectionStateData, RxConnectionPriority, object>, IConnectionController, IConnectionControllerEvents,
    IRxConnectionControllerClient, IConnectionControllerRemoteClient, IConnectionControllerLocalClient, IController, IDisposable, IDeviceEvent,
    IHardwareMalfunctionOccuredClient
{
    /// <summary>
    /// Restore-file path used while remoteTransmitterSelectionOnly is set.
    /// RetrieveConnectionFilePath checks it before any per-user file, so in remote-only mode all
    /// users share one saved connection.
    /// </summary>
    private const string ItemToAutoConnectFile = "/rw/config/Solnerel.ConnectedTransmitter.settings";
    /// <summary>
    /// Holds a text dump of the last CompleteConnectionParameters, or a no-connection line.
    /// WriteCurrentConnectionFile rewrites it after each connect, update and disconnect.
    /// </summary>
    private const string CurrentConnectionParametersFile = "/tmp/current_connection_parameters";
    /// <summary>
    /// Per-user restore file name; ProcessAuthenticatedUserChanged joins it to the logged-in user's
    /// folder.
    /// </summary>
    private const string UserConnectedItemToRestoreFileName = "Solnerel.ConnectedItem.settings";
    /// <summary>
    /// Second line of the restore file, written only by ProcessSaveConnectionOnHwMalfunction.
    /// RestoreConnectedItem treats it as a demand to auto-connect even with autoReconnect off, and
    /// then deletes the file so the demand applies once.
    /// </summary>
    private const string ForceAutoConnectTextIndicator = "FAC";

    /// <summary>
    /// CreateConnectionInformation looks for this value in GuestInfo.AllConnected to tell whether
    /// this receiver is already listed among a transmitter's connected receivers.
    /// </summary>
    private readonly string serialNumber;
    /// <summary>
    /// Passed with every FilterEdids request in ApplyEdidFiltering.
    /// </summary>
    private readonly int decodeBudget;
    private readonly Types.DetailedDeviceType detailedDeviceType;
    /// <summary>
    /// Supplies the HDCP-enabled flag, the session handle for the KSV link calls, and the EDID
    /// filtering and replication used for aggregations.
    /// </summary>
    private readonly LowLevelFrontEnd lowLevelFrontEnd;

    private readonly IAVController mediaController;
    private readonly IRS232Controller rs232Controller;
    private readonly IBondingController bondingController;
    private readonly IUsbControllerClient usbController;
    /// <summary>
    /// Carries every request sent to transmitters: begin, complete and disestablish of sessions,
    /// plus EDID, decimation, congestion, bandwidth, RS-232, time, mirror and audio back-channel
    /// updates.
    /// </summary>
    private readonly Interfaces.IActionOnTxClient actionOnTxClient;
    private readonly IConnectableItemControllerClient connectableItemControllerClient;

    /// <summary>
    /// Fallback per-transmitter settings, sized from the device's video I/O count. They are used
    /// wherever connectionSettingsByTransmitters has no entry for a transmitter uuid.
    /// </summary>
    private readonly Types.ConnectionSettings defaultConnectionSettings;
    /// <summary>
    /// Hands out base ports for new transmitter sessions. Each path that drops a session frees its
    /// BasePortLowerBound here so the port can be reused.
    /// </summary>
    private readonly BasePortStore basePortStore = new BasePortStore();

    /// <summary>
    /// Every known connectable item, transmitter or aggregation, keyed by id. Entries change only
    /// through the item-collection queue items. The connected item must stay here while it is
    /// connected, because UpdateCurrentConnection reads it with the indexer.
    /// </summary>
    private readonly Dictionary<string, ConnectionItem> connectionItemByUuid = new Dictionary<string, ConnectionItem>();
    /// <summary>
    /// Transmitter session state keyed by transmitter uuid and kept across connections, so a
    /// transmitter that the next connection still uses keeps its session. A state is created after
    /// BeginTxConnection, completed as accepted or refused, and removed when disestablished. The
    /// periodic check treats a missing entry for a connectable transmitter as a lost session.
    /// </summary>
    private readonly Dictionary<string, EstablishedConnectionState> establishedConnectionServerStateByUuids =
        new Dictionary<string, EstablishedConnectionState>(5);
    
    /// <summary>
    /// Video-capable outputs, their HDCP capability and audio-only inputs, all by port index.
    /// ProcessCommonInformationChanged replaces these as whole lists, and they are passed to every
    /// CreateConnection call.
    /// </summary>
    SortedList<int, Types.OutputInformation> digitalOutputsByPortIndex = new SortedList<int, Types.OutputInformation>();
    SortedList<int, Types.AudioInputInformation> audioInputsByPortIndex = new SortedList<int, Types.AudioInputInformation>(2);
    SortedList<int, bool> hdcpCapabilityByPortIndex = new SortedList<int, bool>(4);
    /// <summary>
    /// Per-transmitter settings from RxSettings. They supply the connection method and the allowed
    /// output indexes; defaultConnectionSettings stands in when a uuid is missing.
    /// </summary>
    Dictionary<string, Types.ConnectionSettings> connectionSettingsByTransmitters = new Dictionary<string, Types.ConnectionSettings>();
    
    /// <summary>
    /// Queues the periodic session check every PeriodicInterval; Dispose releases it.
    /// </summary>
    private readonly Utilities.Device.SharedTimer periodicProcessingTimer;
    private static readonly TimeSpan PeriodicInterval = TimeSpan.FromSeconds(5);

    private bool isDisposed;

    /// <summary>
    /// The authenticated user's credentials and the path of their restore file. It is default when
    /// nobody is logged in, which makes IsConnectionRequirementValid refuse every connect and,
    /// outside remote-only mode, makes RetrieveConnectionFilePath return null.
    /// </summary>
    private (KVMClient.Credentials credentials, string userConnectedItemToRestoreFile) currentUserState;
    /// <summary>
    /// Null while disconnected. Connect and UpdateCurrentConnection keep the old value until
    /// CompleteConnectionParametersAndConnectCore has run, because that method compares the new
    /// connection against it.
    /// </summary>
    private Connection currentConnection;
    
    /// <summary>
    /// Fed by three sources: RxSettings owns the display, audio and RS-232 fields,
    /// UsbXmslInformation owns the hotkey flag and CommonSettings owns the HDCP flag. Whichever of
    /// these events comes first seeds defaults for the fields it does not own.
    /// </summary>
    private ReceiverConnectionSettings receiverConnectionSettings;
    private Types.OperationalMode operationalMode;
    private string localIpAddressInUse;
    private string friendlyName;
    private bool usbUseHotkeyToSwitchUsbFocus;
    /// <summary>
    /// When set, local connect and disconnect requests are refused and the restore file becomes
    /// ItemToAutoConnectFile.
    /// </summary>
    private bool remoteTransmitterSelectionOnly;
    /// <summary>
    /// Taken from RxSettings; with a saved id, TryAutoConnect queues a restore when this or
    /// autoReconnectIsForced is set.
    /// </summary>
    private bool autoReconnect;
    /// <summary>
    /// Set by the force marker in the restore file and cleared after a successful auto-connect.
    /// </summary>
    private bool autoReconnectIsForced;
    /// <summary>
    /// Last congestion level and bandwidth flag applied; a change in RxSettings triggers a rebuild
    /// so the transmitters receive the new values.
    /// </summary>
    private Types.NetworkCongestionControlLevel networkCongestionControl;
    private bool isInternetLinkHighBandwidth;
    /// <summary>
    /// Last VPN source address from ProcessVpnChange; when it is not blank it replaces the local
    /// address as the receiver address given to transmitters.
    /// </summary>
    private string latestVpnSourceAddress;
    private Utilities.Device.MirrorSettingsInPointToPoint mirrorSettingsInPointToPoint;

    public event EventHandler<EventArgs<(string connectableItemName, string detailedCauses)>> AutoDisconnectionDone;
    protected override string ControllerTag => "[Connection]";
    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

    /// <summary>
    /// With latestVpnSourceAddress empty or whitespace, the local Ethernet address is returned, and
    /// any non-blank VPN address wins. A change of this value sets rxAddressChanged in
    /// CompleteConnectionParametersAndConnectCore, so existing sessions are set up again.
    /// </summary>
    private string RxIpAddressToUse { get { return string.IsNullOrWhiteSpace(latestVpnSourceAddress) ? localIpAddressInUse : latestVpnSourceAddress; } }

    /// <summary>
    /// Stores the dependencies, builds the default per-transmitter settings and starts the periodic
    /// timer. Periodic checks can therefore arrive before any settings or user event has been
    /// processed; they return at once while nothing is connected.
    /// </summary>
    public ConnectionController(LowLevelFrontEnd lowLevelFrontEnd, Types.IConstantCommonInformation commonInfo,
        IAVController mediaController, IUsbControllerClient usbController, IRS232Controller rs232Controller, IBondingController bondingController,
        Interfaces.IActionOnTxClient actionOnTxClient, IConnectableItemControllerClient connectableItemControllerClient)
        : base(new BasicItemChangeTypeImplementationQueue<RxConnectionPriority, object>())
    {
        this.lowLevelFrontEnd = lowLevelFrontEnd;
        this.detailedDeviceType = commonInfo.DetailedDeviceType;
        this.mediaController = mediaController;
        this.usbController = usbController;
        this.rs232Controller = rs232Controller;
        this.bondingController = bondingController;
        this.actionOnTxClient = actionOnTxClient;
        this.connectableItemControllerClient = connectableItemControllerClient;

        serialNumber = commonInfo.SerialNumber;
        decodeBudget = commonInfo.DecodeBudget;
        defaultConnectionSettings = new Types.ConnectionSettings(detailedDeviceType.VideoIOCount());
        periodicProcessingTimer = new Utilities.Device.SharedTimer(EnqueuePeriodicProcessingAction, default, PeriodicInterval, PeriodicInterval);
    }

    /// <summary>
    /// Blocks the calling thread until the queued connect has run or 10 s have passed; see
    /// EnqueueConnectAndWait.
    /// </summary>
    public AggregateResult RemoteConnect(string connectionId)
    {
        return EnqueueConnectAndWait(connectionId, RxConnectionActionCode.RemoteConnect);
    }

    /// <summary>
    /// Connects to an ad hoc mapping by registering it as a volatile aggregation and then
    /// connecting to its id. The item controller's Added event reaches this controller through the
    /// queue, so the id may not be in connectionItemByUuid yet, which is why
    /// ConnectionCandidateNotFound is retried. If every attempt fails, the volatile item is removed
    /// again. After a success the item stays until CleanupVolatileAggregation removes it on a later
    /// disconnect or switch.
    /// </summary>
    public AggregateResult RemoteConnect(ConnectionMapping connectionMapping)
    {
        // A mapping this device type cannot connect returns at once, before anything is
        // registered.
        Result result = AggregationsController.IsConnectionMappingValidForConnection(detailedDeviceType, connectionMapping);
        if (!result)
        {
            Log.Warn($"Connection mapping is invalid {result}.");
            return new AggregateResult(result);
        }
        
        var item = new VolatileAggregationConfigDetails(connectionMapping);
        connectableItemControllerClient.AddVolatileAggregation(item);
        Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.VolatileItem.{item.Id}", item.ConnectionMapping);
        // Add a small wait that allows the UI to configure the tx freezing delays at first attempt. This prevents OSD activating spontaneously on monitor switch on
        Thread.Sleep(TimeSpan.FromMilliseconds(250));
        
        // Allows up to three attempts. Example: three ConnectionCandidateNotFound results cause
        // three 750 ms sleeps and return the last of them. Any other result, success or another
        // failure, ends the loop at once.
        int tryCounter = 3;
        AggregateResult requestResult = null;
        while (tryCounter > 0)
        {
            requestResult = EnqueueConnectAndWait(item.Id, RxConnectionActionCode.RemoteConnect);
            if (requestResult.Value == ResultValue.ConnectionCandidateNotFound)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(750));
                --tryCounter;
            }
            else
            {
                tryCounter = 0;
            }
        }
        
        // Covers any failure, timeouts included, and also a null result.
        if (requestResult is not { IsSuccess: true })
        {
            Log.Error($"Volatile connection failed with result {requestResult}, item will be removed..");
            connectableItemControllerClient.RemoveVolatileAggregation(item.Id);
        }

        return requestResult;
    }

    public AggregateResult RemoteDisconnect()
    {
        return EnqueueDisconnectAndWait(RxConnectionActionCode.RemoteDisconnect);
    }

    /// <summary>
    /// Async form of the connect request for local callers: the same queue item and 10 s limit,
    /// awaited instead of blocking. In remote-only mode it returns NotAllowed without queuing
    /// anything.
    /// </summary>
    public async Task<AggregateResult> LocalConnectAsync(string connectionId)
    {
        AggregateResult result = null;

        if (!remoteTransmitterSelectionOnly)
        {
            AggregateResult tempResult = new AggregateResult();
            AsyncManualResetEvent manualResetEvent = new AsyncManualResetEvent(false);
            connectableItemControllerClient.ResetConnectableStateFlag(Types.ConnectableState.UsbFocusRequestRefused); // We will clear the state if needed at the end of connection
            // The four-element tuple is matched in ProcessConsumption and handled by
            // ProcessConnect, which fills tempResult and then sets the event.
            EnqueueItem((connectionId, RxConnectionActionCode.LocalConnect, manualResetEvent, tempResult), RxConnectionPriority.ConnectionAction);
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                try
                {
                    await manualResetEvent.WaitAsync(cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Reported as a timeout below
                }
                // A timeout does not withdraw the queued request, so the connect can still run
                // after the caller has been told it timed out.
                if (!manualResetEvent.IsSet)
                {
                    result = new AggregateResult(ResultValue.Timeout, nameof(LocalConnectAsync), $"The connection request " +
                        $"has timed out.");
                }
                else
                {
                    // Copies the results that ProcessConnect pushed into tempResult.
                    result = new AggregateResult(tempResult.Results);
                }
            }
        }
        else
        {
            result = new AggregateResult(ResultValue.NotAllowed, nameof(LocalConnectAsync), "Local connection forbidden (only remote connection allowed).");
        }
        Log.Info($"[STORY] Connection to {connectionId} returned: {result}");
        return result;
    }

    /// <summary>
    /// Local disconnect through the queue, with the same 10 s wait as LocalConnectAsync;
    /// ProcessDisconnect handles the three-element tuple.
    /// </summary>
    public async Task<AggregateResult> LocalDisconnectAsync()
    {
        AggregateResult result = null;

        if (!remoteTransmitterSelectionOnly)
        {
            AggregateResult tempResult = new AggregateResult();
            AsyncManualResetEvent manualResetEvent = new AsyncManualResetEvent(false);
            EnqueueItem((RxConnectionActionCode.LocalDisconnect, manualResetEvent, tempResult), RxConnectionPriority.ConnectionAction);
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                try
                {
                    await manualResetEvent.WaitAsync(cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Reported as a timeout below
                }
                if (!manualResetEvent.IsSet)
                {
                    result = new AggregateResult(ResultValue.Timeout, nameof(LocalDisconnectAsync), $"The disconnection request " +
                        $"has timed out.");
                }
                else
                {
                    result = new AggregateResult(tempResult.Results);
                }
                
                // Runs after the wait whatever the outcome, including a timeout.
                mediaController.LeaveMonitorsPowerSaving(false);
            }
        }
        else
        {
            result = new AggregateResult(ResultValue.NotAllowed, nameof(LocalDisconnectAsync), "Local disconnection forbidden (only remote disconnection allowed).");
        }
        Log.Info($"[STORY] Disconnection from current connection returned: {result}");
        return result;
    }

    /// <summary>
    /// The handlers that follow only cast the event payload and queue it at a priority of its own;
    /// the real work runs later in ProcessConsumption. A payload of another type causes an
    /// exception here instead of a queue item.
    /// </summary>
    public void UsbInformationChangedHandler(object sender, EventArgs e)
    {
        EnqueueItem(((EventArgs<UsbXmslInformation>)e).Value, RxConnectionPriority.UsbInformation);
    }

    public void CommonInformationChangedHandler(object sender, EventArgs e)
    {
        EnqueueItem(((EventArgs<Types.CommonInformation>)e).Value, RxConnectionPriority.CommonInformation);
    }

    public void NetworkChangedHandler(object sender, EventArgs e)
    {
        EnqueueItem(((EventArgs<CompleteEthernetInterface>)e).Value, RxConnectionPriority.NetworkStatus);
    }

    public void CommonSettingsChangedHandler(object sender, EventArgs e)
    {
        EnqueueItem((e as EventArgs<Types.CommonSettings>).Value, RxConnectionPriority.CommonSettings);
    }

    public void RxSettingsChangedHandler(object sender, EventArgs<Types.RxSettings> e)
    {
        EnqueueItem(e.Value, RxConnectionPriority.RxSettings);
    }

    /// <summary>
    /// Queued as a bare string, which ProcessConsumption matches with its string case.
    /// </summary>
    public void VpnConnectionChangedHandler(object sender, EventArgs<string> e)
    {
        EnqueueItem(e.Value, RxConnectionPriority.VpnStatus);
    }

    /// <summary>
    /// Turns an item-collection event into a queue item. Transmitter events bring their snapshot
    /// update type and operational mode. Other Added items keep the queue item's defaults, and
    /// other Updated items take this controller's operationalMode as it is at that moment. Added
    /// and Removed share one priority, Updated has its own, and other change types are ignored.
    /// </summary>
    public void ConnectableItemChangedHandler(object sender, EventArgs arg)
    {
        if (arg is ConnectableItemChangedEventArgs connectableItemChangedEventArgs)
        {
            switch (connectableItemChangedEventArgs.Type)
            {
                case ItemChangeType.Added:
                {
                    ConnectableItemAddedQueueItem queueItem;
                    if (connectableItemChangedEventArgs is ConnectableItemTransmitterChangedEventArgs connectableItemTransmitterChangedEventArgs)
                    {
                        queueItem = new ConnectableItemAddedQueueItem(connectableItemChangedEventArgs.Id, connectableItemChangedEventArgs.Item,
                            connectableItemTransmitterChangedEventArgs.SnapshotUpdateType, connectableItemTransmitterChangedEventArgs.OperationalMode);
                    }
                    else
                    {
                        queueItem = new ConnectableItemAddedQueueItem(connectableItemChangedEventArgs.Id, connectableItemChangedEventArgs.Item);
                    }
                    EnqueueItem(queueItem, RxConnectionPriority.ConnectableItemCollectionChanged);
                    break;
                }
                case ItemChangeType.Removed:
                    EnqueueItem(new ConnectableItemRemovedQueueItem(connectableItemChangedEventArgs.Id), RxConnectionPriority.ConnectableItemCollectionChanged);
                    break;
                case ItemChangeType.Updated:
                {
                    ConnectableItemUpdatedQueueItem queueItem;
                    if (connectableItemChangedEventArgs is ConnectableItemTransmitterChangedEventArgs connectableItemTransmitterChangedEventArgs)
                    {
                        queueItem = new ConnectableItemUpdatedQueueItem(connectableItemChangedEventArgs.Id, connectableItemChangedEventArgs.Item,
                            connectableItemTransmitterChangedEventArgs.SnapshotUpdateType, connectableItemTransmitterChangedEventArgs.OperationalMode);
                    }
                    else
                    {
                        queueItem = new ConnectableItemUpdatedQueueItem(connectableItemChangedEventArgs.Id, connectableItemChangedEventArgs.Item,
                            operationalMode: operationalMode);
                    }
                    EnqueueItem(queueItem, RxConnectionPriority.ConnectableItemUpdate);
                        break;
                }
            }
        }
        
    }

    /// <summary>
    /// A null credentials value or an empty user name later acts as a logout in
    /// ProcessAuthenticatedUserChanged.
    /// </summary>
    public void AuthenticationChangedHandler(object s, EventArgs e)
    {
        EnqueueItem((e as EventArgs<Utilities.Device.CredentialsExt>).Value, RxConnectionPriority.User);
    }

    /// <summary>
    /// Adds one count, so whoever waits on the countdown also waits until this controller has saved
    /// its connection; the item queued by CompleteHardwareMalfunctionOccured releases it.
    /// TryAddCount adds nothing if the count has already reached zero.
    /// </summary>
    public void RegisterInterestHardwareMalfunctionOccured(object s, EventArgs e)
    {
        (e as HardwareMalfunctionEventArgs).CountdownEvent.TryAddCount();
    }

    /// <summary>
    /// The CountdownEvent itself is the queue item; ProcessSaveConnectionOnHwMalfunction writes the
    /// forced restore file and then signals it.
    /// </summary>
    public void CompleteHardwareMalfunctionOccured(object s, EventArgs e)
    {
        EnqueueItem((e as HardwareMalfunctionEventArgs).CountdownEvent, RxConnectionPriority.SaveConnectionOnHardwareMalfunction);
    }

    /// <summary>
    /// Runs each dequeued item, and every state change in this controller happens inside the
    /// methods called from here. Matching is by runtime type, so the order of the cases matters:
    /// value tuples satisfy ITuple, and the two-element tuples are tested before the bare string
    /// used for VPN addresses. Unknown items are only logged.
    /// </summary>
    protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
    {
        object o = entry.Value;

        // Publishes the remaining queue length for each dequeued item.
        Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(Queue)}Count", Queue.Count);

        switch (o)
        {
            case ConnectableItemAddedQueueItem connectableItemAddedQueueItem:
                ProcessAddItem(connectableItemAddedQueueItem.Id, connectableItemAddedQueueItem.Item, 
                    connectableItemAddedQueueItem.SnapshotUpdateType, connectableItemAddedQueueItem.OperationalMode);
                break;
            case ConnectableItemRemovedQueueItem connectableItemRemovedQueueItem:
                ProcessRemoveItem(connectableItemRemovedQueueItem.Id);
                break;
            case ConnectableItemUpdatedQueueItem connectableItemUpdatedQueueItem:
                ProcessUpdateItem(connectableItemUpdatedQueueItem.Id, connectableItemUpdatedQueueItem.Item,
                    connectableItemUpdatedQueueItem.SnapshotUpdateType, connectableItemUpdatedQueueItem.OperationalMode);
                break;
            case Types.CommonSettings commonSettings:
                ProcessCommonSettingsChanged(commonSettings);
                break;
            case Types.CommonInformation commonInfo:
                ProcessCommonInformationChanged(commonInfo);
                break;
            case Types.RxSettings rxSettings:
                ProcessRxSettingsChanged(rxSettings);
                break;
            case CompleteEthernetInterface completeEthernetInterface:
                ProcessCompleteEthernetInterfaceChanged(completeEthernetInterface);
                break;
            // SignalConnectionChangedOnQueue queues this snapshot after each connect and
            // disconnect; it is published only here.
            case ConnectionStateData connectionStateData:
                SignalBaseChangesIfNeeded(connectionStateData);
                break;
            case UsbXmslInformation usbXmslInformation:
                ProcessUsbXmslInformationChanged(usbXmslInformation);
                break;
            case Utilities.Device.CredentialsExt credentialsExt:
                ProcessAuthenticatedUserChanged(credentialsExt);
                break;
            case ITuple { Length: 2 } tuple when tuple[0] is string connectionId && tuple[1] is RxConnectionActionCode connectionActionCode
                && connectionActionCode == RxConnectionActionCode.AutoConnect: // (string connectableItemId, RxConnectionActionCode actionCode)
                ProcessAutoConnect(connectionId);
                break;
            // The string element is not used; EnqueuePeriodicProcessingAction sends string.Empty.
            case ITuple { Length: 2 } tuple when tuple[0] is string && tuple[1] is RxConnectionActionCode connectionActionCode
                && connectionActionCode == RxConnectionActionCode.PeriodicProcessing: // (string connectableItemId, RxConnectionActionCode actionCode)
                ProcessPeriodicProcessing();
                break;
            case string vpnAddress:
                ProcessVpnChange(vpnAddress);
                break;
            case ITuple { Length: 4 } tuple when tuple[0] is string connectionId && tuple[1] is RxConnectionActionCode connectionActionCode
                                                 && tuple[2] is AsyncManualResetEvent manualResetEvent && tuple[3] is AggregateResult aggregateResult: // (string connectionId, RxConnectionActionCode actionCode, AsyncManualResetEvent manualResetEvent, AggregateResult aggregateResult)
                ProcessConnect(connectionId, connectionActionCode, manualResetEvent, aggregateResult);
                break;
            case ITuple { Length: 3 } tuple when tuple[0] is RxConnectionActionCode actionCode && tuple[1] is AsyncManualResetEvent manualResetEvent && tuple[2] is AggregateResult aggregateResult: // (RxConnectionActionCode actionCode, AsyncManualResetEvent manualResetEvent, AggregateResult aggregateResult)
                ProcessDisconnect(actionCode, manualResetEvent, aggregateResult);
                break;
            case CountdownEvent countdownEvent:
                ProcessSaveConnectionOnHwMalfunction(countdownEvent);
                break;
            default:
                Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !");
                break;
        }
    }

    /// <summary>
    /// The isDisposed flag keeps the timer from being disposed twice, while base disposal runs on
    /// every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!isDisposed)
        {
            if (disposing)
            {
                periodicProcessingTimer.Dispose();
            }
            isDisposed = true;
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// All internal queuing goes through here so the published queue length stays current.
    /// </summary>
    private void EnqueueItem(object o, RxConnectionPriority priority)
    {
        Queue.EnqueueItem(o, priority);
        Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(Queue)}Count", Queue.Count);
    }

    /// <summary>
    /// An unchanged address is ignored. A change gives every transmitter item the new receiver
    /// address through UpdateAllTransmitters.
    /// </summary>
    private void ProcessVpnChange(string vpnAddress)
    {
        if (vpnAddress != latestVpnSourceAddress)
        {
            latestVpnSourceAddress = vpnAddress;
            Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(latestVpnSourceAddress)}", latestVpnSourceAddress);
            UpdateAllTransmitters();
        }
    }

    /// <summary>
    /// Takes the snapshot now but publishes it only when the queue reaches it.
    /// </summary>
    private void SignalConnectionChangedOnQueue()
    {
        EnqueueItem(CreateConnectionData(), RxConnectionPriority.SignalConnectionChanged);
    }

    /// <summary>
    /// Blocking form used by RemoteConnect: it queues the four-element connect tuple and waits
    /// until ProcessConnect sets the event or 10 s pass. The remote-only gate refuses only
    /// LocalConnect, so RemoteConnect requests pass it.
    /// </summary>
    private AggregateResult EnqueueConnectAndWait(string connectionId, RxConnectionActionCode actionCode)
    {
        AggregateResult result = null;
        if (!remoteTransmitterSelectionOnly || actionCode != RxConnectionActionCode.LocalConnect)
        {
            AggregateResult tempResult = new AggregateResult();
            AsyncManualResetEvent manualResetEvent = new AsyncManualResetEvent(false);
            connectableItemControllerClient.ResetConnectableStateFlag(Types.ConnectableState.UsbFocusRequestRefused); // We will clear the state if needed at the end of connection
            EnqueueItem((connectionId, actionCode, manualResetEvent, tempResult), RxConnectionPriority.ConnectionAction);
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                try
                {
                    // Wait throws OperationCanceledException when the token fires; the catch
                    // leaves the outcome to the IsSet test below.
                    manualResetEvent.Wait(cts.Token);
                }
                catch (OperationCanceledException)
                {
                    // Reported as a timeout below
                }
                if (!manualResetEvent.IsSet)
                {
                    result = new AggregateResult(ResultValue.Timeout, nameof(EnqueueConnectAndWait), $"The connection request " +
                        $"has timed out.");
                }
                else
                {
                    result = new AggregateResult(tempResult.Results);
                }
            }
        }
        else
        {
            result = new AggregateResult(ResultValue.NotAllowed, nameof(EnqueueConnectAndWait), "Local connection forbidden (only remote connection allowed).");
        }
        Log.Info($"[STORY] Connection {actionCode} to {connectionId} returned {result}");
        return result;
    }

    /// <summary>
    /// Blocking disconnect used by RemoteDisconnect. Like the async form, it leaves monitor power
    /// saving afterwards whatever the result.
    /// </summary>
    private AggregateResult EnqueueDisconnectAndWait(RxConnectionActionCode actionCode)
    {
        AggregateResult result = null;
        if (!remoteTransmitterSelectionOnly || actionCode != RxConnectionActionCode.LocalDisconnect)
        {
            AggregateResult tempResult = new AggregateResult();
            AsyncManualResetEvent manualResetEvent = new AsyncManualResetEvent(false);
            EnqueueItem((actionCode, manualResetEvent, tempResult), RxConnectionPriority.ConnectionAction);
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                try
                {
                    manualResetEvent.Wait(cts.Token);
                }
                catch (OperationCanceledException)
                {
                    // Reported as a timeout below
                }
                if (!manualResetEvent.IsSet)
                {
                    result = new AggregateResult(ResultValue.Timeout, nameof(EnqueueDisconnectAndWait), $"The disconnection request " +
                        $"has timed out.");
                }
                else
                {
                    result = new AggregateResult(tempResult.Results);
                }

                mediaController.LeaveMonitorsPowerSaving(false);
            }
        }
        else
        {
            result = new AggregateResult(ResultValue.NotAllowed, nameof(EnqueueDisconnectAndWait), "Local disconnection forbidden (only remote disconnection allowed).");
        }
        Log.Info($"[STORY] Disconnection {actionCode} returned {result}");
        return result;
    }

    /// <summary>
    /// Losing the network disconnects, which also deletes the restore file. When an id had been
    /// connected and the disconnect result is true, an auto-connect to that id is queued; it is
    /// retried until a connection can be made again. The receiver address is refreshed afterwards,
    /// and a null or blank address makes IsConnectionRequirementValid refuse new connects.
    /// </summary>
    private void ProcessCompleteEthernetInterfaceChanged(CompleteEthernetInterface completeEthernetInterface)
    {
        if (!completeEthernetInterface.IsNetworkPresent)
        {
            string lastUsedId = currentConnection?.ConnectionId;
            AggregateResult result = Disconnect();
            if (result && !string.IsNullOrWhiteSpace(lastUsedId))
            {
                Queue.EnqueueItem((lastUsedId, RxConnectionActionCode.AutoConnect), RxConnectionPriority.AutoConnect);
            }
        }

        bool updateConnectionItems = false;
        // With no current interface, the address becomes null.
        string newLocalIpAddress = completeEthernetInterface.CurrentEthernetInterface?.GetIPAddressToUse();
        if (newLocalIpAddress != localIpAddressInUse)
        {
            localIpAddressInUse = newLocalIpAddress;
            Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(localIpAddressInUse)}", localIpAddressInUse);
            updateConnectionItems = true;
        }
        
        if (updateConnectionItems)
        {
            UpdateAllTransmitters();
        }
    }

    /// <summary>
    /// Mirror settings are rebuilt on every call and used when the next mirroring session
    /// completes. Only an HDCP change rebuilds the receiver settings and the live connection; a new
    /// friendly name waits for the next session begin.
    /// </summary>
    private void ProcessCommonSettingsChanged(Types.CommonSettings commonSettings)
    {
        mirrorSettingsInPointToPoint = new Utilities.Device.MirrorSettingsInPointToPoint(commonSettings);
        if (commonSettings.FriendlyName != friendlyName)
        {
            friendlyName = commonSettings.FriendlyName; // will be used in next connection change
        }
        if (receiverConnectionSettings != null)
        {
            if (commonSettings.EnableHdcp != receiverConnectionSettings.IsHdcpEnabled)
            {
                receiverConnectionSettings = new ReceiverConnectionSettings(
                    receiverConnectionSettings.UnmappedDisplayOutputBehaviour, receiverConnectionSettings.DisableOSDAudioConfiguration,
                    receiverConnectionSettings.AudioBackChannel, receiverConnectionSettings.AudioBackChannelDestination, receiverConnectionSettings.HeadphoneAudioSource,
                    receiverConnectionSettings.LineoutAudioSource, receiverConnectionSettings.Rs232Settings, receiverConnectionSettings.USBFocusChangingByHotkeys,
                    commonSettings.EnableHdcp);
                UpdateCurrentConnection();
            }
        }
        else
        {
            // The first of these events seeds defaults: blank frame on unmapped outputs, no
            // audio-configuration lock, back-channel source Both with no destination, headphone
            // audio sources, default RS-232 settings, hotkeys off, and this event's HDCP flag.
            receiverConnectionSettings = new ReceiverConnectionSettings(Types.RxUnmappedDisplayOutputBehaviour.BlankFrame, false,
                Types.RxBackChannelAudioSource.Both, Types.RxBackChannelAudioDestination.None, Types.AudioOutputSource.MbHeadphone,
                Types.AudioOutputSource.MbHeadphone, new Types.Rs232Settings(), false, commonSettings.EnableHdcp);
        }
    }

    /// <summary>
    /// Rebuilds the output and input tables from a CommonInformation update. The new tables start
    /// as copies of the current ones and replace them only when something changed; the live
    /// connection is then rebuilt. An empty list of matching outputs or inputs clears the matching
    /// tables.
    /// </summary>
    private void ProcessCommonInformationChanged(Types.CommonInformation commonInformation)
    {
        bool updateNeeded  = false;
        bool audioInputUpdateNeeded = false;
        var newDigitalOutputsByPortIndex = new SortedList<int, Types.OutputInformation>(digitalOutputsByPortIndex);
        var newHdcpCapabilityByPortIndex = new SortedList<int, bool>(hdcpCapabilityByPortIndex);
        // HasFlag tests the Video bit only, so an output supporting video and audio is kept.
        var outputs = commonInformation.OutputsInformation.Where(c => c.AVSupport.HasFlag(Types.AVCombination.Video)).ToArray();
        
        if (outputs.Length > 0)
        {
            foreach (var output in outputs)
            {
                if (newDigitalOutputsByPortIndex.TryGetValue(output.PortIndex, out var oldOutput))
                {
                    // Uses OutputInformation's != operator; a port whose information compares
                    // equal leaves both tables untouched.
                    if (oldOutput != output)
                    {
                        newDigitalOutputsByPortIndex[output.PortIndex] = output;
                        newHdcpCapabilityByPortIndex[output.PortIndex] = output.Video.IsHdcpCapable;
                        updateNeeded = true;
                    }
                }
                else
                {
                    newDigitalOutputsByPortIndex[output.PortIndex] = output;
                    newHdcpCapabilityByPortIndex[output.PortIndex] = output.Video.IsHdcpCapable;
                    updateNeeded = true;
                }
            }
        }
        else
        {
            if (newDigitalOutputsByPortIndex.Count > 0)
            {
                newDigitalOutputsByPortIndex.Clear();
                updateNeeded = true;
            }

            if (newHdcpCapabilityByPortIndex.Count > 0)
            {
                newHdcpCapabilityByPortIndex.Clear();
                updateNeeded = true;
            }
        }

        var newAudioInputsByPortIndex = new SortedList<int, Types.AudioInputInformation>(audioInputsByPortIndex);
        // Unlike outputs, inputs must support audio only; an input that also carries video is
        // skipped.
        var inputs = commonInformation.InputsInformation.Where(c => c.AVSupport == Types.AVCombination.Audio).ToArray();

        if (inputs.Length > 0)
        {
            foreach (var input in inputs)
            {
                if (newAudioInputsByPortIndex.TryGetValue(input.PortIndex, out var oldInput))
                {
                    if (oldInput != input.Audio)
                    {
                        newAudioInputsByPortIndex[input.PortIndex] = input.Audio;
                        audioInputUpdateNeeded = true;
                    }
                }
                else
                {
                    newAudioInputsByPortIndex[input.PortIndex] = input.Audio;
                    audioInputUpdateNeeded = true;
                }
            }
        }
        else
        {
            if (newAudioInputsByPortIndex.Count > 0)
            {
                newAudioInputsByPortIndex.Clear();
                audioInputUpdateNeeded = true;
            }
        }

        // Published diagnostics list every port of the new tables, not only the ones that changed.
        if (updateNeeded)
        {
            digitalOutputsByPortIndex = newDigitalOutputsByPortIndex;
            hdcpCapabilityByPortIndex = newHdcpCapabilityByPortIndex;
            foreach (var pair in digitalOutputsByPortIndex)
            {
                Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(digitalOutputsByPortIndex)}.[{pair.Key}]",
                    pair.Value.ToJson());
            }
            
            foreach (var pair in hdcpCapabilityByPortIndex)
            {
                Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(hdcpCapabilityByPortIndex)}.[{pair.Key}]",
                    pair.Value);
            }
        }
        
        if (audioInputUpdateNeeded)
        {
            audioInputsByPortIndex = newAudioInputsByPortIndex;
            foreach (var pair in audioInputsByPortIndex)
            {
                Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(audioInputsByPortIndex)}.[{pair.Key}]",
                    pair.Value.ToJson());
            }
        }
        
        // Switching into mirroring queues an auto-connect with an empty id; ProcessAutoConnect
        // then picks the first connectable item rather than a saved one. The mode change by itself
        // does not rebuild the live connection.
        if (commonInformation.OperationalMode != operationalMode)
        {
            operationalMode = commonInformation.OperationalMode;
            if (operationalMode == Types.OperationalMode.PointToPoint_NetVisu_Mirroring) // When we get this switch we want to force an autoconnect
            {
                EnqueueItem((string.Empty, RxConnectionActionCode.AutoConnect), RxConnectionPriority.AutoConnect);
            }
        }
        
        if (updateNeeded || audioInputUpdateNeeded)
        {
            UpdateCurrentConnection();
        }
    }

    /// <summary>
    /// Applies RxSettings in a fixed order: per-transmitter settings, receiver settings, congestion
    /// and bandwidth, at most one rebuild of the live connection, then the remote-only flag with
    /// its restore file, and autoReconnect last.
    /// </summary>
    private void ProcessRxSettingsChanged(Types.RxSettings rxSettings)
    {
        bool transmitterSettingUpdateRequired = false;

        // Compare to detect change in transmitter settings first
        if (!DictionaryHelper.CompareDictionaries(this.connectionSettingsByTransmitters, rxSettings.ConnectionSettingsByTransmitters))
        {
            // When the dictionaries differ, the entry for the connected id is compared in both of
            // them; only a difference there forces a rebuild. Every transmitter item still gets
            // its connection method refreshed below.
            if (this.currentConnection != null)
            {
                Types.ConnectionSettings oldSettings = null;
                Types.ConnectionSettings newSettings = null;
                rxSettings.ConnectionSettingsByTransmitters?.TryGetValue(this.currentConnection.ConnectionId, out oldSettings);
                this.connectionSettingsByTransmitters?.TryGetValue(this.currentConnection.ConnectionId, out newSettings);
                transmitterSettingUpdateRequired = oldSettings != newSettings;
            }
            
            this.connectionSettingsByTransmitters = rxSettings.ConnectionSettingsByTransmitters;
            foreach (var pair in connectionSettingsByTransmitters)
            {
                Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(connectionSettingsByTransmitters)}.[{pair.Key}]",
                    pair.Value.ToJson());
            }
            UpdateAllTransmitters();
        }
        
        // Compare to detect change in Rx settings
        if (receiverConnectionSettings != null)
        {
            // The hotkey and HDCP fields are neither compared nor taken from RxSettings; they are
            // carried over from the existing settings.
            if (rxSettings.UnmappedDisplayOutputBehaviour != receiverConnectionSettings.UnmappedDisplayOutputBehaviour ||
                rxSettings.DisableOSDAudioConfiguration != receiverConnectionSettings.DisableOSDAudioConfiguration || 
                rxSettings.AudioBackChannel != receiverConnectionSettings.AudioBackChannel ||
                rxSettings.AudioBackChannelDestination != receiverConnectionSettings.AudioBackChannelDestination ||
                rxSettings.HeadphoneAudioSource != receiverConnectionSettings.HeadphoneAudioSource ||
                rxSettings.LineoutAudioSource != receiverConnectionSettings.LineoutAudioSource ||
                rxSettings.Rs232 != receiverConnectionSettings.Rs232Settings)
            {
                receiverConnectionSettings = new ReceiverConnectionSettings(rxSettings.UnmappedDisplayOutputBehaviour,
                    rxSettings.DisableOSDAudioConfiguration,
                    rxSettings.AudioBackChannel, rxSettings.AudioBackChannelDestination, rxSettings.HeadphoneAudioSource,
                    rxSettings.LineoutAudioSource, rxSettings.Rs232, receiverConnectionSettings.USBFocusChangingByHotkeys,
                    receiverConnectionSettings.IsHdcpEnabled);
                transmitterSettingUpdateRequired = true;
            }
        }
        else
        {
            // The first RxSettings seeds the hotkey and HDCP flags as false; later USB and
            // common-settings events change them.
            receiverConnectionSettings = new ReceiverConnectionSettings(rxSettings.UnmappedDisplayOutputBehaviour,
                rxSettings.DisableOSDAudioConfiguration,
                rxSettings.AudioBackChannel, rxSettings.AudioBackChannelDestination, rxSettings.HeadphoneAudioSource,
                rxSettings.LineoutAudioSource, rxSettings.Rs232, false, false);
        }

        // Special handling of network congestion control level. Ensure that the value is updated on the tx so that it can take the right decicision
        if (rxSettings.NetworkCongestionControl != this.networkCongestionControl)
        {
            this.networkCongestionControl = rxSettings.NetworkCongestionControl;
            transmitterSettingUpdateRequired = true;
        }

        // Special handling of specific internet link high bandwidth. Ensure that the value is updated on the tx so that it can take the right decicision related to ULDS
        if (rxSettings.IsInternetLinkHighBandwidth != isInternetLinkHighBandwidth)
        {
            this.isInternetLinkHighBandwidth = rxSettings.IsInternetLinkHighBandwidth;
            transmitterSettingUpdateRequired = true;
        }

        // Update the current connection in case of changes that require an update
        if (transmitterSettingUpdateRequired)
        {
            UpdateCurrentConnection();
        }

        // Special handling of remote transmitter selection only flag to maintain the autoconnect file
        if (rxSettings.RemoteTransmitterSelectionOnly != remoteTransmitterSelectionOnly)
        {
            // Existing logic will remove the file anyway if remove to local is set but we DO NOT delete the file upon direct local user disconnection
            if (!rxSettings.RemoteTransmitterSelectionOnly)
            {
                // Deleting before the flag changes matters: RetrieveConnectionFilePath still
                // returns ItemToAutoConnectFile at this point, so the shared file is removed, not
                // the user's own.
                DeleteConnectionFile();
            }
            remoteTransmitterSelectionOnly = rxSettings.RemoteTransmitterSelectionOnly;
            
            // Write the file immediately after the flag has been set... only when remote mode is set. No need to write this when returning to local access
            if(rxSettings.RemoteTransmitterSelectionOnly)
            {
                // Runs after the flag is set, so the connected id is written to
                // ItemToAutoConnectFile; nothing is written while disconnected.
                CreateConnectionFile();
            }
        }

        // TryAutoConnect reads this at the next login.
        autoReconnect = rxSettings.AutoReconnect;
    }

    /// <summary>
    /// Keeps usbUseHotkeyToSwitchUsbFocus for CompleteConnectionParameters and
    /// CreateConnectionInformation, and copies the flag into receiverConnectionSettings. Only a
    /// change of the copy rebuilds the live connection.
    /// </summary>
    private void ProcessUsbXmslInformationChanged(UsbXmslInformation usbXmslInformation)
    {
        if (usbXmslInformation.UseHotkeysToSwitchUsbFocus != usbUseHotkeyToSwitchUsbFocus)
        {
            usbUseHotkeyToSwitchUsbFocus = usbXmslInformation.UseHotkeysToSwitchUsbFocus;
        }
        if (receiverConnectionSettings != null)
        {
            if (usbXmslInformation.UseHotkeysToSwitchUsbFocus != receiverConnectionSettings.USBFocusChangingByHotkeys)
            {
                receiverConnectionSettings = new ReceiverConnectionSettings(receiverConnectionSettings.UnmappedDisplayOutputBehaviour,
                    receiverConnectionSettings.DisableOSDAudioConfiguration,
                    receiverConnectionSettings.AudioBackChannel, receiverConnectionSettings.AudioBackChannelDestination, receiverConnectionSettings.HeadphoneAudioSource,
                    receiverConnectionSettings.LineoutAudioSource, receiverConnectionSettings.Rs232Settings, usbXmslInformation.UseHotkeysToSwitchUsbFocus,
                    receiverConnectionSettings.IsHdcpEnabled);
                UpdateCurrentConnection();
            }
        }
        else
        {
            receiverConnectionSettings = new ReceiverConnectionSettings(Types.RxUnmappedDisplayOutputBehaviour.BlankFrame, false,
                Types.RxBackChannelAudioSource.Both, Types.RxBackChannelAudioDestination.None, Types.AudioOutputSource.MbHeadphone,
                Types.AudioOutputSource.MbHeadphone, new Types.Rs232Settings(), usbXmslInformation.UseHotkeysToSwitchUsbFocus, false);
        }
    }

    /// <summary>
    /// Creates the ConnectionItem for a newly announced id. A duplicate id is logged and ignored,
    /// so an Added event cannot replace an existing item or its subscriptions.
    /// </summary>
    private void ProcessAddItem(string id, ConnectableItem connectableItem, ItemUpdateType snapshotUpdateType,
        Types.OperationalMode operationalMode)
    {
        if (!connectionItemByUuid.ContainsKey(id))
        {
            ConnectionItem connectionItem = null;
            if (connectableItem is ConnectableItemTransmitter connectableItemTransmitter)
            {
                connectionItem = new ConnectionItemTransmitter(connectableItemTransmitter.Snapshot);
                
                // EnqueueItem can provide a complete snapshot that will start by connecting without adding the Tx
                // (mainly used by VPN). In this scenario, we need to update right away.
                if (snapshotUpdateType != ItemUpdateType.None)
                {
                    // The snapshot is applied with the transmitter's saved connection method, the
                    // given operational mode and the current receiver address.
                    if (!connectionSettingsByTransmitters.TryGetValue(id, out var settings))
                    {
                        settings = defaultConnectionSettings;
                    }
                    (connectionItem as ConnectionItemTransmitter).Update(connectableItemTransmitter.Snapshot, snapshotUpdateType, 
                        connectableItemTransmitter.ConnectableState, settings.ConnectionMethod, operationalMode, RxIpAddressToUse);
                }
            }
            else if (connectableItem is ConnectableItemAggregation connectableItemAggregation)
            {
                // Volatile aggregations get their own type so Connect and Disconnect can hand them
                // to CleanupVolatileAggregation. Either kind starts from the parameters of the
                // transmitters already known; transmitters added later reach it only through the
                // static ConnectionParametersChanged event, which ProcessRemoveItem unsubscribes
                // again.
                if (connectableItemAggregation.AggregationDetails is VolatileAggregationConfigDetails)
                {
                    connectionItem = new ConnectionItemVolatileAggregation(connectableItemAggregation.AggregationDetails.Id, connectableItemAggregation.AggregationDetails.Name,
                        connectableItemAggregation.AggregationDetails.ConnectionMapping,
                        connectionItemByUuid.Values.OfType<ConnectionItemTransmitter>().Select(i => i.ConnectionParameters));
                }
                else
                {
                    connectionItem = new ConnectionItemAggregation(connectableItemAggregation.AggregationDetails.Id, connectableItemAggregation.AggregationDetails.Name,
                        connectableItemAggregation.AggregationDetails.ConnectionMapping,
                        connectionItemByUuid.Values.OfType<ConnectionItemTransmitter>().Select(i => i.ConnectionParameters));
                }

                // An aggregation must listen changes on all tx in order to synchronise connection with them
                ConnectionItemTransmitter.ConnectionParametersChanged += (connectionItem as ConnectionItemAggregation).OnConnectionParametersChanged;
            }
            // Published for diagnostics as JSON under the item id.
            connectionItemByUuid[id] = connectionItem;
            Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(connectionItemByUuid)}.[{id}]", connectionItemByUuid[id].ToJson());
            Log.Info($"Connectable item {id} is added.");
        }
        else
        {
            Log.Info($"Connectable item {id} already added.");
        }
    }
    
    /// <summary>
    /// Removing the connected item first disconnects and shows the OSD, so UpdateCurrentConnection
    /// never looks up a removed item. The item then loses its static aggregation subscription and
    /// every ConnectionChanged handler before it is dropped.
    /// </summary>
    private void ProcessRemoveItem(string id)
    {
        if (id == currentConnection?.ConnectionId)
        {
            Disconnect();
            mediaController.ShowOSD();
        }
        if (connectionItemByUuid.TryGetValue(id, out var connectionItem))
        {
            if (connectionItem is ConnectionItemAggregation connectionItemAggregation)
            {
                ConnectionItemTransmitter.ConnectionParametersChanged -= connectionItemAggregation.OnConnectionParametersChanged;
            }
            connectionItem.ConnectionChanged.UnregisterAll();
            connectionItemByUuid.Remove(id);
            Utilities.Device.WriterAccess.Instance.Remove($"Controller.{nameof(ConnectionController)}.{nameof(connectionItemByUuid)}.[{id}]");
            Log.Info($"Connectable item {id} is removed.");
        }
        else
        {
            Log.Info($"Connectable item {id} not found.");
        }
    }

    /// <summary>
    /// Applies an update to an existing item; updates for unknown ids are logged and dropped, since
    /// only Added creates items. A transmitter update whose snapshot type is None changes nothing.
    /// </summary>
    private void ProcessUpdateItem(string id, ConnectableItem connectableItem, ItemUpdateType snapshotUpdateType, Types.OperationalMode operationalMode)
    {
        if (connectionItemByUuid.TryGetValue(id, out var connectionItem))
        {
            if (connectableItem is ConnectableItemTransmitter connectableItemTransmitter)
            {
                if (snapshotUpdateType != ItemUpdateType.None)
                {
                    // Missing per-transmitter settings fall back to the defaults, as in every
                    // other lookup.
                    if (!connectionSettingsByTransmitters.TryGetValue(id, out var settings))
                    {
                        settings = defaultConnectionSettings;
                    }
                    
                    // Remove flag in case established connection does not exist (example: only mode reset if no connection)
                    if (connectableItemTransmitter.ConnectableState.HasFlag(Types.ConnectableState.UsbIsOutFocusOfThisRx)
                        && !establishedConnectionServerStateByUuids.ContainsKey(id))
                    {
                        connectableItemControllerClient.ResetConnectableStateFlag(Types.ConnectableState.UsbIsOutFocusOfThisRx, id);
                    }
                    
                    (connectionItem as ConnectionItemTransmitter).Update(connectableItemTransmitter.Snapshot, snapshotUpdateType, 
                        connectableItemTransmitter.ConnectableState, settings.ConnectionMethod, operationalMode, RxIpAddressToUse);
                }
            }
            else if (connectableItem is ConnectableItemAggregation connectableItemAggregation)
            {
                (connectionItem as ConnectionItemAggregation).Update(connectableItemAggregation.AggregationDetails.Name,
                    connectableItemAggregation.AggregationDetails.ConnectionMapping,
                    connectionItemByUuid.Values.OfType<ConnectionItemTransmitter>().Select(i => i.ConnectionParameters), operationalMode);
            }
        }
        else
        {
            Log.Info($"Connectable item {id} not found.");
        }
    }
    
    /// <summary>
    /// A logout disconnects without deleting the restore file, so the user's last item can come
    /// back at the next login, and clears the user state. A login points the restore file at that
    /// user's folder and tries to restore from it.
    /// </summary>
    private void ProcessAuthenticatedUserChanged(KVMClient.Credentials credentials)
    {
        if (string.IsNullOrEmpty(credentials?.UserName))
        {
            Disconnect(false);
            currentUserState = default;
            return;
        }

        // Each user has a restore file, for example
        // /rw/config/Users/alice/Solnerel.ConnectedItem.settings.
        var userConnectedItemToRestoreFile = Path.Combine(string.Format("/rw/config/Users/{0}/", credentials.UserName), UserConnectedItemToRestoreFileName);
        currentUserState = (credentials, userConnectedItemToRestoreFile);
        TryAutoConnect();
    }

    /// <summary>
    /// In mirroring mode the file is not read and an auto-connect with an empty id is queued.
    /// Otherwise a saved id is queued only when autoReconnect is on or the file carried the force
    /// marker. Reading the marker sets autoReconnectIsForced inside RestoreConnectedItem, so the
    /// test below already sees it in the same call.
    /// </summary>
    private void TryAutoConnect()
    {
        string connectionId = string.Empty;
        if (operationalMode != Types.OperationalMode.PointToPoint_NetVisu_Mirroring)
        {
            connectionId = RestoreConnectedItem();
        }
        
        if ((!string.IsNullOrWhiteSpace(connectionId) && (autoReconnect || autoReconnectIsForced)) || operationalMode == Types.OperationalMode.PointToPoint_NetVisu_Mirroring)
        {
            EnqueueItem((connectionId, RxConnectionActionCode.AutoConnect), RxConnectionPriority.AutoConnect);
        }
    }

    /// <summary>
    /// Queue side of a connect request: it runs Connect, copies the results into the caller's
    /// AggregateResult and sets the event the caller waits on. The OSD is hidden only when a remote
    /// connect succeeds from a disconnected state and the new mapping does not satisfy
    /// IsDynamicPresentAloneAndNotAffected.
    /// </summary>
    private void ProcessConnect(string connectionId, RxConnectionActionCode actionCode, AsyncManualResetEvent manualResetEvent, AggregateResult aggregateResult)
    {
        bool previouslyConnected = (currentConnection != null);
        AggregateResult localResult = Connect(connectionId);
        if (actionCode == RxConnectionActionCode.RemoteConnect && !previouslyConnected && localResult.IsSuccess
            && !currentConnection.Mapping.IsDynamicPresentAloneAndNotAffected())
        {
            mediaController.HideOSD();
        }
        aggregateResult.Results.Clear();
        foreach (var operationResult in localResult.Results)
        {
            aggregateResult.Results.Push(operationResult);
        }
        // Set last, after the results have been copied; the waiting caller reads them only once
        // the event is set. A null event is accepted.
        manualResetEvent?.Set();
    }

    /// <summary>
    /// Queue side of a disconnect request; a successful remote disconnect also shows the OSD.
    /// </summary>
    private void ProcessDisconnect(RxConnectionActionCode actionCode, AsyncManualResetEvent manualResetEvent, AggregateResult aggregateResult)
    {
        AggregateResult localResult = Disconnect();
        if (actionCode == RxConnectionActionCode.RemoteDisconnect && localResult)
        {
            mediaController.ShowOSD();
        }
        aggregateResult.Results.Clear();
        foreach (var operationResult in localResult.Results)
        {
            aggregateResult.Results.Push(operationResult);
        }
        manualResetEvent?.Set();
    }

    /// <summary>
    /// Auto-connect never replaces an existing connection. Mirroring ignores the id and takes the
    /// first connectable item; otherwise the id is looked up. A missing or unconnectable item, a
    /// failed Connect or a caught NullReferenceException re-queue the same request, so retries
    /// continue until some connection exists. Success hides the OSD and clears the forced flag.
    /// </summary>
    private void ProcessAutoConnect(string connectionId)
    {
        if (currentConnection != null)
        {
            return;
        }

        ConnectionItem connectionItem = null;
        if (operationalMode == Types.OperationalMode.PointToPoint_NetVisu_Mirroring)
        {
            connectionItem = connectionItemByUuid.Values.FirstOrDefault(c => c.IsConnectable());
        }
        else if (!string.IsNullOrWhiteSpace(connectionId))
        {
            connectionItemByUuid.TryGetValue(connectionId, out connectionItem);
        }

        bool requeueAutoConnect = true;
        if (connectionItem?.IsConnectable() == true)
        {
            try
            {
                requeueAutoConnect = !Connect(connectionItem.Uuid).IsSuccess;
            }
            catch (NullReferenceException nullException)
            {
                Log.Error($"Null reference exception thrown while trying to Auto-Connect: {nullException.InnerException}");
            }

            if (!requeueAutoConnect)
            {
                mediaController.HideOSD();
                autoReconnectIsForced = false;
            }
        }

        if (requeueAutoConnect)
        {
            EnqueueItem((connectionId, RxConnectionActionCode.AutoConnect), RxConnectionPriority.AutoConnect);
        }
    }

    /// <summary>
    /// Writes the restore file with the force marker and a file-system sync, then signals the
    /// countdown that RegisterInterestHardwareMalfunctionOccured added to. With nothing connected
    /// no file is written, but the signal is still sent.
    /// </summary>
    private void ProcessSaveConnectionOnHwMalfunction(CountdownEvent countdownEvent)
    {
        CreateConnectionFile(forceAutoConnect: true);
        countdownEvent?.Signal();
    }

    /// <summary>
    /// Connects to one item. It rejects blank or already-connected ids, finds the item, and builds
    /// and checks a Connection. It then sets up transmitter sessions against the previous
    /// connection and tears down what that connection used. Finally it starts media, USB and RS-232
    /// on the new connection, saves it and publishes it.
    /// </summary>
    private AggregateResult Connect(string connectionId)
    {
        using var watch = new Utilities.Device.IntervalWatch("", true);
        // Results: a blank id gives ParameterError, the connected id gives ItemAlreadyApplied, and
        // an unknown id gives ConnectionCandidateNotFound, which RemoteConnect with a mapping
        // retries.
        if (string.IsNullOrWhiteSpace(connectionId))
        {
            return new AggregateResult(ResultValue.ParameterError);
        }

        if (currentConnection?.ConnectionId == connectionId)
        {
            return new AggregateResult(ResultValue.ItemAlreadyApplied);
        }

        Log.Debug($"Connecting {connectionId}");
        AggregateResult requestReturn = null;
        if (!connectionItemByUuid.TryGetValue(connectionId, out var connectionItem))
        {
            string message = $"Connection item for {connectionId} not found.";
            Log.Warn(message);
            return new AggregateResult(ResultValue.ConnectionCandidateNotFound, nameof(Connect), message);
        }

        Connection connection = null;
        // The out messages say why the item is not connectable; both failure paths attach them to
        // the result.
        bool isconnectableAndNotStreamlessForIgnore = connectionItem.IsConnectableButStreamPresenceIgnored(out var connectiableStateValidityMessages);
        if (isconnectableAndNotStreamlessForIgnore)
        {
            if (connectionItem is ConnectionItemTransmitter connectionItemTransmitter)
            {
                if (!connectionSettingsByTransmitters.TryGetValue(connectionItem.Uuid, out var settings))
                {
                    settings = defaultConnectionSettings;
                }
                // A transmitter is limited to the allowed output indexes in its per-transmitter
                // settings; an aggregation builds its connection without that list.
                connection = connectionItemTransmitter.CreateConnection(digitalOutputsByPortIndex, audioInputsByPortIndex, receiverConnectionSettings, hdcpCapabilityByPortIndex,settings.AllowedOutputIndexes);
            }
            else if (connectionItem is ConnectionItemAggregation connectionItemAggregation)
            {
                connection = connectionItemAggregation.CreateConnection(digitalOutputsByPortIndex, audioInputsByPortIndex, receiverConnectionSettings, hdcpCapabilityByPortIndex);
            }

            // A null connection, missing mappings, no local address or no authenticated user fail
            // here, before any transmitter is contacted.
            requestReturn = IsConnectionRequirementValid(connection);
            if (requestReturn)
            {
                // Runs while currentConnection still holds the previous connection, so
                // transmitters in both keep their sessions and only changed EDIDs or decimation
                // are sent to them.
                var completeConnectionParameters = CompleteConnectionParametersAndConnectCore(connection);

                var previousState = currentConnection;
                // Cleared before the teardown below; it stays null until the new connection has
                // gone to the media, USB and RS-232 controllers.
                currentConnection = null;
                Utilities.Device.WriterAccess.Instance.Remove($"Controller.{nameof(ConnectionController)}.{nameof(currentConnection)}");

                // From now on this item's changes drive UpdateCurrentConnection. Its id always
                // differs from the previous one, because an equal id already returned
                // ItemAlreadyApplied.
                connectionItem.ConnectionChanged.Register(OnConnectionItemChanged);

                if (previousState != null)
                {
                    // Unregister from connection changed event from previous connection
                    if (connectionItemByUuid.TryGetValue(previousState.ConnectionId, out var previousConnectionItem))
                    {
                        previousConnectionItem.ConnectionChanged.Unregister(OnConnectionItemChanged);
                    }

                    // Disestablish the back channel if still established
                    var transmittersUuidSet = previousState.TransmittersByUuid.Keys.ToHashSet();
                    // Stops at the first transmitter with an established back channel.
                    foreach (var transmitterUuid in transmittersUuidSet)
                    {
                        if (establishedConnectionServerStateByUuids.TryGetValue(transmitterUuid,
                                out var establishedConnectionState)
                            && establishedConnectionState.BackChannelConnectionEstablished)
                        {
                            actionOnTxClient.DisestablishAudioBackChannelConnection(
                                establishedConnectionState.TxIpAddressUsed);
                            establishedConnectionState.UpdateBackChannelState(false);
                            break;
                        }
                    }
                    // USB is released from the previous connection before RequestConnect attaches
                    // it to the new one.
                    usbController.RequestDisconnect();
                    
                    // Reset KSV list to ensure role swap can function correctly
                    if (lowLevelFrontEnd.IsHdcpEnabled)
                    {
                        // Removes the KSV links the previous connection set up for each of its
                        // transmitters' input-to-output pairs.
                        foreach (var transmitter in previousState.TransmittersByUuid.Values)
                        {
                            var rxOutputsByTxInputIndex = previousState.EdidsMapping.GetRxOuputsByTxInputIndex(transmitter.Uuid);
                            if (rxOutputsByTxInputIndex != null)
                            {
                                foreach (var edidMappingForTransmitterKvp in rxOutputsByTxInputIndex)
                                {
                                    foreach (var rxOutput in edidMappingForTransmitterKvp.Value)
                                    {
                                        NativeMethods.Xmsl_SetKsvLink(lowLevelFrontEnd.Session.Handle, (uint) rxOutput,
                                            transmitter.Address, (uint) edidMappingForTransmitterKvp.Key, false);
                                    }
                                }
                            }
                        }
                    }
                    // previousConnectionItem is null when the previous item is gone or is not
                    // volatile, and the call then does nothing.
                    CleanupVolatileAggregation(previousConnectionItem as ConnectionItemVolatileAggregation);
                }
                mediaController.RequestConnect(completeConnectionParameters);
                usbController.RequestConnect(completeConnectionParameters);
                // Starts, restarts or stops RS-232 for the new connection while currentConnection
                // is still null.
                ConformToRS232State(connection);

                currentConnection = connection;
                Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(currentConnection)}",
                    currentConnection.ToJson());
                // Saves the new id for restore; DisestablishTxToConformToConnection then drops
                // sessions with transmitters that the new layouts do not show.
                CreateConnectionFile();
                DisestablishTxToConformToConnection();
                WriteCurrentConnectionFile(true, completeConnectionParameters);
                SignalConnectionChangedOnQueue();
                Log.Debug($"{connectionId} connected.");
            }
            else
            {
                // A validation failure keeps its own result and adds the connectable-state
                // messages, tab-indented one per line, as a NotAllowed entry.
                if (!connectiableStateValidityMessages.IsNullOrEmpty())
                {
                    string detailedErrors = string.Join(Environment.NewLine + '\t', connectiableStateValidityMessages);
                    requestReturn.Results.Push(new Result(ResultValue.NotAllowed, "Connection is invalid.", detailedErrors));
                }
                Log.Debug($"{connectionItem.Name}:{Environment.NewLine}{requestReturn}");
            }
        }
        else
        {
            // Maps the most specific transmitter flag to a result: USB device already connected on
            // this receiver, USB in use on another receiver in focus or out of focus, or guest
            // connection no longer possible. Aggregations and all other cases stay NotAllowed.
            ResultValue resultValue = ResultValue.NotAllowed;
            if (connectionItem is ConnectionItemTransmitter connectionItemTransmitter)
            {
                var connectableState = connectionItemTransmitter.ConnectionParameters.ConnectableState;
                if (connectableState.HasFlag(Types.ConnectableState.UsbDeviceAlreadyConnectedOnRx))
                {
                    resultValue = ResultValue.UsbAlreadyConnectedOnReceiver;
                }
                else if (connectableState.HasFlag(Types.ConnectableState.UsbIsFocusOfAnotherRx) || connectableState.HasFlag(Types.ConnectableState.UsbIsOutFocusOfAnotherRx))
                {
                    resultValue = ResultValue.UsbDeviceInUseOnAnotherRx;
                }
                else if (connectableState.HasFlag(Types.ConnectableState.GuestConnectionNotPossible))
                {
                    resultValue = ResultValue.GuestConnectionToTxNotPossibleAnymore;
                }
            }
            requestReturn = !connectiableStateValidityMessages.IsNullOrEmpty() 
                ? new AggregateResult(resultValue, nameof(Connect), string.Join(Environment.NewLine + '\t', connectiableStateValidityMessages)) 
                : new AggregateResult(resultValue, nameof(Connect));
            Log.Debug($"{connectionItem.Name}:{Environment.NewLine}{requestReturn}");
        }
        return requestReturn;
    }

    /// <summary>
    /// Tears down the live connection; with nothing connected it returns ItemAlreadyApplied and
    /// does nothing. Passing false keeps the restore file, as on logout.
    /// </summary>
    private AggregateResult Disconnect(bool deleteConnectionFile = true)
    {
        if (currentConnection == null)
        {
            return new AggregateResult(ResultValue.ItemAlreadyApplied);
        }

        Log.Debug($"Disconnecting {currentConnection.ConnectionId}");
        var currentlyConnected = currentConnection;
        // Cleared first so that ConformToRS232State(null) stops RS-232 and
        // DisestablishTxToConformToConnection, which then sees no connection, removes every
        // session.
        currentConnection = null;
        Utilities.Device.WriterAccess.Instance.Remove($"Controller.{nameof(ConnectionController)}.{nameof(currentConnection)}");
            
        if (deleteConnectionFile)
        {
            DeleteConnectionFile();
        }

        // Unregister from connection changed event from previous connection
        if (connectionItemByUuid.TryGetValue(currentlyConnected.ConnectionId, out var previousConnectionItem))
        {
            previousConnectionItem.ConnectionChanged.Unregister(OnConnectionItemChanged);
        }
        // USB and media are released before the KSV links are removed and the transmitter sessions
        // are dropped.
        usbController.RequestDisconnect();
        mediaController.RequestDisconnect(false);
        
        // Reset KSV list to ensure role swap can function correctly
        if (lowLevelFrontEnd.IsHdcpEnabled)
        {
            foreach (var transmitter in currentlyConnected.TransmittersByUuid.Values)
            {
                var rxOutputsByTxInputIndex = currentlyConnected.EdidsMapping.GetRxOuputsByTxInputIndex(transmitter.Uuid);
                if (rxOutputsByTxInputIndex != null)
                {
                    foreach (var edidMappingForTransmitterKvp in rxOutputsByTxInputIndex)
                    {
                        foreach (var rxOutput in edidMappingForTransmitterKvp.Value)
                        {
                            NativeMethods.Xmsl_SetKsvLink(lowLevelFrontEnd.Session.Handle, (uint) rxOutput,
                                transmitter.Address, (uint) edidMappingForTransmitterKvp.Key, false);
                        }
                    }
                }
            }
        }

        ConformToRS232State(null);
        DisestablishTxToConformToConnection();

        // Bonding targets are removed for every transmitter of the previous connection, including
        // ones whose session had already gone.
        if (bondingController is not null)
        {
            foreach (var transmitterConnectionParameter in currentlyConnected.TransmittersByUuid.Values)
            {
                bondingController.RequestRemoveBondingTarget(transmitterConnectionParameter.Address);
            }
        }

        WriteCurrentConnectionFile(false);
        SignalConnectionChangedOnQueue();
        if (operationalMode == Types.OperationalMode.PointToPoint_NetVisu_Mirroring) // Re-enqueue for AC if Mirrorring is on even after manual disconnect
        {
            EnqueueItem((string.Empty, RxConnectionActionCode.AutoConnect), RxConnectionPriority.AutoConnect);
        }
        else
        {
            // Outside mirroring, a volatile aggregation is removed as soon as it is no longer
            // connected.
            CleanupVolatileAggregation(previousConnectionItem as ConnectionItemVolatileAggregation);   
        }
        Log.Debug($"{currentlyConnected.ConnectionId} disconnected.");
        return new AggregateResult();
    }

    /// <summary>
    /// Registered only on the connected item. An update from another item, or while disconnected,
    /// is logged and ignored.
    /// </summary>
    private void OnConnectionItemChanged(object sender, EventArgs<Types.OperationalMode> e)
    {
        ConnectionItem connectionItem = sender as ConnectionItem;
        if (currentConnection != null)
        {
            if (currentConnection.ConnectionId == connectionItem.Uuid)
            {
                UpdateCurrentConnection();
            }
            else
            {
                Log.Warn($"Received connection update from item {connectionItem.Uuid} but item " +
                    $"{currentConnection.ConnectionId} is connected");
            }                
        }
        else
        {
            Log.Warn($"Received connection update from item {connectionItem.Uuid} without being connected.");
        }
    }

    /// <summary>
    /// Rebuilds the live connection from its item with the latest outputs, inputs and settings. If
    /// the item is no longer connectable or the rebuilt connection fails validation, the connection
    /// is dropped, an auto-connect to the same item is queued and AutoDisconnectionDone reports the
    /// item name with every transmitter's connectable-state messages.
    /// </summary>
    private void UpdateCurrentConnection()
    {
        using var watch = new Utilities.Device.IntervalWatch("", true);
        if (currentConnection != null)
        {
            Log.Debug($"Updating {currentConnection.ConnectionId}");
            Connection newConnection = null;

            // Indexer rather than TryGetValue: the connected item must still be present, which
            // ProcessRemoveItem ensures by disconnecting before it removes.
            var item = connectionItemByUuid[currentConnection.ConnectionId];

            if (item.IsConnectable())
            {
                if (item is ConnectionItemTransmitter connectionItemTransmitter)
                {
                    if (!connectionSettingsByTransmitters.TryGetValue(item.Uuid, out var settings))
                    {
                        settings = defaultConnectionSettings;
                    }
                    newConnection = connectionItemTransmitter.CreateConnection(digitalOutputsByPortIndex, audioInputsByPortIndex,
                        receiverConnectionSettings, hdcpCapabilityByPortIndex, settings.AllowedOutputIndexes);
                }
                else if (item is ConnectionItemAggregation connectionItemAggregation)
                {
                    newConnection = connectionItemAggregation.CreateConnection(digitalOutputsByPortIndex, audioInputsByPortIndex,
                        receiverConnectionSettings, hdcpCapabilityByPortIndex);
                }
            }

            if (IsConnectionRequirementValid(newConnection))
            {
                // Runs before currentConnection is replaced so changes are measured against the
                // running connection. Media receive RequestUpdate rather than RequestConnect,
                // while USB is connected again with the new parameters.
                var completeConnection = CompleteConnectionParametersAndConnectCore(newConnection);
                
                mediaController.RequestUpdate(completeConnection);
                usbController.RequestConnect(completeConnection);
                ConformToRS232State(newConnection);

                currentConnection = newConnection;
                Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(currentConnection)}",
                    currentConnection.ToJson());
                WriteCurrentConnectionFile(true, completeConnection);

                // BaseUpdate that only occurs on connection name change
                SignalBaseChangesIfNeeded(CreateConnectionData());
                // Drops sessions with transmitters the rebuilt layouts no longer use.
                DisestablishTxToConformToConnection();
                
                Log.Debug($"{currentConnection.ConnectionId} updated.");
            }
            else if (Disconnect())
            {
                // Reached only when the rebuilt connection is invalid and Disconnect succeeded;
                // that Disconnect also deletes the restore file.
                Log.Debug($"Auto disconnection for {item.Name} - Connection state picture:");

                var builder = new StringBuilder();
                if (item is ConnectionItemAggregation)
                {
                    builder.AppendLine($"{item.Name}: {StringHelper.LoadString("ConnectableState_AggregationAllTxUnconnectable")}");
                }

                // Each transmitter adds its uuid followed by its connectable-state messages on
                // tab-indented lines; an aggregation first gets a localized line for the
                // all-unconnectable case.
                foreach (var kvp in item.GetTransmitterConnectionParametersByUuids())
                {
                    string allFlags = string.Join(Environment.NewLine + '\t', kvp.Value.ConnectableState.GetMessages());
                    string individualMessage = $"{kvp.Key}:{Environment.NewLine}\t{allFlags}";
                    Log.Debug(individualMessage);
                    builder.AppendLine(individualMessage);
                }

                // Queued before the event is raised, so the item reconnects by itself once it
                // becomes connectable again.
                EnqueueItem((item.Uuid, RxConnectionActionCode.AutoConnect), RxConnectionPriority.AutoConnect);
                var eventArgs = new EventArgs<(string, string)>((item.Name, builder.ToString()));
                AutoDisconnectionDone?.Invoke(this, eventArgs);
            }
        }
    }

    /// <summary>
    /// Update transmitter settings according to current values in rx settings
    /// </summary>
    private void UpdateAllTransmitters()
    {
        // Gives each transmitter item its connection method, the operational mode and
        // RxIpAddressToUse; aggregation items are skipped.
        foreach (var item in connectionItemByUuid.Values)
        {
            if (item is ConnectionItemTransmitter connectionItemTransmitter)
            {
                if (!connectionSettingsByTransmitters.TryGetValue(item.Uuid, out var settings))
                {
                    settings = defaultConnectionSettings;
                }
                connectionItemTransmitter.Update(settings.ConnectionMethod, operationalMode, RxIpAddressToUse);
            }
        }
    }

    /// <summary>
    /// Writes the parameter dump or a no-connection line. Any failure is only logged at debug level
    /// and never reaches the connect, update or disconnect that called it.
    /// </summary>
    private void WriteCurrentConnectionFile(bool isCurrentlyConnected, CompleteConnectionParameters connectionParameters = null)
    {
        var content = isCurrentlyConnected
            ? (connectionParameters?.ToString() ?? "No complete connection parameters.")
            : "No active connection.";
        
        try
        {
            File.WriteAllText(CurrentConnectionParametersFile, content);
        }
        catch (Exception e)
        {
            Log.Debug(e);
        }        
    }

    /// <summary>
    /// Saves the connected id to RetrieveConnectionFilePath, creating the folder when needed.
    /// Nothing is written while disconnected, or when there is neither remote-only mode nor a
    /// logged-in user.
    /// </summary>
    private void CreateConnectionFile(bool forceAutoConnect = false)
    {
        if (currentConnection == null)
        {
            return;
        }
        var file = RetrieveConnectionFilePath();

        if (!string.IsNullOrWhiteSpace(file))
        {
            var folder = Path.GetDirectoryName(file);
            // Only IOException and SecurityException are caught; any other exception reaches the
            // caller.
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                if (!forceAutoConnect)
                {
                    File.WriteAllText(file, currentConnection.ConnectionId);
                }
                else
                {
                    File.WriteAllText(file, currentConnection.ConnectionId + Environment.NewLine + ForceAutoConnectTextIndicator);
                    // sync flushes file-system buffers, so the forced restore request is on
                    // storage before the malfunction countdown is signalled.
                    SyscallNative.sync();
                }
            }
            catch (Exception ex) when (ex is IOException or System.Security.SecurityException)
            {
                Log.Error($"Unable to write file {file}", ex);
            }
        }
    }

    /// <summary>
    /// Reads the saved id from the restore file: the first line holds the id, and an optional
    /// second line equal to ForceAutoConnectTextIndicator forces the next auto-connect. Example:
    /// lines id then the marker return id, set autoReconnectIsForced and delete the file. A null
    /// path, a missing or empty file, or a read error returns null.
    /// </summary>
    private string RestoreConnectedItem()
    {
        var file = RetrieveConnectionFilePath();
        // File.Exists returns false for a null path, which covers the case with no user.
        if (File.Exists(file))
        {
            try
            {
                string[] fileLines = File.ReadAllLines(file);

                if (fileLines is { Length: > 0 })
                {
                    string connectionIdToRestore = fileLines[0].Trim();
                    string restorationSource = fileLines.ElementAtOrDefault(1)?.Trim();

                    if (restorationSource == ForceAutoConnectTextIndicator)
                    {
                        autoReconnectIsForced = true;
                        File.Delete(file);
                    }
                    return connectionIdToRestore;
                }
            }
            catch (Exception ex) when (ex is IOException or System.Security.SecurityException)
            {
                Log.Error($"Unable to read file {file}", ex);
            }
        }
        return null;
    }

    private void DeleteConnectionFile()
    {
        var file = RetrieveConnectionFilePath();
        if (File.Exists(file))
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception ex) when (ex is IOException or System.Security.SecurityException)
            {
                Log.Error($"Unable to delete file {file}", ex);
            }
        }
    }

    /// <summary>
    /// Remote-only mode wins over any user. Otherwise non-null credentials select the user's file,
    /// and with no user the result is null, which turns every file operation into a no-op.
    /// </summary>
    private string RetrieveConnectionFilePath()
    {
        if (remoteTransmitterSelectionOnly)
        {
            return ItemToAutoConnectFile;
        }

        // The pattern matches whenever the credentials are non-null, whatever the path.
        if (currentUserState is ({ }, _))
        {
            return currentUserState.userConnectedItemToRestoreFile;
        }

        return null;
    }

    /// <summary>
    /// Snapshot published as the base object: id, name, a deep copy of the mapping without outputs
    /// whose layout is null, and the guest flag. All of them are null or false while disconnected.
    /// </summary>
    private ConnectionStateData CreateConnectionData()
    {
        // Returns the guest flag of the first stream, in ascending output id order, whose
        // transmitter has a session; false when none has.
        bool DetermineLegacyGuestState()
        {
            var sortedDisplayLayoutKvp = currentConnection.Mapping.DisplayOutputLayoutById.OrderBy(p => p.Key);
            EstablishedConnectionState establishedConnectionState = null;
            foreach (var displayOutputKvp in sortedDisplayLayoutKvp)
            {
                var displayOutput = displayOutputKvp.Value;
                if (displayOutput != null)
                {
                    foreach (var streamId in displayOutput.Streams)
                    {
                        if (streamId != null && establishedConnectionServerStateByUuids.TryGetValue(streamId.Uuid, out establishedConnectionState))
                        {
                            return establishedConnectionState.IsConnectionGuest;
                        }
                    }
                }
            }

            return false;
        }
        
        bool isGuest = false;
        ConnectionMapping connectionMapping = null;
        string currentConnectionName = null;
        string currentConnectionId = null;
        if (currentConnection != null)
        {
            currentConnectionName = currentConnection.ConnectionName;
            currentConnectionId = currentConnection.ConnectionId;
            // Deep copy, so removing null layouts below leaves the live mapping unchanged.
            connectionMapping = currentConnection.Mapping.DeepClone() as ConnectionMapping;
            if (connectionMapping != null)
            {
                // Keys are copied to a list first because entries are removed while iterating.
                var outputIdsWithoutLayout = connectionMapping.DisplayOutputLayoutById.Keys.ToList();
                foreach (var outputId in outputIdsWithoutLayout)
                {
                    if (connectionMapping.DisplayOutputLayoutById[outputId] == null)
                    {
                        connectionMapping.DisplayOutputLayoutById.Remove(outputId);
                    }
                }
                    
                isGuest = DetermineLegacyGuestState();
            }
        }
        return new ConnectionStateData(currentConnectionId, currentConnectionName, connectionMapping,
            isGuest);
    }

    /// <summary>
    /// Checks run in this order: connection, mapping, EDID mapping, local address, authenticated
    /// user. Only the local Ethernet address counts; a VPN address alone does not pass the network
    /// check.
    /// </summary>
    private AggregateResult IsConnectionRequirementValid(Connection connection)
    {
        if (connection == null)
        {
            return new AggregateResult(ResultValue.InexistentTransmitter, nameof(IsConnectionRequirementValid), "Connection is null");
        }

        if (connection.Mapping == null)
        {
            return new AggregateResult(ResultValue.InexistentTransmitter, nameof(IsConnectionRequirementValid), "Connection mapping is null");
        }

        if (connection.EdidsMapping == null)
        {
            return new AggregateResult(ResultValue.InexistentTransmitter, nameof(IsConnectionRequirementValid), "Connection edid mapping is null");
        }
        
        if (string.IsNullOrWhiteSpace(localIpAddressInUse))
        {
            return new AggregateResult(ResultValue.NotAllowed, nameof(IsConnectionRequirementValid), "Connection impossible without network.");
        }
        
        if (string.IsNullOrWhiteSpace(currentUserState.credentials?.UserName))
        {
            return new AggregateResult(ResultValue.NotAllowed, nameof(IsConnectionRequirementValid), "Connection impossible without authenticated user.");
        }

        return new AggregateResult(ResultValue.NoError, nameof(IsConnectionRequirementValid));
    }

    /// <summary>
    /// Makes the transmitter sessions match a connection and returns the parameters for the media
    /// and USB controllers. The first pass keeps and updates an accepted session, tears it down, or
    /// begins a new one for each transmitter. The second pass completes pending sessions, applies
    /// bonding and KSV links and collects stream information. Last, the audio back channel is
    /// started or stopped.
    /// </summary>
    private CompleteConnectionParameters CompleteConnectionParametersAndConnectCore(Connection connection)
    {
        // True when one output shows more valid streams than the device's video I/O count, or all
        // outputs together use more distinct streams than that count. Example with a count of 2:
        // output 1 shows A and B, output 2 shows C; no output exceeds 2, but three distinct
        // streams do, so decimation is required.
        bool IsDecimationRequired(Connection connectionToValidate)
        {
            HashSet<StreamId> uniqueStreamsInDisplayOutputs = new HashSet<StreamId>();
            foreach (var displayOutput in connectionToValidate.Mapping.DisplayOutputLayoutById.Values)
            {
                if (displayOutput?.Streams == null) continue;
                int streamCount = 0;
                foreach (var streamId in displayOutput.Streams)
                {
                    if (streamId?.IsValid() != true) continue;
                    uniqueStreamsInDisplayOutputs.Add(streamId);
                    ++streamCount;
                }
                    
                if (streamCount > Types.DetailedDeviceTypeExtensions.VideoIOCount(detailedDeviceType))
                {
                    return true;
                }
            }

            return (uniqueStreamsInDisplayOutputs.Count > 
                Types.DetailedDeviceTypeExtensions.VideoIOCount(detailedDeviceType));
        }
        
        EstablishedConnectionState establishedConnectionState;
        bool mappingOrDigitalOutputsHaveChanged = false;
        bool hasDecimationStateChanged = false;

        bool isDecimationRequired = IsDecimationRequired(connection);
            
        // With no previous connection both change flags stay false; new sessions get their EDIDs
        // and decimation through BeginTxConnection instead.
        if (currentConnection != null)
        {
            mappingOrDigitalOutputsHaveChanged = currentConnection.Mapping != connection.Mapping ||
                                                 !currentConnection.DigitalOutputsByPortIndex.SequenceEqual(
                                                     connection.DigitalOutputsByPortIndex);
            hasDecimationStateChanged = isDecimationRequired != IsDecimationRequired(currentConnection);
        }

        // A null result is only logged, and transmitters then receive null EDID dictionaries.
        var filteredEdidsByPortIndex = CreateFilteredEdid(connection.EdidsMapping, connection.DigitalOutputsByPortIndex, connection.IsAggregatedConnection);

        if (filteredEdidsByPortIndex == null)
        {
            Log.Error("Filtering the EDIDs returned a null value.");
        }

        Dictionary<Types.StreamId, StreamInfo> streamInfoParametersByStreamUuid = new Dictionary<Types.StreamId, StreamInfo>(7);
        Dictionary<string, Types.StreamId> audioStreams = new Dictionary<string, Types.StreamId>(5);
        Dictionary<string, string> ipAddressesByTransmittersUuid = new Dictionary<string, string>(5);

        foreach (var transmitter in connection.TransmittersByUuid.Values)
        {
            bool isConnectableAndNeedingNewLocalConnection = false;
            int basePortNeeded = -1;
            // A null HDCP usability counts as usable.
            bool isHdcpEnabledInTxAggregation = connection.IsHdcpUsable == null || connection.IsHdcpUsable.Value;

            if (establishedConnectionServerStateByUuids.TryGetValue(transmitter.Uuid, out establishedConnectionState))
            {
                // A transmitter now at another address loses its bonding target at the old one.
                bool addressChanged = establishedConnectionState.TxIpAddressUsed != transmitter.Address;
                if (addressChanged)
                {
                    bondingController?.RequestRemoveBondingTarget(establishedConnectionState.TxIpAddressUsed);
                }
                
                // Example: a transmitter whose BootMark or RoutingScheme differs from the running
                // connection counts like an address change. It needs a new session only if it is
                // connectable and part of the running connection; otherwise its session is just
                // torn down below.
                bool rxAddressChanged = (establishedConnectionState.RxIpAddressUsed != RxIpAddressToUse || addressChanged);
                TransmitterConnectionParameters currentTransmitter = null;
                if (currentConnection != null && currentConnection.TransmittersByUuid.TryGetValue(transmitter.Uuid, out currentTransmitter))
                {
                    rxAddressChanged |= currentTransmitter.BootMark != transmitter.BootMark || currentTransmitter.RoutingScheme != transmitter.RoutingScheme;
                    isConnectableAndNeedingNewLocalConnection = rxAddressChanged && transmitter.ConnectableState.IsConnectable();
                }
                
                if (establishedConnectionState.IsConnectionCompleted)
                {
                    if (establishedConnectionState.IsConnectionAccepted)
                    {
                        // A guest session whose transmitter now disallows guests has to be torn
                        // down.
                        bool isConnectableButNoLongerGuest = establishedConnectionState.IsConnectionGuest &&
                                                             transmitter.GuestInfo.GuestConstraint == GuestConnectionConstraint.Disallowed;
                        if (transmitter.ConnectableState.IsConnectable() && !rxAddressChanged && !isConnectableButNoLongerGuest && isHdcpEnabledInTxAggregation)
                        {
                            // EDIDs are sent again when the mapping or outputs changed, or when
                            // the transmitter's EdidMark no longer matches the one stored for the
                            // session.
                            mappingOrDigitalOutputsHaveChanged |= transmitter.EdidMark != establishedConnectionState.EdidMark;
                            if (mappingOrDigitalOutputsHaveChanged)
                            {
                                Dictionary<int, Types.EdidSettings> toSend = null;
                                if (filteredEdidsByPortIndex != null)
                                {
                                    toSend = connection.EdidsMapping.CreateEdidsToApplyOnTransmitter(transmitter.Uuid, filteredEdidsByPortIndex);
                                }
                                actionOnTxClient.UpdateEdid(transmitter.Uuid, transmitter.Address, toSend);
                            }

                            if (hasDecimationStateChanged)
                            {
                                actionOnTxClient.UpdateDecimation(transmitter.Uuid, transmitter.Address, isDecimationRequired);
                            }
                            
                            // Where congestion control does not apply, NoControl is sent on every
                            // pass; where it applies, only a changed level is sent. The bandwidth
                            // flag follows the same pattern, keyed on IsOverInternetMode.
                            if (operationalMode.IsNetworkCongestionControlApplicable())
                            {
                                if (establishedConnectionState.NetworkCongestionControl != networkCongestionControl)
                                {
                                    establishedConnectionState.UpdateNetworkCongestionControlLevelState(networkCongestionControl);
                                    actionOnTxClient.UpdateNetworkCongestionControl(transmitter.Uuid, transmitter.Address, networkCongestionControl);
                                }
                            }
                            else
                            {
                                establishedConnectionState.UpdateNetworkCongestionControlLevelState(Types.NetworkCongestionControlLevel.NoControl);
                                actionOnTxClient.UpdateNetworkCongestionControl(transmitter.Uuid, transmitter.Address, Types.NetworkCongestionControlLevel.NoControl);
                            }

                            if (operationalMode.IsOverInternetMode())
                            {
                                if (establishedConnectionState.IsInternetLinkHighBandwidth != isInternetLinkHighBandwidth)
                                {
                                    establishedConnectionState.UpdateInternetLinkHighBandwidthState(isInternetLinkHighBandwidth);
                                    actionOnTxClient.UpdateKnownBandwidthCapacity(transmitter.Uuid, transmitter.Address, isInternetLinkHighBandwidth);
                                }
                            }
                            else
                            {
                                establishedConnectionState.UpdateInternetLinkHighBandwidthState(false);
                                actionOnTxClient.UpdateKnownBandwidthCapacity(transmitter.Uuid, transmitter.Address, false);
                            }

                            // A kept session keeps its base port; no new port is taken from the
                            // pool.
                            basePortNeeded = establishedConnectionState.BasePortLowerBound;
                        }
                        else
                        {
                            // The session is no longer usable, so it is disestablished and its
                            // port freed. Guest and HDCP refusals keep a refused state so the
                            // stream parameters can report the cause; any other cause removes the
                            // state.
                            DisestablishTxConnection(transmitter.Uuid);
                            basePortStore.Free(establishedConnectionState.BasePortLowerBound);
                            if (isConnectableButNoLongerGuest)
                            {
                                establishedConnectionState.CompleteRefusedConnection(ResultValue.GuestConnectionToTxNotPossibleAnymore);
                            }
                            else if (!isHdcpEnabledInTxAggregation)
                            {
                                establishedConnectionState.CompleteRefusedConnection(ResultValue.AggregateDoesNotAllowHdcp);
                            }
                            else 
                            {
                                establishedConnectionServerStateByUuids.Remove(transmitter.Uuid);
                                Utilities.Device.WriterAccess.Instance.Remove($"Controller.{nameof(ConnectionController)}.{nameof(establishedConnectionServerStateByUuids)}.[{transmitter.Uuid}]");
                            }
                            
                            if (bondingController is not null)
                            {
                                bondingController.RequestRemoveBondingTarget(transmitter.Address);
                            }
                        }
                    }
                    else
                    {
                        // A refused session is tried again when the guest constraint says to wait
                        // for a free channel or to continue automatically.
                        isConnectableAndNeedingNewLocalConnection = transmitter.GuestInfo.GuestConstraint == GuestConnectionConstraint.MustWaitFreeChannel
                            || transmitter.GuestInfo.GuestConstraint == GuestConnectionConstraint.AutoContinueWithoutFrenchOsdAlert;
                    }
                }
                else
                {
                    isConnectableAndNeedingNewLocalConnection = transmitter.ConnectableState.IsConnectable();
                }
            }
            else
            {
                isConnectableAndNeedingNewLocalConnection = transmitter.ConnectableState.IsConnectable();
            }

            if (isConnectableAndNeedingNewLocalConnection)
            {
                if (isHdcpEnabledInTxAggregation)
                {
                    // The base port is chosen for the transmitter's routing scheme and returned to
                    // the pool if the begin request fails.
                    basePortNeeded = basePortStore.Obtain(transmitter.RoutingScheme);
                    
                    Dictionary<int, Types.EdidSettings> toSend = null;
                    if (filteredEdidsByPortIndex != null)
                    {
                        toSend = connection.EdidsMapping.CreateEdidsToApplyOnTransmitter(transmitter.Uuid, filteredEdidsByPortIndex);
                    }

                    Types.NetworkCongestionControlLevel networkCongestionControlToApply = Types.NetworkCongestionControlLevel.NoControl;
                    bool isInternetLinkHighBandwidthToApply = false;
                    // The congestion level and the high-bandwidth flag are sent only in modes
                    // where congestion control applies; otherwise NoControl and false are sent.
                    if (operationalMode.IsNetworkCongestionControlApplicable())
                    {
                        networkCongestionControlToApply = networkCongestionControl;
                        isInternetLinkHighBandwidthToApply = isInternetLinkHighBandwidth;
                    }

                    var requestReturn = actionOnTxClient.BeginTxConnection(RxIpAddressToUse, friendlyName, transmitter.Address,
                        basePortNeeded, toSend, receiverConnectionSettings.Rs232Settings.Enable, isDecimationRequired,
                        isInternetLinkHighBandwidthToApply, operationalMode, networkCongestionControlToApply);
                    
                    if (requestReturn.IsSuccess)
                    {
                        // The new state is not completed yet; the second pass sends
                        // CompleteTxConnection for it.
                        establishedConnectionState = new EstablishedConnectionState(transmitter.Uuid, transmitter.BootMark, transmitter.RoutingScheme, transmitter.Address,
                            basePortNeeded, RxIpAddressToUse, transmitter.EdidMark);
                        establishedConnectionServerStateByUuids[transmitter.Uuid] = establishedConnectionState;
                        Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(establishedConnectionServerStateByUuids)}.[{transmitter.Uuid}]",
                            establishedConnectionState.ToJson());
                    }
                    else
                    {
                        basePortStore.Free(basePortNeeded);
                        establishedConnectionServerStateByUuids.Remove(transmitter.Uuid); // Just to be sure connectionstate doesn't exist already
                        Log.Debug($"Call to {nameof(Interfaces.IActionOnTxClient.BeginTxConnection)} failed with result {requestReturn}");
                    }
                }
                else
                {
                    // Create an established state just for tracking connected transmitters and creating CompleteConnectionParameters because we don't actually want them to connect
                    establishedConnectionState = new EstablishedConnectionState(transmitter.Uuid, transmitter.BootMark, transmitter.RoutingScheme, transmitter.Address,
                        basePortNeeded, RxIpAddressToUse, transmitter.EdidMark);
                    basePortStore.Free(basePortNeeded);
                    // Stored as refused with AggregateDoesNotAllowHdcp, so no transmitter request
                    // is sent for it and the second pass gives its streams placeholder parameters
                    // with HDCP off.
                    establishedConnectionState.CompleteRefusedConnection(ResultValue.AggregateDoesNotAllowHdcp);
                    establishedConnectionServerStateByUuids[transmitter.Uuid] = establishedConnectionState;
                    Utilities.Device.WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(ConnectionController)}.{nameof(establishedConnectionServerStateByUuids)}.[{transmitter.Uuid}]",
                        establishedConnectionState.ToJson());
                }
            }
        }

        // Second pass over the same transmitters. A transmitter with a state has its streams added
        // with session parameters. One without a state is added, without session parameters, only
        // when it is not connectable. A connectable one without a state, such as one whose begin
        // failed, is left out.
        foreach (var transmitter in connection.TransmittersByUuid.Values)
        {
            ParametersEtablishedAtConnectionTime parametersEstablishedAtConnectionTime = null;
            bool ntpSynchronizable = false;
            int nonVariableBasePortForClient = -1;

            string uuid = transmitter.Uuid;
            string address = transmitter.Address;

            if (establishedConnectionServerStateByUuids.TryGetValue(uuid, out establishedConnectionState))
            {
                if (!establishedConnectionState.IsConnectionCompleted)
                {
                    // Completes each state that is still pending, including those begun in the
                    // first pass. On success the session becomes accepted with the returned base
                    // port and NTP flag.
                    var requestReturn = actionOnTxClient.CompleteTxConnection(RxIpAddressToUse, friendlyName, uuid, address, out ntpSynchronizable, out nonVariableBasePortForClient);
                    if (requestReturn.IsSuccess)
                    {
                        establishedConnectionState.CompleteAcceptedConnection(nonVariableBasePortForClient, ntpSynchronizable);

                        // Required mirror setup since mirroring is tied to a connection having been established
                        if (operationalMode == Types.OperationalMode.PointToPoint_NetVisu_Mirroring)
                        {
                            actionOnTxClient.SynchronizeTime(address);
                            
                            // Mirroring only runs once a session exists, so time sync and mirror
                            // settings are sent right after completion; a failed mirror update
                            // shows the OSD.
                            if (!actionOnTxClient.UpdateMirrorSettings(uuid, address, mirrorSettingsInPointToPoint))
                            {
                                mediaController.ShowOSD();
                            }
                        }
                    }
                    else
                    {
                        // Guest and HDCP refusals keep a refused state. USB conflicts drop the
                        // session, its back channel and its port. Other failures leave the state
                        // pending. In the last two cases the transmitter's streams are left out of
                        // the parameters.
                        switch (requestReturn.Value)
                        {
                            case ResultValue.GuestConnectionToTxNotPossibleAnymore:
                            case ResultValue.AggregateDoesNotAllowHdcp:
                                basePortStore.Free(establishedConnectionState.BasePortLowerBound);
                                establishedConnectionState.CompleteRefusedConnection(requestReturn.Value);
                                break;
                            case ResultValue.UsbDeviceInUseOnAnotherRx:
                            case ResultValue.UsbDeviceNotEnabledOnTransmitter:
                                if (establishedConnectionState.BackChannelConnectionEstablished)
                                {
                                    actionOnTxClient.DisestablishAudioBackChannelConnection(establishedConnectionState.TxIpAddressUsed);
                                }
                                
                                basePortStore.Free(establishedConnectionState.BasePortLowerBound);
                                establishedConnectionServerStateByUuids.Remove(transmitter.Uuid);
                                Utilities.Device.WriterAccess.Instance.Remove($"Controller.{nameof(ConnectionController)}.{nameof(establishedConnectionServerStateByUuids)}.[{establishedConnectionState.TxUuid}]");
                                continue;
                            default:
                                continue;
                        }
                    }
                }

                // Needed (only) if connection is already established or refused (but not needed if it was entirely refused before)
                if (establishedConnectionState.IsConnectionAccepted)
                {
                    // Each stream of an accepted transmitter carries both base ports and the
                    // connection's HDCP usability.
                    parametersEstablishedAtConnectionTime = new ParametersEtablishedAtConnectionTime(establishedConnectionState.BasePortLowerBound,
                        establishedConnectionState.NetChannelBasePort, connection.IsHdcpUsable);
                    
                    if (bondingController is not null)
                    {
                        // Accepted transmitters are added as bonding targets on every connect and
                        // rebuild.
                        bondingController.RequestAddBondingTarget(address);
                    }

                    // Only set KSV link state for a connection that will become complete
                    if (lowLevelFrontEnd.IsHdcpEnabled)
                    {
                        // KSV links are enabled only when the connection can use HDCP, and only
                        // for outputs that are in the connection, connected and HDCP capable.
                        if (connection.IsHdcpUsable != null && connection.IsHdcpUsable.Value) // Ensure hdcp is possible
                        {
                            var rxOutputsByTxInputIndex = connection.EdidsMapping.GetRxOuputsByTxInputIndex(uuid);
                            if (rxOutputsByTxInputIndex != null)
                            {
                                foreach (var edidMappingForTransmitterKvp in rxOutputsByTxInputIndex) // The key is the TxInputIndex that should exist in the specified collection
                                {
                                    if (connection.DigitalOutputsByPortIndex.TryGetValue(edidMappingForTransmitterKvp.Key, out var digitalOutput) &&
                                        digitalOutput.IsConnected && digitalOutput.Video.IsHdcpCapable)
                                    {
                                        foreach (var rxOutput in edidMappingForTransmitterKvp.Value)
                                        {
                                            Types.LowLevelReturnCode xmslSetKsvLinkReturn = Device.NativeMethods.Xmsl_SetKsvLink(
                                                lowLevelFrontEnd.Session.Handle, (uint) rxOutput, address,
                                                (uint) edidMappingForTransmitterKvp.Key, true);
                                            Log.Info($"Xmsl_SetKsvLink returns {xmslSetKsvLinkReturn} for output {rxOutput} to {address}-{edidMappingForTransmitterKvp.Key}.");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Refused states get placeholder parameters: a guest refusal uses the
                    // single-flag constructor, an HDCP refusal zero ports with HDCP off. Other
                    // result values leave AtConnectionTime null.
                    switch (establishedConnectionState.ConnectionResultValue)
                    {
                        case ResultValue.GuestConnectionToTxNotPossibleAnymore:
                            parametersEstablishedAtConnectionTime = new ParametersEtablishedAtConnectionTime(true);
                            break;
                        case ResultValue.AggregateDoesNotAllowHdcp:
                            parametersEstablishedAtConnectionTime = new ParametersEtablishedAtConnectionTime(0, 0, false);
                            break;
                        default:
                            Log.Warn($"{establishedConnectionState.ConnectionResultValue} not supported yet.");
                            break;
                    }
                }

                var guestInfo = transmitter.GuestInfo;
                bool isNowGuest = (establishedConnectionState.IsConnectionGuest && guestInfo.GuestConstraint == GuestConnectionConstraint.MustWaitFreeChannel);
                // USB devices are excluded when the session was not accepted, or when it is a
                // guest that must wait for a free channel.
                bool useExclusionMechanismForUsb = !establishedConnectionState.IsConnectionAccepted || isNowGuest;
                usbController.RequestChangeUsbDevicesExclusion(uuid, useExclusionMechanismForUsb);

                // Each fixed stream is merged with the variable information under the same id; the
                // indexer needs every fixed stream id to exist among the variable ones too. Audio
                // streams are also indexed by uuid, so a later one with the same uuid replaces an
                // earlier one.
                foreach (var streamCombined in transmitter.FixedStreamInfoByStreamId)
                {
                    bool isAudioStream = streamCombined.Value.StreamType == Types.AVCombination.Audio;
                    var combined = new StreamInfo(streamCombined.Value)
                    {
                        Variable = transmitter.VariableStreamInfoByStreamId[streamCombined.Key],
                        AtConnectionTime = parametersEstablishedAtConnectionTime,
                        ConnectionInformation = CreateConnectionInformation(establishedConnectionState, transmitter, streamCombined.Key),
                    };
                    streamInfoParametersByStreamUuid[streamCombined.Key] = combined;
                    if (isAudioStream)
                    {
                        audioStreams[streamCombined.Key.Uuid] = streamCombined.Key;
                    }
                }
                // Only transmitters with a session state contribute an address.
                ipAddressesByTransmittersUuid[uuid] = address;
            }
            else if (!transmitter.ConnectableState.IsConnectable())
            {
                // Unconnectable transmitters still expose their streams; with a null state, their
                // connection information depends only on the guest and connectable flags.
                foreach (var streamCombined in transmitter.FixedStreamInfoByStreamId)
                {
                    bool isAudioStream = streamCombined.Value.StreamType == Types.AVCombination.Audio;
                    var combined = new StreamInfo(streamCombined.Value)
                    {
                        Variable = transmitter.VariableStreamInfoByStreamId[streamCombined.Key],
                        AtConnectionTime = parametersEstablishedAtConnectionTime,
                        ConnectionInformation = CreateConnectionInformation(establishedConnectionState, transmitter, streamCombined.Key),
                    };
                    streamInfoParametersByStreamUuid[streamCombined.Key] = combined;
                    if (isAudioStream)
                    {
                        audioStreams[streamCombined.Key.Uuid] = streamCombined.Key;
                    }
                }
            }
        }

        // USB focus switching by hotkeys is requested only for aggregated connections.
        var connectionParameters = new CompleteConnectionParameters(connection.Mapping, ipAddressesByTransmittersUuid, 
            streamInfoParametersByStreamUuid, audioStreams, connection.IsAggregatedConnection && usbUseHotkeyToSwitchUsbFocus);
        // The out state is the destination's session whenever one exists, even a guest one for
        // which the conditions come back false.
        bool conditionsMet = AreBackChannelConditionsMet(connectionParameters.BackChannelDestinationUuid, connection.AudioInputsByPortIndex,
            connection.Mapping.AudioBackChannelSource, out establishedConnectionState);
        if (establishedConnectionState != null)
        {
            bool backChannelShouldBeStarted = false; // fail safe
            // Example: an established back channel whose conditions no longer hold is
            // disestablished, and it still counts as started only if that request fails. If not
            // established and the conditions hold, it is started. Otherwise the current state is
            // kept.
            if (!establishedConnectionState.BackChannelConnectionEstablished & conditionsMet)
            {
                backChannelShouldBeStarted = actionOnTxClient.EstablishAudioBackChannelConnection(establishedConnectionState.TxIpAddressUsed).IsSuccess;
            }
            else if (establishedConnectionState.BackChannelConnectionEstablished && !conditionsMet)
            {
                backChannelShouldBeStarted = !actionOnTxClient.DisestablishAudioBackChannelConnection(establishedConnectionState.TxIpAddressUsed).IsSuccess;
            }
            else
            {
                backChannelShouldBeStarted = establishedConnectionState.BackChannelConnectionEstablished;
            }
            connectionParameters.BackChannelShouldBeStarted = backChannelShouldBeStarted;
            establishedConnectionState.UpdateBackChannelState(backChannelShouldBeStarted);
        }
        return connectionParameters;
    }
    
    /// <summary>
    /// Describes a stream's connection for the media side. It returns null when the session is not
    /// an accepted non-guest one, the guest state is unknown and hotkey USB focus does not apply.
    /// In mirroring mode it returns an empty object.
    /// </summary>
    private Device.ConnectionInformations CreateConnectionInformation(EstablishedConnectionState connectionState, 
        TransmitterConnectionParameters transmitterToConnect, Types.StreamId streamId)
    {
        Device.ConnectionInformations connectionInformation = null;
        
        var guestInfo = transmitterToConnect.GuestInfo;

        bool isConnectionEstablishedAsMasterNotMirror =
            connectionState != null && connectionState.IsConnectionAccepted && !connectionState.IsConnectionGuest;

        // The guest state counts as known when guests are impossible, when the session is a guest
        // or refused, or when this receiver's serial number is already among the transmitter's
        // connected receivers.
        bool isConnectionGuestStateKnown =
            transmitterToConnect.ConnectableState.HasFlag(Types.ConnectableState.GuestConnectionNotPossible) ||
            connectionState?.IsConnectionGuest == true ||
            connectionState?.IsConnectionAccepted == false ||
            (guestInfo.AllConnected.Contains(serialNumber));
        
        if (isConnectionEstablishedAsMasterNotMirror || isConnectionGuestStateKnown ||
            (usbUseHotkeyToSwitchUsbFocus && transmitterToConnect.ConnectableState.IsConnectable()))
        {
            connectionInformation = new Device.ConnectionInformations();
            if (operationalMode != Types.OperationalMode.PointToPoint_NetVisu_Mirroring) // Connection source should always be empty if streaming is direct
            {
                // Master information gives the newly disconnected and newly connected receivers
                // joined with a comma and a space, for example A and B become A, B, plus the total
                // connected count.
                if (isConnectionEstablishedAsMasterNotMirror)
                {
                    string disconnections = string.Empty;
                    if (guestInfo.NewlyDisconnected.Count > 0)
                    {
                        disconnections = string.Join(", ", guestInfo.NewlyDisconnected);
                    }

                    string connections = string.Empty;
                    if (transmitterToConnect.GuestInfo.NewlyConnected.Count > 0)
                    {
                        connections = string.Join(", ", guestInfo.NewlyConnected);
                    }

                    connectionInformation.MasterInformations = new Device.MasterConnectionInformations(disconnections, connections, guestInfo.AllConnected.Count);
                }
                else if (isConnectionGuestStateKnown) // Connection is a guest
                {
                    // Guest information is replacing when the constraint is
                    // AutoContinueWithoutFrenchOsdAlert, and disallowed when it is Disallowed.
                    bool isReplacing = guestInfo.GuestConstraint == GuestConnectionConstraint.AutoContinueWithoutFrenchOsdAlert;
                    bool isDisallowed = guestInfo.GuestConstraint == GuestConnectionConstraint.Disallowed;

                    connectionInformation.GuestInformations = new Device.GuestConnectionInformations(isReplacing, isDisallowed);
                }
            }
        }
        else
        {
            Log.Warn($"No connection information for stream {streamId}");
        }
        return connectionInformation;
    }

    /// <summary>
    /// Brings RS-232 on the receiver and transmitters in line with a connection, or stops it when
    /// connection is null. It first picks the destination transmitter, then starts, restarts or
    /// stops the service according to the settings, whether the destination is an appliance, and
    /// its session.
    /// </summary>
    private void ConformToRS232State(Connection connection)
    {
        Log.Debug($"[RS232] {nameof(ConformToRS232State)} connection = {connection?.ConnectionName ?? "no connection"}...");

        // Determine RS232 destination
        
        string rs232DestinationUuid = string.Empty;
        if (connection != null)
        {
            // A single-transmitter connection sends RS-232 to its own connection id. An
            // aggregation resolves a display region to the stream shown there and uses that
            // stream's uuid.
            if (!connection.IsAggregatedConnection)
            {
                rs232DestinationUuid = connection.ConnectionId;
            }
            else if (connection.Rs232Settings.RS232Destination != Types.RxRS232Destination.None)
            {
                var region = Types.RxRegionSelection.None;
                Log.Debug($"[RS232] {nameof(ConformToRS232State)} RS232 destination settings = {connection.Rs232Settings.RS232Destination.ToString()}");
                Log.Debug($"[RS232] {nameof(ConformToRS232State)} RS232 settings = {connection.Rs232Settings.ToString()}");

                // Each OutputN destination takes region 0 of that output. SpecificRegion uses the
                // mapping's region when one is set, and otherwise keeps RxRegionSelection.None.
                switch (connection.Rs232Settings.RS232Destination)
                {
                    case Types.RxRS232Destination.Output1:
                        region = new Types.RxRegionSelection
                        {
                            DisplayOutputId = Types.RxDisplayOutputId.Output1, RegionId = 0
                        };
                        break;
                    case Types.RxRS232Destination.Output2:
                        region = new Types.RxRegionSelection
                        {
                            DisplayOutputId = Types.RxDisplayOutputId.Output2,
                            RegionId = 0
                        };
                        break;
                    case Types.RxRS232Destination.Output3:
                        region = new Types.RxRegionSelection
                        {
                            DisplayOutputId = Types.RxDisplayOutputId.Output3,
                            RegionId = 0
                        };
                        break;
                    case Types.RxRS232Destination.Output4:
                        region = new Types.RxRegionSelection
                        {
                            DisplayOutputId = Types.RxDisplayOutputId.Output4,
                            RegionId = 0
                        };
                        break;
                    case Types.RxRS232Destination.SpecificRegion:
                        if (connection.Mapping.Rs232DestinationRegion is not null)
                        {
                            Log.Debug($"[RS232] {nameof(ConformToRS232State)} Using RS232 destination defined in aggregation: {connection.Mapping.Rs232DestinationRegion.ToString()}");
                            region = connection.Mapping.Rs232DestinationRegion;
                        }
                        break;
                    case Types.RxRS232Destination.None:
                        break;
                }
                Log.Debug($"[RS232] {nameof(ConformToRS232State)} Connection mapping = {connection.Mapping.ToString()}");
                Log.Debug($"[RS232] {nameof(ConformToRS232State)} Region = {region}");
                // Example: destination Output2, with streams X then Y on output 2, picks X at
                // region 0. A missing or invalid stream leaves the destination empty.
                connection.Mapping.DisplayOutputLayoutById.TryGetValue(region.DisplayOutputId, out var layout);
                var targetStream = layout?.Streams?.ElementAtOrDefault(region.RegionId);
                if (targetStream?.IsValid() == true)
                {
                    rs232DestinationUuid = targetStream.Uuid;
                }
                
                // With RS-232 enabled on an aggregation, every transmitter with a session is told
                // to stop and marked stopped, so the start branch below starts the chosen one
                // again even if it was already running.
                if (connection.Rs232Settings.Enable)
                {
                    foreach (var establishedConnection in establishedConnectionServerStateByUuids) // reset any RS232
                        // connection state after an aggregation has changed as it might request RS232 for a different TX
                    {
                        Log.Debug($"[RS232] Stopping RS232 server on TX={establishedConnection.Key} IP={establishedConnection.Value.TxIpAddressUsed}");
                        actionOnTxClient.UpdateWithRS232Settings(establishedConnection.Key, establishedConnection.Value.TxIpAddressUsed,
                            false);
                        establishedConnection.Value.UpdateRS232State(false);
                    }
                }
            }
            if (!string.IsNullOrEmpty(rs232DestinationUuid))
            {
                Log.Debug($"[RS232] {nameof(ConformToRS232State)} UUID to send RS232 = {rs232DestinationUuid}");
            }
        }
        
        // Determine state of our RX's RS232 service and if TX's RS232 service is running or not
        
        EstablishedConnectionState establishedConnectionState = null;
        var isCurrentConnectionNull = connection == null;
        var isRs232Enabled = connection?.Rs232Settings.Enable == true;
        bool shouldStopRS232 = false;
        
        // Only one branch below runs, tested in order: start on an appliance, stop the receiver
        // for a non-appliance, or stop both sides when RS-232 is disabled.
        if (!string.IsNullOrWhiteSpace(rs232DestinationUuid))
        {
            TransmitterConnectionParameters connectionParameters = null;
            bool isAppliance = false;
            bool isInConnectionAsGuest = false;
            bool isStartedOnTransmitter = false;
            
            if (establishedConnectionServerStateByUuids.TryGetValue(rs232DestinationUuid, out establishedConnectionState))
            {
                isInConnectionAsGuest = establishedConnectionState.IsConnectionGuest;
                isStartedOnTransmitter = establishedConnectionState.IsRS232StartedOnTx;
            }
            
            if (connection != null && connection.TransmittersByUuid.TryGetValue(rs232DestinationUuid, out connectionParameters))
            {
                isAppliance = connectionParameters.IsAppliance;
            }

            // RS-232 is started only for an appliance transmitter that this receiver owns as
            // non-guest and that is not already running it. The branch dereferences
            // establishedConnectionState, so it is only taken when that state exists.
            if (isRs232Enabled && isAppliance && !isInConnectionAsGuest && !isStartedOnTransmitter && establishedConnectionState != null)
            {
                Log.Debug($"[RS232] Establishing RS232 communication with TX at IP={establishedConnectionState?.TxIpAddressUsed}");
                
                // If the receiver service is already running, the transmitter and receiver sides
                // are stopped before both are started again with the current destination.
                if (rs232Controller.IsRS232ServiceActive())
                {
                    // IP address to connect to has changed: Disable and re-enable service (stop client service, stop TX service, start TX service, start client service)
                    Log.Debug($"[RS232] Service active on RX, requesting stop on TX {establishedConnectionState?.TxUuid ?? "unknown UUID"} at {establishedConnectionState?.TxIpAddressUsed}");
                    actionOnTxClient.UpdateWithRS232Settings(establishedConnectionState.TxUuid, establishedConnectionState.TxIpAddressUsed, false);
                    rs232Controller.RequestStop(); // inactive async operation that executes right away
                }
                else
                {
                    // Must always re-start services since we don't know something changed while we were on local mode.
                    Log.Debug($"[RS232] RS232 service stopped. Starting TX server at {establishedConnectionState?.TxIpAddressUsed ?? "unknown IP"} and then starting client RS232 service.");
                }
                Log.Debug($"[RS232] Requesting start on TX {establishedConnectionState.TxUuid} at {establishedConnectionState?.TxIpAddressUsed ?? "unknown IP"}");
                
                // The transmitter server starts first, then the receiver client, which is told
                // whether the connection is single-transmitter and which address to reach.
                actionOnTxClient.UpdateWithRS232Settings(rs232DestinationUuid, establishedConnectionState.TxIpAddressUsed, connection.Rs232Settings.Enable);
                rs232Controller.RequestStart(!connection.IsAggregatedConnection, establishedConnectionState.TxIpAddressUsed); // inactive async operation that executes right away
                
                establishedConnectionState.UpdateRS232State(true);
            }
            else if (isRs232Enabled && !isAppliance && rs232Controller.IsRS232ServiceActive() && !isCurrentConnectionNull)
            {
                // A non-appliance destination stops only the receiver service; no request goes to
                // the transmitter.
                Log.Debug($"[RS232] RS232 service is active and the destination IP is not an appliance. Stopping RS232 service.");
                rs232Controller.RequestStop(); // inactive async operation that executes right away
                establishedConnectionState?.UpdateRS232State(false);
            }
            else if (!isRs232Enabled)
            {
                Log.Debug($"[RS232] Connection has RS232 disabled, requesting stop on both RX and TX.");
                shouldStopRS232 = true;
            }
        }
        else if (isCurrentConnectionNull)
        {
            // A disconnect stops the receiver service. A connection with no resolvable destination
            // leaves RS-232 as it was.
            shouldStopRS232 = true;
        }

        if (shouldStopRS232)
        {
            rs232Controller.RequestStop(); // inactive async operation that executes right away
            
            // The transmitter is contacted only while connected and with a session. The Enable
            // value sent here is false, since only the disabled branch reaches this point with a
            // connection.
            if (!isCurrentConnectionNull && establishedConnectionState != null)
            {
                actionOnTxClient.UpdateWithRS232Settings(rs232DestinationUuid, establishedConnectionState.TxIpAddressUsed, connection.Rs232Settings.Enable);
                establishedConnectionState.UpdateRS232State(false);
            }
        }
        
        Log.Debug($"[RS232] Completed {nameof(ConformToRS232State)}...");
    }

    /// <summary>
    /// Sends copies of the EDIDs of outputs that have one to FilterEdids, together with the decode
    /// budget. On success it returns deep copies of the matching outputs carrying the filtered
    /// EDIDs; outputs without an EDID, or absent from the filter output, are dropped. Returns null
    /// when filtering fails.
    /// </summary>
    private Dictionary<int, Types.OutputInformation> ApplyEdidFiltering(IDictionary<int, Types.OutputInformation> usedOutputInformationByPortIndex)
    {
        Dictionary<int, byte[]> edidByPortIndexInput = new Dictionary<int, byte[]>();

        foreach (var kvp in usedOutputInformationByPortIndex)
        {
            if (kvp.Value?.Video?.Edid != null)
            {
                var edidCopy = new byte[kvp.Value.Video.Edid.Length];
                kvp.Value.Video.Edid.CopyTo(edidCopy, 0);
                edidByPortIndexInput[kvp.Key] = edidCopy;
            }
        }

        if (lowLevelFrontEnd.FilterEdids(edidByPortIndexInput, decodeBudget, out var edidByPortIndexOutput))
        {
            Dictionary<int, Types.OutputInformation> newUsedOutputInformationByPortIndex =
                new Dictionary<int, Types.OutputInformation>();
            foreach (var newEdidByPortIndex in edidByPortIndexOutput)
            {
                if (usedOutputInformationByPortIndex.TryGetValue(newEdidByPortIndex.Key, out var usedOutput))
                {
                    var outputInformation = (usedOutput?.DeepClone() as Types.OutputInformation);
                    // A null output gets a new OutputInformation so the filtered EDID still has
                    // somewhere to go.
                    if (outputInformation == null)
                    {
                        outputInformation = new Types.OutputInformation();
                        outputInformation.Video = new Types.VideoOutputInformation();
                    }
                    if (outputInformation.Video == null)
                    {
                        outputInformation.Video = new Types.VideoOutputInformation();
                    }
                    outputInformation.Video.Edid = newEdidByPortIndex.Value;
                    newUsedOutputInformationByPortIndex[newEdidByPortIndex.Key] = outputInformation;
                }
            }

            return newUsedOutputInformationByPortIndex;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Maps each output port to EDIDs keyed by sub-index. Ports the mapping does not use keep a
    /// null entry; for aggregations the EDIDs are filtered and multi-stream ports get filtered
    /// replicated EDIDs. Example, one transmitter using port 0 of ports 0 and 1: port 0 maps to
    /// sub-index 0 with its information, port 1 to sub-index 0 with null. Returns null for null
    /// inputs or failed aggregation filtering.
    /// </summary>
    private Dictionary<int, Dictionary<int, Types.OutputInformation>> CreateFilteredEdid(EdidMapping edidMapping,
        IDictionary<int, Types.OutputInformation> digitalOutputInformationByPortIndex, bool isAggregation)
    {
        using var watch = new Utilities.Device.IntervalWatch();
        if (digitalOutputInformationByPortIndex == null || edidMapping == null)
        {
            return null;
        }

        Dictionary<int, Types.OutputInformation> usedVideoOutputInformationByPortIndex =
            new Dictionary<int, Types.OutputInformation>(digitalOutputInformationByPortIndex.Count);
        
        foreach (var outputInformationKvp in digitalOutputInformationByPortIndex)
        {
            if (edidMapping.UsedVideoOutputPortIndexes.Contains(outputInformationKvp.Key))
            {
                usedVideoOutputInformationByPortIndex[outputInformationKvp.Key] = outputInformationKvp.Value;
            }
            else
            {
                usedVideoOutputInformationByPortIndex[outputInformationKvp.Key] = null;
            }
        }

        Dictionary<int, Dictionary<int, Types.OutputInformation>> newEdidByPortIndexInput =
            new Dictionary<int, Dictionary<int, Types.OutputInformation>>(
                usedVideoOutputInformationByPortIndex.Count);

        if (isAggregation)
        {
            // After filtering, only ports with a filtered EDID remain, so for aggregations unused
            // ports drop out.
            usedVideoOutputInformationByPortIndex = ApplyEdidFiltering(usedVideoOutputInformationByPortIndex);
            if (usedVideoOutputInformationByPortIndex == null)
            {
                return null;
            }
            
            if (edidMapping.VideoOutputPortIndexesWithMultiStreams.Any())
            {
                foreach (var portIndex in edidMapping.VideoOutputPortIndexesWithMultiStreams)
                {
                    if (digitalOutputInformationByPortIndex.TryGetValue(
                            portIndex, out var multiStreamOutputInformation) &&
                        multiStreamOutputInformation.Video != null)
                    {
                        var multiStreamTemporaryEdidEnhancementResult =
                            ApplyEdidFiltering(lowLevelFrontEnd.ReplicateEdid(multiStreamOutputInformation));
                        
                        // If filtering the replicated EDIDs fails, null is stored for that port.
                        newEdidByPortIndexInput[portIndex] = multiStreamTemporaryEdidEnhancementResult;
                    }
                }
            }
        }

        // Ports listed as multi-stream are skipped here, so they keep only their replicated
        // entries.
        foreach (var previousOutputInformation in usedVideoOutputInformationByPortIndex)
        {
            if (!edidMapping.VideoOutputPortIndexesWithMultiStreams.Contains(previousOutputInformation.Key))
            {
                if (!newEdidByPortIndexInput.TryGetValue(previousOutputInformation.Key,
                        out var newOutputInformationByIndex))
                {
                    newOutputInformationByIndex = new Dictionary<int, Types.OutputInformation>(1);
                }
                newOutputInformationByIndex[0] = previousOutputInformation.Value;
                newEdidByPortIndexInput[previousOutputInformation.Key] = newOutputInformationByIndex;
            }
        }

        return newEdidByPortIndexInput;
    }

    /// <summary>
    /// Tears down sessions with transmitters that the current layouts do not show, or every session
    /// while disconnected. With both flags false, as every call in this class leaves them, bonding
    /// targets are removed too.
    /// </summary>
    private void DisestablishTxToConformToConnection(bool suspendConnection = false, bool fromFailSecure = false)
    {
        using var watch = new Utilities.Device.IntervalWatch();

        // Collected first because the second loop removes entries from the dictionary.
        List<EstablishedConnectionState> toRemove = new List<EstablishedConnectionState>();
        if (currentConnection != null)
        {
            var transmittersUuidInTransmitter = currentConnection.Mapping.RetrieveTransmittersInDisplayLayouts();
            
            foreach (var establishedConnection in establishedConnectionServerStateByUuids.Values)
            {
                if (!transmittersUuidInTransmitter.Contains(establishedConnection.TxUuid))
                {
                    toRemove.Add(establishedConnection);
                }
            }
        }
        else
        {
            toRemove.AddRange(establishedConnectionServerStateByUuids.Values);
        }

        foreach (var establishedConnection in toRemove)
        {
            if (establishedConnection.BackChannelConnectionEstablished)
            {
                actionOnTxClient.DisestablishAudioBackChannelConnection(establishedConnection.TxIpAddressUsed);
            }

            actionOnTxClient.DisestablishTxConnection(establishedConnection.TxUuid, establishedConnection.TxIpAddressUsed);
            if (bondingController is not null
                && !suspendConnection && !fromFailSecure
                )
            {
                bondingController.RequestRemoveBondingTarget(establishedConnection.TxIpAddressUsed);
            }
            // The port returns to the pool before the state is forgotten.
            basePortStore.Free(establishedConnection.BasePortLowerBound);
            establishedConnectionServerStateByUuids.Remove(establishedConnection.TxUuid);
            Utilities.Device.WriterAccess.Instance.Remove($"Controller.{nameof(ConnectionController)}.{nameof(establishedConnectionServerStateByUuids)}.[{establishedConnection.TxUuid}]");
        }
    }

    /// <summary>
    /// Disestablishes one transmitter's session but leaves the state dictionary and the port pool
    /// alone; the caller frees the port. Without a session it returns a Timeout result naming the
    /// transmitter.
    /// </summary>
    private AggregateResult DisestablishTxConnection(string transmitterUuid)
    {
        using var watch = new Utilities.Device.IntervalWatch();

        if (establishedConnectionServerStateByUuids.TryGetValue(transmitterUuid, out var establishedConnection))
        {
            return actionOnTxClient.DisestablishTxConnection(transmitterUuid, establishedConnection?.TxIpAddressUsed);
        }
        return new AggregateResult(ResultValue.Timeout, nameof(DisestablishTxConnection),
            $"No connection established with tx{transmitterUuid}");
    }

    /// <summary>
    /// True only when the destination has a non-guest session and the selected audio source has a
    /// signal: Both needs a signal on any input, and Bnc0 or Bnc1 needs one on input port 0 or 1.
    /// Example: source Bnc1 with a signal only on port 0 gives false. None, a blank destination or
    /// a guest session give false.
    /// </summary>
    private bool AreBackChannelConditionsMet(string backChannelDestinationUuid, SortedList<int,
        Types.AudioInputInformation> audioInputByPortIndex,
        Types.RxBackChannelAudioSource backChannelAudioSource,
        out EstablishedConnectionState establishedConnectionState)
    {
        if (string.IsNullOrWhiteSpace(backChannelDestinationUuid))
        {
            establishedConnectionState = null;
            return false;
        }
        
        if (establishedConnectionServerStateByUuids.TryGetValue(
                backChannelDestinationUuid, out establishedConnectionState) &&
            establishedConnectionState.IsConnectionGuest == false)
        {
            if (backChannelAudioSource != Types.RxBackChannelAudioSource.None)
            {
                var audioSignalPresenceForPort = audioInputByPortIndex.Where(p => p.Value.IsAudioSignalPresent)
                    .Select(p => p.Key);

                bool result = (backChannelAudioSource == Types.RxBackChannelAudioSource.Both &&
                               audioSignalPresenceForPort.Any());
                if (!result)
                {
                    if (audioSignalPresenceForPort.Any())
                    {
                        if (backChannelAudioSource == Types.RxBackChannelAudioSource.Bnc1 &&
                            audioSignalPresenceForPort.Contains(1))
                        {
                            result = true;
                        }
                        else if (backChannelAudioSource == Types.RxBackChannelAudioSource.Bnc0 &&
                                 audioSignalPresenceForPort.Contains(0))
                        {
                            result = true;
                        }
                    }
                }
                return result;
            }
            
            // Audio discovery is disabled by the setting
            return false;
        }

        return false;
    }

    /// <summary>
    /// Publishes only when the snapshot differs from the current base object by the != operator, so
    /// repeated equal snapshots raise no change.
    /// </summary>
    private void SignalBaseChangesIfNeeded(ConnectionStateData connectionData)
    {
        if (connectionData != BaseObject)
        {
            SignalBaseChanges(connectionData);
            BaseObject = connectionData;
        }
    }
    
    /// <summary>
    /// Removes a volatile aggregation from diagnostics and from the item controller; a null item
    /// does nothing.
    /// </summary>
    private void CleanupVolatileAggregation(ConnectionItemVolatileAggregation item)
    {
        if (item != null)
        {
            Utilities.Device.WriterAccess.Instance.Remove($"Controller.{nameof(ConnectionController)}.VolatileItem.{item.Uuid}");
            connectableItemControllerClient.RemoveVolatileAggregation(item.Uuid);
        }
    }

    #region Perdiodic processing of items
    
    /// <summary>
    /// Timer callback: when the state is the shared timer, it queues a two-element periodic tuple
    /// with an empty id.
    /// </summary>
    private void EnqueuePeriodicProcessingAction(object state)
    {
        if (state is Utilities.Device.SharedTimer timer && timer.ElapsedCounter % 1 == 0)
        {
            EnqueueItem((string.Empty, RxConnectionActionCode.PeriodicProcessing), RxConnectionPriority.PeriodicProcessing);
        }
    }

    private void ProcessPeriodicProcessing()
    {
        ValidateEstablishedConnectionForCurrentConnection();
    }

    /// <summary>
    /// Runs each period while connected. If any connectable transmitter of the connection has no
    /// session, for example after a failed begin or a USB conflict dropped it, the connection is
    /// rebuilt, and the rebuild begins a new session for that transmitter.
    /// </summary>
    private void ValidateEstablishedConnectionForCurrentConnection()
    {
        if (currentConnection == null)
        {
            return;
        }
        
        bool hasMissingConnection = false;
        foreach (var transmitter in currentConnection.TransmittersByUuid.Values)
        {
            if (transmitter.ConnectableState.IsConnectable() && !establishedConnectionServerStateByUuids.ContainsKey(transmitter.Uuid))
            {
                hasMissingConnection = true;
                break;
            }
        }

        if (hasMissingConnection)
        {
            UpdateCurrentConnection();
        }
    }
    
    #endregion
}
