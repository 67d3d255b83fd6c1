/*
 * Wraps the receiver's native Xmsl_RxUsb calls: the focus-loss cursor position, automatic focus,
 * mouse regions and layouts, source positioning, USB device exclusion and USB attach rules. Each
 * wrapper takes operationLock, runs CheckDriverCondition and validates its arguments. Where a
 * transmitter is named, the wrapper resolves its uuid to an address through
 * uuidAddressInterdependencyController. It then calls the driver with session.Handle and turns
 * LowLevelReturnCode.None into an Ok Result; any other code is logged and returned as
 * GenericErrorMessage. Local device status and focus mode change only after the driver succeeds.
 * The file also drains the queued USB actions, handles the boot-inactivity timer callback and
 * holds small exclusion, presence and display-output helpers.
 */
#region using
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using KVM.Types;
using KVMClient;
using NLog;
using Utilities.Device;
using AppAndDevice;
#endregion

namespace Solnerel.Rx
{
    internal partial class UsbXmslController : IDisposable
    {
        /// <summary>
        /// One NLog logger named after this class, wrapped in LoggerExt and shared by every
        /// instance and method in this file.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        #region CONST and readonly

        /// <summary>
        /// Fixed five-second span, held as a static readonly value so all controller instances
        /// share it.
        /// </summary>
        private static readonly TimeSpan UsbCallbackBootInactivityTimeout = TimeSpan.FromSeconds(5);

        #endregion

        #region Methods

        #region "Low Level Operations on USB Controller" methods

        /// <summary>
        /// Sets the cursor position the driver applies when focus is lost. Returns Ok when the
        /// driver accepts it, and the driver-condition failure or a GenericErrorMessage Result
        /// otherwise.
        /// </summary>
        private Result SetFocusLostCursorPos(NativeMethods.Xmsl_CursorPos cursorPos)
        {
            const string methodLogName = "UsbXmslController.EnableTxFocus";

            // operationLock serializes every low-level call on session.Handle and the state those
            // calls update, so two wrappers never drive the session at the same time.
            lock (operationLock)
            {
                #region Excluded Processing

                // CheckDriverCondition returns a Result that is tested as a bool; a failing Result
                // is passed back to the caller unchanged and the driver is not called.
                var result = CheckDriverCondition(methodLogName, true);
                if (!result)
                {
                    return result;
                }

                #endregion

                LowLevelReturnCode methodResult;
                // The IntervalWatch scope is disposed as soon as the single native call on this
                // line returns, so its interval covers only that call.
                using (new IntervalWatch($"{USBPrefix} {nameof(NativeMethods.Xmsl_RxUsb_SetFocusLostCursorPos)}(eCursorPos={cursorPos})", true, TimeSpan.FromSeconds(1))) methodResult = NativeMethods.Xmsl_RxUsb_SetFocusLostCursorPos(session.Handle, cursorPos);

                #region Result processing

                // LowLevelReturnCode.None is the driver's success code; every other value is
                // treated as a failure below.
                if (methodResult == LowLevelReturnCode.None)
                {
                    return new Result(ResultValue.Ok, methodLogName);
                }

                // The raw driver return code is formatted into the message so the log and the
                // returned Result both carry it.
                var errorMessage = string.Format(DriverOperationFailedMessageFormat, methodResult);
                Log.Error($"{USBPrefix} {errorMessage}.");
                return new Result(ResultValue.GenericErrorMessage, methodLogName,
                    errorMessage);

                #endregion
            }
        }

