#region Using

using AppAndDevice;
using Solnerel.Device;
using Solnerel.ServiceInterface.Data.DataModel;
using Solnerel.Types;
using Solnerel.Types.Constants;
using Nito.AsyncEx;
using ServiceStack;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using static Solnerel.Device.EnumExtensions;
using static Solnerel.Device.NativeMethods;
using static Solnerel.Rx.UsbXmslController.ConformToStateAction;
using static Solnerel.Rx.UsbXmslController.StateActionBase;
using static Solnerel.Rx.UsbXmslController.UpdateTransmitterLocksAction;
using static Solnerel.Rx.UsbXmslController.UsbState.UsbRegisterState;
using static Solnerel.Types.Constants.Constants;
using static Solnerel.Types.EnumExtensions;
using static System.Linq.Enumerable;
using static Utilities.Device.DateTimeEx;
using static Utilities.Device.Logging;
using static Utilities.Device.MiscExt;
using static Utilities.Device.RetryHelper;
using StreamId = Solnerel.Types.StreamId;
using Timer = System.Timers.Timer;

#endregion Using

#if QUALETRO_USE_EXTIO

namespace Solnerel.Rx
{
    internal partial class UsbXmslController
        : IDisposable
    {
        #region Event generators

        #region Custom

        private void LowLevelFrontEnd_UsbFocusChangedEventHandler(
            object                      sender,
            XMSLSelectUsbFocusEventArgs eventArgs)
        {
            Boolean notifyUsbFocusChanged = false;

            lock (operationLock)
            {
                if ((eventArgs.IPAddress == IPv4LocalAddress) ||
                    (eventArgs.IPAddress == IPv6LocalAddress) ||
                    (eventArgs.IPAddress.Contains(LocalString)))
                {
                    CurrentlyFocusedTransmitterUUID = LocalString;
                    CurrentlyFocusedTransmitterAddress = IPv4LocalAddress;
                    notifyUsbFocusChanged = true;
                }
                else
                {
                    if (uuidAddressInterdependencyController.
                        TryGetUUID(
                            IPAddressEx.Parse(eventArgs.IPAddress),
                            out String uuid))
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
                        Log.Error(
                            $"{USBPrefix}Cannot associate {eventArgs.IPAddress} to a " +
                            $"known UUID");
                    }
                }

                ApplyUsbDeviceRule();
            }

            if (notifyUsbFocusChanged)
            {
                UsbFocusChanged?.Invoke(this, new EventArgs<String>(CurrentlyFocusedTransmitterUUID));
            }
        }

        private void LowLevelFrontEnd_UsbDigitizerTouchedEventHandler(
            object                       sender,
            XMSLUsbDigitizerTouchedEventArgs eventArgs)
        {
            String generatedIdOfTouchedDigitizer = String.Empty;

            lock (operationLock)
            {
                USBDeviceInfo touchedDevice = completeUsbDeviceInfoAndStatusList.
                    FirstOrDefault(i => (i.UsbDeviceInfo.BusID == eventArgs.BusID)).UsbDeviceInfo;

                if (touchedDevice != null)
                {
                    generatedIdOfTouchedDigitizer =
                        GetDigitizerGeneratedID(touchedDevice);
                }
            }

            if (!String.IsNullOrWhiteSpace(generatedIdOfTouchedDigitizer))
            {
                UsbDigitizerTouched?.Invoke(this, new EventArgs<String>(generatedIdOfTouchedDigitizer));
            }
        } //LowLevelFrontEnd_UsbDigitizerTouchedEventHandler()

