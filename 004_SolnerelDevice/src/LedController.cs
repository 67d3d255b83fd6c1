using AppAndDevice;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using NLog;
using System;
using System.IO;
using System.Linq;
using Utilities.Device;

namespace Solnerel.Device
{
    /// <summary>
    /// Handle LED status.
    /// </summary>
    public class LedController : ControllerBase<object, LedPriority, object>, ILedController, ILedControllerEvents
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        private static readonly string PowerAndStatusLedControlProcessName = "SolvitraSetLed";
        private static readonly string NetworkLedControlProcessName = "SolvitraResetOnLan";
        private static readonly string NormalNetworkLedConfigurationCode = "492550";
        private static readonly string SteadyRedNetworkLedConfigurationCode = "986894";

        private readonly bool isAppliance;
        private bool isUSBConnected;
        private bool isKeyboardDetected;
        private bool isSourceDetected;
        private bool isMonitorDetected;
        private bool isNetworkDetected;
        private bool suppressNoKeyboardBlink;
        private bool isIdentificationModeEnabled;
        private LedBlinkMode blinkModeSet;
        private LedColor colorModeSet;
        /// <summary>
        /// Checked once when the instance is created. A file added later has no effect on this
        /// instance.
        /// </summary>
        private readonly bool onlyAllowMouseDevices = File.Exists("/rw/config/OnlyAllowMouseDevices");

        /// <summary>
        /// Guest stations connected to the host without USB.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<string> guestWithoutUsbUuids = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Create new instance of <see cref="LedController"/>.
        /// </summary>
        /// <param name="isAppliance">Flag indicates whether config system as appliance (RX).</param>
        public LedController(bool isAppliance) : base(new BasicImplementationQueue<LedPriority, object>())
        {
            this.isAppliance = isAppliance;
        }

        /// <summary>
        /// Gets controller tag.
        /// </summary>
        protected override string ControllerTag => "[Led]";

        /// <summary>
        /// Sets the power and status LED to fast blinking red to report an application crash.
        /// The LED index depends on the board's PCB number.
        /// </summary>
        public static void ReportApplicationCrash()
        {
            bool isValens = false;

            // A non-zero exit code leaves isValens false, so the crash LED falls back to index 0.
            if (DeviceHelper.ExecuteProcess("/usr/local/bin/SolvitraBoardInfo", string.Empty, ProcessStartType.WaitTillExit,
                    out string stdOut, false, out string stdError) == 0)
            {
                // Takes the text after the first ':' on the first line that starts with
                // "PcbNumber", trimmed. For example, "PcbNumber: 7519A" gives "7519A", which
                // counts as Valens. A missing line or a missing colon gives null, which leaves the
                // flag false.
                string pcbNumber = stdOut.Split(Environment.NewLine.ToCharArray()).FirstOrDefault(s => s.StartsWith("PcbNumber"))?.Split(':')?.ElementAtOrDefault(1)?.Trim();
                isValens = pcbNumber != null && (pcbNumber.StartsWith("7517") || pcbNumber.StartsWith("7519"));
            }

            // Touches no instance state, so a running controller whose computed status later
            // changes can overwrite the crash indication.
            SetExplicitlyPowerAndStatusLed(GetLedIndex(isValens), LedBlinkMode.FastBlink, LedColor.Red);
        }

        /// <summary>
        /// Adds a <see cref="CommonInformation" /> to the processing queue. Used to listen if a USB or Video source is present.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        public void CommonInformationChangedHandler(object s, EventArgs e) => EnqueueItem(((e as EventArgs<CommonInformation>).Value), LedPriority.CommonInformation);

        /// <summary>
        /// Adds a <see cref="RxInformation" /> to the processing queue. Used to listen RX keyboard.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        public void RxInformationChangedHandler(object s, EventArgs e) => EnqueueItem(((e as EventArgs<RxInformation>).Value), LedPriority.RxInformation);

        /// <summary>
        /// Adds <see cref="RxSettings" /> to the processing queue. Used to listen device mode (<see cref="RxSettings.SuppressNoKeyboardLedBlinking"/>).
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        public void RxSettingsChangedHandler(object s, EventArgs e) => EnqueueItem(((e as EventArgs<RxSettings>).Value), LedPriority.RxSettings);

