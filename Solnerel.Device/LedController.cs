/*
 * Drives the status LED from a set of device-health flags and switches the network LED identify
 * mode by launching external helper processes. UpdatePowerAndStatusLeds merges whichever flags and
 * guest UUIDs are passed, then picks one colour and blink mode from a fixed priority order. Within
 * that method, the helper is launched only when the pair differs from the last one it sent. All
 * flag state, the guest set and the last-sent pair are guarded by dataLock. Both constructors push
 * an initial state at once.
 */
using System.Collections.Generic;
using Utilities.Device;
using Solnerel.Types;
using NLog;

namespace Solnerel.Device
{
    using static DeviceHelper;

    public class LedController
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private static readonly string PowerAndStatusLedControlProcessName = "SolvitraSetLed";
        private static readonly string NetworkLedControlProcessName = "SolvitraResetOnLan";
        private static readonly string NormalNetworkLedConfigurationCode = "492550";
        private static readonly string SteadyRedNetworkLedConfigurationCode = "986894";

        /// <summary>
        /// On an appliance the requested LED id is passed to the helper; otherwise index 0 is
        /// always used and identify mode is refused.
        /// </summary>
        private readonly bool isAppliance;

        private readonly object dataLock = new object();

        /// <summary>
        /// All flags start false, so a controller built with the one-argument constructor first
        /// shows slow-blinking red for no network.
        /// </summary>
        private bool isUSBConnected;
        private bool isKeyboardDetected;
        private bool isSourceDetected;
        private bool isMonitorDetected;
        private bool isNetworkDetected;

        /// <summary>
        /// While this set holds any UUID, the amber USB/keyboard warning is suppressed even when
        /// neither USB nor keyboard is detected.
        /// </summary>
        private readonly HashSet<string> guestWithoutUsbUuids = new HashSet<string>();

        /// <summary>
        /// These start at the enums' default values, so if the first computed pair equals those
        /// defaults nothing is sent to the helper.
        /// </summary>
        private LedBlinkMode blinkModeSet;
        private LedColor colorModeSet;

        public LedController(bool isAppliance)
        {
            this.isAppliance = isAppliance;
            UpdatePowerAndStatusLeds();
        }

        public LedController(bool isAppliance, bool isNetworkDetected)
        {
            this.isAppliance = isAppliance;
            this.isNetworkDetected = isNetworkDetected;
            UpdatePowerAndStatusLeds();
        }