        private void UuidAddressInterdependencyController_InterdependencyChanged(
            Object                                  sender,
            UuidAddressInterdependencyChangedEventArgs e)
        {
            UsbState.UsbRegisterState newRegisterState;

            IPAddressEx ownIpAddress = IPAddressEx.Parse(IPv4LocalAddress);

            if (e.NewPair.Item2 != ownIpAddress)
            {
                lock (usbStateTransmitterRegistryLock)
                {
                    Log.Debug(
                        $"{USBPrefix}UuidAddressInterdependencyController_InterdependencyChanged{Environment.NewLine}" +
                        $"DiscardedUUID={e.DiscardedUUID ?? "(null)"}{Environment.NewLine}" +
                        $"DiscardedAddress={e.DiscardedAddress?.ToString() ?? "(null)"}{Environment.NewLine}" +
                        $"NewPair={(e.NewPair.Item1 == null && e.NewPair.Item2 == null ? "(default)" : $"[{e.NewPair.Item1}, {e.NewPair.Item2}]")}");

                    if (!String.IsNullOrWhiteSpace(e.DiscardedUUID))
                    {
                        foreach (UsbState.UsbRegisterState.UsbRegisterElement discardedMapping
                                    in usbStateTransmitterRegistry.Where(
                                        i => (i.UUID == e.DiscardedUUID)))
                        {
                            discardedMapping.NeedToBeRegistered = false;
                        }
                    }

                    if (e.DiscardedAddress != null)
                    {
                        foreach (UsbState.UsbRegisterState.UsbRegisterElement discardedMapping
                                    in usbStateTransmitterRegistry.Where(
                                        i => (i.Address == e.DiscardedAddress)))
                        {
                            discardedMapping.NeedToBeRegistered = false;
                        }
                    }

                    if ((e.NewPair.Item1 != null) || (e.NewPair.Item2 != null))
                    {
                        UsbState.UsbRegisterState.UsbRegisterElement existing = usbStateTransmitterRegistry.FirstOrDefault(
                            i => (i.UUID == e.NewPair.Item1 && i.Address == e.NewPair.Item2));

                        if (existing == null)
                        {
                            usbStateTransmitterRegistry.Add(new UsbState.UsbRegisterState.UsbRegisterElement(
                                e.NewPair.Item1,
                                e.NewPair.Item2,
                                true));
                        }
                        else
                        {
                            existing.NeedToBeRegistered = true;
                        }
                    }

                    newRegisterState =
                        new UsbState.UsbRegisterState(usbStateTransmitterRegistry.ToList());
                }

                //
                // Let's change the state of the digitizers and the devices
                // based on the new registered transmitters with the new info we got.
                AddAction(new ConformToStateAction(registerState: newRegisterState));
            }
        }

        #endregion Custom

        #endregion Event generators

        #region Methods

        #region Private

        private Result CheckDriverCondition(
            String  location,
            Boolean checkIfNotStarted = true)
        {
            lock (operationLock)
            {
                if (isDisposed)
                {
                    Log.Error(
                        $"{USBPrefix}{location} This instance was disposed.");

                    throw new ObjectDisposedException(nameof(UsbXmslController));
                }

                if (!isDriverAvailable)
                {
                    Log.Error(
                        $"{USBPrefix}{location} The driver is not available.");

                    return new Result(
                        ResultValue.DriverNotAvailable,
                        location,
                        DriverNotAvailableMessage);
                }

                if (checkIfNotStarted)
                {
                    if (!isStarted)
                    {
                        Log.Error(
                            $"{USBPrefix}{location} The driver is not started.");

                        return new Result(
                            ResultValue.DriverNotStarted,
                            location,
                            DriverNotStartedMessage);
                    }
                }
                else
                {
                    if (isStarted)
                    {
                        Log.Error(
                            $"{USBPrefix}{location} The driver is already started.");

                        return new Result(
                            ResultValue.DriverNotStarted,
                            location,
                            DriverAlreadyStartedMessage);
                    }
                }

                return new Result(ResultValue.Ok, location);
            }
        } //CheckDriverCondition()

        private Boolean IsUsbDevicePermitted(USBDeviceInfo device)
        {
            if (!permitAllHidDevices || !permitAllNonHidDevices)
            {
                if (permitAllHidDevices && device.Class.HasFlag(USBDeviceClass.Hid))
                {
                    return true;
                }
                else if (permitAllNonHidDevices && !device.Class.HasFlag(USBDeviceClass.Hid))
                {
                    return true;
                }
                else
                {
                    return usbDevicesWhiteList?.Any(
                            whiteListedDevice => whiteListedDevice.GeneratedID == device.GeneratedID) ?? false;
                }
            }

            return true;
        } //IsUsbDevicePermitted()