        /// <summary>
        /// Asks the driver to switch to automatic focus for the mouse layout held in
        /// currentMouseLayoutId, and records the new mode locally.
        /// </summary>
        private Result SetAutoFocus()
        {
            const string methodLogName = "UsbXmslController.SetAutoFocus";

            lock (operationLock)
            {
                #region Excluded Processing

                var result = CheckDriverCondition(methodLogName, true);
                if (!result)
                {
                    return result;
                }

                #endregion


                LowLevelReturnCode methodResult;
                using (new IntervalWatch($"{USBPrefix} {nameof(NativeMethods.Xmsl_RxUsb_SetAutoFocus)}(uiMouseLayoutId={this.currentMouseLayoutId})", true, TimeSpan.FromSeconds(1))) methodResult = NativeMethods.Xmsl_RxUsb_SetAutoFocus(session.Handle, currentMouseLayoutId);

                #region Result processing

                if (methodResult == LowLevelReturnCode.None)
                {
                    // currentFocusMode changes only after the driver succeeds, so on failure it
                    // keeps its previous mode and stays in step with the device.
                    currentFocusMode = FocusMode.Automatic;
                    return new Result(ResultValue.Ok, methodLogName);
                }

                var errorMessage = string.Format(DriverOperationFailedMessageFormat, methodResult);
                Log.Error($"{USBPrefix} {errorMessage}.");
                return new Result(ResultValue.GenericErrorMessage, methodLogName,
                    errorMessage);

                #endregion
            }
        }

        /// <summary>
        /// Low-level setting of the mouse region. WARNING : This method is to be used very carefully to prevent mouse handling contradictions/incoherencies.
        /// </summary>
        private Result SetMouseRegion(NativeMethods.Xmsl_FloatRect rectangle, string transmitterUuid)
        {
            // The transmitter must pass three checks in order before the driver is called: a
            // non-blank uuid, registration in registeredTransmitterAddressByUuid, and a successful
            // address lookup.
            const string methodLogName = "UsbXmslController.SetMouseRegion";

            lock (operationLock)
            {
                #region Preparations

                var result = CheckDriverCondition(methodLogName, true);
                if (!result)
                {
                    return result;
                }

                // A blank uuid is a programming error and throws. An unknown or unresolvable
                // transmitter is an expected runtime condition and comes back as a Result instead.
                if (string.IsNullOrWhiteSpace(transmitterUuid))
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(transmitterUuid))}.");
                    throw new ArgumentNullException(nameof(transmitterUuid));
                }

                // Registration is checked only by key. The address actually sent comes from the
                // lookup that follows, not from this dictionary's value.
                if (!registeredTransmitterAddressByUuid.ContainsKey(transmitterUuid))
                {
                    var notRegisteredMessage = string.Format(TransmitterNotRegisteredMessageFormat, transmitterUuid);
                    Log.Error($"{USBPrefix} {notRegisteredMessage}.");
                    return new Result(ResultValue.MouseRegionTransmitterNotRegistered, methodLogName, notRegisteredMessage);
                }

                // TryGetAddress is the source of the address passed to the driver. A failed lookup
                // returns UuidAddressLookUpFailed.
                if (!uuidAddressInterdependencyController.TryGetAddress(transmitterUuid, out var address))
                {
                    var lookUpErrorMessage = string.Format(UuidAddressLookUpFailedMessageFormat, transmitterUuid);
                    Log.Error($"{USBPrefix} {lookUpErrorMessage}.");
                    return new Result(ResultValue.UuidAddressLookUpFailed, methodLogName,
                        lookUpErrorMessage);
                }

                #endregion

                LowLevelReturnCode methodResult;
                // The region applies to the layout held in currentMouseLayoutId. The address is
                // sent as its string form, and rectangle is this method's own parameter, so
                // passing it by ref does not reassign the caller's variable.
                using (new IntervalWatch(
                    $"{USBPrefix} {nameof(NativeMethods.Xmsl_RxUsb_SetMouseRegion)}(uiMouseLayoutId={this.currentMouseLayoutId}, pszTxIpAddr={address}, poRegion=[{rectangle}])", true, TimeSpan.FromSeconds(1))) methodResult = NativeMethods.Xmsl_RxUsb_SetMouseRegion(session.Handle,
                    this.currentMouseLayoutId,
                    address.ToString(),
                    ref rectangle);

                #region Result processing

                if (methodResult == LowLevelReturnCode.None)
                {
                    return new Result(ResultValue.Ok, methodLogName);
                }

                var errorMessage = string.Format(DriverOperationFailedMessageFormat, methodResult);
                Log.Error($"{USBPrefix} {errorMessage}.");
                return new Result(ResultValue.GenericErrorMessage, methodLogName,
                    errorMessage);

