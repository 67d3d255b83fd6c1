/*
 * Applies receiver settings updates, handles user login, logout and automatic login, and decides
 * whether the logged-in user has lost access. SetSettings delegates common settings to the base
 * device and copies changed receiver fields under receiverSettingsSyncLock, collecting a result
 * for each field. It then reconciles per-transmitter connection settings with whitelist changes,
 * manages the monitor power-saving timer, and saves to file once if anything changed. Only after
 * initialization does it push changes to the USB, media and OSD controllers. LoginUser stores
 * credentials and marks the user as logged in, while LogoutUser clears that state on a background
 * task and can chain into AutomaticLogin, which reads the protected users file and raises a remote
 * login request.
 */
using Solnerel.Device;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using Solnerel.WebServiceHost.Utils;
using KVMClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Timers;
using Utilities.Device;
using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
    public partial class Receiver : Extio3Device, IWebControllerReceiver, IDisposable
    {
        /// <summary>
        /// Returns the aggregated per-setting results together with fresh clones of the current
        /// common and receiver settings, so callers see the effective state even when parts of the
        /// update were rejected. Either argument may be null to update only the other side. If both
        /// are null, or a reboot is already pending, the call returns an error result and changes
        /// nothing.
        /// </summary>
        public Tuple<AggregateResult, CommonSettings, RxSettings> SetSettings(CommonSettings updatedCommonSettings, RxSettings updatedRxSettings)
        {
            int monitorCount = 0;
            if (updatedCommonSettings == null && updatedRxSettings == null)
            {
                return Tuple.Create(new AggregateResult(ResultValue.INCORRECT_SET_CONFIG, nameof(SetSettings), $"{nameof(updatedCommonSettings)} and {nameof(updatedRxSettings)} are null"), GetCommonSettingsClone(), GetRxSettings());
            }
            if (ServicesHelper.Instance.IsRebootPending)
            {
                return Tuple.Create(new AggregateResult(ResultValue.DEVICE_REBOOT_PENDING, nameof(SetSettings), $"Unable to apply settings - reboot pending"), GetCommonSettingsClone(), GetRxSettings());
            }

            // Each flag records one kind of change while fields are compared under the lock. The
            // matching side effects (saving, controller updates, scans, language and keyboard
            // changes) then run once, after all comparisons are done.
            var savingSettingsFile = false;
            var commonSettingsAllowedUnitsChanged = false;
            var hotkeysChanged = false;
            var maximizeMonitorCompatibilityChanged = false;
            var networkScanRequired = false;
            var monitorPowerSavingSettingsChanged = false;
            var defaultOSDLanguageChanged = false;
            var keyboardLayoutChanged = false;
            var physicalMonitorsChanged = false;
            var updatedSettings = false;
            var setSettingsResults = new List<Result>();
            // These two sets stay null unless the allowed-units whitelist changed, and the
            // reconciliation block further down only runs in that case.
            HashSet<string> transmitterUuidsToRemoveFromToBeConnected = null;
            HashSet<string> transmitterUuidsToAddToToBeConnected = null;
            if (updatedCommonSettings != null)
            {
                // save the state before applying settings and after applying them to the WS
                commonSettingsAllowedUnitsChanged = PreApplyWhiteListChanges(updatedCommonSettings.AllowedUnits);
                if (commonSettingsAllowedUnitsChanged)
                {
                    // The add/remove delta is computed against a clone taken before
                    // base.SetSettings applies the new list. Example: old allowed {A,B}, new {B,C}
                    // gives add {C} and remove {A}.
                    var beforeChangesCommonSettings = GetCommonSettingsClone();
                    transmitterUuidsToAddToToBeConnected = new HashSet<string>(updatedCommonSettings.AllowedUnits);
                    transmitterUuidsToRemoveFromToBeConnected = new HashSet<string>(beforeChangesCommonSettings.AllowedUnits);
                    transmitterUuidsToAddToToBeConnected.ExceptWith(beforeChangesCommonSettings.AllowedUnits);
                    transmitterUuidsToRemoveFromToBeConnected.ExceptWith(updatedCommonSettings.AllowedUnits);
                }
                // The base result's Item3 is OR-ed into the save flag and Item4 into the global
                // reboot-pending flag, so an earlier true value is never cleared here.
                var commonSettingsSetResult = base.SetSettings(updatedCommonSettings);
                if (commonSettingsAllowedUnitsChanged)
                {
                    // The transmitter monitor's whitelist is refreshed only after the base has
                    // applied the new common settings, and only when the list actually changed.
                    // The null-conditional call skips it when there is no monitor.
                    TransmitterMonitor?.UpdateWhiteList(IsPointToPointModeEnabled, updatedCommonSettings.AllowedUnits);
                }
                if (commonSettingsSetResult != null)
                {
                    if (commonSettingsSetResult.Item1 != null)
                    {
                        setSettingsResults.AddRange(commonSettingsSetResult.Item1.Results);
                    }
                    savingSettingsFile |= commonSettingsSetResult.Item3;
                    ServicesHelper.Instance.IsRebootPending |= commonSettingsSetResult.Item4;
                }
            }
            // Takes a deep-cloned snapshot of the outputs that support non-interactive AV, made
            // under CommonInformationSyncLock. Its Length later sizes default ConnectionSettings
            // without holding that lock inside the receiver-settings lock.
            var outputsInformation = default(OutputInformation[]);
            lock (CommonInformationSyncLock)
            {
                var nonInteractiveOutputsInformation = CommonInformation.OutputsInformation.Where(c => c.AVSupport.HasFlag(AVCombination.NonInteractiveAV)).ToArray();
                outputsInformation = new OutputInformation[nonInteractiveOutputsInformation.Length];
                for (int i = 0; i < nonInteractiveOutputsInformation.Length; i++)
                {
                    outputsInformation[i] = nonInteractiveOutputsInformation[i].DeepClone() as OutputInformation;
                }
            }
            if (updatedRxSettings != null)
            {
                // Unprotected, i.e. saved in plain text in a file.
                lock (receiverSettingsSyncLock)
                {
                    if (updatedRxSettings.HotKeys != receiverSettings.HotKeys)
                    {
                        // Outside point-to-point mode, a per-output USB focus hotkey map whose
                        // size differs from the device's video I/O count is replaced with a copy
                        // of the defaults before validation. Example: two entries on a four-output
                        // device are replaced.
                        if (updatedRxSettings.HotKeys != null && !IsPointToPointModeEnabled && updatedRxSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput.Count != CommonInformation.DetailedDeviceType.VideoIOCount())
                        {
                            updatedRxSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput = HotKeysSettings.DefaultUSBFocusInvokesByRxDisplayOutputID
                                .ToDictionary(pair => pair.Key, pair => pair.Value);
                        }
                        // A null hotkeys object is reported as incomplete; it does not clear the
                        // stored hotkeys.
                        if (updatedRxSettings.HotKeys == null)
                        {
                            setSettingsResults.Add(new AggregateResult(ResultValue.RX_SETTINGS_INCOMPLETE, nameof(updatedRxSettings.HotKeys), "Hotkeys settings are null."));
                        }
                        else
                        {
                            // Only valid hotkeys are stored. On failure, each error description
                            // becomes a child result under one VALIDATION_FAIL aggregate, and the
                            // current hotkeys stay in place.
                            var validationResponse = HotKeysHelper.AreHotKeysSettingsValid(updatedRxSettings.HotKeys);
                            if (validationResponse.IsValid)
                            {
                                receiverSettings.HotKeys = updatedRxSettings.HotKeys;
                                setSettingsResults.Add(new AggregateResult(ResultValue.OK, "HotKeysSettings"));
                                hotkeysChanged = true;
                                savingSettingsFile = true;
                            }
                            else
                            {
                                var tmp = new List<Result>();
                                foreach (var errorDescription in validationResponse.ErrorDescriptions)
                                {
                                    tmp.Add(new Result(ResultValue.HOKEY_INCOHERENT, errorDescription.Source, string.Join(", ", errorDescription.Errors)));
                                }
                                setSettingsResults.Add(new AggregateResult(new Result(ResultValue.VALIDATION_FAIL, "HotKeysSettings", "Hotkeys settings are invalid."), tmp));
                            }
                        }
                    }
                    if (updatedRxSettings.Rs232 != receiverSettings.Rs232)
                    {
                        receiverSettings.Rs232 = updatedRxSettings.Rs232;
                        savingSettingsFile = true;
                        // The RS232 controller is reconfigured right away, inside the lock, unlike
                        // most controller updates, which wait until after the settings are saved.
                        RS232Controller.SetSettings(receiverSettings.Rs232);
                    }
                    if (updatedRxSettings.MaximizeMonitorCompatibility != receiverSettings.MaximizeMonitorCompatibility)
                    {
                        receiverSettings.MaximizeMonitorCompatibility = updatedRxSettings.MaximizeMonitorCompatibility;
                        maximizeMonitorCompatibilityChanged = true;
                        savingSettingsFile = true;
                    }
                    if (updatedRxSettings.RemoteTransmitterSelectionOnly != receiverSettings.RemoteTransmitterSelectionOnly)
                    {
                        receiverSettings.RemoteTransmitterSelectionOnly = updatedRxSettings.RemoteTransmitterSelectionOnly;
                        savingSettingsFile = true;
                    }
                    // FastSwitchUnits are compared as sets, so order does not matter. Example:
                    // stored {A,B}, requested {B,C} gives added {C} and removed {A}. Before
                    // initialization the new set is only stored, and no pre-connections are made
                    // or torn down.
                    if (!receiverSettings.FastSwitchUnits.SetEquals(updatedRxSettings.FastSwitchUnits))
                    {
                        var fastSwitchUnitsRemoved = new HashSet<string>(receiverSettings.FastSwitchUnits);
                        fastSwitchUnitsRemoved.ExceptWith(updatedRxSettings.FastSwitchUnits);
                        var fastSwitchUnitsAdded = new HashSet<string>(updatedRxSettings.FastSwitchUnits);
                        fastSwitchUnitsAdded.ExceptWith(receiverSettings.FastSwitchUnits);
                        if (isReceiverInitialized)
                        {
                            // While pre-connecting, the field holds only the added set; while
                            // tearing down, only the removed set. Afterwards it is set to the full
                            // requested set.
                            receiverSettings.FastSwitchUnits = new HashSet<string>(fastSwitchUnitsAdded);
                            foreach (var uuid in fastSwitchUnitsAdded)
                            {
                                // Only transmitters with a known address in
                                // presentTransmitterIpAddressAndIPv4ModeByUuids are pre-connected
                                // or torn down. Absent ones are just recorded in the stored set.
                                if (presentTransmitterIpAddressAndIPv4ModeByUuids.TryGetValue(uuid, out var ipAddressAndIPv4Mode))
                                {
                                    PreConnectToTx(uuid, ipAddressAndIPv4Mode.Item1);
                                }
                            }
                            receiverSettings.FastSwitchUnits = new HashSet<string>(fastSwitchUnitsRemoved);
                            foreach (var uuid in fastSwitchUnitsRemoved)
                            {
                                if (presentTransmitterIpAddressAndIPv4ModeByUuids.TryGetValue(uuid, out var ipAddressAndIPv4Mode))
                                {
                                    TearDownTxPreConnection(uuid, ipAddressAndIPv4Mode.Item1, false);
                                }
                            }
                        }
                        // Whatever happened above, the stored set ends up as a fresh copy of the
                        // requested set.
                        receiverSettings.FastSwitchUnits = new HashSet<string>(updatedRxSettings.FastSwitchUnits);
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.AudioBackChannel != updatedRxSettings.AudioBackChannel)
                    {
                        receiverSettings.AudioBackChannel = updatedRxSettings.AudioBackChannel;
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.AudioBackChannelDestination != updatedRxSettings.AudioBackChannelDestination)
                    {
                        receiverSettings.AudioBackChannelDestination = updatedRxSettings.AudioBackChannelDestination;
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.HeadphoneAudioSource != updatedRxSettings.HeadphoneAudioSource)
                    {
                        receiverSettings.HeadphoneAudioSource = updatedRxSettings.HeadphoneAudioSource;
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.LineoutAudioSource != updatedRxSettings.LineoutAudioSource)
                    {
                        receiverSettings.LineoutAudioSource = updatedRxSettings.LineoutAudioSource;
                        savingSettingsFile = true;
                    }
                    // An empty incoming map clears every stored connection setting. The save flag
                    // is set only if something was actually removed.
                    if (updatedRxSettings.ConnectionSettingsByTransmitters.Count == 0)
                    {
                        savingSettingsFile |= receiverSettings.ConnectionSettingsByTransmitters.Count > 0;
                        receiverSettings.ConnectionSettingsByTransmitters.Clear();
                    }
                    // Only keys present in the update are visited, so a non-empty update never
                    // deletes stored entries for transmitters it leaves out.
                    foreach (var connectionSettingsByTransmitter in updatedRxSettings.ConnectionSettingsByTransmitters)
                    {
                        var receiverTransmitterConnectionSettings = default(ConnectionSettings);
                        receiverSettings.ConnectionSettingsByTransmitters.TryGetValue(connectionSettingsByTransmitter.Key, out receiverTransmitterConnectionSettings);
                        if (connectionSettingsByTransmitter.Value != receiverTransmitterConnectionSettings)
                        {
                            if (receiverTransmitterConnectionSettings != null)
                            {
                                // For a transmitter that already has settings, an update that
                                // allows no outputs at all is rejected with INCORRECT_SET_CONFIG.
                                // The continue skips both the store and the save flag for that
                                // entry.
                                if (connectionSettingsByTransmitter.Value?.AllowedOutputIndexes?.Count == 0)
                                {
                                    setSettingsResults.Add(new AggregateResult(ResultValue.INCORRECT_SET_CONFIG, nameof(ConnectionSettings.AllowedOutputIndexes), $"Cannot disable all displays for {connectionSettingsByTransmitter.Key}"));
                                    continue;
                                }
                                else
                                {
                                    receiverSettings.ConnectionSettingsByTransmitters[connectionSettingsByTransmitter.Key] = connectionSettingsByTransmitter.Value;
                                }
                            }
                            else if (connectionSettingsByTransmitter.Value?.AllowedOutputIndexes == null)
                            {
                                Log.Info("AllowedOutputIndexes is null, creating default value with all outputs allowed");
                                var defaultConnectionSettingsByTransmitter = new ConnectionSettings(outputsInformation.Length);
                                defaultConnectionSettingsByTransmitter.ConnectionMethod = connectionSettingsByTransmitter.Value.ConnectionMethod;
                                receiverSettings.ConnectionSettingsByTransmitters[connectionSettingsByTransmitter.Key] = defaultConnectionSettingsByTransmitter;
                            }
                            else
                            {
                                receiverSettings.ConnectionSettingsByTransmitters[connectionSettingsByTransmitter.Key] = connectionSettingsByTransmitter.Value;
                            }
                            savingSettingsFile = true;
                        }
                    }
                    // The USB whitelist counts as changed when the permit flags differ or exactly
                    // one side is null. If both lists are present, they are compared element by
                    // element in order. When both are null, `?? true` treats them as equal.
                    if (receiverSettings.PermitAllUsbHidDevices != updatedRxSettings.PermitAllUsbHidDevices ||
                    receiverSettings.PermitAllUsbNonHidDevices != updatedRxSettings.PermitAllUsbNonHidDevices ||
                    receiverSettings.UsbDevicesWhiteList == null != (updatedRxSettings.UsbDevicesWhiteList == null) ||
                    !(receiverSettings.UsbDevicesWhiteList?.SequenceEqual(updatedRxSettings.UsbDevicesWhiteList) ?? true))
                    {
                        // The USB controller receives the new whitelist before the stored settings
                        // are overwritten.
                        UsbController?.UpdateWhitelist(updatedRxSettings.PermitAllUsbHidDevices, updatedRxSettings.PermitAllUsbNonHidDevices, updatedRxSettings.UsbDevicesWhiteList);
                        receiverSettings.PermitAllUsbHidDevices = updatedRxSettings.PermitAllUsbHidDevices;
                        receiverSettings.PermitAllUsbNonHidDevices = updatedRxSettings.PermitAllUsbNonHidDevices;
                        receiverSettings.UsbDevicesWhiteList = updatedRxSettings.UsbDevicesWhiteList;
                        savingSettingsFile = true;
                    }
                    // Power-saving changes also set maximizeMonitorCompatibilityChanged, because
                    // the group settings later sent to the media controller carry the
                    // power-management values too.
                    if (updatedRxSettings.EnableMonitorPowerSaving != receiverSettings.EnableMonitorPowerSaving)
                    {
                        receiverSettings.EnableMonitorPowerSaving = updatedRxSettings.EnableMonitorPowerSaving;
                        monitorPowerSavingSettingsChanged = true;
                        maximizeMonitorCompatibilityChanged = true;
                        savingSettingsFile = true;
                    }
                    if (updatedRxSettings.MonitorPowerSavingDelay != receiverSettings.MonitorPowerSavingDelay)
                    {
                        receiverSettings.MonitorPowerSavingDelay = updatedRxSettings.MonitorPowerSavingDelay;
                        monitorPowerSavingSettingsChanged = true;
                        maximizeMonitorCompatibilityChanged = true;
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.DisableOSDAudioConfiguration != updatedRxSettings.DisableOSDAudioConfiguration)
                    {
                        receiverSettings.DisableOSDAudioConfiguration = updatedRxSettings.DisableOSDAudioConfiguration;
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.MuteDigitalAudioOutWhenHeadphoneConnected != updatedRxSettings.MuteDigitalAudioOutWhenHeadphoneConnected)
                    {
                        receiverSettings.MuteDigitalAudioOutWhenHeadphoneConnected = updatedRxSettings.MuteDigitalAudioOutWhenHeadphoneConnected;
                        maximizeMonitorCompatibilityChanged = true;
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.UnmappedDisplayOutputBehaviour != updatedRxSettings.UnmappedDisplayOutputBehaviour)
                    {
                        receiverSettings.UnmappedDisplayOutputBehaviour = updatedRxSettings.UnmappedDisplayOutputBehaviour;
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.MinimizeOSDDetails != updatedRxSettings.MinimizeOSDDetails)
                    {
                        receiverSettings.MinimizeOSDDetails = updatedRxSettings.MinimizeOSDDetails;
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.DefaultOSDLanguage != updatedRxSettings.DefaultOSDLanguage)
                    {
                        receiverSettings.DefaultOSDLanguage = updatedRxSettings.DefaultOSDLanguage;
                        savingSettingsFile = true;
                        defaultOSDLanguageChanged = true;
                    }
                    // A null keyboard in the update is ignored, which keeps the current layout
                    // instead of clearing it.
                    if (receiverSettings.DefaultOSDKeyboard != updatedRxSettings.DefaultOSDKeyboard
                        && updatedRxSettings.DefaultOSDKeyboard != null)
                    {
                        receiverSettings.DefaultOSDKeyboard = updatedRxSettings.DefaultOSDKeyboard;
                        savingSettingsFile = true;
                        keyboardLayoutChanged = true;
                    }

                    // A null address list is reported as incomplete. A changed list is accepted
                    // only if every entry parses; one bad address rejects the whole list and keeps
                    // the old one.
                    if (updatedRxSettings.IPV4AddressesToScan != null)
                    {
                        if (!receiverSettings.IPV4AddressesToScan.SetEquals(updatedRxSettings.IPV4AddressesToScan))
                        {
                            var isIpListValid = true;
                            foreach (string a in updatedRxSettings.IPV4AddressesToScan)
                            {
                                if (!IPV4Address.TryParse(a, out monitorCount))
                                {
                                    isIpListValid = false;
                                }
                            }
                            if (isIpListValid)
                            {
                                receiverSettings.IPV4AddressesToScan = updatedRxSettings.IPV4AddressesToScan;
                                savingSettingsFile = true;
                                networkScanRequired = true;
                            }
                            else
                            {
                                setSettingsResults.Add(new Result(ResultValue.INCORRECT_SET_CONFIG, nameof(receiverSettings.IPV4AddressesToScan), $"{nameof(receiverSettings.IPV4AddressesToScan)} " +
                                                                   $" contains one or more invalid IP addresses"));
                            }
                        }
                    }
                    else
                    {
                        setSettingsResults.Add(new Result(ResultValue.RX_SETTINGS_INCOMPLETE, nameof(receiverSettings.IPV4AddressesToScan), $"{nameof(receiverSettings.IPV4AddressesToScan)} " +
                                                           $" is null"));
                    }

                    if (updatedRxSettings.IPV4NetworksToScan != null)
                    {
                        if (!receiverSettings.IPV4NetworksToScan.SetEquals(updatedRxSettings.IPV4NetworksToScan))
                        {
                            var isIpNetworkListValid = true;
                            foreach (var n in updatedRxSettings.IPV4NetworksToScan)
                            {
                                // A network is valid only when its address parses and its mask bit
                                // count is between 1 and 31. Example: a /24 passes, while /0 and
                                // /32 fail and reject the whole list.
                                if (!IPV4Address.TryParse(n.IPAddress, out IPV4Address address) || n.NetmaskBitCount > 31 || n.NetmaskBitCount < 1)
                                {
                                    isIpNetworkListValid = false;
                                }
                            }
                            if (isIpNetworkListValid)
                            {
                                receiverSettings.IPV4NetworksToScan = updatedRxSettings.IPV4NetworksToScan;
                                savingSettingsFile = true;
                                networkScanRequired = true;
                            }
                            else
                            {
                                setSettingsResults.Add(new Result(ResultValue.INCORRECT_SET_CONFIG, nameof(receiverSettings.IPV4NetworksToScan), $"{nameof(receiverSettings.IPV4NetworksToScan)} " +
                                                                   $" contains one or more invalid IP networks"));
                            }
                        }
                    }
                    else
                    {
                        setSettingsResults.Add(new Result(ResultValue.RX_SETTINGS_INCOMPLETE, nameof(receiverSettings.IPV4NetworksToScan), $"{nameof(receiverSettings.IPV4NetworksToScan)} " +
                                                           $" is null"));
                    }

                    if (receiverSettings.KeepOverlayMessagesHidden != updatedRxSettings.KeepOverlayMessagesHidden)
                    {
                        receiverSettings.KeepOverlayMessagesHidden = updatedRxSettings.KeepOverlayMessagesHidden;
                        maximizeMonitorCompatibilityChanged = true;
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.AutoReconnect != updatedRxSettings.AutoReconnect)
                    {
                        receiverSettings.AutoReconnect = updatedRxSettings.AutoReconnect;
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.FilterSourcesList != updatedRxSettings.FilterSourcesList)
                    {
                        receiverSettings.FilterSourcesList = updatedRxSettings.FilterSourcesList;
                        savingSettingsFile = true;
                    }
                    if (receiverSettings.PhysicalMonitorsLayout != updatedRxSettings.PhysicalMonitorsLayout)
                    {
                        receiverSettings.PhysicalMonitorsLayout = updatedRxSettings.PhysicalMonitorsLayout;
                        physicalMonitorsChanged = true;
                        savingSettingsFile = true;
                    }

                    if (receiverSettings.UseGenericPreview != updatedRxSettings.UseGenericPreview)
                    {
                        receiverSettings.UseGenericPreview = updatedRxSettings.UseGenericPreview;
                        savingSettingsFile = true;
                    }

                    // This is set whenever receiver settings were supplied, even if no field
                    // differed, so the settings-changed signal still fires after initialization.
                    updatedSettings = true;
                }
            }

            // After a whitelist change, newly allowed transmitters get default connection
            // settings. Transmitters that were removed lose their connection settings and their
            // hotkey invocation entries.
            if (commonSettingsAllowedUnitsChanged)
            {
                lock (receiverSettingsSyncLock)
                {
                    if (transmitterUuidsToAddToToBeConnected != null)
                    {
                        foreach (var uuid in transmitterUuidsToAddToToBeConnected)
                        {
                            // The ContainsKey check keeps the existing settings of a transmitter
                            // that is allowed again, instead of overwriting them with defaults.
                            if (!receiverSettings.ConnectionSettingsByTransmitters.ContainsKey(uuid))
                            {
                                receiverSettings.ConnectionSettingsByTransmitters.Add(uuid, new ConnectionSettings(outputsInformation.Length));
                                savingSettingsFile = true;
                            }
                        }
                    }
                    if (transmitterUuidsToRemoveFromToBeConnected != null)
                    {
                        foreach (var uuid in transmitterUuidsToRemoveFromToBeConnected)
                        {
                            if (receiverSettings.ConnectionSettingsByTransmitters.ContainsKey(uuid))
                            {
                                receiverSettings.ConnectionSettingsByTransmitters.Remove(uuid);
                                savingSettingsFile = true;
                            }
                            if (receiverSettings.HotKeys.TransmitterInvokesByUuid.ContainsKey(uuid))
                            {
                                receiverSettings.HotKeys.TransmitterInvokesByUuid.Remove(uuid);
                                savingSettingsFile = true;
                            }
                        }
                    }
                }
                if (isReceiverInitialized)
                {
                    // Both sets are assigned together when the whitelist changes, so the union
                    // branch is the one taken here. The other branches cover either set on its
                    // own.
                    IEnumerable<string> transmitterIDsToAddOrRemove = null;
                    if (transmitterUuidsToRemoveFromToBeConnected != null && transmitterUuidsToAddToToBeConnected != null)
                    {
                        transmitterIDsToAddOrRemove = transmitterUuidsToAddToToBeConnected.Union(transmitterUuidsToRemoveFromToBeConnected);
                    }
                    else if (transmitterUuidsToRemoveFromToBeConnected != null)
                    {
                        transmitterIDsToAddOrRemove = transmitterUuidsToRemoveFromToBeConnected;
                    }
                    else
                    {
                        transmitterIDsToAddOrRemove = transmitterUuidsToAddToToBeConnected;
                    }
                    // These steps must run in this order: grab the connected reference, find the
                    // aggregations that involve the affected transmitters, remove them, then
                    // filter what remains for the monitor layout. Only after that can the code
                    // tell whether the current connection target has vanished.
                    ConnectionsController.GrabConnectedReference();
                    // Get the aggregation configs to remove
                    List<AggregationConfigurationSaved> toBeRemovedAggregations = RetrieveSpecificAggregations(transmitterIDsToAddOrRemove);
                    // Remove them (i.e. Remove from the connectionsController.AllConnectedItems and set CanBeDisplayedOnAnyIODevice=false )
                    ConnectionsController.RemoveSpecificAggregationConfigurations(toBeRemovedAggregations);
                    // Filter to see what could be displayed. The configs still in the connectionsController.AllConnectedItems are
                    //the one that are going to be displayed on the filtered monitors.
                    FilterAggregations(PhysicalMonitorsLayout, toBeRemovedAggregations);

                    if (!ConnectionsController.IsCurrentReferenceToConnectStillPresentInAllConnectedItem())
                    {
                        // If the transmitter being shown is no longer in the connected items, the
                        // media connection is dropped and the OSD is shown so the user can pick
                        // again.
                        mediaController.Disconnect(false);
                        ShowOSD();
                    }
                }
                updatedSettings = true;
            }

            // This block also runs while the receiver is not yet initialized. That way an early
            // call sets up power saving from the stored settings even when nothing changed.
            if (monitorPowerSavingSettingsChanged || !isReceiverInitialized)
            {
                lock (receiverSettingsSyncLock)
                {
                    if (receiverSettings.EnableMonitorPowerSaving)
                    {
                        if (inactivityTimer == null)
                        {
                            // A one-shot timer (AutoReset false) whose interval comes from the
                            // delay in minutes, e.g. 10 minutes gives 600000 ms. It is only
                            // created when none exists.
                            inactivityTimer = new System.Timers.Timer
                            {
                                AutoReset = false,
                                Interval = TimeSpan.FromMinutes(receiverSettings.MonitorPowerSavingDelay).TotalMilliseconds
                            };
                            inactivityTimer.Elapsed += OnInactivityTimerElapsed;
                        }
                        // This is called whether the timer was just created or already existed.
                        ResetMonitorsPowerSaving();
                    }
                    else if (inactivityTimer != null)
                    {
                        // Disabling power saving unsubscribes the handler before disposing the
                        // timer and clearing the field.
                        inactivityTimer.Elapsed -= OnInactivityTimerElapsed;
                        inactivityTimer.Dispose();
                        inactivityTimer = null;
                    }
                }
            }

            if (savingSettingsFile)
            {
                // The saved snapshot combines fresh clones of the common and receiver settings
                // with the point-to-point flag and the auto-login user name. It is written once
                // per call, however many fields changed.
                var rxSavedSettings = new RxSavedSettings(GetCommonSettingsClone(), GetRxSettings(), IsPointToPointModeEnabled, autoLoginUserName);
                FileManager.Save(rxSavedSettings);
            }
            // Controller-facing updates run only after initialization. Before that, changes are
            // only stored and saved.
            if (isReceiverInitialized)
            {
                if (physicalMonitorsChanged)
                {
                    PhysicalMonitorsLayout = updatedRxSettings.PhysicalMonitorsLayout;
                }

                if (updatedSettings)
                {
                    SignalReceiverSettingsChanged();
                }

                if (hotkeysChanged)
                {
                    Log.Debug(receiverSettings.HotKeys.ToString());
                    // The hotkeys are sent in native form, together with the flag that says
                    // whether hotkeys switch USB focus.
                    UsbController?.UpdateHotkeys(receiverSettings.HotKeys.ToNative(), receiverSettings.HotKeys.UseHotkeysToSwitchUsbFocus);
                }
                if (maximizeMonitorCompatibilityChanged)
                {
                    // The group settings are copied under the lock but sent to the media
                    // controller after the lock is released.
                    RxPresentGroupSettings rxPresentGroupSettings = new RxPresentGroupSettings();
                    lock (receiverSettingsSyncLock)
                    {
                        rxPresentGroupSettings.MaximizeMonitorCompatibility = receiverSettings.MaximizeMonitorCompatibility;
                        rxPresentGroupSettings.EnableMonitorPowerManagement = receiverSettings.EnableMonitorPowerSaving;
                        rxPresentGroupSettings.MonitorPowerManagementDelay = receiverSettings.MonitorPowerSavingDelay;
                        rxPresentGroupSettings.KeepOverlayMessagesHidden = receiverSettings.KeepOverlayMessagesHidden;
                        rxPresentGroupSettings.MuteDigitalAudioOutWhenHeadphoneConnected = receiverSettings.MuteDigitalAudioOutWhenHeadphoneConnected;
                    }
                    mediaController.UpdateSettings(rxPresentGroupSettings);
                }
                // The network scan is skipped while a reboot is pending, including one flagged by
                // the base settings earlier in this same call.
                if (networkScanRequired && !ServicesHelper.Instance.IsRebootPending)
                {
                    SignalNetworkScanRequested();
                }

                // The OSD language and keyboard layout are applied only when the environment file
                // does not exist.
                if (!File.Exists(EnvironmentFile))
                {
                    if (defaultOSDLanguageChanged)
                    {
                        LanguageHelper.ApplyCurrentLanguage();
                    }
                    if (keyboardLayoutChanged)
                    {
                        KeyboardLayoutHelper.ChangeLayout(KeyboardLayoutHelper.GetCurrentLayout(receiverSettings.DefaultOSDKeyboard));
                    }
                }
            }

            if (ServicesHelper.Instance.IsRebootPending)
            {
                // The task is not awaited. The method returns its result while the task waits one
                // second and then starts the reboot executable asynchronously.
                Task rebootTask = Task.Run(async () =>
                {
                    await Task.Delay(1000).ConfigureAwait(false);
                    DeviceHelper.ExecuteProcess("/usr/local/bin/SolvitraReboot", string.Empty, ProcessStartType.Asynchronous);
                });
            }

            return Tuple.Create(new AggregateResult(setSettingsResults), GetCommonSettingsClone(), GetRxSettings());
        }

        /// <summary>
        /// A null update is ignored; otherwise the settings go straight to the OSD local-settings
        /// view model.
        /// </summary>
        public void SetLocalSettings(LocalSettings updatedLocalSettings)
        {
            if (updatedLocalSettings == null)
            {
                return;
            }
            OSDViewModel.LocalSettingsViewModel.UpdateViewModelWithSettings(updatedLocalSettings);
        }

        public void UpdateLoginScreen()
        {
            // Raises DomainListChanged so the login screen can refresh.
            DomainListChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// A blank user name or password is silently ignored. The credentials are stored before the
        /// aggregations are filtered and before they are shared with UnitAccess, so both see the
        /// new user.
        /// </summary>
        public void LoginUser(string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                return;
            }
            loggedInUserCredentials.UserName = userName;
            loggedInUserCredentials.Password = password;
            FilterAllAggregation(PhysicalMonitorsLayout);
            UnitAccess.Instance.SV2Credentials = loggedInUserCredentials;
            lock (receiverInformationSyncLock)
            {
                receiverInformation.IsUserLoggedIn = true;
            }
            SignalReceiverInfoChanged();
            VerifyIfUsbDigitizerCalibrationIsNeeded();
            // The event says whether this user is the auto-login user and passes the current
            // auto-reconnect setting.
            UserHasLoggedOn?.Invoke(this, new UserIsLoggedOnEventArgs(userName, autoLoginUserName == userName, receiverSettings.AutoReconnect));
        }

        /// <summary>
        /// Tearing down pre-connections and clearing the hotkey OSD flag happen synchronously.
        /// Everything else runs on a background task, so the caller does not wait for the logout
        /// handlers.
        /// </summary>
        public void LogoutUser(bool manualLogout, bool autoLogin = false)
        {
            TearDownAllPreConnections();
            isOsdShownWithHotKey = false;
            Task.Run(() =>
            {
                // The logout event is raised with the old user name before the credentials are
                // blanked, so handlers can still see who is logging out.
                UserIsLoggingOutEventArgs userIsLoggingOutEventArgs = new UserIsLoggingOutEventArgs(loggedInUserCredentials.UserName, manualLogout);
                UserHasLoggedOut?.Invoke(this, userIsLoggingOutEventArgs);

                loggedInUserCredentials.UserName = string.Empty;
                loggedInUserCredentials.Password = string.Empty;
                UnitAccess.Instance.SV2Credentials = loggedInUserCredentials;
                TransmitterMonitor.RefreshTxMonitorList();
                lock (receiverInformationSyncLock)
                {
                    receiverInformation.IsUserLoggedIn = false;
                    receiverInformation.TransmittersAuthorizedForLoggedInUser.Clear();
                }
                SignalReceiverInfoChanged();
                // Automatic login runs on the same task, after the logged-out state has been
                // published.
                if (autoLogin)
                {
                    AutomaticLogin();
                }
            });
        }

        /// <summary>
        /// Returns true only when a remote login request was raised; it does not mean the login
        /// succeeded. Returns false when no auto-login user is set, the users file is missing or
        /// unreadable, or the user is not in it.
        /// </summary>
        public bool AutomaticLogin()
        {
            string localAutoLoginUserName;
            lock (autoLoginUserNameSyncLock)
            {
                // The name is copied under its own lock so that the rest of the method works on
                // one consistent value.
                localAutoLoginUserName = autoLoginUserName;
            }
            if (string.IsNullOrWhiteSpace(localAutoLoginUserName))
            {
                return false;
            }

            // The protected users file is read under protectedFileSyncLock, so it is not read
            // while another holder of that lock is using it.
            lock (protectedFileSyncLock)
            {
                Dictionary<string, string> users = null;
                try
                {
                    if (File.Exists(UsersPasswordFile))
                    {
                        // A failed restore is logged, and no login is requested.
                        if (!ProtectedFile.Restore(UsersPasswordFile, out users))
                        {
                            Log.Warn("AutomaticLogin Error restoring the users database.");
                            return false;
                        }
                        // Keys are upper-cased with the invariant culture so that lookup ignores
                        // case. If two stored names differ only by case, the one enumerated last
                        // wins.
                        var caseInsensitiveUsers = new Dictionary<string, string>();
                        foreach (var u in users)
                        {
                            caseInsensitiveUsers[u.Key.ToUpperInvariant()] = u.Value;
                        }
                        users = caseInsensitiveUsers;
                    }
                    else
                    {
                        Log.Warn($"AutomaticLogin: Users data file not found.");
                        return false;
                    }
                }
                catch (Exception e) when (e is IOException || e is System.Security.SecurityException || e is System.Runtime.Serialization.SerializationException)
                {
                    Log.Warn($"AutomaticLogin: Error accessing the users database.");
                    return false;
                }
                if (users != null)
                {
                    string userPassword = null;
                    if (users.TryGetValue(localAutoLoginUserName.ToUpperInvariant(), out userPassword))
                    {
                        // Any message shown to the user is hidden before the login request is
                        // raised with the stored password.
                        HideMessageToUser?.Invoke(this, new EventArgs());
                        var remoteLoginRequestedEventArgs = new RemoteLoginRequestedEventArgs(localAutoLoginUserName, userPassword);
                        RemoteLoginRequested?.Invoke(this, remoteLoginRequestedEventArgs);
                        return true;
                    }
                    else
                    {
                        Log.Debug($"Credentials for user {localAutoLoginUserName} not found.");
                    }
                }
                else
                {
                    Log.Warn("User database is null.");
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the current user should be logged out. A domain user is
        /// re-authenticated with the stored credentials and kept only if the authentication
        /// succeeds and the response has the "Admin" or "User" role; the deleted list is not
        /// consulted for domain users. A local user is logged out only if their name is in the
        /// deleted list.
        /// </summary>
        public bool CheckIfCurrentUserWasDeleted(IEnumerable<string> deletedUsers)
        {
            if (string.IsNullOrWhiteSpace(loggedInUserCredentials?.UserName))
            {
                Log.Debug("No user connected");
                return false;
            }
            if (deletedUsers == null)
            {
                Log.Debug("List of removed users is null");
                return false;
            }
            if (ADUtils.IsDomainUser(loggedInUserCredentials.UserName))
            {
                AuthenticationResponse response = ADHelper.Authenticate(loggedInUserCredentials.UserName, loggedInUserCredentials.Password, new LoginWindow.LoginWindowRolesAndPermissionsVerifier());
                if (response.IsAuthenticated)
                {
                    var hasRole = response.Roles.Contains("Admin") || response.Roles.Contains("User");
                    if (hasRole)
                    {
                        return false;
                    }
                }

            }
            else
            {
                // The comparison ignores case, and null entries in the list become null, so they
                // never match a non-blank user name.
                if (!deletedUsers.Select(i => i?.ToUpperInvariant()).Contains(loggedInUserCredentials.UserName?.ToUpperInvariant()))
                {
                    return false;
                }
            }

            Log.Debug("CheckIfCurrentUserWasDeleted: User " + loggedInUserCredentials.UserName + " was removed from the authorized user, need to disconnect and show the login screen.");
            return true;
        }
    }
}