        /// <summary>
        /// Adds a <see cref="XMSLUsbHostConnectedEventArgs" /> to the processing queue.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        public void HostConnectivityChangedHandler(object s, EventArgs e) => EnqueueItem((e as XMSLUsbHostConnectedEventArgs), LedPriority.HostConnectivity);

        /// <summary>
        /// Network status changed.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        public void NetworkChangedHandler(object s, EventArgs e) => EnqueueItem((e as EventArgs<CompleteEthernetInterface>).Value, LedPriority.Network);

        /// <summary>
        /// Implementations should process the entry for the ControllerQueue.
        /// </summary>
        /// <param name="entry">Entry for the Queue.</param>
        protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
        {
            LedChanges ledContext = null;
            // The queue count is published on both enqueue and consume, so the reported value
            // follows the queue in both directions.
            WriterAccess.Instance.AddOrUpdate("Controller.LedController.QueueCount", Queue.Count);

            switch (entry.Value)
            {
                case XMSLUsbHostConnectedEventArgs hostConnectedInfo:
                    ledContext = new LedChanges { IsUSBConnected = hostConnectedInfo.IsHostConnected };
                    break;
                case CommonInformation commonInfo:
                    // An empty output list means no monitor. An input whose Video is null counts
                    // as having no signal.
                    ledContext = new LedChanges
                    {
                        IsMonitorDetected = commonInfo.OutputsInformation.Any(o => o.IsConnected),
                        IsSourceDetected = commonInfo.InputsInformation.Any(o => o.Video?.IsVideoSignalPresent ?? false),
                    };

                    // Forwarded only on a change. The field starts false, so the network LED tool
                    // is first called when identify mode is reported enabled.
                    if (isIdentificationModeEnabled != commonInfo.IsIdentificationModeEnabled)
                    {
                        isIdentificationModeEnabled = commonInfo.IsIdentificationModeEnabled;
                        SetBoardLedIdentifyMode(commonInfo.IsIdentificationModeEnabled);
                    }

                    break;
                case RxInformation rxInformation:
                    ledContext = new LedChanges
                    {
                        IsKeyboardDetected = rxInformation.USBDevices.Any(d => d.Type == USBDeviceType.Keyboard || d.Type == USBDeviceType.KeyboardMouseComposite),
                    };
                    break;
                case CompleteEthernetInterface networkChanges:
                    ledContext = new LedChanges
                    {
                        IsNetworkDetected = networkChanges.IsNetworkPresent,
                    };
                    break;
                case RxSettings rxSettings:
                    ledContext = new LedChanges
                    {
                        SuppressNoKeyboardBlink = rxSettings.SuppressNoKeyboardLedBlinking,
                    };
                    break;
                // Unknown entry types return before any LED update, so the stored state stays
                // unchanged.
                default:
                    Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !");
                    return;
            }

            UpdatePowerAndStatusLeds(ledContext);
        }

        private static void SetExplicitlyPowerAndStatusLed(int ledIndex, LedBlinkMode blinkMode, LedColor colorMode)
        {
            Log.Debug($"LED status: {nameof(blinkMode)}={blinkMode}, {nameof(colorMode)}={colorMode})");

            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.AppendLine("Led status:");
            stringBuilder.AppendLine($"Led Index: {ledIndex}");
            stringBuilder.AppendLine($"Blink Mode: {blinkMode}");
            stringBuilder.AppendLine($"Color Mode: {colorMode}");
            WriterAccess.Instance.AddOrUpdate("Controller.LedController.Status", stringBuilder);

            // Blocks the queue consumer until the tool exits, so LED commands apply in the order
            // they were computed.
            DeviceHelper.ExecuteProcess(
                PowerAndStatusLedControlProcessName,
                $"-c {(int)colorMode} -b {(int)blinkMode} -i {ledIndex}",
                ProcessStartType.WaitTillExit);
        }

        /// <summary>
        /// Returns 1 for true and 0 for false. The crash path passes the PCB-based flag and the
        /// normal path passes isAppliance.
        /// </summary>
        private static int GetLedIndex(bool isAppliance)
        {
            if (isAppliance)
            {
                return 0x01;
            }

            return 0x00;
        }

        private void EnqueueItem(object o, LedPriority priority)
        {
            Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.LedController.QueueCount", Queue.Count);
        }

