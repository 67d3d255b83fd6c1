/*
 * Carries out the USB side of connecting and disconnecting transmitter streams: choosing which
 * transmitter gets USB focus or building a shared mouse layout across several displays, and
 * tracking connected USB devices and their exclusion rules. Every operation takes operationLock,
 * and most first check the driver condition. Each then runs low-level calls and collects their
 * results into an AggregateResult. ConnectInternal stores the layout and parameters it was given,
 * so that UpdateHotkeysInternal can replay it later. Focus and device-list events are raised only
 * after the lock is released, and follow-up work is queued to a background thread through
 * AddAction.
 */
using Solnerel.Device;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppAndDevice;
using Utilities.Device;
using static Solnerel.Device.NativeMethods;
using System.Runtime.CompilerServices;

namespace Solnerel.Rx
{
    internal partial class UsbXmslController : IDisposable
    {
        #region Private methods

        #region Connection/Disconnection

        /// <summary>
        /// Picks the USB behaviour for the given layout from the number of distinct transmitter
        /// UUIDs it connects. With more than one, it builds a mouse layout across displays or falls
        /// back to focusing a single transmitter. With exactly one, it focuses that transmitter.
        /// With none, it only applies the device rule. It always stores the parameters and applies
        /// the USB device rule for the connected UUIDs.
        /// </summary>
        private AggregateResult ConnectInternal(PhysicalMonitorsLayout physicalLayout, CompleteConnectionParameters completeConnectionParameters)
        {
            string methodName = "UsbXmslController.ConnectInternal";
            List<Result> lowLevelResults = new List<Result>();
            bool newFocus = false;
            string newFocusUUID = string.Empty;

            // Every path below reads or changes shared focus, mouse-layout and connectivity state,
            // so the whole decision runs under the lock.
            lock (operationLock)
            {
                // A failed driver check returns at once with only that result: no state is stored
                // and no event is raised.
                Result driverCheckingResult = CheckDriverCondition(methodName, true);
                if (!driverCheckingResult)
                {
                    return new AggregateResult(driverCheckingResult);
                }

                var outputLayoutByOutputId = completeConnectionParameters.DisplayOutputLayoutById;
                // A stream counts only if its StreamInfo's Variable passes the presence and
                // whitelist test. A stream missing from AvailableStreamsById yields a null
                // Variable here. Duplicates are removed, so two streams from one transmitter count
                // as one UUID.
                var connectedUuids = outputLayoutByOutputId.Values.Where(d => d != null).SelectMany(d => d.Streams).Where(s => IsUnitPresentAndWhiteListMatched(completeConnectionParameters.AvailableStreamsById.FirstOrDefault(pair => pair.Key == s).Value?.Variable)).Select(s => s.Uuid).Distinct().ToList();

                // The forced-hotkey flag is reset on each connect and is set again only by the
                // fallback branch below.
                useHotkeysToSwitchUsbFocusForceByUsbController = false;
                // With several transmitters, a mouse layout is tried first, so the cursor can
                // cross displays, and single-transmitter focus is the fallback.
                if (connectedUuids.Count > 1)
                {
                    // Each topology entry pairs a display rectangle from the physical layout with
                    // the streams shown on it and their relative regions.
                    List<(RectangleFloat display, List<(StreamId stream, RectangleFloat region)> regions)> clonesTopology = new List<(RectangleFloat, List<(StreamId, RectangleFloat)>)>();
                    var rxOutputRectPlacement = physicalLayout.ToRectangleFloatByRxDisplayOutputIdDictionary();

                    var regionByLayoutIdByRxOutputId = new Dictionary<RxDisplayOutputId, List<(StreamId stream, RectangleFloat region)>>();
                    foreach (var outputLayout in outputLayoutByOutputId.Where(p => p.Value != null))
                    {
                        var regionByIndex = new List<(StreamId stream, RectangleFloat region)>();
                        var rxOutputId = outputLayout.Key;
                        var layout = outputLayout.Value;
                        // Outputs whose layout id has no known region template get no regions and
                        // drop out of the topology.
                        if (layoutRegionByLayoutId.TryGetValue(layout.LayoutId, out var regions))
                        {
                            // Only streams that are valid, available, have connection-time data
                            // and pass the whitelist keep their position. The i-th surviving
                            // stream takes region index i, so a filtered-out stream shifts the
                            // ones after it to lower indexes.
                            var streamIds = layout.Streams.Where(streamId => streamId != null && streamId.IsValid() && completeConnectionParameters.AvailableStreamsById.TryGetValue(streamId, out StreamInfo streamInfo) && streamInfo?.AtConnectionTime != null && IsUnitPresentAndWhiteListMatched(streamInfo?.Variable)).ToList();
                            for (int i = 0; i < streamIds.Count; i++)
                            {
                                // Streams beyond the number of regions defined for the layout are
                                // left out.
                                if (regions.RegionsByIndex.TryGetValue(i, out var region))
                                {
                                    regionByIndex.Add((streamIds[i], region));
                                }
                            }
                            if (regionByIndex.Count > 0)
                            {
                                regionByLayoutIdByRxOutputId[rxOutputId] = regionByIndex;
                            }
                        }
                    }
                    // Walks the outputs in enum order from HDMI_1 to REPEATER, so the topology
                    // order is fixed no matter how the dictionaries are ordered. An output appears
                    // only if it has both a physical placement and regions.
                    for (RxDisplayOutputId rxId = RxDisplayOutputId.HDMI_1; rxId <= RxDisplayOutputId.REPEATER; rxId++)
                    {
                        if (rxOutputRectPlacement.TryGetValue(rxId, out var rxDisplayRect) && regionByLayoutIdByRxOutputId.TryGetValue(rxId, out var regionByLayoutId))
                        {
                            clonesTopology.Add((rxDisplayRect, regionByLayoutId));
                        }
                    }

                    // The mouse-layout path is used only when the user has not chosen hotkey
                    // switching and the helper accepts the topology. Any other case falls through
                    // to single-transmitter focus.
                    if (!useHotkeysToSwitchUsbFocus && clonesTopology?.Count > 0 && UsbXmslControllerHelper.IsConfigurationValid(clonesTopology))
                    {
                        uint tempMouseLayoutID = 0;
                        // Post-increment: the temporary id keeps the counter's value before this
                        // connect, and the counter moves on.
                        tempMouseLayoutID = currentMouseLayoutId++;
                        // Zero stands for "no mouse layout" elsewhere, so the counter skips it on
                        // wrap. For example, at uint.MaxValue the temporary id becomes
                        // uint.MaxValue, the counter wraps to 0 and is then set to 1.
                        if (currentMouseLayoutId == 0)
                            currentMouseLayoutId++;

                        // Makes the cursor invisible on a display whose source has lost focus
                        // before the new regions are set.
                        SetFocusLostCursorPos(Xmsl_CursorPos.Xmls_CursorPosInvisible);

                        var entireScreenClone = UsbXmslControllerHelper.RelativeToAbsolutePosition(clonesTopology);
                        // The helper turns the relative regions into absolute positions. For each
                        // display it gives a mouse region plus master/slave stream pairs with a
                        // positioning value.
                        foreach (var (display, mouseRegion, streams) in entireScreenClone)
                        {
                            lowLevelResults.Add(SetMouseRegion(mouseRegion, display));
                            foreach (var (masterStream, positioning, slaveStream) in streams)
                            {
                                var newXmsl_Positioning = positioning;
                                uint masterStreamPort = 0;
                                uint slaveStreamPort = 0;

                                if (masterStream?.IsValid() == true && completeConnectionParameters.AvailableStreamsById.TryGetValue(masterStream, out StreamInfo masterStreamInfo) && masterStreamInfo.AtConnectionTime != null && IsUnitPresentAndWhiteListMatched(masterStreamInfo.Variable))
                                {
                                    // The network port of a stream is its transmitter's base port
                                    // plus the stream's port index. For example, base 5000 with
                                    // index 2 gives port 5002.
                                    masterStreamPort = (uint)(masterStreamInfo.AtConnectionTime.NetChannelBasePort + masterStream.PortIndex);

                                    // A non-zero positioning value needs a usable slave stream. If
                                    // the slave is missing, invalid or not whitelisted, that
                                    // placement is skipped without adding a result. A zero value
                                    // is sent with slave port 0.
                                    if (newXmsl_Positioning != 0)
                                    {
                                        if (slaveStream?.IsValid() != true || !completeConnectionParameters.AvailableStreamsById.TryGetValue(slaveStream, out StreamInfo slaveStreaminfo) || slaveStreaminfo.AtConnectionTime == null || !IsUnitPresentAndWhiteListMatched(slaveStreaminfo.Variable))
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            slaveStreamPort = (uint)(slaveStreaminfo.AtConnectionTime.NetChannelBasePort + slaveStream.PortIndex);
                                        }
                                    }

                                    // Every source is placed with a fixed 1920x1080 local size,
                                    // whatever the display's real resolution.
                                    var localDimension = new Xmsl_Size(1920, 1080);
                                    lowLevelResults.Add(PositionateSource(display, masterStreamPort, slaveStreamPort, newXmsl_Positioning, localDimension));
                                }
                            }
                        }
                        // Auto focus is enabled once all regions and placements have been sent.
                        lowLevelResults.Add(SetAutoFocus());
                        // Clears the layout id that was current before this connect, after the new
                        // regions have been applied. Zero means there was none.
                        if (tempMouseLayoutID != 0)
                            lowLevelResults.Add(ClearMouseLayout(tempMouseLayoutID));

                        // Queues an action that brings the focus state in line with no single
                        // focused transmitter, matching the auto-focus mode.
                        AddAction(new ConformToStateAction(
                            focusState: new UsbState.UsbFocusState()
                        ));
                    }
                    else
                    {
                        // Marks hotkey switching as forced only when the user had not asked for
                        // it. UpdateHotkeysInternal reads this flag when deciding whether to
                        // reconnect.
                        useHotkeysToSwitchUsbFocusForceByUsbController = !useHotkeysToSwitchUsbFocus;

                        bool focusApplied = false;
                        // Scans outputs in the physical layout's order and stops at the first
                        // valid, whitelisted stream found, so at most one focus call is made.
                        foreach (var output in physicalLayout.OrderedOutputs)
                        {
                            if (focusApplied)
                            {
                                break;
                            }
                            if (outputLayoutByOutputId.TryGetValue(output, out var layout) && layout != null)
                            {
                                foreach (var input in layout.Streams)
                                {
                                    if ((input?.IsValid() ?? false) && completeConnectionParameters.AvailableStreamsById.TryGetValue(input, out var streamInfo) && IsUnitPresentAndWhiteListMatched(streamInfo?.Variable))
                                    {
                                        // The current focus is kept only if it is still connected
                                        // and is this first stream's UUID. Otherwise focus moves
                                        // to this stream's transmitter, even when the current one
                                        // is connected on a later output.
                                        if (!connectedUuids.Contains(CurrentlyFocusedTransmitterUUID) || CurrentlyFocusedTransmitterUUID != input.Uuid)
                                        {
                                            lowLevelResults.Add(EnableTxFocus(input.Uuid));

                                            newFocusUUID = input.Uuid;
                                            CurrentlyFocusedTransmitterUUID = newFocusUUID;
                                            AddAction(new ConformToStateAction(focusState: new UsbState.UsbFocusState(newFocusUUID)));
                                            newFocus = true;
                                            focusApplied = true;
                                            break;
                                        }
                                        else
                                        {
                                            // Focus is re-sent even when unchanged, so the device
                                            // state matches the stored value, but no event is
                                            // raised.
                                            lowLevelResults.Add(EnableTxFocus(CurrentlyFocusedTransmitterUUID));
                                            focusApplied = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // A single focused transmitter needs no mouse layout, so any active one is
                        // cleared and the counter is reset to zero.
                        if (currentMouseLayoutId != 0)
                        {
                            lowLevelResults.Add(ClearMouseLayout(currentMouseLayoutId));
                            currentMouseLayoutId = 0;
                        }
                    }
                }
                else if (connectedUuids.Count == 1)
                {
                    // Same rule as the fallback: focus moves and an event is raised only when the
                    // UUID differs, otherwise focus is re-sent unchanged.
                    if (CurrentlyFocusedTransmitterUUID != connectedUuids[0])
                    {
                        lowLevelResults.Add(EnableTxFocus(connectedUuids[0]));

                        newFocusUUID = connectedUuids[0];
                        CurrentlyFocusedTransmitterUUID = newFocusUUID;
                        AddAction(new ConformToStateAction(focusState: new UsbState.UsbFocusState(newFocusUUID)));
                        newFocus = true;
                    }
                    else
                    {
                        lowLevelResults.Add(EnableTxFocus(CurrentlyFocusedTransmitterUUID));
                    }
                    if (currentMouseLayoutId != 0)
                    {
                        lowLevelResults.Add(ClearMouseLayout(currentMouseLayoutId));
                        currentMouseLayoutId = 0;
                    }
                }

                // Stored so that UpdateHotkeysInternal can replay this connect with the same
                // layout and parameters.
                currentConnectivityParameters = (physicalLayout, completeConnectionParameters);
                // Applied on every successful driver check, including when no UUID is connected.
                lowLevelResults.Add(ApplyUsbDeviceRule(connectedUuids));
            }
            // Raised after the lock is released, so handlers run without holding operationLock.
            if (newFocus)
            {
                UsbFocusChanged?.Invoke(this, new AppAndDevice.EventArgs<string>(newFocusUUID));
            }
            return new AggregateResult(lowLevelResults);
        }

        /// <summary>
        /// Removes USB focus and any mouse layout, then returns focus to the local side. An event
        /// is raised only if the stored focus did not already contain the local marker.
        /// </summary>
        private AggregateResult DisconnectInternal()
        {
            string methodName = "UsbXmslController.DisconnectInternal";
            List<Result> lowLevelResults = new List<Result>();
            bool focusHasChanged = false;

            lock (operationLock)
            {
                Result driverCheckingResult = CheckDriverCondition(methodName, true);
                if (!driverCheckingResult)
                {
                    return new AggregateResult(driverCheckingResult);
                }

                // Focus is disabled first, then the mouse layout is cleared.
                lowLevelResults.Add(DisableTxFocus());

                if (currentMouseLayoutId != 0)
                {
                    lowLevelResults.Add(ClearMouseLayout(currentMouseLayoutId));
                    currentMouseLayoutId = 0;
                }

                // A substring test, so any stored UUID that contains LocalString counts as already
                // local and raises no event.
                if (!CurrentlyFocusedTransmitterUUID.Contains(LocalString))
                {
                    CurrentlyFocusedTransmitterUUID = LocalString;
                    focusHasChanged = true;
                }

                // Clearing the parameters stops UpdateHotkeysInternal from replaying a connect
                // until the next ConnectInternal.
                currentConnectivityParameters = null;
                useHotkeysToSwitchUsbFocusForceByUsbController = false;
                lowLevelResults.Add(ApplyUsbDeviceRule());
            }
            // The event is raised outside the lock, as in ConnectInternal.
            if (focusHasChanged)
            {
                UsbFocusChanged?.Invoke(this, new AppAndDevice.EventArgs<string>(LocalString));
            }
            return new AggregateResult(lowLevelResults);
        }

        /// <summary>
        /// Sends new hotkeys and stores the user's hotkey choice. If the effective hotkey mode
        /// changes while connected, the last connect is run again so focus or mouse layout is
        /// rebuilt for the new mode.
        /// </summary>
        private AggregateResult UpdateHotkeysInternal(uint[] hotkeys, bool useHotkeysToSwitchUsbFocus)
        {
            List<Result> lowLevelResults = new List<Result>();
            string methodName = "UsbXmslController.UpdateHotkeysInternal";
            lock (operationLock)
            {
                Result driverCheckingResult = CheckDriverCondition(methodName, true);
                if (!driverCheckingResult)
                {
                    return new AggregateResult(driverCheckingResult);
                }

                Result setHotKeysResult = SetHotkeys(hotkeys);
                lowLevelResults.Add(setHotKeysResult);
                if (setHotKeysResult)
                {
                    // Compares the new effective mode (the user's choice or the controller's
                    // forced flag) with the property value read before the field is overwritten.
                    // For example, with the forced flag set, turning user hotkeys on leaves the
                    // effective mode true and triggers no reconnect.
                    bool updateUsbStuffs = currentConnectivityParameters.HasValue && (useHotkeysToSwitchUsbFocus || useHotkeysToSwitchUsbFocusForceByUsbController) != UseHotkeysToSwitchUsbFocus;
                    this.useHotkeysToSwitchUsbFocus = useHotkeysToSwitchUsbFocus;
                    if (updateUsbStuffs)
                    {
                        // ConnectInternal takes operationLock again on the same thread. A C# lock
                        // is reentrant, so this does not deadlock, and it re-checks the driver
                        // itself.
                        lowLevelResults.Add(ConnectInternal(currentConnectivityParameters.Value.layout, currentConnectivityParameters.Value.ccp));
                    }
                }
            }
            return new AggregateResult(lowLevelResults);
        }

        /// <summary>
        /// Replaces the permit-all flags and the whitelist, then re-applies the global exclusion of
        /// each known device under the new rules.
        /// </summary>
        private AggregateResult UpdateWhitelistInternal(bool permitAllHidDevices, bool permitAllNonHidDevices, List<USBDeviceInfoBase> usbDevicesWhiteList)
        {
            List<Result> lowLevelResults = new List<Result>();
            string methodName = "UsbXmslController.UpdateWhitelistInternal";
            lock (operationLock)
            {
                Result driverCheckingResult = CheckDriverCondition(methodName, true);
                if (!driverCheckingResult)
                {
                    return new AggregateResult(driverCheckingResult);
                }

                this.permitAllHidDevices = permitAllHidDevices;
                this.permitAllNonHidDevices = permitAllNonHidDevices;
                this.usbDevicesWhiteList = usbDevicesWhiteList;

                // Every device is re-evaluated, so devices allowed before can become excluded and
                // the reverse. An empty list leaves only the rule result.
                foreach (var device in completeUsbDeviceInfoAndStatusList)
                {
                    var isPermitted = IsUsbDevicePermitted(device.device);
                    lowLevelResults.Add(GlobalExcludeUsbDevice(device, !isPermitted));
                }
                // Applied once after all exclusions, rather than once per device.
                lowLevelResults.Add(ApplyUsbDeviceRule(null));
            }
            // The summary result is Success only if every collected result succeeded.
            return new AggregateResult(new Result(AggregateResult.AreAllSuccess(lowLevelResults) ? ResultValue.Success : ResultValue.Failure, methodName), lowLevelResults);
        }

        /// <summary>
        /// Adds, updates or removes one tracked USB device, keyed by bus id, from a state report.
        /// It keeps digitizer link entries and exclusions in step and raises the device-list event
        /// when a device was added or removed.
        /// </summary>
        private AggregateResult UpdateUsbDevicesInternal
        (
            string busId,
            USBDeviceState state,
            string attachedAddress,
            USBDeviceType type,
            USBDeviceClass @class,
            uint deviceId,
            string vendorName,
            string productName,
            string serialNumber
        )
        {
            string methodName = "UsbXmslController.UpdateUsbDevicesInternal";
            List<USBDeviceInfo> connectedDeviceList = null;
            bool listHasChanged = false;
            List<Result> lowLevelResults = new List<Result>();

            // Built before the lock so every log line for this report has the same description.
            // Blank text fields show as "(none)".
            string uniqueDeviceDescription = $"[BusId={busId}, " +
                                             $"Type={type}, " +
                                             $"Class={@class}, " +
                                             $"DeviceID={deviceId}, " +
                                             $"VendorName={(!string.IsNullOrWhiteSpace(vendorName) ? vendorName : "(none)")}, " +
                                             $"ProductName={(!string.IsNullOrWhiteSpace(productName) ? productName : "(none)")}, " +
                                             $"SerialNumber={(!string.IsNullOrWhiteSpace(serialNumber) ? serialNumber : "(none)")}]";

            lock (operationLock)
            {
                Result driverCheckingResult = CheckDriverCondition(methodName, true);
                if (!driverCheckingResult)
                {
                    return new AggregateResult(driverCheckingResult);
                }

                // Any state other than disabled means the device is present, so it is added or
                // updated. Disabled means it is removed.
                if (state != USBDeviceState.USB_STATE_DISABLED)
                {
                    string associatedUuid = string.Empty;
                    if (state == USBDeviceState.USB_STATE_ENABLED)
                    {
                        // Loopback IPv4, loopback IPv6 or the local marker all map to the local
                        // UUID. Other addresses are looked up by IP, and a failed lookup is only
                        // logged. States other than enabled leave the UUID empty.
                        if (attachedAddress == IPv4LocalAddress || attachedAddress == IPv6LocalAddress || attachedAddress == LocalString)
                        {
                            associatedUuid = LocalString;
                        }
                        else if (!uuidAddressInterdependencyController.TryGetUUID(IPAddressEx.Parse(attachedAddress), out associatedUuid))
                        {
                            Log.Error($"{USBPrefix} Cannot associate {attachedAddress} to a known UUID");
                        }
                    }

                    // SingleOrDefault throws if two tracked devices share this bus id, so bus ids
                    // must stay unique in the list.
                    var device = completeUsbDeviceInfoAndStatusList.SingleOrDefault(u => u.device.BusID == busId);

                    // No match gives the default tuple with both parts null, which marks a device
                    // not yet tracked.
                    if (device == (null, null))
                    {
                        USBDeviceInfo connectedNewDevice = new USBDeviceInfo
                        (
                            busId: busId,
                            serialNumber: serialNumber,
                            vendorName: vendorName,
                            productName: productName,
                            deviceId: deviceId,
                            type: type,
                            @class: @class
                        );
                        USBDeviceStatus attachedDeviceStatus = new USBDeviceStatus
                        {
                            State = state,
                            CurrentlyAttachedTransmitterUuid = associatedUuid ?? string.Empty
                        };
                        var addedDevice = (connectedNewDevice, attachedDeviceStatus);

                        Log.Info($"{string.Format("{0} New device's current state is now {1}", USBPrefix, state) + (state == USBDeviceState.USB_STATE_ENABLED ? (!string.IsNullOrWhiteSpace(associatedUuid) ? $"({associatedUuid})" : "(none)") : string.Empty)} {uniqueDeviceDescription}.");

                        // A digitizer gets a NotConfigured link entry only if its generated id has
                        // none yet, so a link kept from an earlier connection is not overwritten.
                        if (connectedNewDevice.Type == USBDeviceType.USB_DEVICE_TYPE_DIGITIZER)
                        {
                            string generatedIDForCurrentConnectedDevice = GetDigitizerGeneratedID(connectedNewDevice);
                            if (!linkedDisplayOutputByDigitizerId.ContainsKey(generatedIDForCurrentConnectedDevice))
                            {
                                linkedDisplayOutputByDigitizerId.Add(generatedIDForCurrentConnectedDevice, DigitizerSettings.LinkedDisplayOutput.NotConfigured);
                            }
                        }
                        // Add the device before taking the snapshot, so the event list includes
                        // it.
                        completeUsbDeviceInfoAndStatusList.Add(addedDevice);

                        listHasChanged = true;
                        connectedDeviceList = completeUsbDeviceInfoAndStatusList.Select(u => u.device).ToList();

                        // The new device gets the global whitelist decision first.
                        lowLevelResults.Add(GlobalExcludeUsbDevice(addedDevice, !IsUsbDevicePermitted(addedDevice.Item1)));

                        // Then each transmitter-specific exclusion already required in
                        // RequiredState is applied to it, so a late-arriving device follows the
                        // same rules as existing ones.
                        var exclusionStateByUuid = RequiredState.ExcludeState?.ExclusionStateByUuid;
                        if (exclusionStateByUuid != null)
                        {
                            foreach (var exclusionState in exclusionStateByUuid)
                            {
                                lowLevelResults.Add(SpecificExcludeUsbDevice(exclusionState.Key, addedDevice, exclusionState.Value));
                            }
                        }
                    }
                    else if (device.device != null)
                    {
                        Log.Info($"{string.Format("{0} Existing device's current state is now {1}", USBPrefix, state) + (!string.IsNullOrWhiteSpace(associatedUuid) ? $"({associatedUuid})" : string.Empty)} {uniqueDeviceDescription}.");

                        // Known device: only its state and attached transmitter are updated, and
                        // the device list event is not raised.
                        device.status.State = state;
                        // The stored UUID is replaced only when it does not contain the new one.
                        // An empty new UUID never replaces it, because every string contains the
                        // empty string.
                        if (device.status.CurrentlyAttachedTransmitterUuid?.Contains(associatedUuid ?? string.Empty) != true)
                        {
                            device.status.CurrentlyAttachedTransmitterUuid = associatedUuid ?? string.Empty;
                        }
                    }
                    else
                    {
                        // Reached when a match was found but its device part is null.
                        Log.Error($"{USBPrefix} No match found for the expected USB device {uniqueDeviceDescription}.");
                    }
                }
                else
                {
                    // A disabled report for an unknown bus id only logs a warning, and the rule is
                    // still applied below.
                    var device = completeUsbDeviceInfoAndStatusList.SingleOrDefault(u => u.device.BusID == busId);
                    if (device.device != null)
                    {
                        // The same lookup is repeated to find the tuple to remove from the list.
                        completeUsbDeviceInfoAndStatusList.Remove(completeUsbDeviceInfoAndStatusList.SingleOrDefault(u => u.device.BusID == busId));

                        Log.Info($"{USBPrefix} Removed device {uniqueDeviceDescription}.");

                        listHasChanged = true;
                        connectedDeviceList = completeUsbDeviceInfoAndStatusList.Select(u => u.device).ToList();
                        if (device.device.Type == USBDeviceType.USB_DEVICE_TYPE_DIGITIZER)
                        {
                            string generatedID = GetDigitizerGeneratedID(device.device);
                            // The digitizer's link entry is dropped only when its value is zero or
                            // less. A positive link is kept so it applies again when the digitizer
                            // returns.
                            if (linkedDisplayOutputByDigitizerId.TryGetValue(generatedID, out var linkedRxOutputId) && linkedRxOutputId <= 0)
                            {
                                linkedDisplayOutputByDigitizerId.Remove(generatedID);
                            }
                        }
                    }
                    else
                    {
                        Log.Warn($"{USBPrefix} Following USB device was already removed - nothing to do for device {uniqueDeviceDescription}.");
                    }
                }

                // Applied on every path past the driver check, including when only an error or
                // warning was logged.
                lowLevelResults.Add(ApplyUsbDeviceRule(null));
            }
            // The event carries the snapshot taken inside the lock and is raised after the lock is
            // released.
            if (listHasChanged)
            {
                UsbDeviceChanged?.Invoke(this, new AppAndDevice.EventArgs<List<USBDeviceInfo>>(connectedDeviceList));
            }
            return new AggregateResult(new Result(AggregateResult.AreAllSuccess(lowLevelResults) ? ResultValue.Success : ResultValue.Failure, methodName), lowLevelResults);
        }

        #endregion Connection/Disconnection

        /// <summary>
        /// Sets the point-to-point flag and applies the device rule under the lock, without a
        /// driver check.
        /// </summary>
        private AggregateResult EnablePointToPointInternal()
        {
            lock (operationLock)
            {
                isPointToPointEnabled = true;
                return ApplyUsbDeviceRule();
            }
        }

        /// <summary>
        /// Applies one transmitter's exclude or include to every tracked device, then applies the
        /// device rule once. The summary result succeeds only if all steps did.
        /// </summary>
        private AggregateResult ExcludeUsbDevicesInternal(string transmitterUuid, bool exclude)
        {
            List<Result> lowLevelResults = new List<Result>();
            string methodName = "UsbXmslController.ExcludeUsbDevicesInternal";

            lock (operationLock)
            {
                foreach (var device in completeUsbDeviceInfoAndStatusList)
                {
                    lowLevelResults.Add(SpecificExcludeUsbDevice(transmitterUuid, device, exclude));
                }

                lowLevelResults.Add(ApplyUsbDeviceRule(null));
            }

            return new AggregateResult(new Result(AggregateResult.AreAllSuccess(lowLevelResults) ? ResultValue.Success : ResultValue.Failure, methodName), lowLevelResults);
        }

        /// <summary>
        /// Moves USB focus on request, without a driver check. The stored focus changes and the
        /// event fires only when the device call succeeded and the UUID is new.
        /// </summary>
        private AggregateResult ChangeUsbFocusInternal(string uuid)
        {
            List<Result> lowLevelResults = new List<Result>();
            bool hasFocusChanged = false;
            string newFocus = string.Empty;

            lock (operationLock)
            {
                var result = EnableTxFocus(uuid);
                lowLevelResults.Add(result);
                // A failed focus call leaves the stored UUID unchanged, so the stored value keeps
                // the last focus that succeeded.
                if (result && CurrentlyFocusedTransmitterUUID != uuid)
                {
                    newFocus = uuid;
                    CurrentlyFocusedTransmitterUUID = newFocus;
                    hasFocusChanged = true;
                }
            }
            if (hasFocusChanged)
            {
                UsbFocusChanged?.Invoke(this, new AppAndDevice.EventArgs<string>(newFocus));
            }

            return new AggregateResult(lowLevelResults);
        }

        /// <summary>
        /// Turns the digitizer calibration flag on or off, then applies the device rule under the
        /// lock so it takes effect at once.
        /// </summary>
        private AggregateResult EnableDigitizerCalibrationInternal(bool enableDigitizerCalibration)
        {
            lock (operationLock)
            {
                isDigitizerCalibrationInProgress = enableDigitizerCalibration;
                return ApplyUsbDeviceRule();
            }
        }

        /// <summary>
        /// memberName is filled in by the compiler with the caller's name, which appears only in
        /// the debug log.
        /// </summary>
        private void AddAction(BaseAction<ActionCode, UsbXmslControllerActionPriority> action, [CallerMemberName] string memberName = "")
        {
            Log.Debug($"{USBPrefix} Adding action to the queue : {action}. ({memberName})");
            // Items go in by their own priority, so the queue does not keep them in order of
            // addition. If the queue is null, the action is logged but not queued.
            usbActionQueue?.EnqueueItem(action, action.PriorityInQueue);
        }

        /// <summary>
        /// Starts a thread that runs ProcessUsbActionQueue, which handles actions queued through
        /// AddAction.
        /// </summary>
        private void StartUsbActionProcessingThread()
        {
            // As a background thread, it does not keep the process alive at shutdown.
            Thread usbActionProcessingThread = new Thread(ProcessUsbActionQueue)
            {
                Name = "USB_OpProc",
                IsBackground = true,
            };
            usbActionProcessingThread.Start();
        }

        /// <summary>
        /// Called when an USBHotkeyPressed event is detected.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="eventArgs">The arguments passed along with the event.</param>
        private void LowLevelFrontEnd_HotkeyPressedEventHandler(object sender, XMSLReceiveUsbHotkeyEventArgs eventArgs)
        {
            // Passes the low-level hotkey event on to HotKeyPressed subscribers with this
            // controller as the sender and the same event arguments.
            HotKeyPressed?.Invoke(this, eventArgs);
        }

        #endregion Private methods
    }
}
