/*
 * Turns queued transmitter actions into receiver state and tallies low-level media statistics per
 * port index. Add, remove and update actions each call UpdatePresentTransmitter and then either
 * report the snapshot to ConnectionsController or tear down the transmitter's pre-connection.
 * Along the way they create dedicated net channels, pre-connect, and move bonding targets.
 * ConformToRS232State decides which transmitter, if any, carries RS232, and drives both the
 * transmitter (through UpdateTxWithRS232Settings) and the local RS232Controller.
 * DisestablishTxToConformToConnection drops established transmitters the current mapping no longer
 * displays. The latency, skipped-frame and audio-glitch handlers each guard their dictionaries
 * with a dedicated sync lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using Solnerel.Device;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Utilities.Device;
using System.Threading;
using Solnerel.Device.XDirect;
using Solnerel.ServiceInterface;
using Solnerel.ServiceInterface.WebServiceModel;
using Solnerel.Types;
using Microsoft.Win32.SafeHandles;
using System.Security.Cryptography.X509Certificates;
using KVMClient;
using Nito.AsyncEx;
using ServiceStack;
using Solnerel.WebServiceModel;
using Solnerel.KeepAlive;
using Regex = System.Text.RegularExpressions.Regex;
using System.Runtime.CompilerServices;

namespace Solnerel.Rx
{
    public partial class Receiver : Extio3Device, IWebControllerReceiver, IDisposable
    {
        #region IWebControllerReceiver implementation

        /// <summary>
        /// Disestablish the back-channel audio connection that this receiver opened toward the transmitter identified by the given IP.
        /// </summary>
        private AggregateResult DisestablishAudioBackChannelConnection(string transmitterIpAddress)
        {
            // The IntervalWatch is disposed when this block exits, whether the request returns a
            // result or an exception is handled.
            using (new IntervalWatch())
            {
                try
                {
                    // The request identifies this receiver only by its serial number; the DELETE
                    // verb sent below is what asks for removal.
                    RxAudioBackChannelRequest request = new RxAudioBackChannelRequest()
                    {
                        SerialNumber = CommonInformation.SerialNumber
                    };

                    // The request goes over HTTPS to the transmitter's bare address, using the
                    // logged-in user's credentials and a two-second timeout.
                    AggregateResultResponse response = UnitAccess.Instance.SV2Controller.SendRequest(request,
                        "DELETE",
                        new Uri("https://" + transmitterIpAddress),
                        loggedInUserCredentials,
                        TimeSpan.FromSeconds(2));

                    // The transmitter's aggregate result is returned unchanged. Only WebException
                    // and WebServiceException are converted by WebExceptionsHandler; any other
                    // exception reaches the caller.
                    return response.AggregateResult;
                }
                catch (Exception ex) when (ex is System.Net.WebException || ex is WebServiceException)
                {
                    return WebExceptionsHandler(ex);
                }
            }
        }

        /// <summary>
        /// Change the state of the RS232 built on the transmitter.
        /// </summary>
        /// <param name="transmitterUuid"></param>
        /// <param name="transmitterIpAddress"></param>
        /// <param name="isRS232Enabled"></param>
        private void UpdateTxWithRS232Settings(string transmitterUuid, string transmitterIpAddress, bool isRS232Enabled)
        {
            // The IntervalWatch is disposed on every exit from this block, including the early
            // return for a lost transmitter.
            using (new IntervalWatch())
            {
                // A transmitter already known to be lost gets no request, so the caller does not
                // wait on the two-second timeout for it.
                if (IsKnownToBeLost(transmitterUuid))
                {
                    Log.Debug("Transmitter known to be lost.");
                    return;
                }
                try
                {
                    RS232SettingsUpdateFromRXRequest request = new RS232SettingsUpdateFromRXRequest();
                    // The null-conditional chain sends a null address or serial number when
                    // settings or information are missing, rather than throwing.
                    request.Address = CommonSettings?.EthernetInterface?.Ipv4Address;
                    request.SerialNumber = CommonInformation?.SerialNumber;
                    request.IsRS232Enabled = isRS232Enabled;
                    // The ResultResponse is discarded and failures are only passed to
                    // WebExceptionsHandler, so callers cannot tell whether the transmitter applied
                    // the RS232 state.
                    UnitAccess.Instance.SV2Controller.SendRequest<ResultResponse>(
                        request,
                        "POST",
                        new Uri("https://" + transmitterIpAddress),
                        loggedInUserCredentials,
                        TimeSpan.FromSeconds(2));
                }
                catch (Exception ex) when (ex is System.Net.WebException || ex is WebServiceException)
                {
                    WebExceptionsHandler(ex);
                }
            }
        }

        /// <summary>
        /// Low-level handler: for each worst latency reported by the MSL.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LowLevelFrontEnd_LatencyStatisticsUpdated(object sender, XMSLLatencyStatEventArg e)
        {
            // The whole lookup and update runs under worstLatencyByPortIndexSyncLock, so
            // concurrent events cannot lose a higher latency between the read and the write.
            lock (worstLatencyByPortIndexSyncLock)
            {
                var currentDisplayHandleValues = mediaController.GetDisplayHandleValues();
                // Finds the display index whose module handle equals the event's handle. With a
                // null event argument, the comparison against a null handle never matches.
                var desiredLine = currentDisplayHandleValues.FirstOrDefault(handle => handle.Value == e?.ModuleHandle);

                // FirstOrDefault on a KeyValuePair yields key 0 and value 0 when nothing matches,
                // so the result is compared with that default. An event for an unknown display is
                // ignored silently.
                if (!desiredLine.Equals(default(KeyValuePair<int, ulong>)))
                {
                    int displayIndex = desiredLine.Key;

                    ulong maxLatency;
                    // A display seen for the first time starts from a maximum of 0.
                    if (!worstLatencyByPortIndex.TryGetValue(displayIndex, out maxLatency)) maxLatency = 0;
                    // Keeps a running maximum per display index. For example, a stored 12 and a
                    // new 30 give 30, and a later 20 leaves 30; values only grow here.
                    worstLatencyByPortIndex[displayIndex] = Math.Max(e.Latency, maxLatency);
                }
            }
        }

        /// <summary>
        /// Low-level handler: for each skipped frame reported by the LLFE.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LowLevelFrontEnd_FrameSkippedHandler(object sender, XMSLSkipFrameEventArgs e)
        {
            // The display lookup is done before the lock is taken, so only the counter update is
            // serialized.
            var desiredLine = mediaController.GetDisplayHandleValues().FirstOrDefault(m => m.Value == e?.ModuleHandle);

            lock (frameSkipCountByPortIndexSyncLock)
            {
                // The match is tested against the default pair, because FirstOrDefault returns key
                // 0 and value 0 when no display has this handle.
                if (!desiredLine.Equals(default(KeyValuePair<int, ulong>)))
                {
                    if (frameSkipCountByPortIndex.ContainsKey(desiredLine.Key))
                    {
                        // An existing display index is incremented in place; the first skip for an
                        // index adds it with a count of 1.
                        ++frameSkipCountByPortIndex[desiredLine.Key];
                    }
                    else
                    {
                        frameSkipCountByPortIndex.Add(desiredLine.Key, 1);
                    }
                }
                else
                {
                    // Skips from an unknown module are only logged and never counted.
                    Log.Warn($"Unable to find display with handle {e.ModuleHandle}");
                }
            }
        }

        /// <summary>
        /// Low-level handler: An audio glitch is detected by the LLFE.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LowLevelFrontEnd_AudioGlitchDetectedEventHandler(object sender, XMSLAudioGlitchedEventArgs e)
        {
            // indexForGlitchCount stays -1 until a port is found. hasGlitchMatched stays true only
            // when neither lookup finds the module. isInputOrOutput becomes true only for the
            // back-channel capture input.
            int indexForGlitchCount = -1;
            bool hasGlitchMatched = true;
            bool isInputOrOutput = false;

            // Without a media controller there are no handles to match, so the event is dropped.
            if (mediaController == null) return;

            var outputInformation = mediaController.GetAudioPlaybackHandlesAndPortIndexes();
            // Item1 is the back-channel capture module handle and Item2 is its port index.
            var inputOutputInformation = mediaController.GetAudioBackChannelCaptureHandleAndPortIndex();

            // Find whether the glitch is on an output or an input
            var desiredLine = outputInformation.FirstOrDefault(ap => ap.Value == e.ModuleHandle);
            // Playback outputs are searched first, so a handle present in both sets would be
            // counted as an output.
            if (!desiredLine.Equals(default(KeyValuePair<int, ulong>)))
            {
                hasGlitchMatched = false;
                indexForGlitchCount = desiredLine.Key;
            }
            else if (inputOutputInformation.Item1 == e.ModuleHandle)
            {
                hasGlitchMatched = false;
                indexForGlitchCount = inputOutputInformation.Item2;
                isInputOrOutput = true;
            }

            // An unmatched glitch is logged, with the dropped-sample count added for
            // SamplesDropped events, and is not counted anywhere.
            if (hasGlitchMatched)
            {
                Log.Info($"Audio glitch detected but cannot find corresponding Module : MODULE={e.ModuleHandle}, TYPE={e.Type}" + (e.Type == NativeMethods.Xmsl_AudioGlitchType.SamplesDropped ? $", SampleDropped={e.SampleDropped}" : String.Empty));
                return;
            }
            // Count up
            lock (AudioGlitchesStatisticsByPortIndexSyncLock)
            {
                // Each glitch is counted twice, once in the global dictionary and once in the
                // current one, chosen below by input versus output.
                Dictionary<int, AudioGlitchesStatistics> globalPort = null;
                Dictionary<int, AudioGlitchesStatistics> currentPort = null;

                // Determine whether we are counting up for an input or an output
                if (isInputOrOutput)
                {
                    globalPort = GlobalInputsAudioGlitchesStatisticsByPortIndex;
                    currentPort = CurrentInputsAudioGlitchesStatisticsByPortIndex;
                }
                else
                {
                    globalPort = GlobalOutputsAudioGlitchesStatisticsByPortIndex;
                    currentPort = CurrentOutputsAudioGlitchesStatisticsByPortIndex;
                }

                // Retrieve from dictionaries
                if (!globalPort.TryGetValue(indexForGlitchCount, out var audiGlitchStats))
                {
                    audiGlitchStats = new AudioGlitchesStatistics();
                }

                if (!currentPort.TryGetValue(indexForGlitchCount, out var currentGlitchStats))
                {
                    currentGlitchStats = new AudioGlitchesStatistics();
                }

                // Only Xrun and SamplesDropped change counters. For example, a SamplesDropped
                // event with 48 samples adds 1 to the glitch count and 48 to the total in both
                // objects. Any other type still stores the entries unchanged.
                switch (e.Type)
                {
                    case NativeMethods.Xmsl_AudioGlitchType.Xrun:
                        audiGlitchStats.XrunGlitchCount++;
                        currentGlitchStats.XrunGlitchCount++;
                        break;
                    case NativeMethods.Xmsl_AudioGlitchType.SamplesDropped:
                        audiGlitchStats.SamplesDroppedGlitchCount++;
                        audiGlitchStats.TotalSamplesDroppedCount += e.SampleDropped;

                        currentGlitchStats.SamplesDroppedGlitchCount++;
                        currentGlitchStats.TotalSamplesDroppedCount += e.SampleDropped;
                        break;
                }

                // Update dictionaries
                globalPort[indexForGlitchCount] = audiGlitchStats;
                // Writing both objects back stores newly created entries; for existing entries it
                // rewrites the same key.
                currentPort[indexForGlitchCount] = currentGlitchStats;
            }
        }

        #endregion IWebControllerReceiver implementation

        #region Method

        /// <summary>
        /// Bonding: remove all TX which are part of the established connection.
        /// </summary>
        private void CleanBondingTargets()
        {
            // Transmitters of the current connection are used first; ConnectionsController's list
            // is the fallback when there is no connection or its map is null.
            var transmittersConnectionParameters = currentConnection?.TransmittersByUuid?.Values.ToList();
            if (transmittersConnectionParameters == null)
            {
                transmittersConnectionParameters = ConnectionsController.GrabTransmittersListFromConnectedReference();
            }

            if (transmittersConnectionParameters != null)
            {
                // Addresses are copied into a list first, so RemoveBondingTarget works from a
                // fixed snapshot of the transmitters.
                var transmitterAddresses = transmittersConnectionParameters.Select(t => t.Address).ToList();
                foreach (var transmitterAddress in transmitterAddresses)
                {
                    RemoveBondingTarget(transmitterAddress);
                }
            }
        }

        /// <summary>
        /// Called on Elapsed Inactivity Timer Event.
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="e">The elapsed Inactivity Timer event.</param>
        private void OnInactivityTimerElapsed(Object source, ElapsedEventArgs e)
        {
            // Enter power save mode
            mediaController.EnterMonitorsPowerSaving();
        }

        /// <summary>
        /// Start the transmitter monitor processing thread.
        /// </summary>
        private void StartTransmitterMonitorProcessingThread()
        {
            // The thread is a background thread, so it does not keep the process alive on exit.
            // Each call starts a new thread running TransmitterMonitorProcessingThread.
            Thread transmitterMonitorProcessingThread = new Thread(TransmitterMonitorProcessingThread)
            {
                Name = "RxTx.Proc",
                IsBackground = true
            };
            // Start returns immediately; the monitor processing runs on the new thread.
            transmitterMonitorProcessingThread.Start();
        }

        /// <summary>
        /// Tell whether the conditions to open the back-channel audio connection is met.
        /// </summary>
        /// <param name="backChannelDestinationUuid"></param>
        /// <param name="audioInputByPortIndex"></param>
        /// <returns></returns>
        private bool AreBackChannelConditionsMet(string backChannelDestinationUuid, SortedList<int, AudioInputInformation> audioInputByPortIndex, RxBackChannelAudioSource backChannelAudioSource, out EstablishedConnectionState establishedConnectionState)
        {
            // destinationUuid is the displayed TX
            if (string.IsNullOrWhiteSpace(backChannelDestinationUuid))
            {
                // The out parameter must be assigned on every path, so it is null when there is no
                // destination.
                establishedConnectionState = null;
                return false;
            }

            // Is this receiver displaying the transmitter ?
            if (establishedConnectionServerStateByUuids.TryGetValue(backChannelDestinationUuid, out establishedConnectionState) &&
                backChannelAudioSource != RxBackChannelAudioSource.None)
            {
                // audioPortPresent is a deferred query over ports whose audio signal is present;
                // it is evaluated again by each Count and Contains below.
                var audioPortPresent = audioInputByPortIndex.Where(p => p.Value.IsAudioSignalPresent).Select(p => p.Key);

                // hasBackchannelAudio is true if:
                // 1) the source is any and audio is present on one of the ports
                // 2) the source is analog only and audio is present on port 1
                // 3) the source is HDMI only and audio is present on port 0
                bool hasBackchannelAudio =
                    (backChannelAudioSource == RxBackChannelAudioSource.AnyAvailable &&
                     audioPortPresent.Count() > 0);

                // The source-specific checks run only when no AnyAvailable match was found and
                // some port has signal. For example, AnalogOnly with signal only on port 0 stays
                // false, while signal on port 1 makes it true.
                if (!hasBackchannelAudio && audioPortPresent.Count() > 0)
                {
                    if (backChannelAudioSource == RxBackChannelAudioSource.AnalogOnly &&
                        audioPortPresent.Contains(1))
                    {
                        hasBackchannelAudio = true;
                    }
                    else if (backChannelAudioSource == RxBackChannelAudioSource.HDMIOnly &&
                             audioPortPresent.Contains(0))
                    {
                        hasBackchannelAudio = true;
                    }
                }

                // hasBackchannelAudio is false if the connection is a guest one.
                return hasBackchannelAudio && !establishedConnectionState.IsConnectionGuest;
            }

            // not the displayed transmitter
            return false;
        }

        /// <summary>
        /// The action is enqueued with its own PriorityInQueue as the priority.
        /// </summary>
        private void AddActionInQueue(BaseAction<ActionCode, TransmitterMonitorPriority> action)
        {
            transmitterMonitorQueue.EnqueueItem(action, action.PriorityInQueue);
        }

        // Process the add action command send by the mDNS monitor (add action in queue)
        private void ProcessAddAction(AddAction action)
        {
            // An action without a snapshot is ignored entirely, including the
            // ConnectionsController update.
            if (action?.TransmitterSnapshot == null) return;
            TxUnitSnapshot transmitter = action.TransmitterSnapshot;

            Log.Debug($"Transmitter added in the collection {transmitter.Uuid}@{transmitter.Uri.Host} state = {transmitter.Responsiveness}");

            // A net channel is only attempted for a present transmitter; an absent one is still
            // added to ConnectionsController with no channel.
            bool dedicatedNetChannelEstablished = false;
            if (transmitter.IsPresent)
            {
                UpdatePresentTransmitter(transmitter);

                // The check and creation run under dedicatedNetChannelSyncLock, so two actions
                // cannot create a channel for the same uuid. An existing channel counts as
                // established.
                lock (dedicatedNetChannelSyncLock)
                {
                    dedicatedNetChannelEstablished = netChannelByUuid.ContainsKey(transmitter.Uuid);
                    if (!dedicatedNetChannelEstablished)
                    {
                        dedicatedNetChannelEstablished =
                            CreateDedicatedNetChannelInternal(transmitter.Uuid, transmitter.Uri.Host);
                    }
                }
            }

            // Add is followed by Update, which receives the point-to-point mode and whether a net
            // channel exists.
            ConnectionsController.Add(transmitter);
            ConnectionsController.Update(transmitter, IsPointToPointModeEnabled, dedicatedNetChannelEstablished);
        }

        // Process the remove action command send by the mDNS monitor (remove action in queue)
        private void ProcessRemoveAction(RemoveAction action)
        {
            // A null action or snapshot ends processing without touching presence or connections.
            TxUnitSnapshot transmitter = action?.TransmitterSnapshot;
            if (transmitter == null) return;

            UpdatePresentTransmitter(transmitter, true);

            // The OSD is shown only when the transmitter was actually listed in the connections.
            var foundTransmitterInConnections = ConnectionsController.Remove(transmitter.Uuid);

            if (foundTransmitterInConnections)
            {
                ShowOSD();
            }
            // The pre-connection is torn down whether or not the transmitter was listed; a null
            // Uri passes a null host.
            TearDownTxPreConnection(transmitter.Uuid, transmitter.Uri?.Host, true);
        }

        // Process the update action command send by the TX monitor (update action in queue)
        private void ProcessTxUpdateAction(TxUpdateAction action)
        {
            // A null action or snapshot ends processing before any presence update.
            TxUnitSnapshot transmitter = action?.TransmitterSnapshot;
            if (transmitter == null)
            {
                return;
            }

            UpdatePresentTransmitter(transmitter);

            // Get transmitter for connection
            Connection currentConn = currentConnection;

            // If the TX has rebooted
            bool hasDeviceJustRebooted = false;
            // This is false when there is no current connection. TransmittersByUuid itself is not
            // null-checked.
            bool establishedConnectionContainsTransmitter = currentConn?.TransmittersByUuid.TryGetValue(transmitter.Uuid, out var connectionParameters) ?? false;
            // The address counts as changed only when a previous address is known and differs from
            // the current host; an empty or whitespace previous address never counts.
            bool hasTxAddressChanged = !string.IsNullOrWhiteSpace(action.TransmitterPreviousAddressAndIPv4Mode.Item1) && transmitter.Uri.Host != action.TransmitterPreviousAddressAndIPv4Mode.Item1;
            bool hasTxIPv4ModeChanged = false;
            // An Undefined or unknown IPv4 mode, now or before (a transmitter missing from the
            // present map), never counts as a mode change.
            if ((transmitter.Context?.CommonSettings?.EthernetInterface?.IPv4Mode ?? IPv4Mode.Undefined) != IPv4Mode.Undefined
                && action.TransmitterPreviousAddressAndIPv4Mode.Item2 != IPv4Mode.Undefined)
            {
                // Reached only when both the current and previous modes are defined; any
                // difference between them then flags a mode change.
                hasTxIPv4ModeChanged = transmitter.Context.CommonSettings.EthernetInterface?.IPv4Mode != action.TransmitterPreviousAddressAndIPv4Mode.Item2;
            }

            // If we are in point to point mode
            if (IsPointToPointModeEnabled)
            {
                // If the transmitter has 2 NIC cards with an IP address each
                // And our receiver has 2 NIC cards with an IP address each too
                // Making the connection point to point (1<->1 and 2<->2)
                if (transmitter.Context?.CommonInformation != null &&
                    (transmitter.Context.CommonInformation.EthernetInterfaces?.Count(ei => ei.OperationalStatus == OperationalStatus.Up) ?? 0) == 2 &&
                    (CommonInformation.EthernetInterfaces?.Count(ei => ei.OperationalStatus == OperationalStatus.Up) ?? 0) == 2)
                {
                    // We use the same NIC for communication that we heard transmitter
                    List<string> transmitterIpv4AddressesOrdered = transmitter.Context.CommonInformation.EthernetInterfaces.Select(ei => ei.Ipv4Address).ToList();
                    // Both positions are -1 when not found: the transmitter's host among its own
                    // interface addresses, and this receiver's interface among the local interface
                    // names.
                    int currentTransmitterIndexIpv4Address = transmitterIpv4AddressesOrdered.IndexOf(transmitter.Uri?.Host);
                    int currentCommunicationIpv4AddressIndex = NetworkHelper.InterfacesName.IndexOf(CommonSettings?.EthernetInterface?.InterfaceID);

                    // The application is switched only when both indexes are known and differ. For
                    // example, a transmitter heard on its interface 1 while this receiver uses
                    // interface 0 switches to local interface 1, pairing 1 with 1.
                    if (currentTransmitterIndexIpv4Address != -1 &&
                        currentCommunicationIpv4AddressIndex != -1 &&
                        currentCommunicationIpv4AddressIndex != currentTransmitterIndexIpv4Address)
                    {
                        NetworkController.SwitchApplicationTo(NetworkHelper.InterfacesName.ElementAt(currentTransmitterIndexIpv4Address));
                    }
                }
            }

            // The boot mark detects reboots. The first sighting of a uuid only stores the mark,
            // and a later different mark flags a reboot and replaces the stored one.
            if (transmitter?.Context?.General != null)
            {
                long bootMark = transmitter.Context.General.BootMark;
                if (bootMarkByUuids.TryGetValue(transmitter.Uuid, out long cachedBootMark))
                {
                    if (cachedBootMark != bootMark)
                    {
                        hasDeviceJustRebooted = true;
                        bootMarkByUuids[transmitter.Uuid] = bootMark;
                    }
                }
                else
                {
                    bootMarkByUuids[transmitter.Uuid] = bootMark;
                }
            }

            // If the update action comes from a TX that was already established in the current connection that has rebooted
            // or if the TX is lost
            // Kick-off the TX if it is part of the current connection.
            if (hasDeviceJustRebooted || !transmitter.IsPresent || hasTxAddressChanged || hasTxIPv4ModeChanged)
            {
                // A rebooted, absent, re-addressed or mode-changed transmitter always has its
                // pre-connection torn down, even when it is not in the current connection.
                TearDownTxPreConnection(transmitter.Uuid, transmitter.Uri.Host, true);

                // Bonding and connection changes apply only to a transmitter in the current
                // connection whose address or IPv4 mode changed, not to a plain reboot or loss.
                if ((hasTxAddressChanged || hasTxIPv4ModeChanged) && establishedConnectionContainsTransmitter)
                {
                    // Change address at the bonding level
                    if (IsBondingEnabled)
                    {
                        // The previous address is removed before the new one is added, so bonding
                        // never holds both addresses for this transmitter.
                        RemoveBondingTarget(action.TransmitterPreviousAddressAndIPv4Mode.Item1);
                        AddBondingTarget(transmitter.Uri.Host);
                    }

                    // Change address in MSL/LLFE level.
                    DisestablishTxConnection(transmitter.Uuid);
                    // Cleanup in RX cache.
                    establishedConnectionServerStateByUuids.Remove(transmitter.Uuid);
                }
            }

            // Establish the dedicated net channel and pre-connect if the TX is present
            // and not involved in a fail secure link
            bool dedicatedNetChannelEstablished = false;
            // Only a responsive transmitter outside any fail-secure link gets a net channel,
            // created under the same lock as in ProcessAddAction.
            if (transmitter.Responsiveness == UnitResponsiveness.Responsive && !uuidInvolvedFailSecureLink.Contains(transmitter.Uuid))
            {
                lock (dedicatedNetChannelSyncLock)
                {
                    dedicatedNetChannelEstablished = netChannelByUuid.ContainsKey(transmitter.Uuid);
                    if (!dedicatedNetChannelEstablished)
                    {
                        dedicatedNetChannelEstablished = CreateDedicatedNetChannelInternal(transmitter.Uuid, transmitter.Uri.Host);
                    }
                }
                // In point-to-point mode the net channel is still created, but no pre-connection
                // is made.
                if (dedicatedNetChannelEstablished && !IsPointToPointModeEnabled)
                {
                    PreConnectToTx(transmitter.Uuid, transmitter.Uri.Host);
                }
            }

            // ConnectionsController is updated on every path past the null check, including after
            // a tear-down.
            ConnectionsController.Update(transmitter, IsPointToPointModeEnabled, dedicatedNetChannelEstablished);
        }

        // Process the aggregation update command send by the aggregation set to a specific display output
        private void ProcessAggregationUpdateAction(AggregationUpdateAction action)
        {
            // Both a mapping and a non-blank name are required; the uuid is passed on without a
            // check.
            if (action?.Mapping == null || string.IsNullOrWhiteSpace(action.Name)) return;

            ConnectionsController.AggregationUpdate(action.Uuid, action.Name, action.Mapping);

            // The OSD is hidden only when the action asks for it; otherwise its visibility is left
            // as it was.
            if (action.HideOSD)
            {
                HideOSD();
            }            
        }

        private void ProcessLogOffAction(LogOffAction action)
        {
            // A null action is ignored. Otherwise the current user is logged out and a warning is
            // shown.
            if (action == null) return;

            // The two arguments are resource keys for the message box title and description.
            LogoutCurrentUserAndShowWarning("LoggedOutBySystemMessageBox_Title", "LoggedOutBySystemMessageBox_Description");
        }

        private void ConformToRS232State(Connection connection)
        {
            Log.Debug($"[RS232] ConformToRS232State connection = {connection?.ConnectionName??"no connection"}...");
            // uuid stays empty unless a destination transmitter is resolved below.
            string uuid = string.Empty;
            // First, if it is an aggregated connection, either send RS232 to all destinations or send to 1 destination display
            if (connection != null && connection.Rs232Settings.Enable)
            {
                // For a non-aggregated connection, the connection id itself is used as the
                // transmitter uuid.
                if (!connection.IsAggregatedConnection)
                {
                    uuid = connection.ConnectionId;
                }
                else if (connection.Rs232Settings.RS232Destination != RxRS232Destination.RS232_Source)
                {
                    
                    // For an aggregated connection whose destination is RS232_Source, none of this
                    // block runs, so no uuid is chosen and no transmitter servers are stopped
                    // here.
                    var sendTo = RxRegionSelection.None;
                    Log.Debug($"[RS232] {nameof(ConformToRS232State)} RS232 destination settings = {connection.Rs232Settings.RS232Destination}");
                    Log.Debug($"[RS232] {nameof(ConformToRS232State)} RS232 settings = {connection.Rs232Settings}");
                    switch (connection.Rs232Settings.RS232Destination)
                    {
                        case RxRS232Destination.DisplayOut1:
                            sendTo = new RxRegionSelection { DisplayOutputId = RxDisplayOutputId.DisplayOutput1, RegionId = 0 };
                            break;
                        case RxRS232Destination.DisplayOut2:
                            sendTo = new RxRegionSelection { DisplayOutputId = RxDisplayOutputId.DisplayOutput2, RegionId = 0 };
                            break;
                        case RxRS232Destination.DisplayOut3:
                            sendTo = new RxRegionSelection { DisplayOutputId = RxDisplayOutputId.DisplayOutput3, RegionId = 0 };
                            break;
                        case RxRS232Destination.DisplayOut4:
                            sendTo = new RxRegionSelection { DisplayOutputId = RxDisplayOutputId.DisplayOutput4, RegionId = 0 };
                            break;
                        case RxRS232Destination.DestinationRegion:
                            // DestinationRegion uses the mapping's region only when it is set;
                            // otherwise sendTo stays None.
                            if (connection.Mapping.Rs232DestinationRegion != null)
                            {
                                Log.Debug($"[RS232] {nameof(ConformToRS232State)}  Mapping destination region = {connection.Mapping.Rs232DestinationRegion}");
                                sendTo = connection.Mapping.Rs232DestinationRegion;
                            }
                            break;
                    }
                    Log.Debug($"[RS232] {nameof(ConformToRS232State)} Connection mapping = {connection.Mapping}");
                    Log.Debug($"[RS232] {nameof(ConformToRS232State)} Region = {sendTo}");

                    // Resolves the stream at RegionId within the chosen display output's layout.
                    // For example, DisplayOut2 selects region 0 of output 2. ElementAtOrDefault
                    // gives null for a region past the end, and a missing layout also gives null.
                    StreamId streamId = connection.Mapping.DisplayOutputLayoutById.TryGetValue(sendTo.DisplayOutputId,
                        out DisplayOutputLayout dol)
                        ? dol.Streams?.ElementAtOrDefault(sendTo.RegionId)
                        : null;
                    // Only a valid stream supplies the uuid; otherwise uuid stays empty.
                    if (streamId?.IsValid() == true)
                    {
                        uuid = streamId.Uuid;
                    }

                    Log.Debug($"[RS232] {nameof(ConformToRS232State)} UUID to send rRS232 = {uuid}");
                    // Disable aggregated connections 
                    foreach (var tx in establishedConnectionServerStateByUuids)
                    {
                        // Every established transmitter is told to stop its RS232 server and is
                        // marked stopped. The chosen one can then be restarted by the branch
                        // below, because its started flag is now false.
                        Log.Debug($"[RS232] Stopping RS232 server on TX={tx.Key} IP={tx.Value.TxIpAddressUsed}");
                        UpdateTxWithRS232Settings(tx.Key, tx.Value.TxIpAddressUsed, false);
                        tx.Value.UpdateRS232State(false);
                    }
                }

                if (!string.IsNullOrEmpty(uuid))
                {
                    Log.Debug($"[RS232] uuid to send RS232 = {uuid}");
                }
            }

            // establishedState stays null unless the first condition chain reaches its TryGetValue
            // and finds an entry.
            EstablishedConnectionState establishedState = null;

            // Start RS232 on a transmitter if not started already
            if (uuid != null && connection?.Rs232Settings?.Enable == true 
                             && establishedConnectionServerStateByUuids.TryGetValue(uuid, out establishedState) 
                             && !establishedState.IsConnectionGuest
                             && !establishedState.IsRS232StartedOnTx 
                             && connection.TransmittersByUuid.TryGetValue(uuid, out var transmitter) 
                             && transmitter.IsAppliance)
            {
                // Reached when RS232 is enabled and the destination is established, not a guest
                // connection, not yet started, and an appliance.
                Log.Debug($"[RS232] Establishing RS232 communication with TX at IP={establishedState.TxIpAddressUsed}");
                // If the local service is already running, the transmitter's server is stopped and
                // the local service is stopped before both are started again. The transmitter is
                // always enabled before RS232Controller.Start, which receives whether the
                // connection is non-aggregated.
                if (RS232Controller.IsRS232ServiceActive())
                {
                    UpdateTxWithRS232Settings(uuid, establishedState.TxIpAddressUsed, false);
                    RS232Controller.Stop();
                    UpdateTxWithRS232Settings(uuid, establishedState.TxIpAddressUsed, connection.Rs232Settings.Enable);
                    RS232Controller.Start(!connection.IsAggregatedConnection, establishedState.TxIpAddressUsed);
                    establishedState.UpdateRS232State(true);
                }
                else
                {
                    // With the local service stopped, only the transmitter server and the local
                    // client are started, in that order.
                    Log.Debug($"[RS232] RS232 service stopped. Starting TX server at {establishedState.TxIpAddressUsed} and then starting client RS232 service.");
                    UpdateTxWithRS232Settings(uuid, establishedState.TxIpAddressUsed, connection.Rs232Settings.Enable);
                    RS232Controller.Start(!connection.IsAggregatedConnection, establishedState.TxIpAddressUsed);
                    establishedState.UpdateRS232State(true);
                }
            }
            // Stop RS232 if the destination transmitter is not an appliance
            else if (uuid != null && connection?.Rs232Settings?.Enable == true &&
                     connection.TransmittersByUuid.TryGetValue(uuid, out var transmitterParameters) &&
                     !transmitterParameters.IsAppliance &&
                     RS232Controller.IsRS232ServiceActive())
            {
                // Reached for a destination that is not an appliance while the local service runs;
                // the transmitter itself is sent nothing.
                Log.Debug("[RS232] RS232 service is active and the destination IP is not an appliance. Stopping RS232 service.");
                RS232Controller.Stop();
                // establishedState is non-null here only when the first chain's lookup succeeded
                // before a later condition failed.
                if (establishedState != null)
                {
                    establishedState.UpdateRS232State(false);
                }
            }

            // If a service has been stopped we need it to be applied to the transmitter.
            if (connection == null || connection?.Rs232Settings?.Enable !=true)
            {
                // With no connection or RS232 disabled, the local service is stopped only when it
                // is active.
                if (RS232Controller.IsRS232ServiceActive())
                {
                    Log.Debug("[RS232] Stopping RS232. Either the service is active or activating, while setting is disabled or the current connection is null.");                    
                    RS232Controller.Stop();
                    // With a connection, every established transmitter whose RS232 server was
                    // started is told to stop it. Without one, only the local service stops.
                    if (connection != null)
                    {
                        foreach (var tx in establishedConnectionServerStateByUuids)
                        {
                            // Only transmitters whose server was recorded as started are contacted
                            // and marked stopped.
                            if (tx.Value.IsRS232StartedOnTx)
                            {
                                UpdateTxWithRS232Settings(tx.Key, tx.Value.TxIpAddressUsed, false);
                                tx.Value.UpdateRS232State(false);
                            }
                        }
                    }
                }
            }
            // Reached on every path, whether or not anything was started or stopped.
            Log.Debug("[RS232] Completed ConformToRS232State...");
        }

        /// <summary>
        /// Disestablishment of a pre-transmitter-connection
        /// </summary>
        /// <param name="suspendConnection"></param>
        private void DisestablishTxToConformToConnection(bool suspendConnection = false, bool fromFailSecure = false)
        {
            using (new IntervalWatch())
            {
                // Entries to drop are collected first and removed afterwards, because removing
                // from the dictionary while enumerating its values would throw.
                List<EstablishedConnectionState> connectionStateUuidsToDisestablish =
                    new List<EstablishedConnectionState>();

                if (currentConnection != null)
                {
                    // Transmitters still present in a display layout of the current mapping keep
                    // their established state.
                    IEnumerable<string> transmittersInDisplayLayouts = currentConnection.Mapping.RetrieveTransmittersInDisplayLayouts();
                    // Add TX which are not displayed to a list of TX to disestablish
                    foreach (EstablishedConnectionState establishedState in establishedConnectionServerStateByUuids.Values)
                    {
                        if (!transmittersInDisplayLayouts.Contains(establishedState.TxUuid))
                        {
                            connectionStateUuidsToDisestablish.Add(establishedState);
                        }
                    }
                }
                else
                {
                    // Without a current connection, every established transmitter is
                    // disestablished.
                    connectionStateUuidsToDisestablish.AddRange(establishedConnectionServerStateByUuids.Values);
                }

                foreach (EstablishedConnectionState connectionState in connectionStateUuidsToDisestablish)
                {
                    // The audio back channel is torn down before the transmitter connection, and
                    // only when one was established.
                    if (connectionState.BackChannelConnectionEstablished)
                    {
                        DisestablishAudioBackChannelConnection(connectionState.TxIpAddressUsed);
                    }

                    DisestablishTxConnectionInternal(connectionState.TxUuid, connectionState.TxIpAddressUsed);

                    // Bonding targets are kept when the connection is only suspended or when the
                    // call comes from fail-secure handling.
                    if (IsBondingEnabled && !suspendConnection && !fromFailSecure)
                    {
                        RemoveBondingTarget(connectionState.TxIpAddressUsed);
                    }

                    // The base port is returned to the store before the entry is removed, so each
                    // dropped transmitter frees its port exactly once.
                    this.basePortStore.Free(connectionState.BasePortLowerBound);
                    establishedConnectionServerStateByUuids.Remove(connectionState.TxUuid);
                }
            }
        }

        #endregion Method
    }
}
