/*
 * Manages the receiver's HTTP sessions with transmitters. It covers pre-connections, the two-step
 * connect, disconnects, EDID overrides and an audio back channel, each sent as a request to the
 * transmitter's address with the logged-in user's credentials. Pre-connections are tracked in a
 * shared set of transmitter uuids guarded by its own lock. A keep-alive client is started when a
 * pre-connection succeeds and stopped before it is torn down. Tear-down looks up the addresses of
 * present transmitters in a uuid-keyed map that is replaced as a whole on each update. The file
 * also handles USB hotkeys and device-list changes, keeps cached audio gain and mute values
 * current, and raises change events once the receiver is initialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using AppAndDevice;
using ServiceStack;
using System.Timers;
using Solnerel.Types;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;
using Utilities.Device;
using Solnerel.ServiceInterface;
using Solnerel.WebServiceModel;
using Solnerel.ServiceInterface.WebServiceModel;
using Solnerel.KeepAlive;
using Solnerel.Device;
using KeepAliveInfo = Solnerel.Device.KeepAliveInfo;
using NLog;
using System.Windows.Input;
using System.Xml.Linq;
using Nito.AsyncEx;
using Gdk;
using Mono.Unix.Native;

namespace Solnerel.Rx
{
    public partial class Receiver : Extio3Device, IWebControllerReceiver
    {
        /// <summary>
        /// Records or drops one transmitter in the uuid map of host and IPv4 mode. A present
        /// snapshot with forceRemove false is stored under its uuid, and anything else is removed.
        /// When the context, settings or ethernet interface chain is null, the mode falls back to
        /// default(IPv4Mode).
        /// </summary>
        private void UpdatePresentTransmitter(TxUnitSnapshot transmitterSnapshot, bool forceRemove = false)
        {
            // Edits a copy and then swaps the field reference, so code already reading the old
            // dictionary keeps a consistent snapshot rather than seeing it change mid-read.
            var presentTransmitterIpAddressAndIPv4ModeByUuids = new Dictionary<string, (string, IPv4Mode)>(this.presentTransmitterIpAddressAndIPv4ModeByUuids);

            if (transmitterSnapshot.IsPresent && !forceRemove)
            {
                // Indexer assignment makes this an upsert: a transmitter already in the map gets
                // its host and mode overwritten instead of throwing on a duplicate key.
                presentTransmitterIpAddressAndIPv4ModeByUuids[transmitterSnapshot.Uuid] =
                    (transmitterSnapshot.Uri.Host,
                    transmitterSnapshot.Context?.CommonSettings?.EthernetInterface?.IPv4Mode ?? default(IPv4Mode));
            }
            else
            {
                // Removing an absent uuid is a harmless no-op on Dictionary.
                presentTransmitterIpAddressAndIPv4ModeByUuids.Remove(transmitterSnapshot.Uuid);
            }

            this.presentTransmitterIpAddressAndIPv4ModeByUuids = presentTransmitterIpAddressAndIPv4ModeByUuids;
        }

        /// <summary>
        /// Opens a pre-connection to a transmitter only when the requirement checks pass and the
        /// uuid is not already in the established set. On success it starts a pre-connection
        /// keep-alive and then marks the uuid as established, so TearDownTxPreConnection later
        /// knows to stop it.
        /// </summary>
        private void PreConnectToTx(string transmitterUuid, string transmitterAddress)
        {
            if (!IsPreConnectionRequirementValid(transmitterUuid)) { return; }

            bool isAlreadyPreConnected = false;
            // The receiver address is read before taking the lock so the lock only covers the set
            // lookup.
            var receiverAddress = GetEthernetInterfaceClone()?.Ipv4Address;
            lock (establishedPreConnectedUuidsSyncLock)
            {
                isAlreadyPreConnected = establishedPreConnectedUuids.Contains(transmitterUuid);
            }
            if (isAlreadyPreConnected) { return; }//Exit quickly if already pre-connected.

            var result = EstablishTxPreConnection(transmitterUuid, transmitterAddress, receiverAddress);
            // A null result is logged as-is and is handled by the null check further down.
            Log.Debug($">>> Pre-connection completed with {(result?.IsSuccess == true ? "success" : $"{result}")}");

            // A null result and a failed result are both treated as no pre-connection: no
            // keep-alive is started and the uuid is not recorded.
            if (result != null && result.IsSuccess)
            {
                var keepAliveInfo = new KeepAliveInfo(transmitterUuid, transmitterAddress, KeepAliveUsing.PreConnection);
                var keepAliveClient = CreateKeepAliveClient(keepAliveInfo);
                // Only the client instance the controller returns stays in use. A freshly built
                // client that is not the one returned is disposed here so its HTTP client doesn't
                // linger.
                if (keepAliveClient != keepAliveController.StartKeepAlive(keepAliveInfo.KeepAliveUuid, keepAliveClient))
                {
                    keepAliveClient.Dispose();
                }

                lock (establishedPreConnectedUuidsSyncLock)
                {
                    // The membership is checked again under the lock before adding, so the uuid is
                    // entered at most once even if the set's type permits duplicates.
                    if (!establishedPreConnectedUuids.Contains(transmitterUuid))
                    {
                        establishedPreConnectedUuids.Add(transmitterUuid);
                    }
                }
            }
        }

        /// <summary>
        /// Requires a logged-in user, a non-blank uuid, the unit being allowed (point-to-point mode
        /// skips the allow-list lookup), the server-side pre-connect flag and a detected network.
        /// For example, an allowed unit whose pre-connect flag is false yields false even with the
        /// link up.
        /// </summary>
        private bool IsPreConnectionRequirementValid(string uuid)
        {
            if (!receiverInformation.IsUserLoggedIn)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(uuid))
            {
                Log.Debug($">>> Pre-connection tear-down failed, passed-in uuid is null.");
                return false;
            }

            // The || short-circuits, so IsUnitAllowed is not consulted when point-to-point mode is
            // on.
            var unitIsAllowed = IsPointToPointModeEnabled || IsUnitAllowed(uuid);
            var preConnectFlagFromServerResponse = IsPreConnectUnitAllowed(uuid);
            var ethernetLinkIsUp = IsNetworkDetected;
            var isValid = unitIsAllowed && preConnectFlagFromServerResponse && ethernetLinkIsUp;

            return isValid;
        }

        /// <summary>
        /// Stops the pre-connection keep-alive and sends the DELETE only when the uuid is in the
        /// established set; the uuid is then removed whatever the DELETE returns. The dedicated net
        /// channel is destroyed when destroyNetChannel is set, even if no pre-connection existed.
        /// </summary>
        private void TearDownTxPreConnection(string transmitterUuid, string transmitterIpAddress, bool destroyNetChannel = false)
        {
            bool isPreConnected = false;
            var receiverAddress = GetEthernetInterfaceClone()?.Ipv4Address;
            lock (establishedPreConnectedUuidsSyncLock)
            {
                isPreConnected = establishedPreConnectedUuids.Contains(transmitterUuid);
            }
            if (isPreConnected)
            {
                Log.Debug($">>>>>>>>>> Entering TearDownTxPreConnection {transmitterUuid}");
                // The keep-alive is stopped before the DELETE is sent, so it does not keep probing
                // a session that is being closed.
                keepAliveController.StopKeepAlive(KeepAliveInfo.CreateKeepAliveUuid(transmitterUuid, KeepAliveUsing.PreConnection));
                // The DELETE is wrapped in an IntervalWatch labelled with the uuid and address and
                // given a five-second span.
                using (new IntervalWatch($"DisestablishPreConnection transmitterUuid={transmitterUuid}, transmitterIpAddress={transmitterIpAddress}", true, TimeSpan.FromSeconds(5)))
                {
                    DisestablishPreConnection(transmitterUuid, transmitterIpAddress, receiverAddress);
                }

                lock (establishedPreConnectedUuidsSyncLock)
                {
                    // Removal does not depend on the result of DisestablishPreConnection, so a
                    // failed or Lost DELETE still clears the local record.
                    establishedPreConnectedUuids.Remove(transmitterUuid);
                }
                Log.Debug($"<<<<<<<<<< Exiting TearDownTxPreConnection {transmitterUuid}");
            }

            if (destroyNetChannel)
            {
                lock (dedicatedNetChannelSyncLock)
                {
                    DestroyDedicatedNetChannelInternal(transmitterUuid);
                }
            }
        }

        /// <summary>
        /// Tears down every recorded pre-connection whose transmitter still has a known address in
        /// the present-transmitter map. Uuids with no entry there are skipped and stay in the set.
        /// </summary>
        private void TearDownAllPreConnections()
        {
            // The lock is held for the whole loop. The nested lock in TearDownTxPreConnection
            // re-enters on the same thread, because C# lock (Monitor) is reentrant.
            lock (establishedPreConnectedUuidsSyncLock)
            {
                // ToList takes a snapshot, because TearDownTxPreConnection removes entries from
                // this set and changing a collection while enumerating it would break the foreach.
                foreach (var uuid in establishedPreConnectedUuids.ToList())
                {
                    // tuple.Item1 is the transmitter host stored by UpdatePresentTransmitter.
                    if (presentTransmitterIpAddressAndIPv4ModeByUuids.TryGetValue(uuid, out var tuple))
                    {
                        TearDownTxPreConnection(uuid, tuple.Item1);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a keep-alive client for the given info. It uses a 2 s connection timeout, a 4 s
        /// setup time and a JSON client over plain http with a 3 s request timeout. The logged-in
        /// user's basic-auth credentials are sent on every request.
        /// </summary>
        private KeepAliveClient<KeepAliveInfo> CreateKeepAliveClient(KeepAliveInfo keepAliveInfo)
        {
            var connectionTimeout = TimeSpan.FromSeconds(2);

            var tSetup = TimeSpan.FromSeconds(4);

            var keepAlive = keepAliveInfo;
            // The keep-alive uuid passed to the client is derived from this receiver's serial
            // number.
            var keepAliveUuid = keepAliveInfo.CreateKeepAliveUuid(CommonInformation.SerialNumber);
            var client = new JsonServiceClient("http://" + keepAliveInfo.IpAddress)
            {
                Timeout = TimeSpan.FromSeconds(3),
                UserName = loggedInUserCredentials.UserName,
                Password = loggedInUserCredentials.Password,
                AlwaysSendBasicAuthHeader = true
            };

            return new KeepAliveClient<KeepAliveInfo>(connectionTimeout, tSetup, keepAlive, keepAliveUuid, client);
        }

        /// <summary>
        /// Like the other Signal methods here, this raises nothing until the receiver is
        /// initialized, and listeners get a freshly built RxInformation.
        /// </summary>
        private void SignalReceiverInfoChanged()
        {
            if (!isReceiverInitialized)
                return;

            var info = GetRxInformation();

            ReceiverInformationChanged?.Invoke(this, new EventArgs<RxInformation>(info));
        }

        private void SignalReceiverSettingsChanged()
        {
            if (!isReceiverInitialized)
                return;

            var info = GetRxSettings();
            ReceiverSettingsChanged?.Invoke(this, new EventArgs<RxSettings>(info));
        }

        private void SignalNetworkScanRequested()
        {
            if (!isReceiverInitialized)
                return;

            NetworkScanRequested?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Dispatches a USB hotkey. The OSD-invoke key always works, even in point-to-point mode;
        /// every other key is ignored in that mode. Otherwise the quick-invoke key opens the OSD
        /// and requests quick view. A key bound to a display output moves USB focus across that
        /// output's streams, and any other key attempts a connection unless remote-only selection
        /// is set.
        /// </summary>
        private void OnUsbControllerHotKeyPressed(object sender, XMSLReceiveUsbHotkeyEventArgs e)
        {
            if (receiverSettings.HotKeys.OSDInvoke == e.Key)
            {
                ShowOSD();
                // The flag is only set here, never cleared in this method, so once set the
                // power-saving reset at the end runs for every later hotkey as well.
                isOsdShownWithHotKey = true;
            }
            else if (!IsPointToPointModeEnabled)
            {
                if (receiverSettings.HotKeys.OSDQuickInvoke == e.Key)
                {
                    ShowOSD();
                    isOsdShownWithHotKey = true;

                    QuickViewRequested?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    //Attempt to switch mouse focus.
                    var displayOutputId = receiverSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput.FirstOrDefault(i => i.Value == e.Key).Key;
                    if (displayOutputId != default(RxDisplayOutputId))
                    {
                        // Focus switching needs the feature enabled, an active connection, and a
                        // layout for that output in the current mapping; otherwise the key does
                        // nothing.
                        if (UsbController.UseHotkeysToSwitchUsbFocus && currentConnection != null && currentConnection.Mapping.DisplayOutputLayoutById.TryGetValue(displayOutputId, out var displayOutputLayout))
                        {
                            // Streams that are null or fail IsValid are dropped and duplicate
                            // uuids collapsed before the focus list is passed on.
                            UsbController.SelectNextFocus((from stream in displayOutputLayout.Streams
                                                           where stream?.IsValid() ?? false
                                                           select stream.Uuid).Distinct().ToList());
                        }
                    }
                    //Attempt to connect.
                    else if (!receiverSettings.RemoteTransmitterSelectionOnly)
                    {
                        // Captured before Connect, so the labels and the OSD choice below reflect
                        // whether a connection existed before this attempt.
                        var isDisplay = currentConnection != null;
                        var result = ConnectionsController.Connect(e.Key);

                        if (result.IsSuccess)
                        {
                            // With no prior connection a successful connect hides the OSD. A
                            // switch away from an existing connection leaves the OSD as it was.
                            if (!isDisplay)
                            {
                                HideOSD();
                            }
                        }
                        else
                        {
                            ShowOSD();
                            string label;
                            string message;

                            // A failed first connection is reported as
                            // Connection/ConnectionFailed, and a failed switch from an existing
                            // connection as Switch/SwitchFailed.
                            if (!isDisplay)
                            {
                                label = StringHelper.LoadString("Connection");
                                message = StringHelper.LoadString("ConnectionFailed");
                            }
                            else
                            {
                                label = StringHelper.LoadString("Switch");
                                message = StringHelper.LoadString("SwitchFailed");
                            }

                            // Blank result details give an aggregate with only the label, so no
                            // empty detail text is shown in the dialog.
                            var aggregate =
                                string.IsNullOrWhiteSpace(result.Details) ?
                                new AggregateResult(ResultValue.ServiceError, label) :
                                new AggregateResult(ResultValue.ServiceError, label, result.Details);

                            ShowMessageToUser?.Invoke(this, new UserMessageDialogEventArgs(Gtk.MessageType.Error, Gtk.ButtonsType.Close, result.Source, message, aggregate, OSD.HideNotificationWindow.None));
                        }
                    }
                }
            }

            // This runs after every branch, including ignored keys, whenever the flag is true.
            if (isOsdShownWithHotKey)
            {
                ResetMonitorsPowerSaving();
            }
        }

        /// <summary>
        /// Sends a PUT pre-connection request with the receiver address, serial number, an empty
        /// USB device list and the current boot mark, with a 5 s timeout. Only WebException and
        /// WebServiceException are turned into a result; any other exception propagates to the
        /// caller.
        /// </summary>
        private AggregateResult EstablishTxPreConnection(string transmitterUuid, string transmitterAddress, string receiverAddress)
        {
            try
            {
                var request = new PreConnectionFromRxRequest()
                {
                    Address = receiverAddress,
                    SerialNumber = CommonInformation.SerialNumber,
                    USBDevices = new List<USBDeviceInfo>(),
                    CurrentReceiverBootMark = BootMark
                };

                var response = KVMClient.UnitAccess.Instance.SV2Controller.SendRequest<AggregateResultResponse>(
                    request,
                    "PUT",
                    new Uri($"https://{transmitterAddress}"),
                    loggedInUserCredentials,
                    TimeSpan.FromSeconds(5));

                return response.AggregateResult;
            }
            catch (Exception e) when (e is System.Net.WebException || e is WebServiceException)
            {
                return WebExceptionsHandler(e, nameof(EstablishTxPreConnection));
            }
        }



        /// <summary>
        /// First step of a connection: a PUT carrying the port lower bound, per-output EDID
        /// settings, decode budget, RS-232 enable and frame-rate decimation flag.
        /// CompleteTxConnection follows with a GET to the same address to learn the outcome.
        /// </summary>
        private AggregateResult BeginTxConnection(
            string transmitterIpAddress,
            int basePortLowerBound,
            Dictionary<int, EdidSettings> edidSettingsByOutputIndex,
            bool isFrameRateDecimationEnabled)
        {
            using (var intervalWatch = new IntervalWatch())
            {
                try
                {
                    var commonInformation = CommonInformation;
                    var rs232Settings = receiverSettings.Rs232;
                    var request = new ConnectionFromReceiverRequest()
                    {
                        Address = GetEthernetInterfaceClone()?.Ipv4Address,
                        SerialNumber = commonInformation.SerialNumber,
                        FriendlyName = CommonSettings?.FriendlyName ?? commonInformation.SerialNumber,
                        BasePortLowerBound = basePortLowerBound,
                        EdidSettingsByOutputIndex = edidSettingsByOutputIndex,
                        DecodeBudget = commonInformation.DecodeBudget,
                        IsRs232Enabled = rs232Settings.Enable,
                        IsFrameRateDecimationEnabled = isFrameRateDecimationEnabled
                    };
                    var response = KVMClient.UnitAccess.Instance.SV2Controller.SendRequest<ConnectionFromRxResponse>(
                                request,
                                "PUT",
                                new Uri($"https://{transmitterIpAddress}"),
                                loggedInUserCredentials, TimeSpan.FromSeconds(5));

                    Log.Info($"Begin connection to {transmitterIpAddress} completed with {response.Result.IsSuccess}");
                    return response.Result;
                }
                catch (Exception e) when (e is System.Net.WebException || e is WebServiceException)
                {
                    return WebExceptionsHandler(e, nameof(BeginTxConnection));
                }
            }
        }

        /// <summary>
        /// Second step of a connection: a GET that returns the result plus whether the receiver
        /// joined as guest and the net channel base port. A transmitter known to be lost is
        /// answered locally with Lost and no request is sent.
        /// </summary>
        private AggregateResult CompleteTxConnection(string transmitterUuid, string transmitterIpAddress, out bool isConnectedAsGuest, out int netChannelBasePort)
        {
            using (var intervalWatch = new IntervalWatch())
            {
                if (IsKnownToBeLost(transmitterUuid))
                {
                    // Out parameters must be assigned on every return path, so the lost and
                    // failure paths set guest to false and the port to 0.
                    isConnectedAsGuest = false;
                    netChannelBasePort = 0;
                    return new AggregateResult(ResultValue.Lost, nameof(CompleteTxConnection), "Transmitter is not present");
                }

                try
                {
                    var commonInformation = CommonInformation;

                    var request = new ConnectionFromReceiverRequest()
                    {
                        Address = GetEthernetInterfaceClone()?.Ipv4Address,
                        SerialNumber = commonInformation.SerialNumber,
                        FriendlyName = CommonSettings?.FriendlyName ?? commonInformation.SerialNumber
                    };

                    var response = KVMClient.UnitAccess.Instance.SV2Controller.SendRequest<ConnectionFromRxResponse>(
                                    request,
                                    "GET",
                                    new Uri($"https://{transmitterIpAddress}"),
                                    loggedInUserCredentials, TimeSpan.FromSeconds(5));

                    isConnectedAsGuest = response.IsConnectedAsGuest;
                    netChannelBasePort = response.NetChannelBasePort;

                    Log.Info("End connection to " + transmitterIpAddress + " as " + (isConnectedAsGuest ? "guest" : "master") + " " +
                        $"completed with {response.Result}");

                    // The response result is wrapped in a new AggregateResult so the method's
                    // return type is met.
                    return new AggregateResult(response.Result);
                }
                catch (Exception e) when (e is System.Net.WebException || e is WebServiceException)
                {
                    isConnectedAsGuest = false;
                    netChannelBasePort = 0;
                    return WebExceptionsHandler(e, nameof(CompleteTxConnection));
                }
            }
        }

        /// <summary>
        /// Resolves the address from the stored server state of an established connection and
        /// delegates the DELETE. An unknown uuid returns NotRunning without any request; a null
        /// server state passes a null address through.
        /// </summary>
        private AggregateResult DisestablishTxConnection(string transmitterUuid)
        {
            using (var intervalWatch = new IntervalWatch())
            {
                if (establishedConnectionServerStateByUuids.TryGetValue(transmitterUuid, out var serverState))
                {
                    return DisestablishTxConnectionInternal(transmitterUuid, serverState?.TxIpAddressUsed);
                }
                else
                {
                    return new AggregateResult(ResultValue.NotRunning, nameof(DisestablishTxConnection), "No connection established with tx" + transmitterUuid);
                }
            }
        }

        /// <summary>
        /// Closes a connection with a DELETE. The status LEDs are updated for this transmitter and
        /// its connection keep-alive is stopped before the request, so both happen even when the
        /// DELETE fails.
        /// </summary>
        private AggregateResult DisestablishTxConnectionInternal(string transmitterUuid, string transmitterAddress)
        {
            using (var intervalWatch = new IntervalWatch())
            {
                var request = new ConnectionFromReceiverRequest()
                {
                    Address = CommonSettings?.EthernetInterface?.Ipv4Address,
                    SerialNumber = CommonInformation?.SerialNumber,
                    FriendlyName = CommonSettings?.FriendlyName ?? CommonInformation?.SerialNumber
                };

                Log.Debug($"DisestablishTxConnectionInternal for {transmitterUuid} at {transmitterAddress}");

                LedController.UpdatePowerAndStatusLeds(null, null, null, null, null, null, transmitterUuid);
                keepAliveController.StopKeepAlive(KeepAliveInfo.CreateKeepAliveUuid(transmitterUuid, KeepAliveUsing.Connection));

                try
                {
                    var response = KVMClient.UnitAccess.Instance.SV2Controller.SendRequest<ConnectionFromRxResponse>(
                               request,
                               "DELETE",
                               new Uri($"https://{transmitterAddress}"),
                               loggedInUserCredentials,
                               TimeSpan.FromSeconds(5));

                    return response.Result;
                }
                catch (Exception e) when (e is System.Net.WebException || e is WebServiceException)
                {
                    return WebExceptionsHandler(e, nameof(DisestablishTxConnectionInternal));
                }
            }
        }

        /// <summary>
        /// Sends the pre-connection DELETE with the receiver address and serial number. A
        /// transmitter known to be lost gets a local Lost result and no request.
        /// </summary>
        private AggregateResult DisestablishPreConnection(string transmitterUuid, string transmitterIpAddress, string receiverAddress)
        {
            if (IsKnownToBeLost(transmitterUuid))
            {
                return new AggregateResult(ResultValue.Lost, nameof(DisestablishPreConnection), "Transmitter known to be lost.");
            }

            try
            {
                var request = new PreConnectionFromRxRequest()
                {
                    Address = receiverAddress,
                    SerialNumber = CommonInformation.SerialNumber,

                };

                var response = KVMClient.UnitAccess.Instance.SV2Controller.SendRequest<AggregateResultResponse>(
                    request,
                    "DELETE",
                    new Uri($"https://{transmitterIpAddress}"),
                    loggedInUserCredentials,
                    TimeSpan.FromSeconds(5));

                return response.AggregateResult;
            }
            catch (Exception e) when (e is System.Net.WebException || e is WebServiceException)
            {
                return WebExceptionsHandler(e, nameof(DisestablishPreConnection));
            }
        }
        /// <summary>
        /// Stores the raw hardware gain and the dB value on the first audio-only headphone output
        /// with the given port index. No match leaves the cache unchanged.
        /// </summary>
        private void UpdateVolumeOutputInformation(int valueForHardware, int valueInDb, int port)
        {
            var info = CommonInformation.OutputsInformation.FirstOrDefault(c => c.AVSupport == AVCombination.AudioOnly &&
                                                                           c.Audio.AudioSignalType == AudioSignalType.HeadPhone &&
                                                                           c.PortIndex == port);

            if (info != null)
            {
                info.Audio.CurrentGain = valueForHardware;
                info.Audio.CurrentGainInDb = valueInDb;
            }
        }

        /// <summary>
        /// Same lookup as the output variant but over the inputs list; it also matches only
        /// headphone-type audio entries.
        /// </summary>
        private void UpdateGainInputInformation(int valueForHardware, int valueInDb, int port)
        {
            var info = CommonInformation.InputsInformation.FirstOrDefault(c => c.AVSupport == AVCombination.AudioOnly &&
                                                                          c.Audio.AudioSignalType == AudioSignalType.HeadPhone &&
                                                                          c.PortIndex == port);

            if (info != null)
            {
                info.Audio.CurrentGain = valueForHardware;
                info.Audio.CurrentGainInDb = valueInDb;
            }
        }

        /// <summary>
        /// isOuput picks the outputs or the inputs list. Only the first audio-only headphone entry
        /// for the port has its mute flag set, and no match does nothing.
        /// </summary>
        private void UpdateMuteInformation(bool state, int port, bool isOuput)
        {
            if (isOuput)
            {
                var info = CommonInformation.OutputsInformation.FirstOrDefault(c => c.AVSupport == AVCombination.AudioOnly &&
                                                                               c.Audio.AudioSignalType == AudioSignalType.HeadPhone &&
                                                                               c.PortIndex == port);

                if (info != null)
                {
                    info.Audio.Mute = state;
                }
            }
            else
            {
                var info = CommonInformation.InputsInformation.FirstOrDefault(c => c.AVSupport == AVCombination.AudioOnly &&
                                                                               c.Audio.AudioSignalType == AudioSignalType.HeadPhone &&
                                                                               c.PortIndex == port);

                if (info != null)
                {
                    info.Audio.Mute = state;
                }
            }
        }

        /// <summary>
        /// Pushes EDID overrides to a transmitter after checks applied in order: blank uuid or
        /// address, not allowed (skipped in point-to-point mode), known lost, null EDID map. The
        /// first failing check decides the result. Only when all pass is a PUT sent, with a 10 s
        /// timeout, longer than the other requests here.
        /// </summary>
        private Result UpdateTxEdidOverride(string transmitterUuid, string transmitterIpAddress, Dictionary<int, EdidSettings> edidSettingsByOutputIndex)
        {
            Result result;
            if (string.IsNullOrWhiteSpace(transmitterUuid) || string.IsNullOrWhiteSpace(transmitterIpAddress))
            {
                result = new Result(ResultValue.NullValue, nameof(UpdateTxEdidOverride), "Transmitter is null");
            }
            else if (!(IsPointToPointModeEnabled || IsUnitAllowed(transmitterUuid)))
            {
                result = new Result(ResultValue.NotInTheWhiteList, nameof(UpdateTxEdidOverride), "Transmitter not found in receiver's white list");
            }
            else if (IsKnownToBeLost(transmitterUuid))
            {
                result = new AggregateResult(ResultValue.Lost, nameof(UpdateTxEdidOverride), "Transmitter known to be lost.");
            }
            else if (edidSettingsByOutputIndex == null)
            {
                result = new AggregateResult(ResultValue.MissingMacAddress, nameof(UpdateTxEdidOverride), "EDIDs are null.");
            }
            else
            {
                // This initial value is always replaced, by the response or by the handled
                // exception.
                result = new AggregateResult();
                try
                {
                    var commonInformation = CommonInformation;
                    var updateEdidFrom = new UpdateEdidFromRx()
                    {
                        SerialNumber = commonInformation.SerialNumber,
                        EdidSettingsByOutputIndex = edidSettingsByOutputIndex
                    };

                    result = KVMClient.UnitAccess.Instance.SV2Controller.SendRequest<AggregateResultResponse>(
                                updateEdidFrom,
                                "PUT",
                                new Uri($"https://{transmitterIpAddress}"),
                                loggedInUserCredentials, TimeSpan.FromSeconds(10)).AggregateResult;
                }
                catch (Exception e) when (e is System.Net.WebException || e is WebServiceException)
                {
                    result = WebExceptionsHandler(e, nameof(UpdateTxEdidOverride));
                }
            }

            return result;
        }

        /// <summary>
        /// Refreshes the state that depends on USB devices in this order: keyboard LED, the stored
        /// device list under the receiver-info lock, digitizer calibration, touchscreen-to-output
        /// links, and then the info-changed event. Signalling last means listeners see the new
        /// list.
        /// </summary>
        private void USBDeviceListChanged(object sender, AppAndDevice.EventArgs<List<USBDeviceInfo>> arg)
        {
            // The null-conditional guards the call when no LED controller is present.
            LedController?.UpdatePowerAndStatusLeds(null, UsbController.IsKeyboardConnected());

            lock (receiverInformationSyncLock)
            {
                receiverInformation.USBDevices = arg.Value;
            }

            VerifyIfUsbDigitizerCalibrationIsNeeded();

            if ((mediaController != null) && (UsbController != null))
            {
                mediaController.UpdateDisplayOutputIdsLinkedToTouchscreen(UsbController.DisplayOutputIdsLinkedToDigitizer);
            }

            SignalReceiverInfoChanged();
        }

        /// <summary>
        /// Focus ids containing "local" anywhere (case-sensitive) are not forwarded to the media
        /// controller; all others set its focus.
        /// </summary>
        private void OnUsbFocusChanged(object sender, AppAndDevice.EventArgs<string> arg)
        {
            if (!arg.Value.Contains("local"))
                mediaController?.SetFocus(arg.Value);
        }

        #region extio4.0 backchannels

        /// <summary>
        /// Requests the audio back channel with a POST carrying this receiver's address and serial
        /// number, with a 2 s timeout. Network and service exceptions become a result through
        /// WebExceptionsHandler.
        /// </summary>
        private AggregateResult EstablishAudioBackChannelConnection(string transmitterIpAddress)
        {
            using (var intervalWatch = new IntervalWatch())
            {
                var rxIpAddress = CommonSettings.EthernetInterface.Ipv4Address;
                var serialNumber = CommonInformation.SerialNumber;

                try
                {
                    var request = new RxAudioBackChannelRequest()
                    {
                        Address = rxIpAddress,
                        SerialNumber = serialNumber //this is the rx serial number
                    };

                    var response = KVMClient.UnitAccess.Instance.SV2Controller.SendRequest<AggregateResultResponse>(
                        request,
                        "POST",
                        new Uri($"https://{transmitterIpAddress}"),
                        loggedInUserCredentials,
                        TimeSpan.FromSeconds(2));

                    return response.AggregateResult;
                }
                catch (Exception e) when (e is System.Net.WebException || e is WebServiceException)
                {
                    return WebExceptionsHandler(e, nameof(EstablishAudioBackChannelConnection));
                }
            }
        }
        #endregion
    }
}