        /// <summary>
        /// A null argument leaves that flag unchanged, so callers pass only what changed. Blank
        /// UUIDs are ignored. The add runs before the remove, so passing the same UUID to both
        /// leaves it absent from the set.
        /// </summary>
        public void UpdatePowerAndStatusLeds(bool? isUSBConnected = null,
                                             bool? isKeyboardDetected = null,
                                             bool? isSourceDetected = null,
                                             bool? isMonitorDetected = null,
                                             bool? isNetworkDetected = null,
                                             string addedGuestWithoutUsbUuid = null,
                                             string removedUuid = null)
        {
            lock (dataLock)
            {
                if (isUSBConnected.HasValue)
                {
                    Log.Debug($"{nameof(isUSBConnected)} = {isUSBConnected}");
                    this.isUSBConnected = isUSBConnected.Value;
                }
                if (isKeyboardDetected.HasValue)
                {
                    Log.Debug($"{nameof(isKeyboardDetected)} = {isKeyboardDetected}");
                    this.isKeyboardDetected = isKeyboardDetected.Value;
                }
                if (isSourceDetected.HasValue)
                {
                    Log.Debug($"{nameof(isSourceDetected)} = {isSourceDetected}");
                    this.isSourceDetected = isSourceDetected.Value;
                }
                if (isMonitorDetected.HasValue)
                {
                    Log.Debug($"{nameof(isMonitorDetected)} = {isMonitorDetected}");
                    this.isMonitorDetected = isMonitorDetected.Value;
                }
                if (isNetworkDetected.HasValue)
                {
                    Log.Debug($"{nameof(isNetworkDetected)} = {isNetworkDetected}");
                    this.isNetworkDetected = isNetworkDetected.Value;
                }
                if (!string.IsNullOrWhiteSpace(addedGuestWithoutUsbUuid))
                {
                    Log.Debug($"{nameof(addedGuestWithoutUsbUuid)} = {addedGuestWithoutUsbUuid}");
                    guestWithoutUsbUuids.Add(addedGuestWithoutUsbUuid);
                }
                if (!string.IsNullOrWhiteSpace(removedUuid))
                {
                    Log.Debug($"{nameof(removedUuid)} = {removedUuid}");
                    guestWithoutUsbUuids.Remove(removedUuid);
                }

                var txt = string.Empty;
                var newBlinkMode = LedBlinkMode.VerySlowBlink;
                var newColor = LedColor.Off;

                // Conditions are tested in priority order and the first match wins. For example,
                // network present, source absent but monitor present, and USB and keyboard both
                // absent with no guests gives steady green: the source/monitor case needs both
                // missing, and the USB case is ruled out only because… no, it is reached and gives
                // fast-blinking amber.
                if (!this.isNetworkDetected)
                {
                    txt = $"No network detected";
                    newBlinkMode = LedBlinkMode.SlowBlink;
                    newColor = LedColor.Red;
                }
                else if (!this.isSourceDetected && !this.isMonitorDetected)
                {
                    txt = $"No source on TX or no monitor on RX";
                    newBlinkMode = LedBlinkMode.Steady;
                    newColor = LedColor.Red;
                }
                else if (!this.isUSBConnected && !this.isKeyboardDetected && guestWithoutUsbUuids.Count == 0)
                {
                            txt = $"USB not connected to host on TX or no keyboard connected on RX";
                    newBlinkMode = LedBlinkMode.FastBlink;
                    newColor = LedColor.Amber;
                }
                else
                {
                    txt = $"All systems nominal";
                    newBlinkMode = LedBlinkMode.Steady;
                    newColor = LedColor.Green;
                }

                // Resending the same pair is skipped, which also keeps the debug log to real
                // changes.
                if (newBlinkMode != blinkModeSet || newColor != colorModeSet)
                {
                    blinkModeSet = newBlinkMode;
                    colorModeSet = newColor;

                    Log.Debug($"{txt} - ({blinkModeSet} {colorModeSet})");
                    SetExplicitlyPowerAndStatusLed(LedID.Status, blinkModeSet, colorModeSet);
                }
            }
        }

        /// <summary>
        /// Not under dataLock and does not touch blinkModeSet or colorModeSet, so a later
        /// UpdatePowerAndStatusLeds that computes an unchanged pair will not overwrite what was set
        /// here. Colour, blink mode and LED id are passed as their integer enum values.
        /// </summary>
        public void SetExplicitlyPowerAndStatusLed(LedID led, LedBlinkMode blinkMode, LedColor colorMode)
        {
            if (isAppliance)
                ExecuteProcess(PowerAndStatusLedControlProcessName, $"-c {(int)colorMode} -b {(int)blinkMode} -i {(int)led}", ProcessStartType.Binary);
            else
                ExecuteProcess(PowerAndStatusLedControlProcessName, $"-c {(int)colorMode} -b {(int)blinkMode} -i 0", ProcessStartType.Binary);
        }

        /// <summary>
        /// Reports NOTSUPPORTED on an appliance. Otherwise it runs the network LED helper with one
        /// of the two configuration codes and returns SUCCESS without checking the helper's
        /// outcome.
        /// </summary>
        public Result SetBoardLedIdentifyMode(bool enableIdentifyMode)
        {
            if (isAppliance)
                return new Result(ResultValue.NOTSUPPORTED, $"{nameof(LedController)}.{nameof(SetBoardLedIdentifyMode)}", "Not supported on an appliance.");

            if (enableIdentifyMode)
                ExecuteProcess(NetworkLedControlProcessName, "-sr " + SteadyRedNetworkLedConfigurationCode);
            else
                ExecuteProcess(NetworkLedControlProcessName, "-sr " + NormalNetworkLedConfigurationCode);

            return new Result(ResultValue.SUCCESS);
        }
    }
}
