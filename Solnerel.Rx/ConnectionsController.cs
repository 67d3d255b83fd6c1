using AppAndDevice;
using KVMClient;
using Solnerel.Rx;
using Solnerel.Types;
using KVM.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Device;

namespace Solnerel.Rx
{
    /// <summary>
    /// Controller which provides a collection of all available connections and provides support for handling connection.
    /// </summary>
    internal class ConnectionsController
    {
        #region fields

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Filename of xml file containing uuids of synchronized connected items, to restore connection by default if any on startup (see also ReceiverController.ItemToAutoConnectFile)
        /// </summary>
        internal const string ItemToAutoConnectFile = "/rw/config/Solnerel.ConnectedTransmitter.settings";

        /// <summary>
        /// Filename of xml file written on each particular user home directory, to restore user connection (see also ReceiverController.UserConnectedItemToRestoreFileName)
        /// </summary>
        internal const string UserConnectedItemToRestoreFileName = "Solnerel.ConnectedItem.settings";

        private Receiver receiver;
        private RxSettings latestReceiverSettings;
        private CommonSettings latestCommonSettings;
        private CommonInformation latestCommonInformation;
        private (ulong revision, SortedList<int, OutputInformation> outputByIndex) tupleDigitalOutputInformation;
        private (ulong revision, SortedList<int, AudioInputInformation> audioInputByIndex) tupleAudioInputInformation;
        private (ulong receiverRevision, ulong transmitterRevision, ReceiverConnectionSettings connectionSettings) tupleConnectionReceiverParameters;
        private ReceiverConnectionSettings latestReceiverConnectionSettings;
        private Connection possibleOutdatedConnection;
        private (string userName, bool isAutomaticLogon, string userHomeDirectory) currentUserState;
        private string userRestoredConnectedItemUuid;
        private readonly Dictionary<string, ConnectableItem> connectableItemsById = new Dictionary<string, ConnectableItem>(11);
        private readonly object collectionSyncLock = new object();
        private readonly object operationSyncLock = new object();
        // constant uuid used for point to point mode, volatile object means that it will be deleted as soon as mode is disable.
        private string volatileConnectionName = StringHelper.LoadString("VolatileConnectionName");
        private string volatileConnectionUuid = Guid.NewGuid().ToString();
        private Dictionary<KeyCombination, string> transmitterUuidsByKeyCombination = new Dictionary<KeyCombination, string>();
        // Last selected point-to-point connectable even if deselected or if selection has been replaced by client. From that value, the client update can be asked. If selection is lost but this item is still found in list, we select it again.
        private string uuidToReconnectPhysicalEthernetInterfaceChanged = string.Empty;


        #endregion

        /// <summary>
        /// event to notify changes in the implementation details (presence, availability) of a connected item /connection.
        /// </summary>
        public static event EventHandler<ConnectableItemChangedEventArgs> ListStoreItemChanged;

        /// <summary>
        /// Some detail about the item currently connected or null if no item is connected.
        /// </summary>
        public IConnectableItem ConnectedItem { get; private set; }

        /// <summary>
        /// event occurs when the connected item changes (connected, disconnected, reconnected after a receiver restart...)
        /// </summary>
        public event EventHandler<ConnectedItemChangedEventArgs> ConnectedItemChanged;

        /// <summary>
        /// To be called at startup just after receiver is ready. Save the last valid settings and take callbacks to all update change. Act as initialisation.
        /// </summary>
        /// <param name="receiver">Model instance.</param>
        public void Init(Receiver receiver)
        {
            // a snapshot of receiver instance at creation time but don't hold the object and modify directly
            this.receiver = receiver;
            latestReceiverSettings = receiver.GetRxSettings();

            latestCommonSettings = receiver.GetCommonSettingsClone();
            latestCommonInformation = receiver.GetCommonInformationClone();

            CreateTransmittersByKeyCombination();
            CreateIODictionary();
            CreateReceiverConnectionSettings();

            receiver.CommonInformationChanged += Receiver_CommonInformationChanged;
            receiver.CommonSettingsChanged += Receiver_CommonSettingsChanged;
            receiver.CommonSettingsChangedAutonomously += Receiver_CommonSettingsChanged;
            receiver.ReceiverSettingsChanged += Receiver_ReceiverSettingsChanged;
            receiver.UserHasLoggedOn += Receiver_UserHasLoggedOn;
            receiver.UserHasLoggedOut += Receiver_UserHasLoggedOut;
            receiver.TransmitterMonitor.P2PSnapshotOfTXOutOfSubnetChanged += TransmitterMonitor_P2PSnapshotOfTXOutOfSubnetChanged;
            LanguageHelper.LanguageChanged += LanguageHelper_LanguageChanged;
        }

        public List<TransmitterConnectionParameters> GrabTransmittersListFromConnectedReference()
        {
            List<TransmitterConnectionParameters> transmittersList = new List<TransmitterConnectionParameters>();
            if (!string.IsNullOrWhiteSpace(this.uuidToReconnectPhysicalEthernetInterfaceChanged))
            {
                // Get last selected reference in list
                ConnectableItem connectableItem;
                lock (this.collectionSyncLock)
                {
                    connectableItem = this.connectableItemsById.Values.FirstOrDefault(i => i.Uuid == this.uuidToReconnectPhysicalEthernetInterfaceChanged);
                }
                // If the grabbed item is gone, the null-conditional call yields null rather than
                // an empty list, so callers must handle null.
                transmittersList = connectableItem?.GetTransmitterConnectionParametersByUuids().Values.ToList();
            }

            return transmittersList;
        }

        /// <summary>
        /// Grab reference if it is not already done (so reference can be disconnected and connected back later even on reboot)
        /// </summary>
        public void GrabConnectedReference()
        {
            // The reference is grabbed only once. A later call keeps the first uuid until
            // UngrabConnectedReference clears it.
            if (this.ConnectedItem != null && string.IsNullOrWhiteSpace(this.uuidToReconnectPhysicalEthernetInterfaceChanged))
            {
                // Protection against second call to GrabReference, that should never happen.
                this.uuidToReconnectPhysicalEthernetInterfaceChanged = this.ConnectedItem?.Uuid;
                Log.Debug($"{nameof(this.uuidToReconnectPhysicalEthernetInterfaceChanged)}={this.uuidToReconnectPhysicalEthernetInterfaceChanged}");
            }
        }

        /// <summary>
        /// Ungrab reference if this connectable item is not in list anymore in point to point mode only. If point to point mode is set, reference is deleted
        /// </summary>
        public void UngrabConnectedReference()
        {
            // In point-to-point mode the reference is never cleared here, so the paired
            // transmitter stays the reconnection target.
            if (!this.receiver.IsPointToPointModeEnabled && !string.IsNullOrWhiteSpace(this.uuidToReconnectPhysicalEthernetInterfaceChanged))
            {
                Log.Debug($"Resetting {nameof(this.uuidToReconnectPhysicalEthernetInterfaceChanged)}={this.uuidToReconnectPhysicalEthernetInterfaceChanged} because no more in the item list.");
                this.uuidToReconnectPhysicalEthernetInterfaceChanged = string.Empty;
            }
        }

