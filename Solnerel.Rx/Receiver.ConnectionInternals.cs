/*
 * Runs the receiver's connection lifecycle and reacts to network, bonding and settings events.
 * Connect, switch, update and disconnect each first pass IsConnectionRequirementValid. They then
 * build complete parameters and drive the media, USB and RS232 controllers, set or clear the
 * shared currentConnection, and finish by writing the connection file and publishing receiver
 * information. Network loss, IP restarts and bonding changes tear down pre-connections, dedicated
 * net channels and keep-alives, or suspend the media controller. On-screen local settings changes
 * reach the media controller, the stored local settings and the common information, and a one-shot
 * timer saves them after the last change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Solnerel.Device;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using KVM.Types;
using KVMClient;
using Nito.AsyncEx;
using NLog;
using ServiceStack;
using ServiceStack.OrmLite;
using Utilities.Device;
using Solnerel.KeepAlive;

namespace Solnerel.Rx
{
    /// <summary>
    /// Contain resources that will be disposed by base class.
    /// </summary>
    public partial class Receiver : Extio3Device, IWebControllerReceiver, IDisposable
    {
        /// <summary>
        /// Adds the fiber SFP component to every unit. A PCB number starting with "7517" also gains
        /// the main video and audio components, and any other PCB number sets IsAppliance to false.
        /// The "7517" branch leaves IsAppliance unchanged.
        /// </summary>
        protected override void CompleteCommonInformation()
        {
            // has fiber SFP module
            CommonInformation.Components |= UnitComponents.FiberSFP;
            if (CommonInformation.PCBNumber.StartsWith("7517"))
            {
                CommonInformation.Components |= UnitComponents.MainVideo |
                                                UnitComponents.VideoAudioReceiverComponent |
                                                UnitComponents.VideoAudioTransmitterComponent;
            }
            else
            {
                CommonInformation.IsAppliance = false;
            }

            // Starts from zero, so the final type holds only one version flag plus the TypeE and
            // TypeS flags ORed in below.
            DetailedDeviceType detailedDeviceType = 0;
            // HasFlag is true only when every bit of AudioAndVideo is set, so outputs with only
            // audio or only video are not counted.
            int numberOfVideoOutputPortWithAudio =
                CommonInformation.OutputsInformation.Count(oi => oi.AVSupport.HasFlag(AVCombination.AudioAndVideo));
            // Example: four video outputs with audio give RX_Version2, two give RX_Version1; the
            // threshold is strictly more than two.
            detailedDeviceType |= numberOfVideoOutputPortWithAudio > 2
                ? DetailedDeviceType.RX_Version2
                : DetailedDeviceType.RX_Version1;
            detailedDeviceType |= DetailedDeviceType.RX_TypeE;
            detailedDeviceType |= DetailedDeviceType.RX_TypeS;
            CommonInformation.DetailedDeviceType = detailedDeviceType;
        }

        /// <summary>
        /// The watch is disposed when the method returns, so it spans the whole restart. Nothing
        /// happens until the receiver is initialized.
        /// </summary>
        protected override void RestartModulesIP(bool interfaceIdChanged, bool fromFailSecure = false)
        {
            using var _ = new IntervalWatch("", true);
            if (isReceiverInitialized)
            {
                // Called before Disconnect, so it runs while the current connection is still in
                // place.
                ConnectionsController.GrabConnectedReference();
                ConnectionsController.Disconnect(true, false, fromFailSecure);
                // A changed interface tears down pre-connections and restarts the monitor. The
                // same interface with a new IP only disposes the open clients.
                if (interfaceIdChanged)
                {
                    TearDownAllPreConnections();
                    RestartMonitor();
                }
                else
                {
                    //we're coming from just a different IP on the same card.
                    //we need to close all previously open clients
                    //Strictly spoken, we don't need to close the latency stream as its task is to check the stream performance
                    //and close it if needed. However, it might take some time until it realizes the closing, and until this
                    //time it might move us into not permitted bands. Therefore we close it explicitly.
                    UnitAccess.Instance.DisposeClients();
                }

                lock (dedicatedNetChannelSyncLock)
                {
                    // The keys are copied to a list first, so the loop does not iterate the live
                    // key collection if destroying a channel changes the dictionary.
                    foreach (string uuid in netChannelByUuid.Keys.ToList())
                    {
                        DestroyDedicatedNetChannelInternal(uuid);
                    }
                }

                // All uuid-to-address entries are dropped, then this unit's serial number is
                // registered again with the unspecified IPv4 address.
                UuidAddressInterdependencyController.RemoveAll();
                UuidAddressInterdependencyController.Update(CommonInformation.SerialNumber,
                    IPAddressEx.Parse("0.0.0.0"));
            }
        }

        /// <summary>
        /// Cleans the bonding targets and grabs the connected reference, but does not disconnect
        /// the current connection.
        /// </summary>
        protected override void OnBondingInterfaceDown()
        {
            CleanBondingTargets();
            ConnectionsController.GrabConnectedReference();
        }

        protected override void OnEthernetInterfaceChanged()
        {
            // On network loss, keep-alives stop and pre-connections are torn down. The monitor is
            // deactivated with a blocking Wait, and the media controller is suspended rather than
            // disconnected, so currentConnection is kept for when the network returns.
            if (!IsNetworkDetected)
            {
                Log.Debug("No more network...");
                //If an accidental unplug of one device happened, we require to disconnect the connected one since the network broadcast will not reach this device anymore
                //We suspend the controller in order not to lose the actual connection. It will be taken into account when the network connection comes back
                keepAliveController.StopAllKeepAliveInstances();
                TearDownAllPreConnections();
                TransmitterMonitor?.DeactivateAsync().Wait();
                mediaController?.SuspendConnection(ConnectionState.SuspendedUnavailableNetwork);
            }
            else
            {
                Log.Debug("Network is back...");
                // Subnet information is pushed before activation, so the monitor restarts with the
                // current interface address and netmask; the null-conditional operators pass null
                // when settings are absent.
                TransmitterMonitor?.UpdateSubnetInformation(IsPointToPointModeEnabled, IsPointToPointModeEnabled,
                    CommonSettings?.EthernetInterface?.Ipv4Address, CommonSettings?.EthernetInterface?.Ipv4NetMask);
                TransmitterMonitor?.ActivateAsync().Wait();
            }
        }

        /// <summary>
        /// Reapplies the RS232 state for the current connection under operationSyncLock, so it
        /// cannot interleave with other code holding that lock.
        /// </summary>
        private void RS232Controller_SettingsChanged(object sender, EventArgs e)
        {
            using var _ = new IntervalWatch();
            lock (operationSyncLock)
            {
                ConformToRS232State(currentConnection);
            }
        }

        private void OnSourceControllerConnectedItemChanged(object sender, ConnectedItemChangedEventArgs e)
        {
            // Only connection changes made automatically hide the OSD, and only when the OSD was
            // not opened with the hotkey.
            if (e.AutomaticConnection && !isOsdShownWithHotKey)
                HideOSD();
        }

        private bool IsKnownToBeLost(string uuid)
        {
            // The field is read once into a local, so replacing the dictionary concurrently cannot
            // change which instance this lookup uses; a uuid absent from it counts as lost.
            var snapshot = presentTransmitterIpAddressAndIPv4ModeByUuids;
            return !snapshot.ContainsKey(uuid);
        }

        /// <summary>
        /// Verify if minimum requirements for establishing connection are met.
        /// </summary>
        private AggregateResult IsConnectionRequirementValid(Connection connection)
        {
            // The checks run in order and the first failure is returned. Missing controllers and
            // no network give InternalError, while a null connection, mapping or EDID mapping
            // gives ArgumentError.
            if (UsbController == null)
            {
                return new AggregateResult(ResultValue.InternalError, nameof(IsConnectionRequirementValid), "USB controller is null");
            }

            if (mediaController == null)
            {
                return new AggregateResult(ResultValue.InternalError, nameof(IsConnectionRequirementValid), "A/V controller is null");
            }

            if (connection == null)
            {
                return new AggregateResult(ResultValue.ArgumentError, nameof(IsConnectionRequirementValid), "Connection is null");
            }

            if (connection.Mapping == null)
            {
                return new AggregateResult(ResultValue.ArgumentError, nameof(IsConnectionRequirementValid), "Connection mapping is null");
            }

            if (connection.EdidsMapping == null)
            {
                return new AggregateResult(ResultValue.ArgumentError, nameof(IsConnectionRequirementValid), "Connection edid mapping is null");
            }

            if (!IsNetworkDetected)
            {
                return new AggregateResult(ResultValue.InternalError, nameof(IsConnectionRequirementValid), "Connection impossible without network.");
            }

            return new AggregateResult(ResultValue.Success, nameof(IsConnectionRequirementValid));
        }

        private void SaveLocalSettingsTimerCallback(object state)
        {
            // The timer is disabled first, so one burst of changes produces a single save. For
            // example, three changes in quick succession each re-arm the timer, and only one save
            // runs one interval after the last change.
            saveLocalSettingsTimer.Change(Timeout.Infinite, Timeout.Infinite);

            FileManager.Save(GetLocalSettings());
        }

        private void LocalSettingsChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // The -1 values mean "not set". The three flags below pick which common-information
            // update runs after the switch.
            int changedIndex = -1;
            int changedLevel = -1;
            int changedLevelForHardware = -1;
            bool changedMute = false;

            bool isOutputModified = false;
            bool isInputModified = false;
            bool isMuteModified = false;
            RxBackChannelAudioSource source = default(RxBackChannelAudioSource);

            bool needSendingNotification = false;

            switch (e.PropertyName)
            {
                // The hardware-scaled volume goes to the media controller, while the view-model
                // volume is stored in the local settings; both values are reported in the
                // notification.
                case nameof(LocalSettingsViewModel.HeadphoneVolume):
                    mediaController.SetAudioLevel(RxAnalogAudioOutputId.Headphone,
                        OSDViewModel.LocalSettingsViewModel.VolumeHeadphoneForHardware);
                    changedLevelForHardware = OSDViewModel.LocalSettingsViewModel.VolumeHeadphoneForHardware;
                    localSettings.AnalogAudioOutSettings.HeadphoneVolume = changedLevel =
                        OSDViewModel.LocalSettingsViewModel.HeadphoneVolume;
                    changedIndex = OSDViewModel.LocalSettingsViewModel.HeadphoneIndex;
                    isOutputModified = true;
                    needSendingNotification = true;
                    break;
                case nameof(LocalSettingsViewModel.LineOutVolume):
                    mediaController.SetAudioLevel(RxAnalogAudioOutputId.LineOut,
                        OSDViewModel.LocalSettingsViewModel.VolumeLineOutForHardware);
                    changedLevelForHardware = OSDViewModel.LocalSettingsViewModel.VolumeLineOutForHardware;
                    localSettings.AnalogAudioOutSettings.LineOutVolume = changedLevel =
                        OSDViewModel.LocalSettingsViewModel.LineOutVolume;
                    changedIndex = OSDViewModel.LocalSettingsViewModel.LineOutIndex;
                    isOutputModified = true;
                    needSendingNotification = true;
                    break;
                // Input gains leave isOutputModified false, so the notification falls through to
                // UpdateGainInputInformation. The hardware call is made under
                // receiverSettingsSyncLock.
                case nameof(LocalSettingsViewModel.LineInGain):
                    source = RxBackChannelAudioSource.LineInAudio;
                    changedIndex = OSDViewModel.LocalSettingsViewModel.LineInIndex;
                    lock (receiverSettingsSyncLock)
                    {
                        mediaController.SetAudioLevel(source, OSDViewModel.LocalSettingsViewModel.GainLineInForHardware);

                    }
                    changedLevelForHardware = OSDViewModel.LocalSettingsViewModel.GainLineInForHardware;
                    localSettings.AnalogAudioInSettings.LineInGain = changedLevel =
                        OSDViewModel.LocalSettingsViewModel.LineInGain;
                    needSendingNotification = true;
                    break;
                case nameof(LocalSettingsViewModel.MicrophoneGain):
                    source = RxBackChannelAudioSource.MicAudio;
                    changedIndex = OSDViewModel.LocalSettingsViewModel.MicrophoneIndex;
                    lock (receiverSettingsSyncLock)
                    {
                        mediaController.SetAudioLevel(source, OSDViewModel.LocalSettingsViewModel.GainMicrophoneForHardware);

                    }
                    changedLevelForHardware = OSDViewModel.LocalSettingsViewModel.GainMicrophoneForHardware;
                    localSettings.AnalogAudioInSettings.MicrophoneGain = changedLevel =
                        OSDViewModel.LocalSettingsViewModel.MicrophoneGain;
                    needSendingNotification = true;
                    break;
                // Setting both isMuteModified and isOutputModified makes UpdateMuteInformation
                // treat this mute as an output mute.
                case nameof(LocalSettingsViewModel.HeadphoneMute):
                    mediaController.Mute(RxAnalogAudioOutputId.Headphone,
                        OSDViewModel.LocalSettingsViewModel.HeadphoneMute);
                    localSettings.AnalogAudioOutSettings.HeadphoneMute =
                        changedMute = OSDViewModel.LocalSettingsViewModel.HeadphoneMute;
                    isMuteModified = isOutputModified = true;
                    changedIndex = OSDViewModel.LocalSettingsViewModel.HeadphoneIndex;
                    needSendingNotification = true;
                    break;
                case nameof(LocalSettingsViewModel.LineOutMute):
                    mediaController.Mute(RxAnalogAudioOutputId.LineOut,
                        OSDViewModel.LocalSettingsViewModel.LineOutMute);
                    localSettings.AnalogAudioOutSettings.LineOutMute =
                        changedMute = OSDViewModel.LocalSettingsViewModel.LineOutMute;
                    isMuteModified = isOutputModified = true;
                    changedIndex = OSDViewModel.LocalSettingsViewModel.LineOutIndex;
                    needSendingNotification = true;
                    break;
                // The hardware mute is applied only when the back channel carries line-in, alone
                // or together with the microphone. The setting is stored either way, and
                // isOutputModified stays false, so the mute is reported as an input mute.
                case nameof(LocalSettingsViewModel.LineInMute):
                    source = RxBackChannelAudioSource.LineInAudio;
                    changedIndex = OSDViewModel.LocalSettingsViewModel.LineInIndex;
                    lock (receiverSettingsSyncLock)
                    {
                        if (receiverSettings.AudioBackChannel == source ||
                            receiverSettings.AudioBackChannel == RxBackChannelAudioSource.MicAndLineInAudio)
                            mediaController.Mute(RxBackChannelAudioSource.LineInAudio,
                                OSDViewModel.LocalSettingsViewModel.LineInMute);

                    }
                    localSettings.AnalogAudioInSettings.LineInMute =
                        changedMute = OSDViewModel.LocalSettingsViewModel.LineInMute;
                    isMuteModified = true;
                    needSendingNotification = true;
                    break;
                // Mirrors the line-in case: the hardware mute depends on the current back-channel
                // source, and the stored setting does not.
                case nameof(LocalSettingsViewModel.MicrophoneMute):
                    source = RxBackChannelAudioSource.MicAudio;
                    changedIndex = OSDViewModel.LocalSettingsViewModel.MicrophoneIndex;
                    lock (receiverSettingsSyncLock)
                    {
                        if (receiverSettings.AudioBackChannel == source ||
                            receiverSettings.AudioBackChannel == RxBackChannelAudioSource.MicAndLineInAudio)
                            mediaController.Mute(RxBackChannelAudioSource.MicAudio,
                                OSDViewModel.LocalSettingsViewModel.MicrophoneMute);
                    }
                    localSettings.AnalogAudioInSettings.MicrophoneMute =
                        changedMute = OSDViewModel.LocalSettingsViewModel.MicrophoneMute;
                    isMuteModified = true;
                    needSendingNotification = true;
                    break;
                // Orientation changes update the hardware and the stored settings without a
                // common-information notification. Monitor1 to Monitor4 map to MonitorsSettings
                // indexes 0 to 3, so the list needs at least four entries for the fourth case.
                case nameof(LocalSettingsViewModel.Monitor1Orientation):
                    mediaController.SetOrientation(RxDisplayOutputId.Output1,
                        OSDViewModel.LocalSettingsViewModel.Monitor1Orientation);
                    localSettings.MonitorsSettings[0].Orientation =
                        OSDViewModel.LocalSettingsViewModel.Monitor1Orientation;
                    break;
                case nameof(LocalSettingsViewModel.Monitor2Orientation):
                    mediaController.SetOrientation(RxDisplayOutputId.Output2,
                        OSDViewModel.LocalSettingsViewModel.Monitor2Orientation);
                    localSettings.MonitorsSettings[1].Orientation =
                        OSDViewModel.LocalSettingsViewModel.Monitor2Orientation;
                    break;
                case nameof(LocalSettingsViewModel.Monitor3Orientation):
                    mediaController.SetOrientation(RxDisplayOutputId.Output3,
                        OSDViewModel.LocalSettingsViewModel.Monitor3Orientation);
                    localSettings.MonitorsSettings[2].Orientation =
                        OSDViewModel.LocalSettingsViewModel.Monitor3Orientation;
                    break;
                case nameof(LocalSettingsViewModel.Monitor4Orientation):
                    mediaController.SetOrientation(RxDisplayOutputId.Output4,
                        OSDViewModel.LocalSettingsViewModel.Monitor4Orientation);
                    localSettings.MonitorsSettings[3].Orientation =
                        OSDViewModel.LocalSettingsViewModel.Monitor4Orientation;
                    break;
            }

            // Common information is updated under its lock, and the change is reported only after
            // the lock is released.
            if (needSendingNotification)
            {
                lock (CommonInformationSyncLock)
                {
                    if (isMuteModified)
                        UpdateMuteInformation(changedMute, changedIndex, isOutputModified);
                    else if (isOutputModified)
                        UpdateVolumeOutputInformation(changedLevelForHardware, changedLevel, changedIndex);
                    else
                        UpdateGainInputInformation(changedLevelForHardware, changedLevel, changedIndex);
                }

                ReportCommonInfoChanged();
            }

            // Any property change, including names not handled above, restarts the save timer once
            // the receiver is initialized.
            if (isReceiverInitialized)
            {
                saveLocalSettingsTimer?.Change(saveLocalSettingsTimerInterval, saveLocalSettingsTimerInterval);
            }
        }

        /// <summary>
        /// Returns null when either argument is null or the front-end filter fails. For example,
        /// with ports {0,1,2}, used ports {0,2} and no EDID on port 2, only port 0's EDID is
        /// filtered, and only port 0 appears in the result.
        /// </summary>
        private Dictionary<int, OutputInformation> FilterEdids(EdidMapping edidMapping,
            Dictionary<int, OutputInformation> digitalOutputInformationByPortIndex)
        {
            using var _ = new IntervalWatch();
            if (digitalOutputInformationByPortIndex == null || edidMapping == null)
                return null;

            Dictionary<int, byte[]> edidByCardPortIndex = new Dictionary<int, byte[]>();
            foreach (var pair in digitalOutputInformationByPortIndex)
            {
                if (edidMapping.UsedVideoOutputPortIndexes.Contains(pair.Key) && pair.Value.Video.Edid != null)
                {
                    // The EDID is copied, so the filter works on separate arrays and the original
                    // output information keeps its bytes.
                    byte[] currentEdid = new byte[pair.Value.Video.Edid.Length];
                    pair.Value.Video.Edid.CopyTo(currentEdid, 0);
                    edidByCardPortIndex[pair.Key] = currentEdid;
                }
            }

            if (LowLevelFrontEnd.FilterEdids(edidByCardPortIndex, CommonInformation.DecodeBudget, out Dictionary<int,
                byte[]> filteredEdidByCardPortIndex))
            {
                Dictionary<int, OutputInformation> returnedValue = new Dictionary<int, OutputInformation>();
                foreach (var pair in filteredEdidByCardPortIndex)
                {
                    // Filtered ports with no entry in the input dictionary are skipped.
                    if (digitalOutputInformationByPortIndex.TryGetValue(pair.Key, out OutputInformation originalInfo))
                    {
                        // The original info is deep-cloned before its EDID is replaced. A null
                        // original, or a clone that is not an OutputInformation, is replaced by a
                        // new object with empty video information.
                        OutputInformation currentInfo = originalInfo?.DeepClone() as OutputInformation;
                        if (currentInfo == null)
                        {
                            currentInfo = new OutputInformation();
                            currentInfo.Video = new VideoOutputInformation();
                        }
                        
                        if(currentInfo.Video == null)
                            currentInfo.Video = new VideoOutputInformation();
                        currentInfo.Video.Edid = pair.Value;
                        returnedValue[pair.Key] = currentInfo;
                    }
                }

                return returnedValue;
            }

            return null;
        }

        /// <summary>
        /// If validation fails, the failed result is returned and nothing is touched. Otherwise the
        /// media controller connects before USB and RS232, and currentConnection is set before
        /// UpdateConnectedInformation, which reads it.
        /// </summary>
        private AggregateResult ConnectInternal(Connection connection)
        {
            using var _ = new IntervalWatch("", true);
            AggregateResult result = IsConnectionRequirementValid(connection); 
            // AggregateResult is used directly as the condition, so only a successful validation
            // proceeds.
            if (result)
            {
                CompleteConnectionParameters completeConnectionParameters =
                    CompleteConnectionParametersAndConnectCore(connection);
                // may lead to SetAudioFormat, SetAudioRouting calls
                mediaController.Connect(completeConnectionParameters);
                // don't care about failure of connection
                // don't use parameter Mapping to keep connection when the port mode is R1 $porthub before the local
                // configuration is changed.
                UsbController?.Connect(PhysicalMonitorsLayout, completeConnectionParameters);
                ConformToRS232State(connection);
                currentConnection = connection;
                DisestablishTxToConformToConnection();
                WriteCurrentConnectionFile(true, completeConnectionParameters);
                UpdateConnectedInformation();
            }

            return result;
        }

        /// <summary>
        /// Replaces the current connection without a full disconnect. It drops the old back channel
        /// and USB, clears the old HDCP KSV links, then connects USB and media for the new
        /// connection. currentConnection is null between the teardown and the new assignment.
        /// </summary>
        private AggregateResult SwitchInternal(Connection connection)
        {
            using var _ = new IntervalWatch("", true);
            AggregateResult result = IsConnectionRequirementValid(connection);
            if (result)
            {
                CompleteConnectionParameters completeConnectionParameters =
                    CompleteConnectionParametersAndConnectCore(connection);
                Connection previousConfig = currentConnection;
                currentConnection = null;

                // The loop stops after disestablishing the first established back channel it finds
                // among the previous transmitters, so at most one is torn down.
                var transmitterUuids = previousConfig.TransmittersByUuid.Keys.ToHashSet();
                foreach (var uuid in transmitterUuids)
                {
                    if (establishedConnectionServerStateByUuids.TryGetValue(uuid, out EstablishedConnectionState state))
                    {
                        if (state.BackChannelConnectionEstablished)
                        {
                            DisestablishAudioBackChannelConnection(state.TxIpAddressUsed);
                            state.UpdateBackChannelState(false);
                            break;
                        }
                    }
                }
                
                UsbController?.Disconnect();

                // For each previous transmitter, every receiver index mapped to a transmitter
                // input index gets its KSV link cleared. For example, mapping {1: {0, 2}} gives
                // two calls: receiver 0 with input 1, and receiver 2 with input 1.
                if (LowLevelFrontEnd.IsHdcpEnabled)
                {
                    foreach (var transmitter in previousConfig.TransmittersByUuid.Values)
                    {
                        Dictionary<int, HashSet<int>> ksvsKeyDown =
                            previousConfig.EdidsMapping.GetRxOuputsByTxInputIndex(transmitter.Uuid);
                        if (ksvsKeyDown != null)
                        {
                            foreach (var pair in ksvsKeyDown)
                            {
                                foreach (int rxInputIndex in pair.Value)
                                {
                                    NativeMethods.Xmsl_SetKsvLink(LowLevelFrontEndSessionData.Session.Handle,
                                        (uint)rxInputIndex,
                                        transmitter.Address,
                                        (uint)pair.Key, false); // disconnect
                                }
                            }
                        }
                    }
                }

                // In this path USB connects before the media controller, the reverse of the order
                // in ConnectInternal.
                UsbController?.Connect(PhysicalMonitorsLayout, completeConnectionParameters);

                mediaController.Connect(completeConnectionParameters);
                ConformToRS232State(connection);
                currentConnection = connection;
                DisestablishTxToConformToConnection();
                WriteCurrentConnectionFile(true, completeConnectionParameters);
                UpdateConnectedInformation();
            }

            return result;
        }

        /// <summary>
        /// Returns FunctionError when there is no current connection. Otherwise currentConnection
        /// is cleared first, and then USB, media, HDCP links, RS232, transmitters, bonding targets,
        /// the connection file and receiver information are brought in line with being
        /// disconnected.
        /// </summary>
        private AggregateResult DisconnectInternal(bool suspendConnection = false, bool userHasLoggedOut = false, bool fromFailSecure = false)
        {
            using var _ = new IntervalWatch("", true);
            Connection connectionToDrop = currentConnection;
            if (connectionToDrop == null)
            {
                return new AggregateResult(ResultValue.FunctionError);
            }

            currentConnection = null;
            UsbController?.Disconnect();

            if (mediaController != null)
            {
                // Suspend wins over userHasLoggedOut when both are set. A suspended media
                // connection is kept, while the other two branches disconnect it.
                if (suspendConnection)
                {
                    mediaController.SuspendConnection(ConnectionState.SuspendedConnection);
                }
                else if (userHasLoggedOut)
                {
                    //required to block the UI until the media controller is disconnected, othewise we may have forbidden switches between transmitters
                    mediaController.DisconnectAndWait();
                }
                else
                {
                    //synchronization needed to avoid two commands mixed between v4l2 clients (no more no more stream format during stream initialization)
                    mediaController.Disconnect(false);
                }
            }

            // Clears the KSV links of the dropped connection in the same way as SwitchInternal.
            if (LowLevelFrontEnd.IsHdcpEnabled)
            {
                foreach (var transmitter in connectionToDrop.TransmittersByUuid.Values)
                {
                    Dictionary<int, HashSet<int>> ksvsKeyDown =
                        connectionToDrop.EdidsMapping.GetRxOuputsByTxInputIndex(transmitter.Uuid);
                    if (ksvsKeyDown != null)
                    {
                        foreach (var pair in ksvsKeyDown)
                        {
                            foreach (int rxInputIndex in pair.Value)
                            {
                                NativeMethods.Xmsl_SetKsvLink(LowLevelFrontEndSessionData.Session.Handle,
                                    (uint)rxInputIndex,
                                    transmitter.Address,
                                    (uint)pair.Key, false); // disconnect
                            }
                        }
                    }
                }
            }

            // Passing null brings RS232 to its state for no connection.
            ConformToRS232State(null);
            DisestablishTxToConformToConnection();

            // Bonding targets are kept when the disconnect comes from fail-secure.
            if (IsBondingEnabled && !fromFailSecure)
            {
                CleanBondingTargets();
            }

            WriteCurrentConnectionFile(false);
            UpdateConnectedInformation();
            return new AggregateResult();
        }

        /// <summary>
        /// Refreshes the existing media session with Update instead of Connect, and tears nothing
        /// down first. DisestablishTxToConformToConnection runs last here, after the file and
        /// receiver information are updated.
        /// </summary>
        private AggregateResult UpdateInternal(Connection connection)
        {
            using var _ = new IntervalWatch("", true);
            AggregateResult result = IsConnectionRequirementValid(connection);
            if (result)
            {
                CompleteConnectionParameters completeConnectionParameters =
                    CompleteConnectionParametersAndConnectCore(connection);
                mediaController?.Update(completeConnectionParameters);
                // don't care about failure of connection
                UsbController?.Connect(PhysicalMonitorsLayout, completeConnectionParameters);
                ConformToRS232State(connection);
                currentConnection = connection;
                WriteCurrentConnectionFile(true, completeConnectionParameters);
                UpdateConnectedInformation();

                DisestablishTxToConformToConnection();
            }

            return result;
        }

        /// <summary>
        /// Performs three checks: transmitter sessions, the back channel, and RS232 ownership. The
        /// first mismatch runs UpdateInternal and returns, so one call triggers at most one update.
        /// </summary>
        private void ValidateConnectionStatusInternal()
        {
            if (currentConnection == null)
                return;

            EstablishedConnectionState state = null;

            //Check that all connections are established
            foreach (var transmitterParameters in currentConnection.TransmittersByUuid.Values)
            {
                // A transmitter counts as missing only when it is responsive, not
                // whitelist-mismatched, and has no established state.
                if (transmitterParameters.Responsiveness == UnitResponsiveness.Responsive &&
                    !transmitterParameters.IsWhiteListMismatched &&
                    !establishedConnectionServerStateByUuids.TryGetValue(transmitterParameters.Uuid, out state))
                {
                    Log.Debug("Found a connection not established with transmitter " +
                              transmitterParameters.Uuid + ", force an update.");
                    //if one is not up, we may have lost track on some underlying data as agent and device may have rebooted while 
                    //network was down
                    UpdateInternal(currentConnection);
                    return;
                }
            }

            //Check that back channel is established
            Dictionary<StreamId, StreamInfo> videoStreamInfoByStreamId = new Dictionary<StreamId, StreamInfo>(0);

            Dictionary<string, StreamId> audioInputs = new Dictionary<string, StreamId>(0);
            Dictionary<string, string> outputApplicationParameterByTransmitterUuid = new Dictionary<string, string>(0);
            // The empty dictionaries exist only so the parameters can be built; only
            // BackChannelDestinationUuid, derived from the mapping, is used. UsbController is
            // dereferenced here without a null check.
            var completeConnection = new CompleteConnectionParameters(currentConnection.Mapping,
                outputApplicationParameterByTransmitterUuid, videoStreamInfoByStreamId, audioInputs,
                currentConnection.IsAggregatedConnection && UsbController.UseHotkeysToSwitchUsbFocus);

            // The back channel is checked only when the mapping names a non-blank destination
            // uuid. The out argument overwrites state from the loop above.
            if (!string.IsNullOrWhiteSpace(completeConnection.BackChannelDestinationUuid))
            {
                bool isBackChannelValid = AreBackChannelConditionsMet(
                    completeConnection.BackChannelDestinationUuid,
                    currentConnection.AudioInputsByPortIndex,
                    currentConnection.Mapping.AudioBackChannelSource,
                    out state);

                if (isBackChannelValid)
                {
                    // Comparing with true also treats a null state as not established.
                    if (state?.BackChannelConnectionEstablished != true)
                    {
                        Log.Debug("Back channel not established to transmitter " +
                                  completeConnection.BackChannelDestinationUuid + ", force an update.");
                        //if one is not up, we may have lost track on some underlying data as agent and device may have rebooted while 
                        //network was down
                        UpdateInternal(currentConnection);
                        return;
                    }
                }
            }

            //Check that the device that is supposed to output RS232 actually does it
            if (currentConnection.Rs232Settings.Enable)
            {
                // For a single-transmitter connection, the state is looked up by ConnectionId. A
                // guest connection is not expected to have RS232 started.
                if (!currentConnection.IsAggregatedConnection &&
                    establishedConnectionServerStateByUuids.TryGetValue(
                        currentConnection.ConnectionId,
                        out state) &&
                    !state.IsConnectionGuest &&
                    !state.IsRS232StartedOnTx)
                {
                    Log.Debug("[RS232] RS232 should be started with " + currentConnection.ConnectionId + ", force an update");
                    UpdateInternal(currentConnection);
                    return;
                }

                // For aggregated connections, the RS232 destination selects a display output. The
                // uuid of that output's full-screen stream must be present, not
                // whitelist-mismatched, and established as a non-guest session to be expected to
                // run RS232.
                if (currentConnection.IsAggregatedConnection &&
                    currentConnection.Rs232Settings.RS232Destination != RxRS232Destination.None &&
                    currentConnection.Mapping.DisplayOutputLayoutById.TryGetValue(
                        currentConnection.Rs232Settings.RS232Destination.ToRxDisplayOutputId(),
                        out DisplayOutputLayout layout))
                {
                    var streamId = layout.GetFullScreenStream();
                    var uuid = string.Empty;
                    // An invalid stream leaves the uuid empty, and that uuid is then looked up in
                    // TransmittersByUuid.
                    if (streamId.IsValid())
                    {
                        uuid = streamId.Uuid;
                    }

                    if (currentConnection.TransmittersByUuid.TryGetValue(uuid,
                            out TransmitterConnectionParameters transParams)
                        && transParams.IsPresent
                        && !transParams.IsWhiteListMismatched
                        && establishedConnectionServerStateByUuids.TryGetValue(uuid, out state)
                        && !state.IsConnectionGuest
                        && !state.IsRS232StartedOnTx)
                    {
                        Log.Debug("[RS232] RS232 should be started with " + uuid + ", force an update");
                        UpdateInternal(currentConnection);
                        return;
                    }
                }
            }
            else
            {
                // With RS232 disabled, any transmitter still reporting RS232 started forces an
                // update.
                foreach (KeyValuePair<string, EstablishedConnectionState> pair in establishedConnectionServerStateByUuids)
                {
                    if (pair.Value.IsRS232StartedOnTx)
                    {
                        Log.Debug("[RS232] RS232 should not be started with " + pair.Key + ", force an update.");
                        UpdateInternal(currentConnection);
                        return;
                    }
                }
            }
        }

        private void UpdateConnectedInformation()
        {
            // Scans outputs in ascending id order, and the first stream with an established state
            // decides guest status. For example, with outputs 2 and 1 both established, output 1's
            // state is used. With none established, the result is false.
            bool DetermineLegacyGuestState()
            {
                var pairs = currentConnection.Mapping.DisplayOutputLayoutById.OrderBy(p => p.Key);
                EstablishedConnectionState state = null;

                foreach (var layoutAndId in pairs)
                {
                    var layout = layoutAndId.Value;
                    if (layout != null)
                    {
                        foreach (var stream in layout.Streams)
                        {
                            if (stream != null &&
                                establishedConnectionServerStateByUuids.TryGetValue(stream.Uuid, out state))
                            {
                                return state.IsConnectionGuest;
                            }
                        }
                    }
                }

                return false;
            }

            bool isConnectedAsGuest = false;
            ConnectionMapping appliedConnectionMapping = null;
            string connectionName = null;
            string connectionId = null;

            if (currentConnection != null)
            {
                connectionName = currentConnection.ConnectionName;
                connectionId = currentConnection.ConnectionId;
                // The mapping is deep-cloned, so receiverInformation does not share the mapping
                // object held by currentConnection.
                appliedConnectionMapping = currentConnection.Mapping.DeepClone() as ConnectionMapping;
                isConnectedAsGuest = DetermineLegacyGuestState();
            }

            lock (receiverInformationSyncLock)
            {
                receiverInformation.AppliedConnectionMapping = appliedConnectionMapping;
                // ConnectedTransmitterUuid receives the connection id, the same value as
                // ConnectionId.
                receiverInformation.ConnectedTransmitterUuid = connectionId;
                receiverInformation.ConnectionName = connectionName;
                receiverInformation.ConnectionId = connectionId;
                receiverInformation.IsConnectedAsGuest = isConnectedAsGuest;
            }

            // Signalled after the lock is released. All fields are null or false when there is no
            // current connection.
            SignalReceiverInfoChanged();
        }

        private void WriteCurrentConnectionFile(bool isCurrentlyConnected,
            CompleteConnectionParameters connectionParameters = null)
        {
            // A disconnected state writes the fixed "No active connection." text. A connected
            // state with null parameters writes its own fixed text.
            string fileContents = !isCurrentlyConnected
                ? "No active connection."
                : connectionParameters?.ToString() ?? "No complete connection parameters.";

            // Write failures are only logged at debug level and do not affect the connection
            // result.
            try
            {
                File.WriteAllText(CurrentConnectionParametersFile, fileContents);
            }
            catch (Exception e)
            {
                Log.Debug(e);
            }
        }
    }
}
