/*
 * Reconciles the USB controller's required state with its current state and applies each
 * difference to the device layer, all under `operationLock`. `ConformToStateInternal` merges any
 * non-null partial states into `RequiredState`. For each sub-state that differs from
 * `CurrentState`, it calls the matching internal operation. It records the required sub-state as
 * current on success, or null on failure, and gathers every result into one `AggregateResult`. The
 * same lock also guards the digitizer-to-display mapping update, which saves settings and
 * reapplies the USB device rule. It also guards disposal, which detaches event handlers and stops
 * the controller. Change notifications are raised after the lock is released, except the get-logs
 * event, which fires inside it.
 */
namespace Solnerel.Rx
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using AppAndDevice;

    using Solnerel.Device;
    using Solnerel.Device.XDirect;
    using Solnerel.Types;

    using FrameworkHelper;

    using Utilities.Device;

    using LoggerExt = AppAndDevice.LoggerExt;

    internal partial class UsbXmslController : IDisposable
    {
        #region Public methods

        /// <summary>
        /// Fills in a `None` entry for every known digitizer missing from the passed dictionary,
        /// then compares the result with the stored mapping. For example, with digitizers A and B
        /// listed and input {A: X}, the input becomes {A: X, B: None} before comparing. Only on a
        /// difference does it save settings, adopt the mapping, reapply the device rule and raise
        /// the change event.
        /// </summary>
        public void UpdateLinkedDisplayOutputByDigitizerId(Dictionary<string, DigitizerSettings.LinkedDisplayOutput> newLinkedDisplayOutputByDigitizerId)
        {
            // The flag carries the outcome out of the lock, so the event handler does not run
            // while `operationLock` is held.
            var hasChanged = false;
            lock (operationLock)
            {
                // Digitizer IDs come only from listed devices of type `sig_digits`, converted
                // through `GetDigitizerGeneratedID`.
                var digitizerIDs = completeUsbDeviceInfoAndStatusList
                    .Where(i => i.Item1.Type == USBDeviceType.sig_digits)
                    .Select(i => GetDigitizerGeneratedID(i.Item1)).ToList();
                foreach (var digitizerID in digitizerIDs)
                {
                    // Entries are only added, never removed, so input keys for digitizers not
                    // currently listed stay in the mapping and are saved too.
                    if (!newLinkedDisplayOutputByDigitizerId.ContainsKey(digitizerID))
                    {
                        // This writes into the caller's dictionary, so the caller sees the added
                        // `None` entries after the call.
                        newLinkedDisplayOutputByDigitizerId.Add(digitizerID, DigitizerSettings.LinkedDisplayOutput.None);
                    }
                }

                // Comparing after the fill-in means an input that only omits digitizers whose
                // stored value is `None` counts as unchanged.
                if (!DictionaryHelper.CompareDictionaries(linkedDisplayOutputByDigitizerId, newLinkedDisplayOutputByDigitizerId))
                {
                    // Settings are saved before the field is replaced. If `Save` throws, the
                    // stored mapping and the device rule stay as they were.
                    SettingsFileManager.Instance.Save(new DigitizerSettings(newLinkedDisplayOutputByDigitizerId));
                    // The field now references the caller's dictionary instance itself, not a
                    // copy.
                    linkedDisplayOutputByDigitizerId = newLinkedDisplayOutputByDigitizerId;

                    // The rule result is not checked here; `hasChanged` is set whether or not
                    // applying the rule succeeded.
                    ApplyUsbDeviceRule();

                    hasChanged = true;
                }

            }

            if (hasChanged)
            {
                this.LinkedDisplayOutputByDigitizerIdChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs the full managed cleanup and then tells the GC the finalizer is no longer needed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// With `disposing` true, unsubscribes from the front-end and interdependency events and
        /// calls `Stop` under the lock. With `disposing` false, it touches no managed objects and
        /// only disables the native session by its handle. A second call returns at once because of
        /// `isDisposed`.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.isDisposed)
            {
                return;
            }

            lock (this.operationLock)
            {
                if (disposing)
                {
                    this.lowLevelFrontEnd.HotKeyPressed -= this.LowLevelFrontEnd_HotkeyPressedEventHandler;
                    this.lowLevelFrontEnd.UsbFocusChanged -= this.LowLevelFrontEnd_UsbFocusChangedEventHandler;
                    this.lowLevelFrontEnd.UsbDigitizerTouched -= this.LowLevelFrontEnd_UsbDigitizerTouchedEventHandler;
                    this.uuidAddressInterdependencyController.InterdependencyChanged -= this.UuidAddressInterdependencyController_InterdependencyChanged;

                    // Dispose managed resources.
                    this.Stop();
                }
            }

            // The native disable call happens only on the finalizer path and only when a session
            // handle exists. The disposing path relies on `Stop` alone.
            if (!disposing && this.session.Handle != IntPtr.Zero)
            {
                NativeMethods.Xmsl_RxUsb_Disable(this.session.Handle);
            }

            this.isDisposed = true;
        }

        /// <summary>
        /// Each null argument means "keep the current required value" for that sub-state. It
        /// returns a `NoData` result when nothing differs, otherwise `NoError` or `Error` with
        /// every step's result attached. The steps run in a fixed order: registration, OSD, focus,
        /// hotkeys, whitelist, point-to-point, exclusions, logs, connectivity, digitizer
        /// configuration.
        /// </summary>
        private AggregateResult ConformToStateInternal(UsbState.UsbHotkeysState hotkeysState, UsbState.UsbWhiteListState whiteListState, UsbState.UsbConnectivityState connectivityState, UsbState.UsbOsdState osdState, UsbState.UsbEnablePointToPointState enablePointToPointState, UsbState.UsbFocusState focusState, UsbState.UsbExcludeState excludeState, UsbState.UsbRegisterState registerState, UsbState.GetLogUsbState getLogUsbState, UsbState.UsbDigitizerConfigurationState digitizerConfigurationState)
        {
            const string functionName = "UsbXmslController." + nameof(this.ConformToStateInternal);

            var resultList = new List<Result>();
            AggregateResult result;
            var isWhiteListUpdated = false;

            lock (operationLock)
            {
                // The required state is read into a local, patched, and written back, so
                // `RequiredState` always holds the merged request even if nothing is then applied.
                var requiredState = this.RequiredState;
                if (hotkeysState != null)
                {
                    requiredState.HotkeysState = hotkeysState;
                }

                if (whiteListState != null)
                {
                    requiredState.WhiteListState = whiteListState;
                } 
                
                if (connectivityState != null)
                {
                    requiredState.ConnectivityState = connectivityState;
                }

                if (osdState != null)
                {
                    requiredState.OsdState = osdState;
                }

                if (enablePointToPointState != null)
                {
                    requiredState.EnablePointToPointState = enablePointToPointState;
                }

                if (focusState != null)
                {
                    requiredState.FocusState = focusState;
                }

                if (excludeState != null)
                {
                    requiredState.ExcludeState = excludeState;
                }

                if (registerState != null)
                {
                    requiredState.RegisterState = registerState;
                }

                if (getLogUsbState != null)
                {
                    requiredState.GetLogsState = getLogUsbState;
                }

                if (digitizerConfigurationState != null)
                {
                    requiredState.DigitizerConfigurationState = digitizerConfigurationState;
                }

                this.RequiredState = requiredState;

                // One equivalence check skips all work. The per-part checks below then decide
                // which operations actually run.
                if (!this.CurrentState.IsEquivalent(this.RequiredState))
                {
                    // Each block writes its outcome into this local, which is assigned back to
                    // `CurrentState` only after all blocks have run.
                    var currentState = this.CurrentState;
                    if (this.CurrentState.RegisterState != this.RequiredState.RegisterState)
                    {
                        var currentResultList = new List<Result>();
                        // Ordering by the boolean puts false before true, so every unregistration
                        // runs before any registration.
                        foreach (var registerElement in
                            this.RequiredState.RegisterState.TransmitterRegistry.OrderBy(i => i.NeedToBeRegistered))
                        {
                            currentResultList.Add(this.RegisterTx(registerElement.UUID, registerElement.Address, registerElement.NeedToBeRegistered));
                        }

                        // Registration is marked current only when every entry succeeded. A null
                        // current value compares unequal to the required one, so the next call
                        // tries the whole registry again.
                        if (AggregateResult.AreAllSuccess(currentResultList))
                        {
                            currentState.RegisterState = this.RequiredState.RegisterState;
                        }
                        else
                        {
                            // XMSL have limited number of registrations possible which is automatically cleared by XMSL. Currently no way to find WHICH registrations are cleared or even know how many still remains. 
                            currentState.RegisterState = null;
                        }

                        resultList.AddRange(currentResultList);
                    }

                    if (this.CurrentState.OsdState != this.RequiredState.OsdState)
                    {
                        AggregateResult currentResult;
                        // The flag selects between giving focus to the OSD and taking it back.
                        // Both paths reapply the device rule.
                        if (this.RequiredState.OsdState.SetFocusToOsd)
                        {
                            currentResult = this.SetFocusToOsdInternal();
                        }
                        else
                        {
                            currentResult = this.UnsetFocusFromOsdInternal();
                        }

                        if (currentResult.IsSuccess)
                        {
                            currentState.OsdState = this.RequiredState.OsdState;
                        }
                        else
                        {
                            currentState.OsdState = null;
                        }

                        resultList.Add(currentResult);
                    }

                    if (this.CurrentState.FocusState != this.RequiredState.FocusState)
                    {
                        Result currentResult;
                        // A blank focused UUID is treated as success without calling the device
                        // layer, so it is recorded as current.
                        if (string.IsNullOrWhiteSpace(this.RequiredState.FocusState.FocusedUUID))
                        {
                            currentResult = new Result(ResultValue.NoError, functionName);
                        }
                        else
                        {
                            currentResult = this.ChangeUsbFocusInternal(this.RequiredState.FocusState.FocusedUUID);
                        }

                        if (currentResult.IsSuccess)
                        {
                            currentState.FocusState = this.RequiredState.FocusState;
                        }
                        else
                        {
                            currentState.FocusState = null;
                        }

                        resultList.Add(currentResult);
                    }

                    if (this.CurrentState.HotkeysState != this.RequiredState.HotkeysState)
                    {
                        var currentResult = this.UpdateHotkeysInternal(
                            this.RequiredState.HotkeysState.Hotkeys?.ToArray() ?? new uint[] { },
                            this.RequiredState.HotkeysState.UseHotkeysToSwitchUsbFocus);
                        
                        if (currentResult.IsSuccess)
                        {
                            currentState.HotkeysState = this.RequiredState.HotkeysState;
                        }
                        else
                        {
                            // XMSL have limited number of hotkeys possible which is automatically cleared by XMSL. Currently no way to find WHICH hotkeys are cleared or even know how many still remains.
                            currentState.HotkeysState = null;
                        }

                        resultList.Add(currentResult);
                    }

                    if (this.CurrentState.WhiteListState != this.RequiredState.WhiteListState)
                    {
                        var currentResult = this.UpdateWhitelistInternal(
                            this.RequiredState.WhiteListState.PermitAllUsbHidDevices,
                            this.RequiredState.WhiteListState.PermitAllUsbNonHidDevices,
                            this.RequiredState.WhiteListState.UsbDevicesWhiteList as List<USBDeviceInfoBase>);
                        
                        if (currentResult.IsSuccess)
                        {
                            currentState.WhiteListState = this.RequiredState.WhiteListState;
                            // Remembered so `UsbWhitelistChanged` fires once, after the lock is
                            // released.
                            isWhiteListUpdated = true;
                        }
                        else
                        {
                            currentState.WhiteListState = null;
                        }

                        resultList.Add(currentResult);
                    }

                    if (this.CurrentState.EnablePointToPointState != this.RequiredState.EnablePointToPointState)
                    {
                        // Only enabling is carried out. A request to disable only logs a warning
                        // and leaves the current sub-state untouched, so the difference remains
                        // and the warning appears again on later calls that reach this block.
                        if (this.RequiredState.EnablePointToPointState.EnablePointToPoint)
                        {
                            var currentResult = this.EnablePointToPointInternal();
                            if (currentResult.IsSuccess)
                            {
                                currentState.EnablePointToPointState = this.RequiredState.EnablePointToPointState;
                            }
                            else
                            {
                                currentState.EnablePointToPointState = null;
                            }

                            resultList.Add(currentResult);
                        }
                        else
                        {
                            Log.Warn("[USB] Should not be able to disable PointToPoint when it is already activated.");
                        }
                    }

                    if (this.CurrentState.ExcludeState != this.RequiredState.ExcludeState)
                    {
                        var currentResultList = new List<AggregateResult>();
                        // Every UUID in the required exclusion map is sent again, not only the
                        // ones that changed. The sub-state counts as current only if all of them
                        // succeed.
                        foreach (var keyValuePair in this.RequiredState.ExcludeState.ExclusionStateByUuid)
                        {
                            currentResultList.Add(this.ExcludeUsbDevicesInternal(keyValuePair.Key, keyValuePair.Value));
                        }

                        if (AggregateResult.AreAllSuccess(currentResultList))
                        {
                            currentState.ExcludeState = this.RequiredState.ExcludeState;
                        }
                        else
                        {
                            // XMSL have limited number of exclusions possible which is automatically cleared by XMSL. Currently no way to find WHICH exclusions are cleared or even know how many still remains.
                            currentState.ExcludeState = null;
                        }

                        resultList.AddRange(currentResultList);
                    }

                    if (this.CurrentState.GetLogsState != this.RequiredState.GetLogsState)
                    {
                        // A null `UsbDeviceInfo` makes this call throw `ArgumentNullException`,
                        // which propagates out of this method before `CurrentState` is assigned.
                        var currentResult = this.ForceUsbToOSDInternal(this.RequiredState.GetLogsState.UsbDeviceInfo, this.RequiredState.GetLogsState.ForcedToOSD);
                        if (currentResult)
                        {
                            currentState.GetLogsState = this.RequiredState.GetLogsState;
                        }
                        else
                        {
                            currentState.GetLogsState = null;
                        }

                        // Fires inside the lock, unlike the whitelist event. The flag is true only
                        // when forcing succeeded and forcing to the OSD was requested, so a
                        // successful un-force reports false.
                        this.UsbGetLogsReady.Invoke(this, new EventArgs<(bool, USBDeviceInfo)>(((bool)currentResult && this.RequiredState.GetLogsState.ForcedToOSD, this.RequiredState.GetLogsState.UsbDeviceInfo)));
                        resultList.Add(currentResult);
                    }

                    // Connectivity uses `IsEquivalent` instead of `!=`. A null current
                    // connectivity state counts as different and triggers a connect or disconnect.
                    if (!(this.CurrentState.ConnectivityState?.IsEquivalent(this.RequiredState.ConnectivityState) ?? false))
                    {
                        AggregateResult currentResult;
                        // Any required state equivalent to `Disconnected` disconnects. Anything
                        // else connects with the required layout and parameters.
                        if (this.RequiredState.ConnectivityState.IsEquivalent(UsbState.UsbConnectivityState.Disconnected))
                        {
                            currentResult = this.DisconnectInternal();
                        }
                        else
                        {
                            currentResult = this.ConnectInternal(
                                this.RequiredState.ConnectivityState.PhysicalLayout,
                                this.RequiredState.ConnectivityState.CompleteConnectionParameters);
                        }

                        if (currentResult.IsSuccess)
                        {
                            currentState.ConnectivityState = this.RequiredState.ConnectivityState;
                        }
                        else
                        {
                            currentState.ConnectivityState = null;
                        }

                        resultList.Add(currentResult);
                    }

                    if (this.CurrentState.DigitizerConfigurationState != this.RequiredState.DigitizerConfigurationState)
                    {
                        // The flag decides whether digitizer calibration mode is turned on or off.
                        var currentResult =
                            this.EnableDigitizerCalibrationInternal(
                                this.RequiredState.DigitizerConfigurationState.EnableDigitizerConfigurationMode);

                        if (currentResult.IsSuccess)
                        {
                            currentState.DigitizerConfigurationState = this.RequiredState.DigitizerConfigurationState;
                        }
                        else
                        {
                            currentState.DigitizerConfigurationState = null;
                        }

                        resultList.Add(currentResult);
                    }

                    this.CurrentState = currentState;
                    // The overall result is `Error` if any collected step failed. The individual
                    // results are kept alongside it.
                    result = new AggregateResult(new Result(AggregateResult.AreAllSuccess(resultList) ? ResultValue.NoError : ResultValue.Error, functionName), resultList);
                }
                else
                {
                    // `NoData` tells the caller that the states were already equivalent and no
                    // operation ran.
                    result = new AggregateResult(ResultValue.NoData, functionName);
                }
            }

            if (isWhiteListUpdated)
            {
                this.UsbWhitelistChanged?.Invoke(this, EventArgs.Empty);
            }

            return result;
        }

        #region Osd

        /// <summary>
        /// If the driver check fails, it returns that result alone. Otherwise it enables local
        /// focus and reapplies the device rule, keeping both results even if the first fails.
        /// </summary>
        private AggregateResult SetFocusToOsdInternal()
        {
            const string functionName = "UsbXmslController." + nameof(this.SetFocusToOsdInternal);
            var resultList = new List<Result>();

            lock (operationLock)
            {
                var result = this.CheckDriverCondition(functionName, true);
                if (!result)
                {
                    return new AggregateResult(result);
                }

                resultList.Add(this.EnableLocalFocus(true));

                resultList.Add(this.ApplyUsbDeviceRule());
            }

            return new AggregateResult(resultList);
        }

        /// <summary>
        /// Mirrors `SetFocusToOsdInternal` with local focus disabled. The device rule is reapplied
        /// so the change takes effect.
        /// </summary>
        private AggregateResult UnsetFocusFromOsdInternal()
        {
            const string functionName = "UsbXmslController." + nameof(this.UnsetFocusFromOsdInternal);
            var resultList = new List<Result>();


            lock (operationLock)
            {
                var result = this.CheckDriverCondition(functionName, true);
                if (!result)
                {
                    return new AggregateResult(result);
                }

                resultList.Add(this.EnableLocalFocus(false));

                resultList.Add(this.ApplyUsbDeviceRule());
            }

            return new AggregateResult(resultList);
        }
        #endregion

        #region Logs
        /// <summary>
        /// Moves at most one device to the local get-logs destination by clearing the forced
        /// destination on every other device. It then sets or clears it on the device matched by
        /// `BusID` and reapplies the device rule.
        /// </summary>
        private AggregateResult ForceUsbToOSDInternal(USBDeviceInfo usbDeviceInfo, bool forceToOSD)
        {
            const string functionName = "UsbXmslController." + nameof(this.ForceUsbToOSDInternal);
            var resultList = new List<Result>();

            lock (operationLock)
            {
                // The driver check runs before the null argument check, so a failing driver
                // returns its result even when `usbDeviceInfo` is null.
                var result = this.CheckDriverCondition(functionName, true);
                if (!result)
                {
                    return new AggregateResult(result);
                }

                if (usbDeviceInfo == null)
                {
                    Log.Error($"[USB] {string.Format(ArgumentNullMessageFormat, "usbDeviceInfo")}.");
                    throw new ArgumentNullException(nameof(usbDeviceInfo));
                }

                // Devices are matched only by `BusID`. Other fields of the passed info are
                // ignored.
                var existingUsbDeviceInfoAndStatus =
                    this.completeUsbDeviceInfoAndStatusList.FirstOrDefault(i => i.Item1.BusID == usbDeviceInfo.BusID);

                var otherUsbDeviceInfoAndStatusList = this.completeUsbDeviceInfoAndStatusList.Where(i => i.Item1.BusID != usbDeviceInfo.BusID);

                // An unmatched device shows up as a default entry with both items null. This is
                // reported as `NoData`, and no forced destinations are changed.
                if (existingUsbDeviceInfoAndStatus.Item1 == null && existingUsbDeviceInfoAndStatus.Item2 == null)
                {
                    resultList.Add(new Result(ResultValue.NoData, functionName, $"Cannot find existing device {usbDeviceInfo}"));
                }
                else
                {
                    foreach (var otherUsbDeviceInfoAndStatus in otherUsbDeviceInfoAndStatusList)
                    {
                        // Clearing the others first keeps the rule that at most one device has a
                        // forced destination.
                        otherUsbDeviceInfoAndStatus.Item2.ForcedDestination = string.Empty;
                    }
                    // `forceToOSD` false sets an empty destination, which releases the device from
                    // forcing.
                    existingUsbDeviceInfoAndStatus.Item2.ForcedDestination = forceToOSD ? LocalGetLogsString : string.Empty;

                    resultList.Add(new Result(ResultValue.NoError, functionName));
                }

                // The rule is reapplied even when the device was not found, and its result is
                // added to the others.
                resultList.Add(this.ApplyUsbDeviceRule());
            }

            return new AggregateResult(resultList);
        }
        #endregion
        #endregion
    }

}