        /// <summary>
        /// Check if grabbed reference is present in connected items list
        /// </summary>
        /// <returns>True if present, false if grabbed reference is not present anymore in list</returns>
        public bool IsCurrentReferenceToConnectStillPresentInAllConnectedItem()
        {
            lock (this.collectionSyncLock)
            {
                // With no grabbed reference the result is true, meaning there is nothing missing.
                return string.IsNullOrEmpty(this.uuidToReconnectPhysicalEthernetInterfaceChanged) || this.connectableItemsById.Values.Any(i => i.Uuid == this.uuidToReconnectPhysicalEthernetInterfaceChanged);
            }
        }

        /// <summary>
        /// Remove all connection of aggregation type.
        /// </summary>
        public void RemoveAllAggregationConfigurations()
        {
            List<ConnectableItem> removedItems = null;
            lock (this.collectionSyncLock)
            {
                // A snapshot is taken under the lock, then items are removed outside it, because
                // Remove takes the lock itself and can disconnect.
                removedItems = this.connectableItemsById.Values.Where(c => c.IsAggregation == true)?.ToList();
            }

            if (removedItems != null)
            {
                foreach (ConnectableItem removedItem in removedItems)
                {
                    this.Remove(removedItem);
                }
            }
        }

        /// <summary>
        /// Remove specific connection of aggregation type.
        /// </summary>
        /// <param name="aggregations">The selected aggregations to erase.</param>
        public void RemoveSpecificAggregationConfigurations(List<AggregationConfigurationSaved> aggregations)
        {
            if (aggregations == null)
            {
                return;
            }

            foreach (AggregationConfigurationSaved aggregationToRemove in aggregations)
            {
                this.Remove(aggregationToRemove.Uuid);
            }
        }

        /// <summary>
        /// Notify that the item in parameter is present.
        /// </summary>
        /// <param name="snapshot">The item in the cache space to get details from.</param>
        public void Add(TxUnitSnapshot snapshot)
        {
            // example copy snapshot in cache: each connectable items would have updates also when IsBlacklisted changes
            RxSettings settings = this.latestReceiverSettings;

            KeyCombination keyCombination = null;
            settings.HotKeys?.TransmitterInvokesByUuid?.TryGetValue(snapshot.Uuid, out keyCombination);

            if (!settings.ConnectionSettingsByTransmitters.TryGetValue(snapshot.Uuid, out ConnectionSettings mappingSettings))
            {
                // Without saved settings, a default mapping is sized to the current number of
                // video outputs.
                mappingSettings = new ConnectionSettings(this.tupleDigitalOutputInformation.outputByIndex.Count);
            }

            ConnectableItemTransmitter transmitterItem = new ConnectableItemTransmitter(snapshot, keyCombination, mappingSettings.AllowedOutputIndexes, this.receiver.GetThumbnailFromTX);
            lock (this.collectionSyncLock)
            {
                // A duplicate add is ignored, and the transmitterItem built above is discarded
                // without being registered.
                if (this.connectableItemsById.ContainsKey(snapshot.Uuid))
                {
                    // This transmitter is already known.
                    return;
                }
                // Currently needed: for 2.21LTS, 3.00 and 3.10 versions with receiver in register mode and 2.21LTS transmitter in point to point mode,
                // in case TX has MAC address similar to RX, we have 2 cases:
                // TX always at first place => similar MAC is returned
                // TX at second place => real MAC is returned
                if (this.receiver.IsPointToPointModeEnabled && this.connectableItemsById.Count > 0)
                {
                    foreach (var connectableItem in this.connectableItemsById.Values)
                    {
                        if (connectableItem is ConnectableItemAggregation connectableItemAggregation)
                        {
                            connectableItemAggregation.Update(connectableItemAggregation.Mapping.ConvertBackFromAutoUuid(snapshot.Uuid));
                        }
                    }
                }
                
                this.connectableItemsById.Add(snapshot.Uuid, transmitterItem);
            }

            // Callbacks are registered outside the lock, after the item is visible in the
            // dictionary.
            transmitterItem.ItemUpdated.Register(this.OnItemUpdated);
            transmitterItem.ConnectionChanged.Register(this.OnConnectionChanged);
            ListStoreItemChanged?.Invoke(this, new ConnectableItemChangedEventArgs(transmitterItem, ConnectableItemChangeType.Added) { Info = transmitterItem.ItemInfo.DeepClone() as ListStoreItemInfoTransmitter });
        }

        /// <summary>
        /// Remove connection item by identifier.
        /// </summary>
        /// <param name="uuid">The connection identifier.</param>
        /// <returns>true if item with requested uuid has been disconnect and removed, false if communication has not been fully interrupted (point to point mode f.e.).</returns>
        public bool Remove(string uuid)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                return false;
            }

            ConnectableItem removedItem;
            lock (this.collectionSyncLock)
            {
                this.connectableItemsById.TryGetValue(uuid, out removedItem);
            }