        /// <summary>
        /// Sets the LED identify mode with the specified enable status.
        /// </summary>
        /// <param name="enableIdentifyMode">if set to <c>true</c> [enable identify mode].</param>
        private void SetBoardLedIdentifyMode(bool enableIdentifyMode)
        {
            // Appliances do not drive the network LED for identify mode, but they still track the
            // flag above.
            if (isAppliance)
            {
                return;
            }

            // Chooses between the two fixed configuration codes for the network LED tool.
            string arguments = enableIdentifyMode ? $"-sr {SteadyRedNetworkLedConfigurationCode}" : $"-sr {NormalNetworkLedConfigurationCode}";
            // Not awaited, so identify changes do not hold up queue processing.
            DeviceHelper.ExecuteProcess(
                NetworkLedControlProcessName,
                arguments,
                ProcessStartType.NoWait);
        }

        private void UpdatePowerAndStatusLeds(LedChanges ledContext)
        {
            // Each event fills only its own fields, so only those factors change. The others keep
            // their last known values for the decision below.
            if (ledContext.IsUSBConnected.HasValue)
            {
                isUSBConnected = ledContext.IsUSBConnected.Value;
            }

            if (ledContext.IsKeyboardDetected.HasValue)
            {
                isKeyboardDetected = ledContext.IsKeyboardDetected.Value;
            }

            if (ledContext.IsSourceDetected.HasValue)
            {
                isSourceDetected = ledContext.IsSourceDetected.Value;
            }

            if (ledContext.IsMonitorDetected.HasValue)
            {
                isMonitorDetected = ledContext.IsMonitorDetected.Value;
            }

            if (ledContext.IsNetworkDetected.HasValue)
            {
                isNetworkDetected = ledContext.IsNetworkDetected.Value;
            }

            if (ledContext.SuppressNoKeyboardBlink != null)
            {
                suppressNoKeyboardBlink = ledContext.SuppressNoKeyboardBlink.Value;
            }

            if (!string.IsNullOrWhiteSpace(ledContext.AddedGuestWithoutUsbUuid))
            {
                guestWithoutUsbUuids.Add(ledContext.AddedGuestWithoutUsbUuid);
            }

            if (!string.IsNullOrWhiteSpace(ledContext.RemovedUuid))
            {
                guestWithoutUsbUuids.Remove(ledContext.RemovedUuid);
            }

            // Here we decide to blink the LED.
            string computedFactors;
            LedColor colorToSet;
            LedBlinkMode blinkModeToSet;
            // The checks are in priority order and the first match wins. A missing network
            // overrides everything, then missing video on both sides, then missing keyboard/USB.
            if(!isNetworkDetected)
            {
                computedFactors = "No network detected";
                blinkModeToSet = LedBlinkMode.SlowBlink;
                colorToSet = LedColor.Red;
            }
            else if (!isSourceDetected && !isMonitorDetected)
            {
                computedFactors = "No source on TX or no monitor on RX";
                blinkModeToSet = LedBlinkMode.Steady;
                colorToSet = LedColor.Red;
            }
            else if (!isUSBConnected && !isKeyboardDetected && !onlyAllowMouseDevices && !SimpleSettings.AllowOnlyMouseAndTouchDevices && guestWithoutUsbUuids.Count == 0 && !suppressNoKeyboardBlink)
            {
                computedFactors = "USB not connected to host on TX or no keyboard connected on RX";
                blinkModeToSet = LedBlinkMode.FastBlink;
                colorToSet = LedColor.Amber;
            }
            else
            {
                computedFactors = "All systems nominal";
                blinkModeToSet = LedBlinkMode.Steady;
                colorToSet = LedColor.Green;
            }

            // The board tool runs only when the result differs from the last one sent. Both fields
            // start at the enums' default values, so a first result equal to those defaults sends
            // no command.
            if (blinkModeToSet != this.blinkModeSet || colorToSet != this.colorModeSet)
            {
                this.blinkModeSet = blinkModeToSet;
                this.colorModeSet = colorToSet;
                Log.Debug(computedFactors);
                SetExplicitlyPowerAndStatusLed(GetLedIndex(isAppliance), this.blinkModeSet, this.colorModeSet);
            }
        }
    }
}