                #endregion
            }
        }

        /// <summary>
        /// Totally removes all floating regions added to the currently active Mouse Layout.
        /// </summary>
        private Result ClearMouseLayout(uint mouseLayoutId)
        {
            // The lock is taken before anything else, so the driver-condition check and the clear
            // run as one step against other low-level calls.
            lock (operationLock)
            {
                const string methodLogName = "UsbXmslController.ClearMouseLayout";

                #region Excluded Processing

                var result = CheckDriverCondition(methodLogName, true);
                if (!result)
                {
                    return result;
                }

                #endregion

                // The driver's return value is not read here, so once the driver condition passes
                // this method returns Ok whatever the clear call reports.
                using (new IntervalWatch($"{USBPrefix} {nameof(NativeMethods.Xmsl_RxUsb_ClearMouseLayout)}(uiMouseLayoutId={mouseLayoutId})", true, TimeSpan.FromSeconds(1))) NativeMethods.Xmsl_RxUsb_ClearMouseLayout(session.Handle, mouseLayoutId);

                return new Result(ResultValue.Ok, methodLogName);
            }
        }

        /// <summary>
        /// Send a positioning request to the TX.
        /// </summary>
        /// <param name="transmitterUuid">the unique identifier of the TX to locate</param>
        /// <param name="port">The visible port in the case regroped TX. (Zero-based). If the TX is not regrouped - the its 0.</param>
        /// <param name="relativePort">In the case of regrouped TX is that the port of the actual TX. Otherwise, In the case of no regrouped TX, it is unused.</param>
        /// <param name="position">Enum selecting the way to positionate a viewport to the source video</param>
        /// <param name="size">The size of the source video (necessary to decode coorectly the absolute mouse position)</param>
        private Result PositionateSource(string transmitterUuid, uint port, uint relativePort, NativeMethods.Xmsl_Positioning position, NativeMethods.Xmsl_Size size)
        {
            // Unlike SetMouseRegion, only the address lookup is required here;
            // registeredTransmitterAddressByUuid is not consulted.
            const string methodLogName = "UsbXmslController.PositionateSource";

            lock (operationLock)
            {
                #region Preparations

                var result = CheckDriverCondition(methodLogName, true);
                if (!result)
                {
                    return result;
                }

                if (string.IsNullOrWhiteSpace(transmitterUuid))
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(transmitterUuid))}.");
                    // A blank uuid throws ArgumentException here and is not turned into a Result.
                    throw new ArgumentException("Parameter is null or only whitespaces", nameof(transmitterUuid));
                }

                if (!uuidAddressInterdependencyController.TryGetAddress(transmitterUuid, out var address))
                {
                    Log.Error($"{USBPrefix} {string.Format(UuidAddressLookUpFailedMessageFormat, transmitterUuid)}.");
                    return new Result(ResultValue.UuidAddressLookUpFailed, methodLogName, string.Format(UuidAddressLookUpFailedMessageFormat, transmitterUuid));
                }

                #endregion

                LowLevelReturnCode methodResult;
                // The driver's argument order is port, position, relativePort and then size, which
                // differs from this method's parameter order. size is passed by ref from the local
                // parameter.
                using (new IntervalWatch($"{USBPrefix} {nameof(NativeMethods.Xmsl_RxUsb_PositionateSource)}(pszTxIpAddr={address}, ...)", true, TimeSpan.FromSeconds(1))) methodResult = NativeMethods.Xmsl_RxUsb_PositionateSource(session.Handle,
                    address.ToString(),
                    port,
                    position,
                    relativePort,
                    ref size);

                #region Result processing

                if (methodResult == LowLevelReturnCode.None)
                {
                    return new Result(ResultValue.Ok, methodLogName);
                }

                var errorMessage = string.Format(DriverOperationFailedMessageFormat, methodResult);
                Log.Error($"{USBPrefix} {errorMessage}.");
                return new Result(ResultValue.GenericErrorMessage, methodLogName, errorMessage);

                #endregion
            }
        }

        /// <summary>
        /// Excludes a USB device from forwarding to ALL (registered or unregistered) transmitters. In the case such a device was priorily have been explicitly attached to a specific TX, it is detached. To remove the exclusion, call this method again with bExclude=false.
        /// </summary>
        /// <param name="usbDeviceAndStatus">the USB device and status to set exclude</param>
        /// <param name="exclude"> <see langword="true"/> to exclude the device, <see langword="false"/> to remove the exclusion from the device</param>
        private Result GlobalExcludeUsbDevice((USBDeviceInfo Info, USBDeviceStatus Status) usbDeviceAndStatus, bool exclude)
        {
            // Global exclusion is sent with IPv4LocalAddress as the attach address instead of a
            // transmitter address, so no uuid lookup is needed.
            const string methodLogName = "UsbXmslController.GlobalExcludeUsbDevice";

            lock (operationLock)
            {
                #region Excluded Processing

                var checkResult = this.CheckDriverCondition(methodLogName, true);
                if (!checkResult)
                {
                    return checkResult;
                }

                if (usbDeviceAndStatus.Info == null && usbDeviceAndStatus.Status == null)
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(usbDeviceAndStatus))}.");
                    throw new ArgumentNullException(nameof(usbDeviceAndStatus));
                }

                #endregion

                LowLevelReturnCode methodResult;
                // The BusID of the device identifies it to the driver. The same native entry point
                // as SpecificExcludeUsbDevice is used, and only the attach address differs.
                using (new IntervalWatch(
                    $"{USBPrefix} {nameof(NativeMethods.Xmsl_RxUsb_ExcludeUsbDeviceFromTx)}(pszBusId={usbDeviceAndStatus.Info.BusID}, pszAttachAddr={IPv4LocalAddress}, bExclude={exclude})", true, TimeSpan.FromSeconds(1))) methodResult = NativeMethods.Xmsl_RxUsb_ExcludeUsbDeviceFromTx(session.Handle,
                    usbDeviceAndStatus.Info.BusID,
                    IPv4LocalAddress,
                    exclude);

                #region Result processing

                if (methodResult == LowLevelReturnCode.None)
                {
                    // GloballyExcluded is written only after the driver accepts the change. A
                    // failed call leaves the previous flag, which IsExcludedForDestination reads.
                    usbDeviceAndStatus.Status.GloballyExcluded = exclude;
                    return new Result(ResultValue.Ok, methodLogName);
                }

                var errorMessage = string.Format(DriverOperationFailedMessageFormat, methodResult);
                Log.Error($"{USBPrefix} {errorMessage}.");
                return new Result(ResultValue.GenericErrorMessage, methodLogName,
                    errorMessage);

                #endregion
            }
        }

        /// <summary>
        /// Excludes a USB device from, or re-admits it to, one transmitter whose uuid is resolved
        /// to an address. It then records that uuid in the device's ExcludedTransmitterUuid
        /// collection.
        /// </summary>
        private Result SpecificExcludeUsbDevice(string transmitterUuid, (USBDeviceInfo Info, USBDeviceStatus Status) usbDeviceAndStatus, bool exclude)
        {
            const string methodLogName = "UsbXmslController.SpecificExcludeUsbDevice";

            lock (operationLock)
            {
                #region Preparations

                var checkResult = CheckDriverCondition(methodLogName, true);
                if (!checkResult)
                {
                    return checkResult;
                }

                if (string.IsNullOrWhiteSpace(transmitterUuid))
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(transmitterUuid))}.");
                    throw new ArgumentNullException(nameof(transmitterUuid));
                }

                if (usbDeviceAndStatus.Info == null && usbDeviceAndStatus.Status == null)
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(usbDeviceAndStatus))}.");
                    throw new ArgumentNullException(nameof(usbDeviceAndStatus));
                }

                // The address sent to the driver comes from the uuid lookup. No registration check
                // is made before the lookup.
                if (!uuidAddressInterdependencyController.TryGetAddress(transmitterUuid, out var address))
                {
                    var lookUpErrorMessage = string.Format(UuidAddressLookUpFailedMessageFormat, transmitterUuid);
                    Log.Error($"{USBPrefix} {lookUpErrorMessage}.");
                    return new Result(ResultValue.UuidAddressLookUpFailed, methodLogName, lookUpErrorMessage);
                }

                #endregion

                LowLevelReturnCode methodResult;
                using (new IntervalWatch(
                    $"{USBPrefix} {nameof(NativeMethods.Xmsl_RxUsb_ExcludeUsbDeviceFromTx)}(pszBusId={usbDeviceAndStatus.Info.BusID}, pszAttachAddr={address}, bExclude={exclude})", true, TimeSpan.FromSeconds(1))) methodResult = NativeMethods.Xmsl_RxUsb_ExcludeUsbDeviceFromTx(session.Handle,
                    usbDeviceAndStatus.Info.BusID,
                    address.ToString(),
                    exclude);

                #region Result processing

                if (methodResult == LowLevelReturnCode.None)
                {
                    // The collection is updated only after driver success. Excluding adds the uuid
                    // and re-admitting removes it, so IsExcludedForDestination matches what the
                    // driver holds.
                    if (exclude)
                    {
                        usbDeviceAndStatus.Status.ExcludedTransmitterUuid.Add(transmitterUuid);
                    }
                    else
                    {
                        usbDeviceAndStatus.Status.ExcludedTransmitterUuid.Remove(transmitterUuid);
                    }

                    return new Result(ResultValue.Ok, methodLogName);
                }

                var errorMessage = string.Format(DriverOperationFailedMessageFormat, methodResult);
                Log.Error($"{USBPrefix} {errorMessage}.");
                return new Result(ResultValue.GenericErrorMessage, methodLogName,
                    errorMessage);

                #endregion
            }
        }

        /// <param name="isForced">If <see langword="true"/>  <paramref name="usbDeviceAndStatus"/>'s <see cref="USBDeviceStatus.CurrentlyAttachedTransmitterUuid"/> property will NOT be updated</param>
        private Result SetUsbDeviceAttachRule((USBDeviceInfo Info, USBDeviceStatus Status) usbDeviceAndStatus, USBDeviceAttachRule rule, string transmitterUuid = null, bool isForced = false)
        {
            // Applies an attach rule to one USB device. It skips the driver when the rule and
            // target are already in place, and on success updates Status.Rule and usually
            // Status.CurrentlyAttachedTransmitterUuid.
            const string methodLogName = "UsbXmslController.SetUsbDeviceAttachRule";

            lock (operationLock)
            {
                #region Preparations

                var checkResult = this.CheckDriverCondition(methodLogName, true);
                if (!checkResult)
                {
                    return checkResult;
                }

                // Info and Status are checked separately with their own log lines. Either one
                // being null throws, because both are read after the driver call.
                if (usbDeviceAndStatus.Info == null)
                {
                    Log.Error($"{USBPrefix} {nameof(USBDeviceInfo)} is null.");
                    throw new ArgumentNullException(nameof(usbDeviceAndStatus));
                }

                if (usbDeviceAndStatus.Status == null)
                {
                    Log.Error($"{USBPrefix} USBDeviceCurrentStatus is null.");
                    throw new ArgumentNullException(nameof(usbDeviceAndStatus));
                }

                // AttachToSpecificTx is the only rule that needs a transmitter uuid. Other rules
                // accept null, which is the parameter's default.
                if (rule == USBDeviceAttachRule.AttachToSpecificTx && string.IsNullOrWhiteSpace(transmitterUuid))
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(transmitterUuid))}.");
                    throw new ArgumentNullException(nameof(transmitterUuid));
                }

                // address keeps its default unless a specific, non-local transmitter is requested.
                // For other rules, or a uuid containing LocalString, no lookup runs and the local
                // address is used below.
                IPAddressEx address = default;
                if (rule == USBDeviceAttachRule.AttachToSpecificTx && !transmitterUuid.Contains(LocalString))
                {
                    if (!uuidAddressInterdependencyController.TryGetAddress(transmitterUuid, out address))
                    {
                        var lookUpErrorMessage = string.Format(UuidAddressLookUpFailedMessageFormat, transmitterUuid);
                        Log.Error($"{USBPrefix} {lookUpErrorMessage}.");
                        return new Result(ResultValue.UuidAddressLookUpFailed, methodLogName, lookUpErrorMessage);
                    }
                }

                #endregion

                #region Reset Excluded Processing

                // This short-circuit runs after the lookup, so a failed lookup reports
                // UuidAddressLookUpFailed even if the state is already applied. Example: the
                // current rule is AttachToSpecificTx for uuid "A". A request for "A" returns
                // StateAlreadyApplied without a driver call, while a request for "B" goes on to
                // the driver.
                if (usbDeviceAndStatus.Status.Rule == rule)
                {
                    //Attach rule is the same AND the attached destination is the one requested.
                    if (rule != USBDeviceAttachRule.AttachToSpecificTx ||
                        usbDeviceAndStatus.Status.CurrentlyAttachedTransmitterUuid == transmitterUuid)
                    {
                        var alreadyAppliedMessage = $"{USBPrefix} Device with {nameof(USBDeviceInfo.BusID)}={usbDeviceAndStatus.Info.BusID} is already set" +
                            $" with rule={usbDeviceAndStatus.Status.Rule}" + (rule == USBDeviceAttachRule.AttachToSpecificTx ?
                            $" and attachedTransmitter={usbDeviceAndStatus.Status.CurrentlyAttachedTransmitterUuid}." : ".");
                        return new Result(ResultValue.StateAlreadyApplied, methodLogName, alreadyAppliedMessage);
                    }
                }

                #endregion

                LowLevelReturnCode methodResult;
                // When no address was looked up, the default turns into null through ?. and
                // IPv4LocalAddress is sent. The log label and the driver therefore always receive
                // the same address string.
                using (new IntervalWatch($"{USBPrefix} {nameof(NativeMethods.Xmsl_RxUsb_SetUsbDeviceAttachRule)}(eRule={rule}, pszBusId={usbDeviceAndStatus.Info.BusID}, pszAttachAddr={(address)?.ToString() ?? IPv4LocalAddress})", true, TimeSpan.FromSeconds(1))) methodResult = NativeMethods.Xmsl_RxUsb_SetUsbDeviceAttachRule(session.Handle,
                    rule,
                    usbDeviceAndStatus.Info.BusID,
                    (address)?.ToString() ?? IPv4LocalAddress);

                #region Result processing

                if (methodResult == LowLevelReturnCode.None)
                {
                    // The rule is always recorded on success. isForced only decides whether the
                    // attached-transmitter uuid is overwritten as well.
                    usbDeviceAndStatus.Status.Rule = rule;
                    if (!isForced)
                    {
                        // When not forced, the uuid is overwritten even for rules without a
                        // target. Example: setting a non-specific rule with transmitterUuid left
                        // null clears CurrentlyAttachedTransmitterUuid to null.
                        usbDeviceAndStatus.Status.CurrentlyAttachedTransmitterUuid = transmitterUuid;
                    }

                    // A null transmitterUuid is shown as LocalString in the message, matching the
                    // local-address fallback used for the driver call.
                    var successMessage = $"{USBPrefix} Device with {nameof(USBDeviceInfo.BusID)}={usbDeviceAndStatus.Info.BusID} is set" +
                        $" with rule={usbDeviceAndStatus.Status.Rule}" + (rule != USBDeviceAttachRule.AttachToSpecificTx
                        ? "."
                        : $" and attachedTransmitter={transmitterUuid ?? LocalString} (isForced={isForced}).");
                    return new Result(ResultValue.Ok, methodLogName, successMessage);
                }

                var errorMessage = string.Format(DriverOperationFailedMessageFormat, methodResult);
                Log.Error($"{USBPrefix} {errorMessage}.");
                return new Result(ResultValue.GenericErrorMessage, methodLogName, errorMessage);

                #endregion
            }
        }
        #endregion

        /// <summary>
        /// Casts the digitizer's linked output to RxDisplayOutputId by numeric value.
        /// Enum.IsDefined keeps only values that RxDisplayOutputId declares, and every other number
        /// maps to RxDisplayOutputId.None instead of an undeclared enum value.
        /// </summary>
        internal static RxDisplayOutputId ToRxDisplayOutputId(DigitizerSettings.LinkedDisplayOutput linkedDisplayOutput)
        {
            return Enum.IsDefined(typeof(RxDisplayOutputId), (RxDisplayOutputId)linkedDisplayOutput) ? (RxDisplayOutputId)linkedDisplayOutput : RxDisplayOutputId.None;
        }

        /// <summary>
        /// The signature takes the object state argument a timer callback receives; state is not
        /// used. All work runs under operationLock, and any exception is logged as a warning
        /// instead of escaping the callback.
        /// </summary>
        private void TryDeactivateUsbCallbackBootInactivityTimer(object state)
        {
            try
            {
                lock (operationLock)
                {
                    if (linkedDisplayOutputByDigitizerId != null)
                    {
                        // Collects the generated digitizer ids of every video-capture device
                        // currently in completeUsbDeviceInfoAndStatusList.
                        var presentDigitizerIds = completeUsbDeviceInfoAndStatusList.Where(i => i.device.Type == USBDeviceType.VideoCapture).Select(i => GetDigitizerGeneratedID(i.device)).ToList();
                        // Keeps a mapping entry when its digitizer is present or its value is
                        // above zero, and drops only entries that are both absent and zero or
                        // below. Example: an absent digitizer with value 0 is removed, while an
                        // absent one with value 2 stays.
                        UpdateLinkedDisplayOutputByDigitizerId(linkedDisplayOutputByDigitizerId.Where(i => presentDigitizerIds.Contains(i.Key) || i.Value > 0).ToDictionary(i => i.Key, i => i.Value));
                    }

                    // Interlocked.Exchange takes the timer and leaves null in the field, so only
                    // one caller gets a non-null timer to stop and dispose; later calls see null
                    // and skip both steps.
                    var currentTimer = Interlocked.Exchange(ref usbCallbackBootInactivityTimer, null);
                    // The timer is set to infinite due time and period before Dispose so it
                    // schedules no further callbacks.
                    currentTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                    currentTimer?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Warn($"Exception occurred in {nameof(TryDeactivateUsbCallbackBootInactivityTimer)}.", ex);
            }
        }

        /// <summary>
        /// Convenience overload that forwards the Info part of a device/status pair to the
        /// GetDigitizerGeneratedID overload taking the device info.
        /// </summary>
        private string GetDigitizerGeneratedID((USBDeviceInfo Info, USBDeviceStatus Status) deviceAndStatus)
        {
            return GetDigitizerGeneratedID(deviceAndStatus.Info);
        }

        internal static bool IsUnitPresentAndWhiteListMatched(VariableStreamInfo variableStreamInfo)
        {
            // A null stream info gives false. The unit must be present and the white-list mismatch
            // flag must be exactly false, so a null flag also gives false.
            return variableStreamInfo?.IsUnitPresent == true && variableStreamInfo?.IsWhiteListMismatched == false;
        }

        /// <summary>
        /// Drains usbActionQueue until Consume returns false and runs each action in order on the
        /// calling thread. A failing action is logged and does not stop the actions after it.
        /// </summary>
        private void ProcessUsbActionQueue()
        {
            while (usbActionQueue.Consume(out var usbActionQueueEntry))
            {
                var action = usbActionQueueEntry.Value;

                Result actionResult = null;
                try
                {
                    // Actions with code GetConfiguration get no start or completion debug lines.
                    // All other codes are logged on both sides of the dispatch.
                    if (action.Code != ActionCode.GetConfiguration)
                    {
                        Log.Debug($"[QUEUE] {USBPrefix} Action {action} starting.");
                    }
                    switch (action.Code)
                    {
                        case ActionCode.ConformToState:
                            // The action is downcast with as. Its properties are then spread into
                            // ConformToStateInternal, so any state left null in the constructor is
                            // passed on as null.
                            var conformToStateAction = action as ConformToStateAction;
                            actionResult = ConformToStateInternal(conformToStateAction.HotkeysState, conformToStateAction.WhiteListState, conformToStateAction.ConnectivityState, conformToStateAction.OsdState, conformToStateAction.EnablePointToPointState, conformToStateAction.FocusState, conformToStateAction.ExcludeState, conformToStateAction.RegisterState, conformToStateAction.GetLogUsbState, conformToStateAction.DigitizerConfigurationState);
                            break;
                        case ActionCode.UpdateUsbDevices:
                            var updateUsbDevicesAction = action as UpdateUsbDevicesAction;
                            actionResult = UpdateUsbDevicesInternal(updateUsbDevicesAction.BusId, updateUsbDevicesAction.State, updateUsbDevicesAction.AttachedAddress, updateUsbDevicesAction.Type, updateUsbDevicesAction.Class, updateUsbDevicesAction.DeviceId, updateUsbDevicesAction.VendorName, updateUsbDevicesAction.ProductName, updateUsbDevicesAction.SerialNumber);
                            break;
                        // A code with no case here is logged as a warning and actionResult stays
                        // null; the completion log then shows that null.
                        default:
                            Log.Warn($"[QUEUE] {USBPrefix} Unknown action request {action} - no processing done !");
                            break;
                    }
                    if (action.Code != ActionCode.GetConfiguration)
                    {
                        Log.Debug($"[QUEUE] {USBPrefix} Action {action} completed and returned:{Environment.NewLine}{actionResult}.");
                    }
                }
                catch (Exception ex)
                {
                    // The exception is caught per action, so the while loop goes on with the next
                    // queued entry.
                    Log.Warn($"[QUEUE] [USB] Exception occurred in async action processing, current action = {action?.ToString() ?? "(unknown action)"}", ex);
                }
            }
        }

        /// <summary>
        /// Check if there is a local correspondence between the destination uuid and the device
        /// </summary>
        private static bool IsExcludedForDestination(USBDeviceStatus status, string destinationUuid)
        {
            // A null status counts as excluded because status?.GloballyExcluded is then null,
            // which is not false. Otherwise the device is excluded when global exclusion is set,
            // or when a non-blank destination uuid is in ExcludedTransmitterUuid. Example:
            // GloballyExcluded false, list {"A"}, destination "A" gives true; destination "B" or
            // blank gives false.
            return status?.GloballyExcluded != false || !string.IsNullOrWhiteSpace(destinationUuid) && status.ExcludedTransmitterUuid.Contains(destinationUuid);
        }

        #endregion

        #region Class ConformToStateAction

        private partial class ConformToStateAction : BaseAction<ActionCode, UsbXmslControllerActionPriority>
        {
            #region Properties

            /// <summary>
            /// The state properties are get-only and set once in the constructor, so a queued
            /// action cannot change after it is built.
            /// </summary>
            public UsbState.UsbHotkeysState HotkeysState { get; }

            public UsbState.UsbWhiteListState WhiteListState { get; }

            public UsbState.UsbConnectivityState ConnectivityState { get; }

            public UsbState.UsbOsdState OsdState { get; }

            public UsbState.UsbEnablePointToPointState EnablePointToPointState { get; }

            public UsbState.UsbFocusState FocusState { get; }

            #endregion

            #region Constructors

            /// <summary>
            /// Every state is optional and defaults to null, so a caller passes only the parts it
            /// needs. The action is fixed to ActionCode.ConformToState with Connectivity priority,
            /// whichever states are supplied.
            /// </summary>
            public ConformToStateAction(UsbState.UsbHotkeysState hotkeysState = null, UsbState.UsbWhiteListState whiteListState = null, UsbState.UsbConnectivityState connectivityState = null, UsbState.UsbOsdState osdState = null, UsbState.UsbEnablePointToPointState enablePointToPointState = null, UsbState.UsbFocusState focusState = null, UsbState.UsbExcludeState excludeState = null, UsbState.UsbRegisterState registerState = null, UsbState.GetLogUsbState getLogUsbState = null, UsbState.UsbDigitizerConfigurationState digitizerConfigurationState = null)
                : base(ActionCode.ConformToState, UsbXmslControllerActionPriority.Connectivity)
            {
                HotkeysState = hotkeysState;
                WhiteListState = whiteListState;
                ConnectivityState = connectivityState;
                OsdState = osdState;
                EnablePointToPointState = enablePointToPointState;
                FocusState = focusState;
                ExcludeState = excludeState;
                RegisterState = registerState;
                GetLogUsbState = getLogUsbState;
                DigitizerConfigurationState = digitizerConfigurationState;
            }

            #endregion
        }

        #endregion
    }
}