            return this.Remove(removedItem);
        }

        /// <summary>
        /// Update an already present item in list
        /// </summary>
        /// <param name="snapshot">The new snapshot.</param>
        /// <param name="isPointToPointModeEnabled">True if point to point mode is enabled.</param>
        /// <param name="validDedicatedNetChannelExists">True if private EDID channel correctly emits</param>
        public void Update(TxUnitSnapshot snapshot, bool isPointToPointModeEnabled, bool validDedicatedNetChannelExists)
        {
            var settings = this.latestReceiverSettings;

            KeyCombination keyCombination = null;
            settings.HotKeys?.TransmitterInvokesByUuid?.TryGetValue(snapshot.Uuid, out keyCombination);

            // we attach """the""" transmitter, the physical or the only one in point to point mode.
            ConnectableItemTransmitter transmitterItem = null;
            lock (this.collectionSyncLock)
            {
                if (this.connectableItemsById.TryGetValue(snapshot.Uuid, out ConnectableItem item))
                {
                    transmitterItem = item as ConnectableItemTransmitter;
                }

                // This could happen, hence the test in the last else clause.
                if (transmitterItem == null)
                {
                    return;
                }
            }

            // Now check if this transmitter is blacklisted from Rx point of view.
            bool isBlacklisted = false;
            if (!isPointToPointModeEnabled)
            {
                var commonInformation = this.latestCommonInformation;
                // A transmitter counts as blacklisted only when its allowed list exists and lacks
                // this receiver's serial number. A missing list gives null, and null is not false.
                isBlacklisted = snapshot?.Context?.CommonSettings?.AllowedUnits?.Contains(commonInformation.SerialNumber) == false;
            }

            // In point-to-point mode every transmitter shares one settings entry under a fixed
            // key, rather than its own uuid.
            var key = isPointToPointModeEnabled ? Receiver.PointToPointConnectionSettingsKey : snapshot.Uuid;
            if (!settings.ConnectionSettingsByTransmitters.TryGetValue(key, out ConnectionSettings mappingSettings))
            {
                mappingSettings = new ConnectionSettings(this.tupleDigitalOutputInformation.outputByIndex.Count);
            }

            // Detect if there is a snapshot that requires an update of the current connection
            var latestActiveEthernetInterfaceIpv4 = this.latestCommonInformation.EthernetInterfaces?.FirstOrDefault(e => e?.InUse == true)?.Ipv4Address;
            var latestConfiguredEthernetInterfaceId = this.latestCommonSettings.EthernetInterface?.InterfaceID;

            // Guard against bad TXs with not enough rootIds in EDID => If all streams are not connected, no display is shown on Matrix TV monitor
            var allInputsAreNotConnected = !this.tupleDigitalOutputInformation.outputByIndex.Values.Any(o => o.IsConnected);

            // In point-to-point mode with no connected output, the item itself is not updated. The
            // branch below still disconnects and shows the OSD.
            if (!isPointToPointModeEnabled || !allInputsAreNotConnected)
            {
                transmitterItem.Update(snapshot, isBlacklisted, keyCombination, mappingSettings, latestActiveEthernetInterfaceIpv4, latestConfiguredEthernetInterfaceId, isPointToPointModeEnabled, validDedicatedNetChannelExists, settings.UseGenericPreview, this.latestCommonInformation.FirmwareRevision);
            }

            // If the item is connected, it's time to give it another run or connection.
            // Moreover try to reconnect to the prefered transmitter connected
            if (Monitor.TryEnter(this.operationSyncLock))
            {
                try
                {
                    IConnectableItem connectedItem = this.ConnectedItem;
                    if (connectedItem != null)
                    {
                        bool connectedItemUpdateCurrentConnection = false;

                        if (connectedItem == transmitterItem || isPointToPointModeEnabled)
                        {
                            // Nested in the outer test, this only runs when the connected item is
                            // this transmitter or point-to-point mode is on. In point-to-point
                            // mode it disconnects even when a different item is connected.
                            if (isPointToPointModeEnabled && ((!(transmitterItem.ItemInfo as ListStoreItemInfoTransmitter).IsPresent || !transmitterItem.ItemInfo.IsConnectable) || allInputsAreNotConnected))
                            {
                                // In point to point mode, we need to disconnect if transmitters not inactive or allInputsAreNotConnected is true (TX0)
                                this.Disconnect(suspendConnection: false);

                                // Display OSD to indicate nothing is connected
                                this.receiver.ShowOSD();

                                return;
                            }
                            // note that we may be willing to reconnect with the same transmitter hoping the user will restart it.
                            connectedItemUpdateCurrentConnection = true;
                        }
                        else if (connectedItem is ConnectableItemAggregation aggregationItem && aggregationItem.UsedTransmitters.Contains(snapshot.Uuid))
                        {
                            connectedItemUpdateCurrentConnection = true;
                        }

                        // Update connection if needed
                        if (connectedItemUpdateCurrentConnection)
                        {
                            var (digitalOutputRevision, digitalOutputsMapByIndex) = this.tupleDigitalOutputInformation;
                            var (audioInputRevision, audioInputsMapByIndex) = this.tupleAudioInputInformation;
                            var (receiverRevision, transmitterRevision, connectionSettings) = this.tupleConnectionReceiverParameters;

                            // possibleOutdatedConnection is set only by a successful Connect and
                            // is cleared by UpdateConnection and Disconnect. So the first matching
                            // snapshot after a connect rebuilds the connection and compares it by
                            // reference inequality. Later snapshots fall back to the revision
                            // comparison.
                            if (this.possibleOutdatedConnection != null)
                            {
                                var receiverConnectionSettings = this.latestReceiverConnectionSettings;
                                var connectableConnection = (connectedItem as ConnectableItem).CreateConnection(digitalOutputsMapByIndex, audioInputsMapByIndex, receiverConnectionSettings);

                                if (this.possibleOutdatedConnection != connectableConnection)
                                {
                                    var updatedConnection = (connectableConnection, digitalOutputRevision, audioInputRevision, receiverConnectionSettings);
                                    this.UpdateConnection(connectedItem, updatedConnection);
                                }
                            }
                            // check rev#
                            else if (!this.latestReceiverConnectionSettings.Equals(connectionSettings, connectedItem is ConnectableItemAggregation)
                                || digitalOutputRevision != receiverRevision
                                || audioInputRevision != transmitterRevision)
                            {
                                this.UpdateConnection(connectedItem);
                            }
                            else
                            {
                                // Nothing changed since the last connect or update, so the
                                // receiver is only asked to confirm the current status.
                                this.receiver.ValidateConnectionStatus();
                            }
                        }
                    }
                    // Try to reconnect to favourite item if any
                    else
                    {
                        // AutoConnectItem calls Connect, which takes operationSyncLock again.
                        // Monitor is reentrant, so the lock already held here does not deadlock.
                        this.AutoConnectItem(isPointToPointModeEnabled);
                    }
                }
                finally
                {
                    Monitor.Exit(this.operationSyncLock);
                }
            }
        }

        public void AggregationUpdate(string uuid, string aggregationName, ConnectionMapping connectionMapping)
        {
            ConnectableItemAggregation connectableItemAggregation;
            lock (this.collectionSyncLock)
            {
                this.connectableItemsById.TryGetValue(uuid, out ConnectableItem item);
                connectableItemAggregation = item as ConnectableItemAggregation;

                if (connectableItemAggregation == null)
                {
                    return;
                }
            }

            // The name is updated before the mapping. AddKnownTransmitters then links the
            // transmitters the new mapping uses, and the connection signal makes
            // OnConnectionChanged rebuild the connection if this aggregation is connected.
            connectableItemAggregation.Update(aggregationName, null);
            connectableItemAggregation.Update(connectionMapping);
            this.AddKnownTransmitters(connectableItemAggregation);
            connectableItemAggregation.ConnectionChanged?.Signal(connectableItemAggregation, EventArgs.Empty);
            connectableItemAggregation.ForceSignalItemUpdated();
        }

        /// <summary>
        /// Add an aggregation to the connection collection.
        /// </summary>
        /// <param name="name">The aggregation name.</param>
        /// <param name="connectionMapping">The current connection mapping.</param>
        /// <param name="uuid">The uuid.</param>
        /// <param name="mappingMismatch">True if this aggregation is a volatile one existing in current and the same name aggregation is also present in aggregation list but mismatching.</param>
        /// <returns>The added configuration. If there is a persistent aggregation connect to the name, the volatile one will be associated to it.</returns>
        public ConnectableItem Add(string name, ConnectionMapping connectionMapping, string uuid, bool mappingMismatch = false)
        {
            return this.Add(name, connectionMapping, null, false, uuid, mappingMismatch);
        }

        /// <summary>
        /// Remove an item from connection collection. If this item is connected, disconnect it.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>true if item with requested uuid has been disconnect and removed, false if communication has not been fully interrupted (point to point mode f.e.).</returns>
        public bool Remove(ConnectableItem item)
        {
            bool isRemoved = false;
            bool isFullyDisconnected = false;

            if (item != null)
            {
                lock (this.collectionSyncLock)
                {
                    isRemoved = this.connectableItemsById.Remove(item.Uuid);
                }

                // In point-to-point mode, removing any item disconnects, even one that is not
                // connected.
                if (item == this.ConnectedItem || this.receiver.IsPointToPointModeEnabled)
                {
                    // Protect from being cleared by disconnect for example
                    var latestUuid = this.uuidToReconnectPhysicalEthernetInterfaceChanged;

                    // Must need to clean all aggregation connections, by disconnecting them, regardless of disconnection from the point of view of servers.
                    this.Disconnect(!string.IsNullOrWhiteSpace(latestUuid));

                    // Restore uuid to reconnect after possible disconnection
                    this.uuidToReconnectPhysicalEthernetInterfaceChanged = latestUuid;

                    // Return success if item to reconnect from the list, no more grabbed.
                    isFullyDisconnected = string.IsNullOrWhiteSpace(latestUuid);
                }

                // Destroy runs even when the uuid was not in the dictionary. isRemoved then stays
                // false and no Removed event is raised.
                item.Destroy();
            }

            if (isRemoved)
            {
                ConnectableItemChangedEventArgs args = new ConnectableItemChangedEventArgs(item, ConnectableItemChangeType.Removed) { Info = item.ItemInfo.DeepClone() as ListStoreItemInfo, Details = item.ItemDetails.DeepClone() as ListStoreItemDetails };
                ListStoreItemChanged?.Invoke(this, args);
            }

            return isFullyDisconnected;
        }

        /// <summary>
        /// Try to connect to an item identified with a keyCombination
        /// </summary>
        /// <param name="keyCombination">The keyCombination for item selection.</param>
        /// <returns>An AggregateResult.</returns>
        public AggregateResult Connect(KeyCombination keyCombination)
        {
            if (keyCombination == null)
            {
                return new AggregateResult(ResultValue.ParameterIsNull);
            }

            string uuid = null;
            if (this.transmitterUuidsByKeyCombination?.TryGetValue(keyCombination, out uuid) == true)
            {
                return this.Connect(uuid, true);
            }

            return new AggregateResult(ResultValue.NotFound);
        }

        /// <summary>
        /// Try to connect to an item identified by its uuid
        /// </summary>
        /// <param name="uuid">The connection identifier.</param>
        /// <returns>An AggregateResult</returns>
        /// <param name="isAutoConnection">True if called for auto connection when RX/TX reboot</param>
        /// <param name="updateAutoConnection">True if connected from last user selection</param>
        public AggregateResult Connect(string uuid, bool canShowMessageInOsd, bool isAutoConnection = false, bool updateAutoConnection = false)
        {
            ConnectableItem item;

            lock (this.collectionSyncLock)
            {
                if (!this.connectableItemsById.TryGetValue(uuid, out item))
                {
                    return new AggregateResult(ResultValue.NotFound);
                }
            }

            AggregateResult result = this.Connect(item, canShowMessageInOsd, isAutoConnection);

            return result;
        }

        /// <summary>
        /// Try to connect to an item identified by its connection ID (ip or uuid)
        /// </summary>
        /// <param name="connectionId">The connection identifier.</param>
        /// <returns>An AggregateResult</returns>
        public AggregateResult Connect(string connectionId)
        {
            // This overload reads the dictionary without collectionSyncLock, unlike the other
            // lookups.
            if (this.connectableItemsById.TryGetValue(connectionId, out ConnectableItem item))
            {
                return this.Connect(item);
            }

            return new AggregateResult(new Result(ResultValue.ParameterOutOfRange, "ConnectionId " + connectionId + " not found in connectible items."));
        }

        /// <summary>
        /// Try to connect to an item by giving directly its mapping.
        /// </summary>
        /// <param name="connectionMapping">The full mapping description.</param>
        /// <returns>An AggregateResult</returns>
        public AggregateResult Connect(ConnectionMapping connectionMapping)
        {
            // Every mapping connection reuses the same volatile uuid. If an aggregation with that
            // uuid is still present, the private Add returns that existing one and ignores the new
            // mapping.
            ConnectableItemAggregation item = this.Add(this.volatileConnectionName, connectionMapping, null, true, this.volatileConnectionUuid, false);
            return this.Connect(item);
        }

        /// <summary>
        /// Try to connect to an item specifically implementing IConnectableItem.
        /// </summary>
        /// <param name="itemToConnect">An instance of a class implementing IConnectableItem.</param>
        /// <returns>An AggregateResult</returns>
        public AggregateResult Connect(IConnectableItem itemToConnect, bool canShowMessageInOsd = false, bool isAutoConnection = false)
        {
            AggregateResult result = null;
            lock (this.operationSyncLock)
            {
                if (itemToConnect == null)
                {
                    return new AggregateResult(ResultValue.ParameterIsNull);
                }

                // Connecting to the item that is already connected is refused with this result
                // value, and the connection is left untouched.
                if (itemToConnect == this.ConnectedItem)
                {
                    return new AggregateResult(ResultValue.DisconnectionRequestWhileNothingIsConnected);
                }

                // ConnectedItem is cleared before the receiver call. If the connection fails, the
                // controller reports nothing connected, even though the receiver may still hold
                // the previous connection.
                this.ConnectedItem = null;

                // A caller-supplied IConnectableItem that is not a ConnectableItem gives null
                // here. CreateConnection would then throw.
                ConnectableItem item = itemToConnect as ConnectableItem;

                var (digitalOutputRevision, digitalOutputsMapByIndex) = this.tupleDigitalOutputInformation;
                var (audioInputRevision, audioInputsMapByIndex) = this.tupleAudioInputInformation;
                var receiverConnectionSettings = this.latestReceiverConnectionSettings;

                var connection = item.CreateConnection(digitalOutputsMapByIndex, audioInputsMapByIndex, receiverConnectionSettings);

                result = this.receiver.Connect(connection);
                if (result)
                {
                    // The revisions and settings used to build this connection are stored. Update
                    // compares them with the current ones to decide whether to rebuild.
                    this.tupleConnectionReceiverParameters = (receiverRevision: digitalOutputRevision, transmitterRevision: audioInputRevision, connectionSettings: receiverConnectionSettings);
                    this.possibleOutdatedConnection = connection;
                    this.ConnectedItem = itemToConnect;
                    // A connection to something other than the grabbed reference drops the
                    // reference, but only outside point-to-point mode. UngrabConnectedReference
                    // checks that mode itself.
                    if (this.uuidToReconnectPhysicalEthernetInterfaceChanged != item.Uuid)
                    {
                        // Not a reconnection (ierror while sending requested RX config to server for example, or message timeout or DisconnectTxInPointToPointWhenConnected parameter disabled)
                        this.UngrabConnectedReference();
                    }

                    this.SaveUserConnectedItem();
                }
            }

            if (result)
            {
                // Raised outside the lock so handlers cannot deadlock against operationSyncLock.
                this.ConnectedItemChanged?.Invoke(this, new ConnectedItemChangedEventArgs(itemToConnect, isAutoConnection));
            }

            return result;
        }

        /// <summary>
        /// Try to disconnect from the current connection.
        /// </summary>
        /// <returns>An AggregateResult.</returns>
        public AggregateResult Disconnect(bool suspendConnection = false, bool userHasLoggedOut = false, bool fromFailSecure = false)
        {
            AggregateResult result = null;
            lock (this.operationSyncLock)
            {
                if (this.ConnectedItem == null)
                {
                    return new AggregateResult(ResultValue.DisconnectionRequestWhileNothingIsConnected);
                }

                ConnectableItem disconnectedItem = this.ConnectedItem as ConnectableItem;
                // The state is cleared before the receiver call, so Update and Connect never see a
                // half-disconnected item. Disconnect always leaves the controller with nothing
                // connected, whatever the receiver returns.
                this.ConnectedItem = null;
                this.tupleConnectionReceiverParameters = default;
                this.possibleOutdatedConnection = null;

                result = this.receiver.Disconnect(suspendConnection, userHasLoggedOut, fromFailSecure);

                if (!suspendConnection)
                {
                    // User wants to NOT :
                    //      disconnect from device (user logout or by front panel command)
                    //      disconnect from a tx in point to point mode when it becomes inactive

                    // Raw use disconnection, stop trying to restore last user selection
                    this.UngrabConnectedReference();
                }

                // On a normal disconnect the user's restore file is deleted. On logout the file is
                // kept for the next logon, and only the in-memory uuid is cleared.
                if (!userHasLoggedOut)
                {
                    // means user has disconnected and we will no more use restored connected item
                    // forget the split between emergency & true disconnection, clear no matter the fail secure setting
                    this.ClearUserConnectedItem();
                }
                else
                {
                    // do not destroy the open file if any as the emergency disconnection will happen just after
                    // restore will have to wait for the login which will change the user
                    this.userRestoredConnectedItemUuid = string.Empty;
                }

                // if volatile connetion, remove it on user disconnection => it is a risk, so remove the connection configuration
                if (disconnectedItem is ConnectableItemAggregation connectableItemAggregation)
                {
                    if (connectableItemAggregation.IsVolatile)
                    {
                        // Remove re-enters Disconnect, but ConnectedItem is already null. The
                        // inner call returns immediately, so no second receiver disconnect
                        // happens.
                        this.Remove(connectableItemAggregation);
                    }
                }
            }

            // This is raised even when the receiver's disconnect result is a failure, because the
            // controller state has already been cleared.
            this.ConnectedItemChanged?.Invoke(this, new ConnectedItemChangedEventArgs(null, false));

            return result;
        }

        /// <summary>
        /// Try to register to a stream to be notified in case it goes unavailable
        /// </summary>
        /// <param name="id">The stream identifier.</param>
        public bool RegisterStreamedInputChanged(StreamId id, EventHandler<StreamedVideoInputChangedEventArgs> handler)
        {
            if (id?.IsValid() != true)
            {
                return false;
            }

            // find streamedItem by uuid
            ConnectableItem item = null;
            lock (this.collectionSyncLock)
            {
                this.connectableItemsById.TryGetValue(id.Uuid, out item);
            }

            if (item is ConnectableItemTransmitter connectableItemTransmitter)
            {
                // this item is in the grid/list, lets add new strategy to it
                connectableItemTransmitter.RegisterStreamedInputChanged(id, handler);
                return true;
            }
            return false;
        }

        /// <summary>
        ///  Unregister for a stream to be notified in case it does not correspond to hydra connection anymore
        /// </summary>
        /// <param name="ids">The stream identifiers.</param>
        public void UnregisterStreamedInputsChanged(IEnumerable<StreamId> ids, EventHandler<StreamedVideoInputChangedEventArgs> handler)
        {
            foreach (var id in ids)
            {
                this.UnregisterStreamedInputChanged(id, handler);
            }
        }

        public void UnregisterStreamedInputChanged(StreamId id, EventHandler<StreamedVideoInputChangedEventArgs> handler)
        {
            if (id?.IsValid() != true)
            {
                return;
            }

            // find streamedItem by uuid
            ConnectableItem item = null;
            lock (this.collectionSyncLock)
            {
                this.connectableItemsById.TryGetValue(id.Uuid, out item);
            }

            if (item is ConnectableItemTransmitter transmitterItem)
            {
                transmitterItem.UnregisterStreamedInputChanged(id, handler);
            }
        }

        /// <summary>
        /// Check if that name is available for use.
        /// </summary>
        /// <param name="name">The connection name to check.</param>
        /// <returns>true if this name is still not in use, false otherwise.</returns>
        public bool IsNameAvailable(string name)
        {
            lock (this.collectionSyncLock)
            {
                return !this.connectableItemsById.Any(i => i.Value.ItemInfo.Name == name);
            }
        }

        internal bool IsCurrentAggregationValidForSeamlessMouseOrMonoDevice(Dictionary<RxDisplayOutputId, DisplayOutputLayout> displayOutputLayoutById)
        {
            return true;
        }

        internal Result IsConnectionMappingValidForConnection(ConnectionMapping connectionMapping)
        {
            if (connectionMapping?.DisplayOutputLayoutById == null)
            {
                return new Result(ResultValue.ParameterIsNull, nameof(this.IsConnectionMappingValidForConnection), nameof(connectionMapping));
            }

            var commonInformation = this.latestCommonInformation;
            // Dual units forbid FourSubTiles on every output. Other units allow it only on the
            // main outputs, so an aux output with FourSubTiles is rejected.
            var isFourSubTilesAllowedOnAnyOutput = commonInformation.DetailedDeviceType.IsDual() ? false : true;

            var mappedOutputIds = connectionMapping.DisplayOutputLayoutById.Where(dl => dl.Value?.Layout == DisplayOutputLayoutType.FourSubTiles).Select(dl => dl.Key).ToArray();
            var mappedOutputsCount = mappedOutputIds.Length;
            if (!isFourSubTilesAllowedOnAnyOutput)
            {
                if (mappedOutputsCount != 0)
                {
                    return new Result(ResultValue.ConnectionAlgorithmInvalidForConnection, nameof(this.IsConnectionMappingValidForConnection), $"{nameof(DisplayOutputLayoutType)} {DisplayOutputLayoutType.FourSubTiles} not allowed on dual unit.");
                }
            }
            else
            {
                foreach (var mappedOutput in mappedOutputIds)
                {
                    if ((mappedOutput == RxDisplayOutputId.PrimaryAux && (connectionMapping.DisplayOutputLayoutById[mappedOutput].Layout == DisplayOutputLayoutType.FourSubTiles))
                        || (mappedOutput == RxDisplayOutputId.SecondaryAux && (connectionMapping.DisplayOutputLayoutById[mappedOutput].Layout == DisplayOutputLayoutType.FourSubTiles)))
                    {
                        return new Result(ResultValue.ConnectionAlgorithmInvalidForConnection, nameof(this.IsConnectionMappingValidForConnection), $"{nameof(DisplayOutputLayoutType)} {DisplayOutputLayoutType.FourSubTiles} allowed only on {RxDisplayOutputId.PrimaryMain} and {RxDisplayOutputId.SecondaryMain}.");
                    }
                }
            }

            return Result.OperationOk;
        }

        /// <summary>
        /// event occurs when the receiver settings is getting modified.
        /// </summary>
        private void Receiver_ReceiverSettingsChanged(object sender, EventArgs<RxSettings> e)
        {
            this.latestReceiverSettings = e.Value;

            this.CreateTransmittersByKeyCombination();

            var updated = this.CreateReceiverConnectionSettings();
            // New connection settings trigger fresh snapshots. Update then sees the changed
            // settings and rebuilds the connection.
            if (updated)
            {
                // request tx snapshot update to let the method ConnectionsController.Update completes the update operation, by calling again UpdateConnection method
                this.RequestSnapshotUpdateForConnectedItem();
            }
        }

        /// <summary>
        /// event occurs when the receiver settings is getting modified.
        /// </summary>
        private void Receiver_CommonSettingsChanged(object sender, AppAndDevice.EventArgs<CommonSettings> e)
        {
            this.latestCommonSettings = e.Value;
            var updated = this.CreateReceiverConnectionSettings();
            if (updated)
            {
                // request tx snapshot update to let the method ConnectionsController.Update completes the update operation, by calling again UpdateConnection method
                this.RequestSnapshotUpdateForConnectedItem();
            }
        }

        /// <summary>
        /// event occurs when the receiver received new common information from device.
        /// </summary>
        private void Receiver_CommonInformationChanged(object sender, AppAndDevice.EventArgs<CommonInformation> e)
        {
            this.latestCommonInformation = e.Value;
            var updated = this.CreateIODictionary();
            if (updated)
            {
                // request tx snapshot update to let the method ConnectionsController.Update completes the update operation, by calling again UpdateConnection method
                this.RequestSnapshotUpdateForConnectedItem();
            }
        }

        private void Receiver_UserHasLoggedOut(object sender, UserIsLoggingOutEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.UserName))
            {
                Log.InfoRaw($"[Audit] User {e.UserName}{(e.ManualLogout ? string.Empty : " was automatically")} logged out.");
            }

            // raw disconnecting will force the connected timer to not allow the disconnected item to be connected back -> we must not ungrab the item connected
            // but regardless, the overall disconnect is needed, and the raw disconnection that is to come will reactivate the correct settings for the unlogged  user
            this.Disconnect(suspendConnection: false, userHasLoggedOut: true);

            // force the remove of volatiles items & configuration
            this.RemoveAllAggregationConfigurations();
        }

        private void Receiver_UserHasLoggedOn(object sender, UserIsLoggedOnEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(e.UserName))
            {
                // Save last logged on user, or guest mode default user, needed only in connect,  restore & disconnect so we write it here only (not stored in model)
                string userhomedir = string.Format(@"/rw/config/Users/{0}", e.UserName);
                this.currentUserState = (userName: e.UserName, isAutomaticLogon: e.IsAutomaticLogon, userHomeDirectory: userhomedir);
                // The restore only loads the uuid. The actual connection happens in
                // AutoConnectItem on a later snapshot, when nothing is connected and no reference
                // is grabbed.
                if (e.AutoReconnect)
                {
                    // connection to the last used recorded item (tx served by receiver) will take place
                    this.RestoreUserConnectedItem();
                }
            }
        }

        private void OnItemUpdated(object sender, ConnectableItemChangedEventArgs e)
        {
            ListStoreItemChanged?.Invoke(this, e);
        }

        private void OnConnectionChanged(object sender, EventArgs e)
        {
            IConnectableItem connectedItem = this.ConnectedItem;

            // if the sender is actually the item we are connected to, we must update the connection
            ConnectableItem connectable = sender as ConnectableItem;
            // Only the connected item's own changes rebuild the connection. Other items' signals
            // are ignored.
            if (connectedItem != null && connectedItem == connectable)
            {
                this.UpdateConnection(connectedItem);
            }
        }

        private ConnectableItemAggregation Add(string name, ConnectionMapping connectionMapping, KeyCombination keyCombination, bool isVolatile, string uuid, bool mappingMismatch)
        {
            bool isValidForCurrentMonoOrSeamlessTx = this.IsCurrentAggregationValidForSeamlessMouseOrMonoDevice(connectionMapping.DisplayOutputLayoutById);
            ConnectableItemAggregation item = new ConnectableItemAggregation(name, connectionMapping, keyCombination, isVolatile, isValidForCurrentMonoOrSeamlessTx, uuid, mappingMismatch, this.receiver.IsPointToPointModeEnabled);

            // Known transmitters are attached before the duplicate check. If the uuid already
            // exists, this new item is returned nowhere and is dropped.
            this.AddKnownTransmitters(item);

            ConnectableItemChangedEventArgs args;

            lock (this.collectionSyncLock)
            {
                this.connectableItemsById.TryGetValue(item.Uuid, out ConnectableItem existentConnectableItem);
                if (existentConnectableItem == null)
                {
                    this.connectableItemsById.Add(item.Uuid, item);
                }
                else
                {
                    // This aggregation is already known.
                    return existentConnectableItem as ConnectableItemAggregation;
                }
            }

            // An aggregation with no transmitters gets its info state from its details, because no
            // transmitter update will ever set it.
            if (item.UsedTransmitters.Count == 0)
            {
                (item.ItemInfo as ListStoreItemInfoAggregation).Update((item.ItemDetails as ListStoreItemDetailsAggregation).IsDynamicPresentAndNotAffected);
            }

            args = new ConnectableItemChangedEventArgs(item, ConnectableItemChangeType.Added)
            {
                Info = item.ItemInfo.DeepClone() as ListStoreItemInfoAggregation,
                Details = item.ItemDetails.DeepClone() as ListStoreItemDetailsAggregation,
                OutputPreviewByIds = new Dictionary<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail>(4),
            };

            foreach (var outputIndexAndThumbnailPairs in item.DisplayOutputThumbnailByOutputId)
            {
                args.OutputPreviewByIds[outputIndexAndThumbnailPairs.Key] = outputIndexAndThumbnailPairs.Value?.DeepClone() as ListStoreItemDisplayOutputThumbnailAggregation;
            }

            item.ItemUpdated.Register(this.OnItemUpdated);
            item.ConnectionChanged.Register(this.OnConnectionChanged);
            ListStoreItemChanged?.Invoke(this, args);

            return item;
        }

        private void AddKnownTransmitters(ConnectableItemAggregation item)
        {
            // Make sure we have got the latest TX in our connectable item.
            if (item == null)
            {
                return;
            }

            foreach (string uuid in item.UsedTransmitters)
            {
                ConnectableItem connectableItem = null;
                lock (this.collectionSyncLock)
                {
                    // Unknown transmitter uuids are skipped. They are linked later by
                    // AggregationUpdate or the next Add.
                    if (!this.connectableItemsById.TryGetValue(uuid, out connectableItem))
                    {
                        continue;
                    }
                }

                if (connectableItem != null)
                {
                    item.AddKnownTransmitter(connectableItem as ConnectableItemTransmitter);
                }
            }
        }

        /// <summary>
        /// Forced connection to the item when some update occur in its connection settings and we need to restore it.
        /// </summary>
        /// <param name="connectedItem">The connected connectable item.</param>
        private void UpdateConnection(IConnectableItem connectedItem, (Connection connection, ulong receiverRevision, ulong transmitterRevision, ReceiverConnectionSettings connectionSettings) tupleUpdatedConnection = default)
        {
            lock (this.operationSyncLock)
            {
                // Clearing this switches Update back to revision comparison for later snapshots.
                this.possibleOutdatedConnection = null;

                Connection connection;
                ulong receiverRevision;
                ulong transmitterRevision;
                ReceiverConnectionSettings receiverConnectionSettings;

                // We are updating with a full new connection
                if (tupleUpdatedConnection == default)
                {
                    var (digitalOutputRevision, digitalOutputsMapByIndex) = this.tupleDigitalOutputInformation;
                    var (audioInputRevision, audioInputsMapByIndex) = this.tupleAudioInputInformation;
                    receiverConnectionSettings = this.latestReceiverConnectionSettings;
                    connection = (connectedItem as ConnectableItem).CreateConnection(digitalOutputsMapByIndex, audioInputsMapByIndex, receiverConnectionSettings);
                    receiverRevision = digitalOutputRevision;
                    transmitterRevision = audioInputRevision;
                }
                // Specifc connection has been prebuild in the Update function
                else
                {
                    connection = tupleUpdatedConnection.connection;
                    receiverRevision = tupleUpdatedConnection.receiverRevision;
                    transmitterRevision = tupleUpdatedConnection.transmitterRevision;
                    receiverConnectionSettings = tupleUpdatedConnection.connectionSettings;
                }

                this.receiver.Update(connection);

                this.tupleConnectionReceiverParameters = (receiverRevision: receiverRevision, transmitterRevision: transmitterRevision, connectionSettings: receiverConnectionSettings);
            }
        }      

        private void RequestSnapshotUpdateForConnectedItem()
        {
            // Get connected item
            // pseudo lock the multithreaded access to ConnectItem
            IConnectableItem connectedIItem = this.ConnectedItem;
            ConnectableItem connectedItem = connectedIItem as ConnectableItem;

            // Can only be a connectable item targeted, or a connected aggregation.
            if (connectedItem != null)
            {
                // For an aggregation, a snapshot is requested for every transmitter it uses, so
                // Update can run for each.
                List<string> uuids = new List<string>();
                ConnectableItemTransmitter connectedItemTransmitter = connectedItem as ConnectableItemTransmitter;
                if (connectedItemTransmitter != null)
                {
                    uuids.Add(connectedItemTransmitter.Uuid);
                }
                else
                {
                    ConnectableItemAggregation connectedItemAggregation = connectedItem as ConnectableItemAggregation;
                    if (connectedItemAggregation != null)
                    {
                        uuids.AddRange(connectedItemAggregation.UsedTransmitters);
                    }
                }

                foreach (var uuid in uuids)
                {
                    this.receiver.TransmitterMonitor?.RequestImmediateSnapshot(uuid);
                }
            }
        }

        private void CreateTransmittersByKeyCombination()
        {
            Dictionary<KeyCombination, string> newTransmitterUuidsByKeyCombination = new Dictionary<KeyCombination, string>(11);

            var receiverSettings = this.latestReceiverSettings;
            var hotkeys = receiverSettings?.HotKeys?.TransmitterInvokesByUuid;
            // This throws if receiver settings or the hotkey map is null, because only the lookup
            // is null-conditional. Init and settings changes therefore need a non-null hotkey map.
            foreach (var hotkeyPair in hotkeys)
            {
                if (hotkeyPair.Value != null && hotkeyPair.Value != KeyCombination.None)
                {
                    // When two transmitters share a combination, the later one in enumeration
                    // order wins.
                    newTransmitterUuidsByKeyCombination[hotkeyPair.Value] = hotkeyPair.Key;
                }
            }

            // The whole map is swapped in one assignment, so Connect(KeyCombination) reads either
            // the old map or the new one, never a partial one.
            this.transmitterUuidsByKeyCombination = newTransmitterUuidsByKeyCombination;
        }

        private bool CreateIODictionary()
        {
            bool retVal = false;
            SortedList<int, OutputInformation> outputByIndex = new SortedList<int, OutputInformation>(4);

            // Only outputs whose AVSupport includes the Video flag are indexed by PortIndex. A
            // duplicate PortIndex keeps the last one.
            OutputInformation[] currentOutputs = this.latestCommonInformation.OutputsInformation.Where(c => c.AVSupport.HasFlag(AVCombination.Video)).ToArray();

            foreach (var output in currentOutputs.ToArray())
            {
                outputByIndex[output.PortIndex] = output;
            }

            // revision 0 together with a null list marks the first call from Init. That call
            // always starts at revision 1 and reports a change.
            if (this.tupleDigitalOutputInformation.revision != 0 || this.tupleDigitalOutputInformation.outputByIndex != null)
            {
                // SequenceEqual on SortedList compares the key/value pairs in key order. The
                // values are compared with their own Equals, so the revision rises only when an
                // index or output entry differs. For example, revision 3 becomes 4.
                if (!outputByIndex.SequenceEqual(this.tupleDigitalOutputInformation.outputByIndex))
                {
                    this.tupleDigitalOutputInformation = (revision: this.tupleDigitalOutputInformation.revision + 1, outputByIndex: outputByIndex);
                    retVal = true;
                }
            }
            else
            {
                this.tupleDigitalOutputInformation = (revision: 1ul, outputByIndex: outputByIndex);
                retVal = true;
            }

            SortedList<int, AudioInputInformation> audioInputByIndex = new SortedList<int, AudioInputInformation>(2);

            // Audio inputs must be exactly Audio. An input that also carries video is excluded.
            InputInformation[] currentAudioInputsInfo = this.latestCommonInformation.InputsInformation.Where(c => c.AVSupport == AVCombination.Audio).ToArray();

            foreach (var inputInfo in currentAudioInputsInfo.ToArray())
            {
                audioInputByIndex[inputInfo.PortIndex] = inputInfo.Audio;
            }

            if (this.tupleAudioInputInformation.revision != 0 || this.tupleAudioInputInformation.audioInputByIndex != null)
            {
                if (!audioInputByIndex.SequenceEqual(this.tupleAudioInputInformation.audioInputByIndex))
                {
                    this.tupleAudioInputInformation = (revision: this.tupleAudioInputInformation.revision + 1, audioInputByIndex: audioInputByIndex);
                    retVal = true;
                }
            }
            else
            {
                this.tupleAudioInputInformation = (revision: 1ul, audioInputByIndex: audioInputByIndex);
                retVal = true;
            }

            return retVal;
        }

        private bool CreateReceiverConnectionSettings()
        {
            var settings = this.latestReceiverSettings;
            var common = this.latestCommonSettings;

            ReceiverConnectionSettings connectionSettings = new ReceiverConnectionSettings(
                settings.UnmappedDisplayOutputBehaviour,
                settings.DisableOSDAudioConfiguration,
                settings.AudioBackChannel,
                settings.AudioBackChannelDestination,
                settings.HeadphoneAudioSource,
                settings.LineoutAudioSource,
                settings.Rs232,
                common.EthernetInterface?.InterfaceID,
                settings.HotKeys.UseHotkeysToSwitchUsbFocus);

            // This uses the != operator of ReceiverConnectionSettings. A true result makes the
            // callers request fresh snapshots, so Update can rebuild the connection.
            if (this.latestReceiverConnectionSettings != connectionSettings)
            {
                this.latestReceiverConnectionSettings = connectionSettings;
                return true;
            }

            return false;
        }

        private void AutoConnectItem(bool isPointToPointModeEnabled)
        {
            // Without a connected item, the grabbed reference and point-to-point mode take
            // priority. The user's restored item is tried only when neither applies.
            if (this.ConnectedItem == null)
            {
                ConnectableItem itemToReconnect = null;
                string p2pUsedTransmitterUuid = string.Empty;
                if (!string.IsNullOrWhiteSpace(this.uuidToReconnectPhysicalEthernetInterfaceChanged) || isPointToPointModeEnabled)
                {
                    lock (this.collectionSyncLock)
                    {
                        // When uuidToReconnectPhysicalEthernetInterfaceChanged is empty, the
                        // lookup uses the empty string as the key. It can only succeed if an item
                        // is stored under that key, so in point-to-point mode it normally falls
                        // through to the first item.
                        if (!this.connectableItemsById.TryGetValue(this.uuidToReconnectPhysicalEthernetInterfaceChanged, out itemToReconnect))
                        {
                            if (isPointToPointModeEnabled)
                            {
                                // No reference to reconnect to: if point to point mode, automatically connect to the first item in the list, if present
                                itemToReconnect = this.connectableItemsById.Values.FirstOrDefault();
                            }
                        }
                    }

                    // If point to point mode is enabled, check if paired tx is out of subnet and correctly reboot it if possible, so connection can go through.
                    if (isPointToPointModeEnabled)
                    {
                        // Only the first transmitter's parameters are used. For an aggregation,
                        // the other transmitters are not checked here.
                        var connectionParameters = itemToReconnect?.GetTransmitterConnectionParametersByUuids().FirstOrDefault().Value;
                        if (connectionParameters != null && itemToReconnect.ItemInfo.IsConnectable)
                        {
                            // These are the only two transmitter addresses that trigger the reboot
                            // request. Any other address clears itemToReconnect, so point-to-point
                            // auto connection never targets an item at an address outside this
                            // pair.
                            if (connectionParameters.Address == "10.0.0.102"
                                || connectionParameters.Address == "10.0.0.100")
                            {
                                // Request a reboot by setting same time as the one in RX, so TX will correctly reboot
                                _ = Task.Run(async () =>
                                {
                                    await UnitAccess.Instance.SV2Controller.SetTimeAsync(connectionParameters.Uuid, new Uri("https://" + connectionParameters.Address), new SystemTime(DateTime.UtcNow), CancellationToken.None);
                                });
                                p2pUsedTransmitterUuid = connectionParameters.Uuid;
                            }
                            else
                            {
                                itemToReconnect = null;
                            }
                        }
                        else
                        {
                            itemToReconnect = null;
                        }
                    }

                    if (itemToReconnect != null)
                    {   // Found properly, try to reconnect, needed item to reconnect has to be existing, so will be true if item is in the list, and reconnection will be done if item is connected (avoid reconnection to selected item with erroneous address)
                        // The third argument passes isPointToPointModeEnabled as isAutoConnection.
                        // A point-to-point reconnection is therefore reported to
                        // ConnectedItemChanged as automatic, and a grabbed-reference reconnection
                        // outside that mode is not.
                        bool connectionOk = this.Connect(itemToReconnect, false, isPointToPointModeEnabled);
                        if (connectionOk && isPointToPointModeEnabled)
                        {
                            // In point to point mode only, send the receiver mirror settings to the transmitter
                            this.receiver.UpdateTxMirrorSettings(p2pUsedTransmitterUuid, this.receiver.GetMirrorSettingsClone());
                        }
                    }
                }
                else if (!string.IsNullOrWhiteSpace(this.userRestoredConnectedItemUuid))
                {
                    // reconnect to what user connected
                    lock (this.collectionSyncLock)
                    {
                        this.connectableItemsById.TryGetValue(this.userRestoredConnectedItemUuid, out itemToReconnect);
                    }

                    if (itemToReconnect != null && itemToReconnect.ItemInfo.IsConnectable)
                    {
                        this.Connect(itemToReconnect, isAutoConnection: true);
                    }
                }
            }
        }

        private void LanguageHelper_LanguageChanged(object sender, EventArgs e)
        {
            // Only later volatile connections use the new name. An existing volatile item keeps
            // the name it was created with.
            this.volatileConnectionName = StringHelper.LoadString("VolatileConnectionName");
        }

        private void SaveUserConnectedItem()
        {
            var (userName, isAutomaticLogon, userHomeDirectory) = this.currentUserState;
            // An entirely default user state means no logon has been seen yet, so nothing is
            // saved.
            if (userName == null && !isAutomaticLogon && userHomeDirectory == null)
            {
                // means we are on server however, it is not the good way to get out of this situation
                // as a matter of fact, the BaseController must still be debugged like so
                return;
            }

            // userHomeDirectory is supposed to be a variable related to person
            if (!string.IsNullOrWhiteSpace(this.currentUserState.userHomeDirectory))
            {
                // will come from the item list (preview in model receiver)
                ConnectableItem item = this.ConnectedItem as ConnectableItem;
                if (item != null)
                {
                    try
                    {
                        if (!Directory.Exists(this.currentUserState.userHomeDirectory))
                        {
                            Directory.CreateDirectory(this.currentUserState.userHomeDirectory);
                        }

                        // The file holds only the connected item's uuid. RestoreUserConnectedItem
                        // reads its first line back.
                        File.WriteAllText(Path.Combine(this.currentUserState.userHomeDirectory, UserConnectedItemToRestoreFileName), item.Uuid);
                    }
                    catch (Exception ex) when (ex is IOException || ex is SecurityException)
                    {
                        Log.Error("Unable to write file " + this.currentUserState.userHomeDirectory, ex);
                    }
                }
            }
        }

        private void RestoreUserConnectedItem()
        {
            var (userName, isAutomaticLogon, userHomeDirectory) = this.currentUserState;
            if (userName == null && !isAutomaticLogon && userHomeDirectory == null)
            {
                // means we are on server however, it is not the good way to get out of this situation
                // as a matter of fact, the BaseController must still be debugged like so
                return;
            }

            var filepath = Path.Combine(this.currentUserState.userHomeDirectory, UserConnectedItemToRestoreFileName);

            // With remote-only transmitter selection, a saved item is neither restored nor
            // cleared.
            if (!this.latestReceiverSettings.RemoteTransmitterSelectionOnly && File.Exists(filepath))
            {
                try
                {
                    var content = File.ReadAllLines(filepath);
                    if (content != null && content.Length > 0)
                    {
                        this.userRestoredConnectedItemUuid = content[0].Trim();
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is SecurityException)
                {
                    Log.Error("Unable to read file " + this.currentUserState.userHomeDirectory, ex);
                }
            }
        }

        private void ClearUserConnectedItem()
        {
            // Before any logon, userHomeDirectory is null and there is no file to clear.
            // Disconnect calls this path.
            if (this.currentUserState.userHomeDirectory == null)
            {
                return;
            }

            var filepath = Path.Combine(this.currentUserState.userHomeDirectory, UserConnectedItemToRestoreFileName);

            if (!this.latestReceiverSettings.RemoteTransmitterSelectionOnly && File.Exists(filepath))
            {
                try
                {
                    // The in-memory uuid is reset only when the file exists and the remote-only
                    // setting is off.
                    this.userRestoredConnectedItemUuid = null;
                    File.Delete(filepath);
                }
                catch (Exception ex) when (ex is IOException || ex is SecurityException)
                {
                    Log.Error("Unable to delete file " + this.currentUserState.userHomeDirectory, ex);
                }
            }
        }

        private void TransmitterMonitor_P2PSnapshotOfTXOutOfSubnetChanged(object sender, EventArgs e)
        {
            var txSnapshotOfTXOutOfSubnet = this.receiver.TransmitterMonitor.P2PSnapshotfTXOutOfSubnet;
            if (this.receiver.IsPointToPointModeEnabled)
            {
                // The reboot is requested only when firmware revisions match and the transmitter
                // is at that exact address. The user is informed only when the reboot request
                // succeeds.
                if (this.latestCommonInformation.FirmwareRevision == txSnapshotOfTXOutOfSubnet?.Context?.CommonInformation?.FirmwareRevision
                    && this.receiver.TransmitterMonitor.P2PAddressOfTXOutOfSubnet == "169.0.0.1"
                    && this.receiver.RebootConnectedTxInPointToPoint(txSnapshotOfTXOutOfSubnet.Uuid))
                {
                    this.receiver.InformUserRebootDoneOnTx();
                }
            }
        }
    }
}
