/*
 * Handles the USB driver's events and wraps the native Xmsl_RxUsb_* calls that register
 * transmitters, move the USB focus and set hotkeys. The focus and digitizer handlers change shared
 * state under operationLock and raise the public events only after the lock is released. The
 * pairing handler rebuilds usbStateTransmitterRegistry under usbStateTransmitterRegistryLock and
 * queues a ConformToStateAction. The device callback only queues an UpdateUsbDevicesAction. Each
 * driver wrapper runs the same steps: it checks the driver with CheckDriverCondition, returns
 * SuccessNoChange when the cached state already matches, calls the driver, updates the cache only
 * on Ok, and maps the return code through DriverResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Types;
using Utilities.Device;
using static Solnerel.Device.NativeMethods;

// The driver calls and event handlers of UsbXmslController, over the Xmsl_RxUsb_* functions.
namespace Solnerel.Rx
{
    internal partial class UsbXmslController
    {
        /// <summary>
        /// The driver reports a focus change as an address. The local IPv4 or IPv6 address, or any
        /// address containing LocalString, moves focus to the local side and always notifies, even
        /// when focus was already local. A known address is mapped to its UUID and notifies only
        /// when that UUID differs from the current one. An unknown address is logged and leaves the
        /// focus as it was. In every case the device attach rules are applied again, because they
        /// depend on the focus.
        /// </summary>
        private void LowLevelFrontEnd_UsbFocusChangedEventHandler(object sender, XMSLSelectUsbFocusEventArgs eventArgs)
        {
            bool notifyUsbFocusChanged = false;

            lock (operationLock)
            {
                // These are string comparisons on the address exactly as the event reports it.
                if (eventArgs.IPAddress == IPv4LocalAddress || eventArgs.IPAddress == IPv6LocalAddress || eventArgs.IPAddress.Contains(LocalString))
                {
                    CurrentlyFocusedTransmitterUUID = LocalString;
                    CurrentlyFocusedTransmitterAddress = IPv4LocalAddress;
                    notifyUsbFocusChanged = true;
                }
                else if (uuidAddressInterdependencyController.TryGetUUID(IPAddressEx.Parse(eventArgs.IPAddress), out string uuid))
                {
                    if (CurrentlyFocusedTransmitterUUID != uuid)
                    {
                        CurrentlyFocusedTransmitterUUID = uuid;
                        CurrentlyFocusedTransmitterAddress = eventArgs.IPAddress;
                        notifyUsbFocusChanged = true;
                    }
                }
                else
                {
                    Log.Error($"{USBPrefix} Cannot associate {eventArgs.IPAddress} to a known UUID");
                }

                // No allowed list is passed, so the Follow branch of ApplyUsbDeviceRule is open to
                // every non point-to-point device. The AggregateResult it returns is not used
                // here.
                ApplyUsbDeviceRule();
            }

            // The notification is decided inside the lock but raised outside it, so subscribers
            // that call back into the controller do not run while operationLock is held.
            if (notifyUsbFocusChanged)
            {
                UsbFocusChanged?.Invoke(this, new EventArgs<string>(CurrentlyFocusedTransmitterUUID));
            }
        }

        /// <summary>
        /// Turns the bus ID reported by the driver into the digitizer's generated ID and raises
        /// UsbDigitizerTouched with it. A bus ID with no known device, or a device whose generated
        /// ID is blank, raises nothing.
        /// </summary>
        private void LowLevelFrontEnd_UsbDigitizerTouchedEventHandler(object sender, XMSLUsbDigitizerTouchedEventArgs eventArgs)
        {
            string generatedIdOfTouchedDigitizer = string.Empty;

            lock (operationLock)
            {
                // When no entry matches, FirstOrDefault returns the default tuple, whose device is
                // null, so this reads null instead of throwing.
                USBDeviceInfo touchedDevice = completeUsbDeviceInfoAndStatusList.FirstOrDefault(i => i.device.BusID == eventArgs.BusID).device;
                if (touchedDevice != null)
                {
                    generatedIdOfTouchedDigitizer = GetDigitizerGeneratedID(touchedDevice);
                }
            }

            if (!string.IsNullOrWhiteSpace(generatedIdOfTouchedDigitizer))
            {
                UsbDigitizerTouched?.Invoke(this, new EventArgs<string>(generatedIdOfTouchedDigitizer));
            }
        }

        /// <summary>
        /// Keeps usbStateTransmitterRegistry in step with the UUID/address pairing. A new pair at
        /// the local IPv4 address is ignored entirely. Discarded entries stay in the list but are
        /// flagged as not to be registered. The new pair is then added, or flagged again if it is
        /// already present. A copy of the list is taken under the lock and queued after the lock is
        /// released.
        /// </summary>
        private void UuidAddressInterdependencyController_InterdependencyChanged(object sender, UuidAddressInterdependencyChangedEventArgs e)
        {
            UsbState.UsbRegisterState newRegisterState;

            if (e.NewPair.Address != IPAddressEx.Parse(IPv4LocalAddress))
            {
                lock (usbStateTransmitterRegistryLock)
                {
                    Log.Debug($"{USBPrefix} InterdependencyChanged DiscardedUUID={e.DiscardedUUID ?? "(null)"}, DiscardedAddress={e.DiscardedAddress?.ToString() ?? "(null)"}, NewPair=[{e.NewPair.UUID}, {e.NewPair.Address}]");

                    // Example: with DiscardedUUID "A" and DiscardedAddress X, every entry with
                    // UUID "A" (at any address) and every entry at X (with any UUID) is flagged
                    // false. A blank UUID or a null address on its own matches nothing.
                    foreach (var discardedMapping in usbStateTransmitterRegistry.Where(i => (!string.IsNullOrWhiteSpace(e.DiscardedUUID) && i.UUID == e.DiscardedUUID) || (e.DiscardedAddress != null && Equals(i.Address, e.DiscardedAddress))))
                    {
                        discardedMapping.NeedToBeRegistered = false;
                    }

                    // An entry is found only when both UUID and address match. So a known UUID at
                    // a new address gets a second element instead of having the old one updated.
                    if (e.NewPair.UUID != null || e.NewPair.Address != null)
                    {
                        var existing = usbStateTransmitterRegistry.FirstOrDefault(i => i.UUID == e.NewPair.UUID && Equals(i.Address, e.NewPair.Address));
                        if (existing == null)
                        {
                            usbStateTransmitterRegistry.Add(new UsbState.UsbRegisterState.UsbRegisterElement(e.NewPair.UUID, e.NewPair.Address, true));
                        }
                        else
                        {
                            existing.NeedToBeRegistered = true;
                        }
                    }

                    // The list is copied, so later changes to the registry do not alter the state
                    // that was already queued.
                    newRegisterState = new UsbState.UsbRegisterState(usbStateTransmitterRegistry.ToList());
                }

                // The digitizers and devices follow the newly registered transmitters.
                AddAction(new ConformToStateAction(registerState: newRegisterState));
            }
        }

        /// <summary>
        /// Called by the native driver for each device change. Every call pushes the boot
        /// inactivity timer back by a full UsbCallbackBootInactivityTimeout. The infinite period
        /// makes the timer one-shot. The update itself is queued as an action instead of being
        /// handled on the callback thread.
        /// </summary>
        private void UsbDeviceUpdateCallback(string busId, USBDeviceState state, string attachedAddress, USBDeviceType type, USBDeviceClass @class,
            uint deviceId, string vendorName, string productName, string serialNumber, IntPtr userData)
        {
            usbCallbackBootInactivityTimer?.Change(UsbCallbackBootInactivityTimeout, System.Threading.Timeout.InfiniteTimeSpan);

            AddAction(new UpdateUsbDevicesAction(busId, state, attachedAddress, type, @class, deviceId, vendorName, productName, serialNumber));
        }

        /// <summary>
        /// Shared precondition for every driver call. A disposed instance throws instead of
        /// returning a Result. An unavailable driver gives NotAvailable. With checkIfNotStarted
        /// true the driver must be started, otherwise the result is NotRunning. With false it must
        /// not be started, otherwise the result is InvalidOperation with
        /// DriverAlreadyStartedMessage. Callers already hold operationLock, and the lock is
        /// re-entrant on the same thread.
        /// </summary>
        private Result CheckDriverCondition(string location, bool checkIfNotStarted = true)
        {
            lock (operationLock)
            {
                if (isDisposed)
                {
                    Log.Error($"{USBPrefix} {location} {InstanceDisposedMessage}.");
                    throw new ObjectDisposedException(nameof(UsbXmslController));
                }

                if (!isDriverAvailable)
                {
                    Log.Error($"{USBPrefix} {location} {DriverNotAvailableMessage}.");
                    return new Result(ResultValue.NotAvailable, location, DriverNotAvailableMessage);
                }

                if (checkIfNotStarted != isStarted)
                {
                    string message = checkIfNotStarted ? DriverNotStartedMessage : DriverAlreadyStartedMessage;
                    Log.Error($"{USBPrefix} {location} {message}.");
                    return new Result(checkIfNotStarted ? ResultValue.NotRunning : ResultValue.InvalidOperation, location, message);
                }

                return new Result(ResultValue.Ok, location);
            }
        }

        /// <summary>
        /// A device passes if the blanket permit for its kind (HID or non-HID) is set, or if its
        /// GeneratedID is on the white list. A null white list counts as no match. Example: a
        /// device with the Hid flag, permitAllHidDevices false and no white list entry is refused.
        /// </summary>
        private bool IsUsbDevicePermitted(USBDeviceInfo device)
        {
            bool isHid = device.Class.HasFlag(USBDeviceClass.Hid);
            return (isHid ? permitAllHidDevices : permitAllNonHidDevices) ||
                   (usbDevicesWhiteList?.Any(whiteListedDevice => whiteListedDevice.GeneratedID == device.GeneratedID) ?? false);
        }

        /// <summary>
        /// Chooses one attach rule per known device, in priority order: a forced destination, then
        /// the digitizer rule, then Follow, then a fixed attachment to the local side or to the
        /// focused transmitter. Each driver result is collected.
        /// </summary>
        private AggregateResult ApplyUsbDeviceRule(List<string> allowedTransmitterUuids = null)
        {
            string location = $"{nameof(UsbXmslController)}.{nameof(ApplyUsbDeviceRule)}";
            List<Result> results = new List<Result>();

            lock (operationLock)
            {
                // The focus counts as local when no transmitter focus mode is set, or when local
                // focus was enabled through the driver.
                bool localFocus = currentFocusMode == FocusMode.None || isFocusSetOnLocal;

                foreach (var (usbDeviceInfo, status) in completeUsbDeviceInfoAndStatusList)
                {
                    var deviceAndStatus = (usbDeviceInfo, status);

                    // A forced destination (e.g. logs retrieval through the OSD) wins over every other rule.
                    if (!string.IsNullOrWhiteSpace(status.ForcedDestination))
                    {
                        results.Add(SetUsbDeviceAttachRule(deviceAndStatus, USBDeviceAttachRule.AttachToSpecificTx, status.ForcedDestination, true));
                    }
                    else if (usbDeviceInfo.Type == USBDeviceType.Digitizer)
                    {
                        // A digitizer goes to the transmitter shown full screen on its linked output, else stays local.
                        StreamId linkedStreamId = StreamId.Unused;
                        // A digitizer goes to a transmitter only if all of these hold: calibration
                        // is not running, the focus is not local, connectivity parameters are
                        // known, the digitizer is linked to an output, and that output has a
                        // layout. A null layout, or a layout with no full-screen stream, leaves
                        // the stream Unused, and the digitizer then stays local.
                        if (!isDigitizerCalibrationInProgress && !localFocus && currentConnectivityParameters != null &&
                            linkedDisplayOutputByDigitizerId.TryGetValue(GetDigitizerGeneratedID(usbDeviceInfo), out var linkedOutput) &&
                            currentConnectivityParameters.Value.ccp.DisplayOutputLayoutById.TryGetValue(ToRxDisplayOutputId(linkedOutput), out var linkedLayout))
                        {
                            linkedStreamId = linkedLayout?.GetFullScreenStream() ?? StreamId.Unused;
                        }

                        results.Add(SetUsbDeviceAttachRule(deviceAndStatus, USBDeviceAttachRule.AttachToSpecificTx, linkedStreamId != StreamId.Unused ? linkedStreamId.Uuid : LocalString));
                    }
                    else if (!isPointToPointEnabled && allowedTransmitterUuids?.Contains(CurrentlyFocusedTransmitterUUID) != false)
                    {
                        results.Add(SetUsbDeviceAttachRule(deviceAndStatus, USBDeviceAttachRule.Follow));
                    }
                    else
                    {
                        results.Add(SetUsbDeviceAttachRule(deviceAndStatus, USBDeviceAttachRule.AttachToSpecificTx, localFocus ? LocalString : CurrentlyFocusedTransmitterUUID));
                    }
                }
            }

            // With no devices there are no results, so SuccessNoChange with a message is returned
            // instead of an empty aggregate.
            return results.Count > 0
                ? new AggregateResult(results)
                : new AggregateResult(ResultValue.SuccessNoChange, location, "No USB devices detected.");
        }

        /// <summary>
        /// registeredTransmitterAddressByUuid mirrors what the driver holds. Registering an already
        /// registered UUID at the same address does nothing, and so does unregistering an unknown
        /// UUID. Unregistering sends the cached address, not the argument, so the address argument
        /// does not matter when enable is false.
        /// </summary>
        private Result RegisterTx(string uuid, IPAddressEx address, bool enable)
        {
            string location = $"{nameof(UsbXmslController)}.{nameof(RegisterTx)}";

            lock (operationLock)
            {
                Result canPerformOperation = CheckDriverCondition(location);
                if (!canPerformOperation)
                {
                    return canPerformOperation;
                }

                if (string.IsNullOrWhiteSpace(uuid))
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(uuid))}.");
                    // The null check comes after the driver check, so with the driver not started
                    // a blank UUID returns a Result instead of throwing.
                    throw new ArgumentNullException(nameof(uuid));
                }

                // If already in the requested state, stop.
                bool uuidIsRegistered = registeredTransmitterAddressByUuid.TryGetValue(uuid, out IPAddressEx registeredAddress);
                if ((enable && uuidIsRegistered && Equals(registeredAddress, address)) || (!enable && !uuidIsRegistered))
                {
                    return new Result(ResultValue.SuccessNoChange, location);
                }

                LowLevelReturnCode result;
                using (new IntervalWatch($"{USBPrefix} Xmsl_RxUsb_RegisterTx(szTxIpAddr={(enable ? address : registeredAddress)}, bRegister={enable})", true, TimeSpan.FromSeconds(1)))
                {
                    result = Xmsl_RxUsb_RegisterTx(session.Handle, (enable ? address : registeredAddress).ToString(), enable);
                }

                // The cache changes only on Ok. A failed call leaves it untouched, so a retry is
                // not skipped as SuccessNoChange.
                if (result == LowLevelReturnCode.Ok)
                {
                    if (enable)
                        registeredTransmitterAddressByUuid[uuid] = address;
                    else
                        registeredTransmitterAddressByUuid.Remove(uuid);
                }

                return DriverResult(result, location);
            }
        }

        /// <summary>
        /// isFocusSetOnLocal mirrors the driver's local focus flag. It is set only after the driver
        /// accepts the change, and a request matching the current value makes no driver call.
        /// </summary>
        private Result EnableLocalFocus(bool enable)
        {
            string location = $"{nameof(UsbXmslController)}.{nameof(EnableLocalFocus)}";

            lock (operationLock)
            {
                Result canPerformOperation = CheckDriverCondition(location);
                if (!canPerformOperation)
                {
                    return canPerformOperation;
                }

                if (isFocusSetOnLocal == enable)
                {
                    return new Result(ResultValue.SuccessNoChange, location);
                }

                LowLevelReturnCode result;
                using (new IntervalWatch($"{USBPrefix} Xmsl_RxUsb_EnableLocalFocus(bEnable={enable})", true, TimeSpan.FromSeconds(1)))
                {
                    result = Xmsl_RxUsb_EnableLocalFocus(session.Handle, enable);
                }

                if (result == LowLevelReturnCode.Ok)
                {
                    isFocusSetOnLocal = enable;
                }

                return DriverResult(result, location);
            }
        }

        /// <summary>
        /// The transmitter must already have been registered through RegisterTx. The address sent
        /// to the driver comes from the UUID/address controller, not from the registration cache.
        /// On Ok the mode becomes Manual and the address is stored. The UUID is not changed here;
        /// the focus change handler sets it from the address the driver reports.
        /// </summary>
        private Result EnableTxFocus(string transmitterUuid)
        {
            string location = $"{nameof(UsbXmslController)}.{nameof(EnableTxFocus)}";

            lock (operationLock)
            {
                Result canPerformOperation = CheckDriverCondition(location);
                if (!canPerformOperation)
                {
                    return canPerformOperation;
                }

                if (string.IsNullOrWhiteSpace(transmitterUuid))
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(transmitterUuid))}.");
                    throw new ArgumentNullException(nameof(transmitterUuid));
                }

                if (!registeredTransmitterAddressByUuid.ContainsKey(transmitterUuid))
                {
                    string message = string.Format(TransmitterNotRegisteredMessageFormat, transmitterUuid);
                    Log.Error($"{USBPrefix} {message}.");
                    return new Result(ResultValue.MouseRegionTransmitterNotRegistered, location, message);
                }

                if (!uuidAddressInterdependencyController.TryGetAddress(transmitterUuid, out IPAddressEx addressOfUuid))
                {
                    string message = string.Format(UuidAddressLookUpFailedMessageFormat, transmitterUuid);
                    Log.Error($"{USBPrefix} {message}.");
                    return new Result(ResultValue.UuidAddressLookUpFailed, location, message);
                }

                // The addresses are compared as strings, the stored one against the looked-up
                // address's ToString().
                if (currentFocusMode == FocusMode.Manual && CurrentlyFocusedTransmitterUUID == transmitterUuid &&
                    CurrentlyFocusedTransmitterAddress == addressOfUuid.ToString())
                {
                    return new Result(ResultValue.SuccessNoChange, location);
                }

                LowLevelReturnCode result;
                using (new IntervalWatch($"{USBPrefix} Xmsl_RxUsb_SetTxFocus(szTxIpAddr={addressOfUuid})", true, TimeSpan.FromSeconds(1)))
                {
                    result = Xmsl_RxUsb_SetTxFocus(session.Handle, addressOfUuid.ToString());
                }

                if (result == LowLevelReturnCode.Ok)
                {
                    currentFocusMode = FocusMode.Manual;
                    CurrentlyFocusedTransmitterAddress = addressOfUuid.ToString();
                }

                return DriverResult(result, location);
            }
        }

        /// <summary>
        /// Releases the transmitter focus by pointing it at the local IPv4 address, and resets the
        /// mode to None. It does not change isFocusSetOnLocal.
        /// </summary>
        private Result DisableTxFocus()
        {
            string location = $"{nameof(UsbXmslController)}.{nameof(DisableTxFocus)}";

            lock (operationLock)
            {
                Result canPerformOperation = CheckDriverCondition(location);
                if (!canPerformOperation)
                {
                    return canPerformOperation;
                }

                if (currentFocusMode == FocusMode.None)
                {
                    return new Result(ResultValue.SuccessNoChange, location);
                }

                LowLevelReturnCode result;
                using (new IntervalWatch($"{USBPrefix} Xmsl_RxUsb_SetTxFocus(szTxIpAddr={IPv4LocalAddress})", true, TimeSpan.FromSeconds(1)))
                {
                    result = Xmsl_RxUsb_SetTxFocus(session.Handle, IPv4LocalAddress);
                }

                if (result == LowLevelReturnCode.Ok)
                {
                    currentFocusMode = FocusMode.None;
                }

                return DriverResult(result, location);
            }
        }

        /// <summary>
        /// Nothing is cached here, so every call reaches the driver. The array length is passed as
        /// the count, so an empty array sends a count of 0.
        /// </summary>
        private Result SetHotkeys(uint[] hotkeys)
        {
            string location = $"{nameof(UsbXmslController)}.{nameof(SetHotkeys)}";

            lock (operationLock)
            {
                Result canPerformOperation = CheckDriverCondition(location);
                if (!canPerformOperation)
                {
                    return canPerformOperation;
                }

                if (hotkeys == null)
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullMessageFormat, nameof(hotkeys))}.");
                    throw new ArgumentNullException(nameof(hotkeys));
                }

                LowLevelReturnCode result;
                using (new IntervalWatch($"{USBPrefix} Xmsl_RxUsb_SetHotkeys", true, TimeSpan.FromSeconds(1)))
                {
                    result = Xmsl_RxUsb_SetHotkeys(session.Handle, hotkeys, (uint)hotkeys.Length);
                }

                return DriverResult(result, location);
            }
        }

        /// <summary>
        /// Ok maps to Ok. Any other code is logged and returned as GenericErrorMessage, with the
        /// code formatted into the message.
        /// </summary>
        private static Result DriverResult(LowLevelReturnCode result, string location)
        {
            if (result == LowLevelReturnCode.Ok)
            {
                return new Result(ResultValue.Ok, location);
            }

            string errorMessage = string.Format(DriverOperationFailedMessageFormat, result);
            Log.Error($"{USBPrefix} {errorMessage}.");
            return new Result(ResultValue.GenericErrorMessage, location, errorMessage);
        }
    }
}
