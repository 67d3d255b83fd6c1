/*
 * Prepares and applies a receiver connection, and rebuilds the saved aggregations offered to the
 * connections controller. CompleteConnectionParametersAndConnectCore works in two passes over the
 * transmitters. The first pass opens, keeps or drops each link and works out EDID overrides. The
 * second pass completes pending links, starts keep-alive, bonding and HDCP links, and collects
 * per-stream information into CompleteConnectionParameters, ending with the audio back-channel
 * decision. The two passes share establishedConnectionServerStateByUuids and basePortStore, so a
 * base port obtained in the first pass is reused or freed through that state. Saved aggregations
 * are loaded per user and common, filtered against the physical outputs and allowed units, then
 * pushed to ConnectionsController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KVMClient;
using Solnerel.Device;
using KeepAliveInfo = Solnerel.Device.KeepAliveInfo;
using Solnerel.Types;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Utilities.Device;
using Utilities.Internal.Shared;
using ServiceStack;
using Solnerel.ServiceInterface.WebServiceModel;
using Solnerel.KeepAlive;
using AppAndDevice;
using System.Net;
using System.Net.Sockets;

namespace Solnerel.Rx
{
  public partial class Receiver : Extio3Device, Solnerel.ServiceInterface.IWebControllerReceiver, IDisposable
  {
    #region Connections and keep alive
    /// <summary>
    /// Builds the stream, address and back-channel parameters for a new connection and drives
    /// transmitter links toward it, comparing against currentConnection so that links whose boot
    /// mark, routing scheme and RX address are unchanged are updated in place instead of restarted.
    /// </summary>
    private CompleteConnectionParameters CompleteConnectionParametersAndConnectCore(Connection connection)
    {
      // We consider aggregation from 6 independent side by side 4K terminals 
      // goes over 'capacity' of the unit, then video switch mode on untouched streams
      // use one of 2 bonded links reserved for video ! 
      // for instance : 2 terminals incameras in KT08 extender KIT11 mode "aggregat" with 
      // rx terminal matching video bonding streams are active and untouched, it fails since untouched extra stream
      // goes in a bonded link reserved for video.
      Func<Connection, bool> IsDecimationRequired = connectionToValidate =>
      {
        // Distinct valid streams across all layouts, so a stream shown on several outputs counts
        // once in the final check.
        HashSet<StreamId> streamsId = new HashSet<StreamId>();

        foreach (DisplayOutputLayout dLayout in connectionToValidate.Mapping.DisplayOutputLayoutById.Values)
        {
          if (dLayout?.Streams != null)
          {
            int count = 0;
            foreach (var stream in dLayout.Streams)
            {
              if (stream?.IsValid() == true)
              {
                streamsId.Add(stream);
                count++;
              }
            }

            // Per-layout limit: with VideoIOCount() of 2, a layout holding 3 valid streams returns
            // true at once, without scanning the remaining layouts.
            if (count > base.CommonInformation.DetailedDeviceType.VideoIOCount())
            {
              return true;
            }
          }
        }

        // Overall limit: two layouts with 2 different streams each give 4 distinct ids and exceed
        // a count of 2; the same 2 streams on both layouts give 2 and do not.
        return streamsId.Count > base.CommonInformation.DetailedDeviceType.VideoIOCount();
      };

      // Collects the results of BeginTxConnection calls during the first pass.
      List<Result> results = new List<Result>();
      EstablishedConnectionState establishedConnectionServerState;
      bool shouldEdidsBeUpdated = false;
      bool shouldDecimationsBeUpdated = false;
      // Computed once for the new connection; the same flag is sent to newly connected and
      // refreshed transmitters alike.
      bool isFrameRateDecimationTypeRequired = IsDecimationRequired(connection);
      
      // If only some connections characteristics (i.e. not everything) are modified, we prevent
      // RX from restarting :
      // - start KA for newly connected TX
      // - update PF/latency etc., for established TX for which this information changed
      if (currentConnection != null)
      {
        // When there is no current connection, both flags stay false here; shouldEdidsBeUpdated
        // can still be set later per aggregated output or per transmitter EDID mark.
        shouldEdidsBeUpdated = currentConnection.Mapping != connection.Mapping ||
          !(currentConnection.DigitalOutputsByPortIndex.SequenceEqual(connection.DigitalOutputsByPortIndex));
        // True only when the decimation requirement flips between the current and the new
        // connection, e.g. a new layout pushes the stream count over VideoIOCount().
        shouldDecimationsBeUpdated = !(isFrameRateDecimationTypeRequired == IsDecimationRequired(currentConnection));
      }

      Dictionary<int, OutputInformation> edidProvider = null;
      Dictionary<RxDisplayOutputId, Dictionary<int, OutputInformation>> dOuputEdidProviders = null;

      // Aggregated connections with at least one mapped output get one EDID source per output;
      // other connections use a single provider. Only one of edidProvider and dOuputEdidProviders
      // is ever set below.
      bool useMultipleEdidProvider = connection.IsAggregatedConnection &&
        connection.Mapping.DisplayOutputLayoutById.Any(d => d.Value != null);

      //control all display outputs with connected streams  
      if (useMultipleEdidProvider)
      {
        dOuputEdidProviders = new Dictionary<RxDisplayOutputId, Dictionary<int, OutputInformation>>();
        var dEdidFixedProviders = connection
          .Mapping
          .DisplayOutputLayoutById
          .Where(p => (p.Value != null))
          .Select(p => p.Key);
        foreach (var dEdidFixedProvider in dEdidFixedProviders)
        {
          OutputInformation outputInformation;
          // Outputs with no port entry, or whose port entry has no video, get no EDID provider and
          // are skipped.
          if (connection.DigitalOutputsByPortIndex.TryGetValue(dEdidFixedProvider.ToIndex(), out outputInformation) &&
              outputInformation.Video != null)
          {
            var unFilteredEdids = this.LowLevelFrontEnd.ReplicateEdid(connection.DigitalOutputsByPortIndex, outputInformation);
            // One-to-one mapping over every transmitter of the connection, used to filter the
            // replicated EDIDs for this output.
            EdidMapping oneToOneEdidMapping = new EdidMapping(new HashSet<string>(connection.TransmittersByUuid.Keys));
            Dictionary<int, OutputInformation> outputInformations = this.FilterEdids(oneToOneEdidMapping, unFilteredEdids);
            dOuputEdidProviders.Add(dEdidFixedProvider, outputInformations);
            // Any output with its own EDID forces an EDID refresh on every kept transmitter in the
            // first pass.
            shouldEdidsBeUpdated = true;
          }
        }
      }
      else
      {
        //single edid provider
        //Edids Service will filter it with tx capabilities
        edidProvider = connection.EdidsMapping.CreateEdidsToFilter(connection.DigitalOutputsByPortIndex);
      }
      // Without filtering, the provider is passed on unchanged; it stays null in the
      // multiple-provider case.
      Dictionary<int, OutputInformation> fullfilledEdids = edidProvider;

      //RX integrated aggregation only (rx method) with fullfilled edids
      if (connection.IsAggregatedConnection && edidProvider != null)
      {
        // Aggregated connections that ended up on the single-provider path, i.e. no mapped output,
        // have their EDIDs filtered by the connection's EdidsMapping.
        fullfilledEdids = this.FilterEdids(connection.EdidsMapping, edidProvider);
        if (fullfilledEdids == null)
        {
          Log.Error("Filtering the EDIDs returned a null value.");
        }
      }

      // Outputs of this method: per-stream information, one AV stream per transmitter UUID, and
      // transmitter addresses.
      Dictionary<StreamId, StreamInfo> streamsById = new Dictionary<StreamId, StreamInfo>(7);
      Dictionary<string, StreamId> audioStreamByUuids = new Dictionary<string, StreamId>(5);
      Dictionary<string, string> transmitterAddressByUuids = new Dictionary<string, string>(5);

      // RX IPv4 address recorded in each established state; a change of address forces the link to
      // be reset in the first pass. It is null when no interface clone is available.
      string rxIpAddressClone = this.GetEthernetInterfaceClone()?.Ipv4Address;


      // Connection has to increase the network activity before actually
      // wiring streams to outputs. Under certain conditions (wireless, high
      // network when the established connections are mired, etc.) are needed
      // to prevent network degradation artifacts (macroblocks)
      foreach (TransmitterConnectionParameters txParameters in connection.TransmittersByUuid.Values)
      {
        // Decides whether BeginTxConnection runs for this transmitter after the branch below.
        bool isTransmitterToConnect = false;
        // Stays -1 unless the link is kept or newly obtained from basePortStore.
        int basePort = -1;

        if (this.establishedConnectionServerStateByUuids.TryGetValue(txParameters.Uuid, out establishedConnectionServerState))
        {
          // A guest link already accepted must be dropped when the transmitter now requires guests
          // to be kicked.
          bool txRequiresDisestablishedConnection = establishedConnectionServerState.IsConnectionGuest &&
            establishedConnectionServerState.IsConnectionAccepted &&
            txParameters.GuestInfo.GuestConstraint == GuestConnectionConstraint.KickGuest;

          // RX ip address is computed using network index given to streams
          // that are eventually handled by the RX. Managing several streams implies that
          // RX (the unit to connect) may use many network index values.
          bool establishedConnectionReset = establishedConnectionServerState.RxIpAddressUsed != rxIpAddressClone;

          // If values used to share extio network in previous connection are different
          // for a given transmitter (PF bis, latency), we need to stop the current connection with this TX
          TransmitterConnectionParameters currentTxParameters = null;
          // Only transmitters that were part of the current connection are checked for boot mark
          // and routing scheme changes; a missing current connection yields false.
          if (this.currentConnection?.TransmittersByUuid.TryGetValue(txParameters.Uuid, out currentTxParameters) ?? false)
          {
            establishedConnectionReset |= currentTxParameters.BootMark != txParameters.BootMark ||
                                          !(currentTxParameters.RoutingScheme == txParameters.RoutingScheme);

            // Transient transmitters (devices that starts very slowly) have a max boot time.
            // We should allow transient devices to establish the connection when the connection continuity
            // is disturbed (PF, QoS, ...)
            isTransmitterToConnect = establishedConnectionReset && txParameters.Responsiveness == UnitResponsiveness.Responsive;
          }

          // Keep branch: the link stays up and only EDIDs and decimation are pushed if they
          // changed.
          if (establishedConnectionServerState.IsConnectionAccepted &&
              txParameters.IsPresent &&
              !establishedConnectionReset &&
              !txRequiresDisestablishedConnection &&
              !txParameters.IsWhiteListMismatched)
          {
            // Accumulates across the loop, so once one transmitter's EDID mark differs, every
            // later kept transmitter is refreshed as well.
            shouldEdidsBeUpdated |= (txParameters.EdidMark != establishedConnectionServerState.EdidMark);

            if (shouldEdidsBeUpdated)
            {
              Dictionary<int, EdidSettings> txEdidsOverrides = null;
              if (edidProvider != null)
              {
                // Overrides come from the single filtered provider or from the per-output
                // providers, whichever was built above.
                txEdidsOverrides = connection.EdidsMapping.CreateEdidsToApplyOnTransmitter(txParameters.Uuid, fullfilledEdids);
              }
              else if (dOuputEdidProviders != null)
              {
                txEdidsOverrides = connection.EdidsMapping.CreateEdidsToApplyOnTransmitter(txParameters.Uuid, dOuputEdidProviders);
              }

              this.UpdateTxEdidOverride(txParameters.Uuid, txParameters.Address, txEdidsOverrides);
            }
            if (shouldDecimationsBeUpdated)
            {
              this.UpdateTxDecimation(txParameters.Uuid, txParameters.Address, isFrameRateDecimationTypeRequired);
            }

            // The kept link reuses its recorded base port.
            basePort = establishedConnectionServerState.BasePortLowerBound;
          }
          else if (txRequiresDisestablishedConnection)
          {
            // Kick branch: the state is marked refused and left in the map, unlike the next
            // branch, so the second pass sees it as a non-accepted link.
            establishedConnectionServerState.CompleteRefusedConnection();

            this.DisestablishTxConnection(txParameters.Uuid);

            // The base port goes back to the store before any reconnection below obtains a new
            // one.
            this.basePortStore.Free(establishedConnectionServerState.BasePortLowerBound);
            if (IsBondingEnabled)
            {
              this.RemoveBondingTarget(txParameters.Address);
            }
          }
          else if (establishedConnectionServerState.IsConnectionAccepted)
          {
            this.DisestablishTxConnection(txParameters.Uuid);

            this.establishedConnectionServerStateByUuids.Remove(txParameters.Uuid);

            this.basePortStore.Free(establishedConnectionServerState.BasePortLowerBound);
            if (IsBondingEnabled)
            {
              this.RemoveBondingTarget(txParameters.Address);
            }
          }
          else
          {
            // A link not yet accepted is retried unless the transmitter's guest constraint is
            // KickGuest.
            isTransmitterToConnect = !establishedConnectionServerState.IsConnectionAccepted &&
              (txParameters.GuestInfo.GuestConstraint == GuestConnectionConstraint.None ||
               txParameters.GuestInfo.GuestConstraint == GuestConnectionConstraint.KickMaster);
          }
        }
        else
        {
          // Unknown transmitters are connected only when responsive.
          isTransmitterToConnect = txParameters.Responsiveness == UnitResponsiveness.Responsive;
        }

        // Whitelist-mismatched transmitters never get a new link, whatever was decided above.
        if (isTransmitterToConnect && !txParameters.IsWhiteListMismatched)
        {
          // Port range chosen by routing scheme; it is freed again when the link is later dropped.
          basePort = this.basePortStore.Obtain(txParameters.RoutingScheme);

          Dictionary<int, EdidSettings> edidOverrides = null;
          if (edidProvider != null)
          {
            edidOverrides = connection.EdidsMapping.CreateEdidsToApplyOnTransmitter(txParameters.Uuid, fullfilledEdids);
          }
          else if (dOuputEdidProviders != null)
          {
            edidOverrides = connection.EdidsMapping.CreateEdidsToApplyOnTransmitter(txParameters.Uuid, dOuputEdidProviders);
          }

          AggregateResult connectionResult =
            this.BeginTxConnection(txParameters.Address, basePort, edidOverrides, isFrameRateDecimationTypeRequired);

          if (connectionResult.IsSuccess)
          {
            // The new state records the boot mark, routing scheme, RX address and EDID mark that
            // the next call compares against. A failed start stores nothing, so that transmitter
            // is skipped by the second pass unless it is absent or mismatched.
            establishedConnectionServerState = new EstablishedConnectionState(txParameters.Uuid, txParameters.BootMark, txParameters.RoutingScheme,
                txParameters.Address, basePort, rxIpAddressClone, txParameters.EdidMark);

            this.establishedConnectionServerStateByUuids[txParameters.Uuid] = establishedConnectionServerState;
          }

          results.AddRange(connectionResult.Results);
        }
      }

      // Network activity on the LAN is supposed to be high enough to allow streams wiring and display
      foreach (TransmitterConnectionParameters txParameters in connection.TransmittersByUuid.Values)
      {
        // Stays null for transmitters handled by the else-if branch below, so their streams carry
        // no connection-time parameters.
        ParametersEtablishedAtConnectionTime atConnectionTime = null;
        bool isBackChannelAvailable = false;
        int netChannelBasePort = -1;

        if (this.establishedConnectionServerStateByUuids.TryGetValue(txParameters.Uuid, out establishedConnectionServerState))
        {
          // Only links started in the first pass, or not completed earlier, go through
          // CompleteTxConnection; completed links go straight to stream collection.
          if (!establishedConnectionServerState.IsConnectionCompleted)
          {
            AggregateResult connectionResult = this.CompleteTxConnection(txParameters.Uuid, txParameters.Address, out isBackChannelAvailable, out netChannelBasePort);

            if (connectionResult.IsSuccess)
            {
              establishedConnectionServerState.CompleteAcceptedConnection(netChannelBasePort, isBackChannelAvailable);

              KeepAliveInfo info = new KeepAliveInfo(txParameters.Uuid, txParameters.Address, KeepAliveUsing.Connection);
              KeepAliveClient<KeepAliveInfo> keepAliveClient = this.CreateKeepAliveClient(info);

              // StartKeepAlive hands back the client it keeps for this UUID; if that is an
              // existing one, the freshly created client is disposed so only one runs.
              if (keepAliveClient != this.keepAliveController.StartKeepAlive(info.KeepAliveUuid, keepAliveClient))
              {
                keepAliveClient.Dispose();
              }

              if (IsBondingEnabled)
              {
                this.AddBondingTarget(txParameters.Address);
              }

              if (this.LowLevelFrontEnd.IsHdcpEnabled)
              {
                // A TX can be connected to many RX (by extension) to enable
                // easy multi screen setup
                var output = connection.EdidsMapping.GetRxOuputsByTxInputIndex(txParameters.Uuid);
                if (output != null)
                {
                  foreach (var ov in output)
                  {
                    foreach (var irx in ov.Value)
                    {
                      // Links each RX output to the transmitter input in the KSV list; the return
                      // value is only logged, and failure does not stop the connection.
                      var ret = NativeMethods.Xmsl_SetKsvLink(this.LowLevelFrontEndSessionData.Session.Handle, (uint)irx, txParameters.Address, (uint)ov.Key, true);

                      Log.Info($"Xmsl_SetKsvLink returns {ret} for output {irx} to {txParameters.Address}-{ov.Key}.");
                    }
                  }
                }
              }
            }
            else
            {
              // Failures other than a refusal skip this transmitter entirely: none of its streams
              // or its address are added to the parameters.
              if (connectionResult.Value != ResultValue.ConnectionRefused)
              {
                continue;
              }

              // A refusal is recorded and the transmitter continues as a non-accepted link.
              establishedConnectionServerState.CompleteRefusedConnection();
            }
          }

          if (establishedConnectionServerState.IsConnectionAccepted)
          {
            // Accepted links expose their base port and network-channel port; others get the
            // alternate constructor with true.
            atConnectionTime = new ParametersEtablishedAtConnectionTime(establishedConnectionServerState.BasePortLowerBound, establishedConnectionServerState.NetChannelBasePort);
          }
          else
          {
            atConnectionTime = new ParametersEtablishedAtConnectionTime(true);
          }

          // USB devices are excluded when the link is not accepted, or when it is a guest link
          // with the None constraint.
          var removeUsbDevices = !establishedConnectionServerState.IsConnectionAccepted ||
                                  (establishedConnectionServerState.IsConnectionGuest &&
                                    txParameters.GuestInfo.GuestConstraint == GuestConnectionConstraint.None);
          this.UsbController?.ExcludeUsbDevices(txParameters.Uuid, removeUsbDevices);

          foreach (KeyValuePair<StreamId, FixedStreamInfo> kvp in txParameters.FixedStreamInfoByStreamId)
          {
            bool isAvStream = kvp.Value.StreamType == AVCombination.AUDIOVISUAL;
            StreamInfo streamInfo = new StreamInfo(kvp.Value);
            streamInfo.Variable = txParameters.VariableStreamInfoByStreamId[kvp.Key];
            streamInfo.AtConnectionTime = atConnectionTime;

            // Master means accepted and not guest; the guest flag covers guest links, non-accepted
            // links and links whose guest list contains this receiver's serial number.
            bool shouldConnectWhenMaster = establishedConnectionServerState.IsConnectionAccepted && !establishedConnectionServerState.IsConnectionGuest;
            bool shouldConnectWhenGuest = establishedConnectionServerState.IsConnectionGuest ||
                                          !establishedConnectionServerState.IsConnectionAccepted || 
                                          txParameters.GuestInfo.AllConnected.Contains(this.CommonInformation.SerialNumber);

            if (shouldConnectWhenMaster || shouldConnectWhenGuest || (this.UsbController.UseHotkeysToSwitchUsbFocus && !txParameters.IsWhiteListMismatched))
            {
              ConnectionInformations connectionInformations = new ConnectionInformations();

              // In point-to-point mode the connection information object stays empty.
              if (!this.IsPointToPointModeEnabled)
              {
                if (shouldConnectWhenMaster)
                {
                  string disconnectedSerialNumbers = string.Empty;

                  if (txParameters.GuestInfo.NewlyDisconnected.Count > 0)
                  {
                    // New guest serial numbers are joined for display, e.g. NewlyDisconnected of A
                    // and B gives "A, B"; empty lists give an empty string.
                    disconnectedSerialNumbers = string.Join(", ", txParameters.GuestInfo.NewlyDisconnected);
                  }
                  string connectedSerialNumbers = string.Empty;
                  if (txParameters.GuestInfo.NewlyConnected.Count > 0)
                  {
                    connectedSerialNumbers = string.Join(", ", txParameters.GuestInfo.NewlyConnected);
                  }

                  connectionInformations.MasterInformations = new MasterConnectionInformations(disconnectedSerialNumbers, 
                    connectedSerialNumbers, txParameters.GuestInfo.AllConnected.Count);
                }
                else if (shouldConnectWhenGuest)
                {
                  // Guest information records whether the master uses KickMaster and whether this
                  // guest joined under KickGuest.
                  bool masterForbidsReconnection = txParameters.GuestInfo.GuestConstraint == GuestConnectionConstraint.KickMaster;
                  bool connectedWithoutKickMaster = shouldConnectWhenGuest && txParameters.GuestInfo.GuestConstraint == GuestConnectionConstraint.KickGuest;
                  connectionInformations.GuestInformations = new GuestConnectionInformations(masterForbidsReconnection, connectedWithoutKickMaster);
                }
              }

              streamInfo.ConnectionInformation = connectionInformations;
            }
            else
            {
              Log.Warn($"No connection information for stream {kvp.Key}");
            }

            // Later entries with the same stream id overwrite earlier ones.
            streamsById[kvp.Key] = streamInfo;

            if (isAvStream)
            {
              // Keyed by transmitter UUID, so if a transmitter has several audiovisual streams,
              // the last one listed is kept.
              audioStreamByUuids[kvp.Key.Uuid] = kvp.Key;
            }
          }

          // Only transmitters with an established state appear in the address map.
          transmitterAddressByUuids[txParameters.Uuid] = txParameters.Address;
        }
        else if (!txParameters.IsPresent || txParameters.IsWhiteListMismatched)
        {
          foreach (KeyValuePair<StreamId, FixedStreamInfo> kvp in txParameters.FixedStreamInfoByStreamId)
          {
            bool isAvStream = kvp.Value.StreamType == AVCombination.AUDIOVISUAL;

            StreamInfo streamInfo = new StreamInfo(kvp.Value);
            streamInfo.Variable = txParameters.VariableStreamInfoByStreamId[kvp.Key];
            streamInfo.AtConnectionTime = atConnectionTime;

            streamsById[kvp.Key] = streamInfo;

            if (isAvStream)
            {
              audioStreamByUuids[kvp.Key.Uuid] = kvp.Key;
            }
          }
        }
      }

      // The final flag enables hotkey-driven USB focus only for aggregated connections.
      CompleteConnectionParameters parameters = new CompleteConnectionParameters(
        connection.Mapping,
        transmitterAddressByUuids,
        streamsById,
        audioStreamByUuids,
        connection.IsAggregatedConnection && this.UsbController.UseHotkeysToSwitchUsbFocus);

      // Also returns, through the out parameter, the established state of the back-channel
      // destination, or null when there is none to act on.
      bool areBackChannelConditionsMet = this.AreBackChannelConditionsMet(parameters.BackChannelDestinationUuid, connection.AudioInputsByPortIndex,
          connection.Mapping.AudioBackChannelSource, out establishedConnectionServerState);

      if (establishedConnectionServerState != null)
      {
        bool shouldBackChannelBeStarted = false;

        // Starts the back channel when conditions are met and it is not yet running; the flag
        // follows the start result.
        if (!establishedConnectionServerState.BackChannelConnectionEstablished & areBackChannelConditionsMet)
        {
          shouldBackChannelBeStarted = this.EstablishAudioBackChannelConnection(establishedConnectionServerState.TxIpAddressUsed).IsSuccess;
        }
        else if (establishedConnectionServerState.BackChannelConnectionEstablished && !areBackChannelConditionsMet)
        {
          // Stops it when conditions no longer hold; if the stop fails, the channel is still
          // considered running.
          shouldBackChannelBeStarted = !this.DisestablishAudioBackChannelConnection(establishedConnectionServerState.TxIpAddressUsed).IsSuccess;
        }
        else
        {
          // Otherwise the current state is kept: running stays running, stopped stays stopped.
          shouldBackChannelBeStarted = establishedConnectionServerState.BackChannelConnectionEstablished;
        }

        parameters.BackChannelShouldBeStarted = shouldBackChannelBeStarted;
        // The state remembers the decision so that the next call compares against it.
        establishedConnectionServerState.UpdateBackChannelState(shouldBackChannelBeStarted);
      }

      return parameters;
    }

    /// <summary>
    /// Starts the USB controller and applies the receiver's settings; the whitelist and hotkeys are
    /// applied after Start and before the OSD focus decision.
    /// </summary>
    private void InitUsb(bool fromRxInit = false)
    {
      this.UsbController.Start();

      this.UsbController.UpdateWhitelist(this.receiverSettings.PermitAllUsbHidDevices, this.receiverSettings.PermitAllUsbNonHidDevices, this.receiverSettings.UsbDevicesWhiteList);

      Log.Debug(this.receiverSettings.HotKeys.ToString());

      this.UsbController.UpdateHotkeys(this.receiverSettings.HotKeys.ToNative(), this.receiverSettings.HotKeys.UseHotkeysToSwitchUsbFocus);

      if (this.IsPointToPointModeEnabled)
      {
        // Point-to-point mode is applied after the whitelist and hotkeys have been loaded.
        this.UsbController.EnablePointToPoint();
      }

      //Force osd focus at receiver initialization or while the osd is visible
      if (fromRxInit || IsOsdVisible)
      {
        // Receiver initialization, or a visible OSD, forces USB focus to the OSD; otherwise focus
        // is taken away from it.
        this.UsbController.SetFocusToOsd();
      }
      else
      {
        this.UsbController.UnsetFocusFromOsd();
      }
    }
    #endregion

    #region Aggregation
    /// <summary>
    /// Reloads every saved aggregation and offers those still usable on the given physical layout
    /// to the connections controller.
    /// </summary>
    private void FilterAllAggregation(PhysicalMonitorsLayout physicalLayout)
    {
      List<AggregationConfigurationSaved> aggregations = RetrieveAllAggregations();

      this.FilterAggregations(physicalLayout, aggregations);
    }

    /// <summary>
    /// Merges the logged-in user's saved aggregations with the common ones, user entries first.
    /// Entries without a UUID get a new one, which is saved back to the same store they came from.
    /// </summary>
    private List<AggregationConfigurationSaved> RetrieveAllAggregations()
    {
      string identifier = this.loggedInUserCredentials.UserName;

      // Domain users are keyed by their ADUtils name fragment plus a fixed suffix instead of the
      // full user name.
      if (ADUtils.IsDomainUser(identifier))
      {
        identifier = ADUtils.UserNameFragment(identifier) + "@...";
      }

      // Initial capacity only; the list grows as needed.
      List<AggregationConfigurationSaved> aggregations = new List<AggregationConfigurationSaved>(13);

      // Per-user file (common flag false), then the shared file (common flag true); either may be
      // null and is then skipped.
      List<AggregationConfigurationSaved> userAggregations = this.FileManager.Load<List<AggregationConfigurationSaved>>(
          identifier, DetailedDeviceType.None, false);
      List<AggregationConfigurationSaved> commonAggregations = this.FileManager.Load<List<AggregationConfigurationSaved>>(
          null, DetailedDeviceType.None, true);

      if (userAggregations != null)
      {
        foreach (AggregationConfigurationSaved aggregation in userAggregations)
        {
          if (string.IsNullOrEmpty(aggregation.Uuid))
          {
            Log.Debug($"Aggregation config {aggregation.Name} has no guid.");
            // Upgrade from version < 3.2.0 to >= 3.2.0: add Guid to the configuration save file
            AggregationConfigurationSaved newConfig = new AggregationConfigurationSaved(aggregation.Name, aggregation.ConnectionMapping, Guid.NewGuid().ToString());
            Log.Debug($"Updated aggregation config {newConfig.Name} with new guid {newConfig.Uuid}.");

            this.FileManager.Save(newConfig, identifier, false);
            aggregations.Add(newConfig);
          }
          else
          {
            aggregations.Add(aggregation);
          }
        }
      }

      if (commonAggregations != null)
      {
        foreach (AggregationConfigurationSaved aggregation in commonAggregations)
        {
          if (string.IsNullOrEmpty(aggregation.Uuid))
          {
            // Upgrade from version < 3.2.0 to >= 3.2.0: add Guid to the configuration save file
            AggregationConfigurationSaved newConfig = new AggregationConfigurationSaved(aggregation.Name, aggregation.ConnectionMapping, Guid.NewGuid().ToString());

            // Common entries are saved back with an empty identifier and the common flag set,
            // matching where they were loaded from.
            this.FileManager.Save(newConfig, string.Empty, true);
            aggregations.Add(newConfig);
          }
          else
          {
            aggregations.Add(aggregation);
          }
        }
      }

      return aggregations;
    }

    /// <summary>
    /// Returns the saved aggregations with at least one mapped output whose first stream belongs to
    /// one of the given units. Null input returns null; an empty sequence returns an empty list.
    /// </summary>
    private List<AggregationConfigurationSaved> RetrieveSpecificAggregations(IEnumerable<string> uuids)
    {
      if (uuids == null)
      {
        return null;
      }

      List<AggregationConfigurationSaved> allAggregations = RetrieveAllAggregations();

      Log.Debug("List of units involved in the connection broker changes: " + string.Join(",", uuids));

      if (allAggregations != null)
      {
        // Iterates over a copy so entries can be removed from allAggregations inside the loop.
        foreach (AggregationConfigurationSaved aggregation in allAggregations.ToList())
        {
          // Only the first stream of each non-null layout is checked; e.g. a layout whose first
          // stream comes from unit X is kept when X is in uuids, even if its other streams come
          // from other units.
          if (!aggregation.ConnectionMapping.DisplayOutputLayoutById.Any(p => p.Value != null && uuids.Contains(p.Value.GetFirstStreamId().Uuid)))
          {
            Log.Debug("Aggregation " + aggregation.Name + " not concerned by the connection broker changes.");
            allAggregations.Remove(aggregation);
          }
          else
          {
            Log.Debug("Aggregation " + aggregation.Name + " concerned by the connection broker changes.");
          }
        }
      }

      return allAggregations;
    }

    /// <summary>
    /// For each aggregation, builds a filtered deep copy of its mapping: outputs missing from the
    /// physical layout are dropped, and in non-custom layouts streams from units outside
    /// AllowedUnits are removed unless point-to-point mode is on. Aggregations with at least one
    /// output left are added to ConnectionsController.
    /// </summary>
    private void FilterAggregations(PhysicalMonitorsLayout physicalLayout, List<AggregationConfigurationSaved> aggregations)
    {
      if (aggregations == null || aggregations.Count == 0 || physicalLayout == null)
      {
        return;
      }

      // Undefined outputs in the physical layout never match a saved output.
      IEnumerable<RxDisplayOutputId> orderedOutputs = physicalLayout.OrderedOutputs.Where(o => o != RxDisplayOutputId.Undefined);
      HashSet<string> allowedUnits = this.CommonSettings.AllowedUnits;

      foreach (AggregationConfigurationSaved aggregation in aggregations)
      {
        ConnectionMapping savedMapping = aggregation.ConnectionMapping;
        // Edits go to the clone, so the saved mapping stays as loaded and can be compared
        // afterwards.
        ConnectionMapping filteredMapping = aggregation.ConnectionMapping.DeepClone() as ConnectionMapping;
        Dictionary<RxDisplayOutputId, DisplayOutputLayout> displayOutputLayoutById = savedMapping.DisplayOutputLayoutById;

        foreach (KeyValuePair<RxDisplayOutputId, DisplayOutputLayout> kvp in displayOutputLayoutById)
        {
          if (orderedOutputs.Contains(kvp.Key))
          {
            DisplayOutputLayout currentLayout;
            if (displayOutputLayoutById.TryGetValue(kvp.Key, out currentLayout))
            {
              if (currentLayout.Layout != DisplayOutputLayoutType.Custom)
              {
                bool observedAtLeastOneStream = false;

                foreach (StreamId id in currentLayout.Streams.Where(s => s != StreamId.Unused))
                {
                  string uuid = id.Uuid;

                  // Point-to-point mode keeps every stream regardless of AllowedUnits.
                  if (allowedUnits.Contains(uuid) ||
                      this.IsPointToPointModeEnabled)
                  {
                    observedAtLeastOneStream = true;
                    Log.Debug($"AddOrUpdate {kvp.Key}=>{currentLayout} from {aggregation.Name}");
                    filteredMapping.DisplayOutputLayoutById[kvp.Key].Streams.AddIfNotExists(id);
                  }
                  else
                  {
                    Log.Debug($"Remove {kvp.Key} from {aggregation.Name}");
                    filteredMapping.DisplayOutputLayoutById[kvp.Key].Streams.Remove(id);
                  }
                }

                // An output with no allowed stream is removed; e.g. a layout with streams from u1
                // (allowed) and u2 (not) keeps only u1's stream, while one with only u2 is
                // dropped.
                if (!observedAtLeastOneStream)
                {
                  Log.Debug($"Remove {kvp.Key} from {aggregation.Name}");
                  filteredMapping.DisplayOutputLayoutById.Remove(kvp.Key);
                }
              }
              else
              {
                Log.Debug($"AddOrUpdate {kvp.Key}=>{currentLayout} from {aggregation.Name}");
                // Custom layouts are kept as saved, without per-stream filtering.
                filteredMapping.DisplayOutputLayoutById[kvp.Key] = currentLayout;
              }
            }
            else
            {
              Log.Debug($"AddOrUpdate {kvp.Key}=>none from {aggregation.Name}");
              filteredMapping.DisplayOutputLayoutById[kvp.Key] = null;
            }
          }
          else
          {
            Log.Debug($"Remove {kvp.Key} from {aggregation.Name}");
            filteredMapping.DisplayOutputLayoutById.Remove(kvp.Key);
          }
        }

        // Aggregations that lose all their outputs are not offered at all.
        if (filteredMapping.DisplayOutputLayoutById.Count > 0)
        {
          // Tells the controller whether filtering changed the mapping compared with the saved
          // one.
          bool hasChanged = savedMapping != filteredMapping;
          Log.Debug($"Adding {aggregation.Name} {aggregation.Uuid} to connections controller");
          this.ConnectionsController.Add(aggregation.Name, filteredMapping, aggregation.Uuid, hasChanged);
        }
      }
    }
    #endregion
    #region Inter units connections and actions
    /// <summary>
    /// Asks a transmitter's web service to switch frame-rate decimation on or off for this
    /// receiver. The checks run in order: empty UUID or address, whitelist (skipped in
    /// point-to-point mode), then a unit known to be lost, each returning a failure result without
    /// any request.
    /// </summary>
    private Result UpdateTxDecimation(string transmitterUuid, string transmitterIpAddress, bool isFrameRateDecimationEnabled)
    {
      if (string.IsNullOrWhiteSpace(transmitterUuid) || string.IsNullOrWhiteSpace(transmitterIpAddress))
      {
        return new Result(ResultValue.ExtioBadArgument, nameof(UpdateTxDecimation), "Transmitter is null");
      }

      if (!this.IsPointToPointModeEnabled && !this.IsUnitAllowed(transmitterUuid))
      {
        return new Result(ResultValue.UnitNotInWhiteList, nameof(UpdateTxDecimation), "Transmitter not found in receiver's white list");
      }

      if (this.IsKnownToBeLost(transmitterUuid))
      {
        return new AggregateResult(ResultValue.FrameRateDecimationTypeNotSupported, nameof(UpdateTxDecimation), "Transmitter known to be lost.");
      }

      try
      {
        // The receiver's serial number identifies which receiver's decimation setting is changed
        // on the transmitter.
        UpdateFrameRateDecimationRequest request = new UpdateFrameRateDecimationRequest()
        {
          SerialNumber = base.CommonInformation.SerialNumber,
          IsFrameRateDecimationEnabled = isFrameRateDecimationEnabled
        };

        // POST over HTTPS to the transmitter's address with the logged-in credentials and a 5
        // second timeout; the transmitter's aggregate result is returned as is.
        return UnitAccess.Instance.SV2Controller.SendRequest<Solnerel.WebServiceModel.AggregateResultResponse>(
          request, "POST", new Uri("https://" + transmitterIpAddress), this.loggedInUserCredentials, TimeSpan.FromSeconds(5))
          .AggregateResult;
      }
      catch (Exception ex) when (ex is WebException || ex is WebServiceException)
      {
        // Only web and web-service exceptions are turned into results; any other exception
        // propagates to the caller.
        return WebExceptionsHandler(ex, nameof(UpdateTxDecimation));
      }
    }

    /// <summary>
    /// Turns a failed web call into a WebCallException result. A 401 or 403 whose status
    /// description or error message equals InvalidCredentialLdapCode also queues a log-off action.
    /// </summary>
    private AggregateResult WebExceptionsHandler(Exception ex, [CallerMemberName] string callSite = "")
    {
      bool logoutAndClean = false;
      if (ex is WebException webEx)
      {
        if (webEx.Response is HttpWebResponse httpWebResponse)
        {
          // Both an Unauthorized or Forbidden status and the matching description are required; a
          // plain 401 falls through to the generic result.
          if ((httpWebResponse.StatusCode == HttpStatusCode.Unauthorized || httpWebResponse.StatusCode == HttpStatusCode.Forbidden)
                          && httpWebResponse.StatusDescription == InvalidCredentialLdapCode)
          {
            logoutAndClean = true;
          }
        }
      }
      else if (ex is WebServiceException wex)
      {
        if (wex.StatusCode == (int)HttpStatusCode.Unauthorized || wex.StatusCode == (int)HttpStatusCode.Forbidden)
        {
          if (wex.ErrorMessage == Receiver.InvalidCredentialLdapCode)
          {
            logoutAndClean = true;
          }
        }
      }

      if (logoutAndClean)
      {
        this.AddActionInQueue(new Receiver.LogOffAction());
        // The credentials case returns a short message instead of the exception text.
        return new AggregateResult(ResultValue.WebCallException, callSite, "Invalid credentials");
      }

      // Otherwise the full exception text, trimmed, becomes the result message; callSite defaults
      // to the calling member's name.
      return new AggregateResult(ResultValue.WebCallException, callSite, ex.ToString()?.Trim());
    }

    /// <summary>
    /// Pushes the outputs linked to digitizers to the media controller after a USB whitelist
    /// change; it does nothing until both controllers exist.
    /// </summary>
    private void UsbWhitelistChangedHandler(object sender, EventArgs e)
    {
      if (this.mediaController != null && this.UsbController != null)
      {
        this.mediaController.UpdateDisplayOutputIdsLinkedToTouchscreen(this.UsbController.DisplayOutputIdsLinkedToDigitizer);
      }
    }

    /// <summary>
    /// Same update as the whitelist handler, raised when the digitizer-to-output links change.
    /// </summary>
    private void LinkedDisplayOutputByDigitizerIdChangedHandler(object sender, EventArgs e)
    {
      if (this.mediaController != null && this.UsbController != null)
      {
        this.mediaController.UpdateDisplayOutputIdsLinkedToTouchscreen(this.UsbController.DisplayOutputIdsLinkedToDigitizer);
      }
    }
    #endregion
  }
}