        private AggregateResult ApplyUsbDeviceRule(
            List<String> allowedTransmitterUuids = null)
        {
            String location = $"{nameof(UsbXmslController)}.{nameof(ApplyUsbDeviceRule)}";
            List<Result> results = new List<Result>();

            lock (operationLock)
            {
                Boolean? nextHid = null;
                (USBDeviceInfo UsbDeviceInfo, USBDeviceStatus Status)? nextFirstHid = null;
                (USBDeviceInfo UsbDeviceInfo, USBDeviceStatus Status)? nextSecondaryHid = null;
                (USBDeviceInfo UsbDeviceInfo, USBDeviceStatus Status)? nextHotkeyHid = null;

                foreach ((USBDeviceInfo UsbDeviceInfo, USBDeviceStatus Status) in completeUsbDeviceInfoAndStatusList)
                {
                    USBDeviceType type = UsbDeviceInfo.Type;
                    Boolean assignedPreEmpt = false;
                    Boolean attachedIp = isLocalTransmitterAttached(Status);
                    Boolean focusedIp = isLocalTransmitterFocused(Status);

                    switch (type)
                    {
                        // Transmitter
                        case USBDeviceType.Transmitter:
                        {
                            Boolean pre = allowedTransmitterUuids?.Contains(CurrentlyFocusedTransmitterUUID) == true &&
                                          Status.Rule == USBDeviceAttachRule.Custom &&
                                          !allowedTransmitterUuids.Contains(Status.CurrentlyAttachedTransmitterUuid);

                            // Force attach to operate with transmitter provisioning
                            if (!String.IsNullOrWhiteSpace(Status.ForcedDestination))
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.Custom,
                                                  Status.ForcedDestination,
                                                  true));
                            }
                            else if (currentFocusMode == FocusMode.None)
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.Passive));
                            }
                            else if (Status.Rule != USBDeviceAttachRule.Custom ||
                                     Status.CurrentlyAttachedTransmitterUuid?.Contains(
                                         LocalString) == true || pre)
                            {
                                results.Add(focusedIp
                                    ? SetUsbDeviceAttachRule(
                                        new(UsbDeviceInfo, Status),
                                        USBDeviceAttachRule.Passive)
                                    : SetUsbDeviceAttachRule(
                                        new(UsbDeviceInfo, Status),
                                        USBDeviceAttachRule.Custom,
                                        CurrentlyFocusedTransmitterUUID));
                            }
                            else if (attachedIp)
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.Passive));
                            }
                            else
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.Custom,
                                                  Status.CurrentlyAttachedTransmitterUuid));
                            }

                            break;
                        }

                        // HID
                        case USBDeviceType.Hid:
                        case USBDeviceType.ScrollWheel:
                        case USBDeviceType.DeviceControl:
                        {
                            if (!isPointToPointEnabled)
                            {
                                if (type == USBDeviceType.Hid)
                                {
                                    if (nextHid == null)
                                    {
                                        nextHid = true;
                                        nextHotkeyHid = (UsbDeviceInfo, Status);
                                        assignedPreEmpt = true;
                                    }
                                }
                                else
                                {
                                    if (nextHid == null)
                                    {
                                        nextHid = false;
                                    }

                                    if (nextHid == false)
                                    {
                                        if (type == USBDeviceType.DeviceControl && nextFirstHid == null)
                                        {
                                            nextFirstHid = (UsbDeviceInfo, Status);
                                            assignedPreEmpt = true;
                                        }
                                        else if (type == USBDeviceType.ScrollWheel && nextSecondaryHid == null)
                                        {
                                            nextSecondaryHid = (UsbDeviceInfo, Status);
                                            assignedPreEmpt = true;
                                        }
                                    }
                                }
                            }

                            if (!String.IsNullOrWhiteSpace(Status.ForcedDestination))
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.Custom,
                                                  Status.ForcedDestination,
                                                  true));
                            }
                            else if (!isPointToPointEnabled && assignedPreEmpt)
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.FollowFocus));
                            }
                            else if (currentFocusMode == FocusMode.None || isFocusSetOnLocal)
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.Custom,
                                                  LocalString));
                            }
                            else if (focusedIp)
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.Passive));
                            }
                            else
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.Custom,
                                                  CurrentlyFocusedTransmitterUUID));
                            }

                            break;
                        }

                        // Digitizer
                        case USBDeviceType.Digitizer:
                        {
                            // Get Digitizer Generated ID
                            String digitizerGeneratedId = GetDigitizerGeneratedID(UsbDeviceInfo);

                            if (!String.IsNullOrWhiteSpace(Status.ForcedDestination))
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.Custom,
                                                  Status.ForcedDestination,
                                                  true));
                            }
                            else if (isDigitizerCalibrationInProgress)
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.Custom,
                                                  LocalString));
                            }
                            else if (currentFocusMode == FocusMode.None || isFocusSetOnLocal || attachedIp ||
                                     // linkedDisplayOutputByDigitizerId was not initialized or the
                                     // XML containing the info is corrupt
                                     !linkedDisplayOutputByDigitizerId.
                                         TryGetValue(
                                             digitizerGeneratedId,
                                             out Utilities.Device.DigitizerSettings.LinkedDisplayOutput id) ||
                                     // automatic linking has been disabled for this digitizer
                                     id == Utilities.Device.DigitizerSettings.LinkedDisplayOutput.None ||
                                     id == Utilities.Device.DigitizerSettings.LinkedDisplayOutput.NotSet ||
                                     // none of the connected connectivity parameters supports "Single Output" mode
                                     currentConnectivityParameters == null ||
                                     !currentConnectivityParameters.Value.Item2.DisplayOutputLayoutById.
                                         TryGetValue(id, out DisplayOutputLayout usbLinkedDisplayOutputLayout))
                            {
                                results.Add(SetUsbDeviceAttachRule(
                                                  new(UsbDeviceInfo, Status),
                                                  USBDeviceAttachRule.Passive));
                            }
                            else
                            {
                                StreamId usbLinkedStreamId =
                                    (usbLinkedDisplayOutputLayout?.GetFullScreenStream() ??
                                     StreamId.Unused);

                                Boolean usbLinkedStreamIsAttached =
                                    isLocalTransmitterAttached(Status);

                                if (usbLinkedStreamId != StreamId.Unused && !usbLinkedStreamIsAttached)
                                {
                                    results.Add(SetUsbDeviceAttachRule(
                                                      new(UsbDeviceInfo, Status),
                                                      USBDeviceAttachRule.Custom,
                                                      usbLinkedStreamId.Uuid));
                                }
                                else
                                {
                                    results.Add(SetUsbDeviceAttachRule(
                                                      new(UsbDeviceInfo, Status),
                                                      USBDeviceAttachRule.Passive));
                                }
                            }

                            break;
                        } //case USBDeviceType.Digitizer:
                    } //switch
                } //foreach devices
            }

            return
                results.Count > 0
                    ? new AggregateResult(results)
                    : new AggregateResult(unchecked((ResultValue)(-1)),
                                                location,
                                                $"No USB devices detected.");
        } //ApplyUsbDeviceRule()

        private void UsbDeviceUpdateCallback(
            String busId,
            USBDeviceState state,
            String attachedAddress,
            USBDeviceType type,
            USBDeviceClass @class,
            UInt32 deviceId,
            String vendorName,
            String productName,
            String serialNumber,
            IntPtr userData)
        {
            usbCallbackBootInactivityTimer?.Change(
                UsbCallbackBootInactivityTimeout, Timeout.InfiniteTimeSpan);

            AddAction(new UpdateUsbDevicesAction(
                                  busId,
                                  state,
                                  attachedAddress,
                                  type,
                                  @class,
                                  deviceId,
                                  vendorName,
                                  productName,
                                  serialNumber));
        } //UsbDeviceUpdateCallback()

        private Result RegisterTx(
            String   uuid,
            IPAddressEx address,
            Boolean enable)
        {
            String location;
            Result canPerformOperation;
            Boolean uuidIsRegistered;
            IPAddressEx registeredAddressExistingForOtherUuid;
            LowLevelReturnCode result;

            lock (operationLock)
            {
                location = $"{nameof(UsbXmslController)}.{nameof(RegisterTx)}";
                canPerformOperation = CheckDriverCondition(location);

                if (!(canPerformOperation.Success))
                {
                    return canPerformOperation;
                }

                //
                // Check parameter state.
                if (String.IsNullOrWhiteSpace(uuid))
                {
                    Log.Error(
                        $"{USBPrefix}{String.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(uuid))}.");

                    throw new ArgumentNullException(nameof(uuid));
                }

                //
                // If already in requested state, stop.
                uuidIsRegistered =
                    registeredTransmitterAddressByUuid.TryGetValue(
                        uuid, out registeredAddressExistingForOtherUuid);

                if ((enable && uuidIsRegistered && registeredAddressExistingForOtherUuid == address) ||
                    (!enable && !uuidIsRegistered))
                {
                    return new Result(unchecked((ResultValue)(-1)), location);
                }

                using (IntervalWatch watchdog = new IntervalWatch(
                    $"{USBPrefix} {nameof(Xmsl_RxUsb_RegisterTx)}(" +
                    $"{nameof(pszTxIpAddr)}={(enable ? address : registeredAddressExistingForOtherUuid)}, " +
                    $"{nameof(bEnable)}={enable})",
                    true,
                    TimeSpan.FromSeconds(1)))
                {
                    result =
                        Xmsl_RxUsb_RegisterTx(
                            session.Handle,
                            (enable ? address : registeredAddressExistingForOtherUuid).ToString(),
                            enable);
                }

                if (result == LowLevelReturnCode.Ok)
                {
                    if (enable)
                    {
                        registeredTransmitterAddressByUuid[uuid] = address;
                    }
                    else
                    {
                        registeredTransmitterAddressByUuid.Remove(uuid);
                    }

                    return new Result(ResultValue.Ok, location);
                }

                //else

                String errorMessage = String.Format(DriverOperationFailedMessageFormat, result);

                Log.Error($"{USBPrefix}{errorMessage}.");

                return new Result(ResultValue.Error, location, errorMessage);
            }
        } //RegisterTx()

        private Result EnableLocalFocus(Boolean enable)
        {
            String location;
            Result canPerformOperation;
            LowLevelReturnCode result;

            lock (operationLock)
            {
                location = $"{nameof(UsbXmslController)}.{nameof(EnableLocalFocus)}";
                canPerformOperation = CheckDriverCondition(location);

                if (!(canPerformOperation.Success))
                {
                    return canPerformOperation;
                }

                //
                // If already in requested state, stop.
                if (isFocusSetOnLocal == enable)
                {
                    return new Result(unchecked((ResultValue)(-1)), location);
                }

                using (IntervalWatch watchdog = new IntervalWatch(
                    $"{USBPrefix} {nameof(Xmsl_RxUsb_EnableLocalFocus)}(" +
                    $"{nameof(bEnable)}={enable})",
                    true,
                    TimeSpan.FromSeconds(1)))
                {
                    result = Xmsl_RxUsb_EnableLocalFocus(session.Handle, enable);
                }

                if (result == LowLevelReturnCode.Ok)
                {
                    isFocusSetOnLocal = enable;

                    return new Result(ResultValue.Ok, location);
                }

                //else

                String errorMessage = String.Format(DriverOperationFailedMessageFormat, result);

                Log.Error($"{USBPrefix}{errorMessage}.");

                return new Result(ResultValue.Error, location, errorMessage);
            }
        } //EnableLocalFocus()

        private Result EnableTxFocus(String transmitterUuid)
        {
            String location;
            Result canPerformOperation;
            IPAddressEx addressOfUuid;
            LowLevelReturnCode result;

            lock (operationLock)
            {
                location = $"{nameof(UsbXmslController)}.{nameof(EnableTxFocus)}";
                canPerformOperation = CheckDriverCondition(location);

                if (!(canPerformOperation.Success))
                {
                    return canPerformOperation;
                }

                if (String.IsNullOrWhiteSpace(transmitterUuid))
                {
                    Log.Error(
                        $"{USBPrefix}{String.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(transmitterUuid))}.");

                    throw new ArgumentNullException(nameof(transmitterUuid));
                }

                if (!registeredTransmitterAddressByUuid.ContainsKey(transmitterUuid))
                {
                    Log.Error(
                        $"{USBPrefix}{String.Format(TransmitterNotRegisteredMessageFormat, transmitterUuid)}.");

                    return new Result(
                        ResultValue.TransmitterNotRegistered,
                        location,
                        String.Format(TransmitterNotRegisteredMessageFormat, transmitterUuid));
                }

                if (!uuidAddressInterdependencyController.TryGetAddress(transmitterUuid, out addressOfUuid))
                {
                    Log.Error(
                        $"{USBPrefix}{String.Format(UuidAddressLookUpFailedMessageFormat, transmitterUuid)}.");

                    return new Result(
                        ResultValue.UuidAddressLookUpFailed,
                        location,
                        String.Format(UuidAddressLookUpFailedMessageFormat, transmitterUuid));
                }

                //
                // If already in requested state, stop.
                if (currentFocusMode == FocusMode.Manual &&
                    CurrentlyFocusedTransmitterUUID == transmitterUuid &&
                    CurrentlyFocusedTransmitterAddress == addressOfUuid.ToString())
                {
                    return new Result(unchecked((ResultValue)(-1)), location);
                }

                using (IntervalWatch watchdog = new IntervalWatch(
                    $"{USBPrefix} {nameof(Xmsl_RxUsb_SetTxFocus)}(" +
                    $"{nameof(pszTxIpAddr)}={addressOfUuid})",
                    true,
                    TimeSpan.FromSeconds(1)))
                {
                    result =
                        Xmsl_RxUsb_SetTxFocus(
                            session.Handle,
                            addressOfUuid.ToString());
                }

                if (result == LowLevelReturnCode.Ok)
                {
                    currentFocusMode = FocusMode.Manual;
                    CurrentlyFocusedTransmitterAddress = addressOfUuid.ToString();

                    return new Result(ResultValue.Ok, location);
                }

                //else

                String errorMessage = String.Format(DriverOperationFailedMessageFormat, result);

                Log.Error($"{USBPrefix}{errorMessage}.");

                return new Result(ResultValue.Error, location, errorMessage);
            }
        } //EnableTxFocus()

        private Result DisableTxFocus()
        {
            String location;
            Result canPerformOperation;
            LowLevelReturnCode result;

            lock (operationLock)
            {
                location = $"{nameof(UsbXmslController)}.{nameof(DisableTxFocus)}";
                canPerformOperation = CheckDriverCondition(location);

                if (!(canPerformOperation.Success))
                {
                    return canPerformOperation;
                }

                //
                // If already in requested state, stop.
                if (currentFocusMode == FocusMode.None)
                {
                    return new Result(unchecked((ResultValue)(-1)), location);
                }

                using (IntervalWatch watchdog = new IntervalWatch(
                    $"{USBPrefix}{nameof(Xmsl_RxUsb_SetTxFocus)}(" +
                    $"{nameof(pszTxIpAddr)}=0.0.0.0)",
                    true,
                    TimeSpan.FromSeconds(1)))
                {
                    result = LowLevelReturnCode.Unknown;

                    result =
                        Xmsl_RxUsb_SetTxFocus(
                            session.Handle,
                            IPv4LocalAddress);
                }

                if (result == LowLevelReturnCode.Ok)
                {
                    currentFocusMode = FocusMode.None;

                    return new Result(ResultValue.Ok, location);
                }

                //else

                String errorMessage = String.Format(DriverOperationFailedMessageFormat, result);

                Log.Error($"{USBPrefix}{errorMessage}.");

                return new Result(ResultValue.Error, location, errorMessage);
            }
        } //DisableTxFocus()

        private Result SetHotkeys(UInt32[] hotkeys)
        {
            String location = $"{nameof(UsbXmslController)}.{nameof(SetHotkeys)}";
            Result canPerformOperation;
            LowLevelReturnCode result;

            lock (operationLock)
            {
                canPerformOperation = CheckDriverCondition(location);

                if (!(canPerformOperation.Success))
                {
                    return canPerformOperation;
                }

                //
                // Check parameter state.
                if (hotkeys == null)
                {
                    Log.Error(
                        $"{USBPrefix}{String.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(hotkeys))}.");

                    throw new ArgumentNullException(nameof(hotkeys));
                }

                using (IntervalWatch watchdog = new IntervalWatch(
                    $"{USBPrefix}{nameof(Xmsl_RxUsb_SetHotkeys)}",
                    true,
                    TimeSpan.FromSeconds(1)))
                {
                    result =
                        Xmsl_RxUsb_SetHotkeys(
                            session.Handle,
                            hotkeys,
                            (UInt32)hotkeys.Length);
                }

                if (result == LowLevelReturnCode.Ok)
                {
                    return new Result(ResultValue.Ok, location);
                }

                //else

                String errorMessage = String.Format(DriverOperationFailedMessageFormat, result);

                Log.Error($"{USBPrefix}{errorMessage}.");

                return new Result(ResultValue.Error, location, errorMessage);
            }
        } //SetHotkeys()

        #endregion Private

        #endregion Methods
    } //class UsbXmslController
} //namespace Solnerel.Rx

#endif
