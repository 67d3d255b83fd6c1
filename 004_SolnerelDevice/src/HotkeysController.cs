/*
 * Base for controllers that react to hotkey presses. Event handlers only enqueue work, and
 * ProcessConsumption later dispatches each entry by its runtime type. Operational-mode entries and
 * hotkey-settings entries update state kept on the base. Key presses go to ProcessHotkeyPress,
 * which a derived class supplies and which can read that state. The queue length is published on
 * every enqueue and on every consumption.
 */
using AppAndDevice;
using NLog;
using Solnerel.Types;
using Utilities.Device;
using System;

namespace Solnerel.Device
{
    internal abstract class HotkeysController : ControllerBase<EventArgs, HotkeysPriority, object>,
                                                IHotkeysController, IHotkeysControllerEvents
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        private const string ArgumentNullMessageFormat = "Argument \"{0}\" is null";

        protected HotkeysController(DetailedDeviceType detailedDeviceType) 
            : base(new BasicImplementationQueue<HotkeysPriority, object>())
        {
            DetailedDeviceType = detailedDeviceType;
        }

        protected override string ControllerTag => "[Hotkeys]";

        protected DetailedDeviceType DetailedDeviceType { get; }

        protected HotKeysSettings HotKeysSettings { get; set; }

        protected OperationalMode OperationalMode { get; private set; }

        public void CommonInformationChangedHandler(object sender, EventArgs e)
        {
            // Expects EventArgs<CommonInformation>; only the operational mode is queued, not the
            // whole information.
            EnqueueItem((e as EventArgs<CommonInformation>).Value.OperationalMode, HotkeysPriority.CommonInformationChanged);
        }

        public void HotkeyPressedHandler(object sender, XMSLReceiveUsbHotkeyEventArgs eventArgs)
        {
            // Only the key combination is queued, so the press is handled later on the consuming
            // side, not on the caller's thread of the event.
            EnqueueItem(eventArgs.Key, HotkeysPriority.HotkeyPressed);
        }

        protected abstract void ProcessHotkeyPress(KeyCombination key);

        /// <summary>
        /// Derived classes can override this to react to new settings; calling the base keeps
        /// HotKeysSettings current.
        /// </summary>
        protected virtual void ProcessHotkeysSettings(HotKeysSettings hotKeysSettings)
        {
            HotKeysSettings = hotKeysSettings;
        }

        protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
        {
            WriterAccess.Instance.AddOrUpdate("Controller.HotkeysController.QueueCount", Queue.Count);
            object o = entry.Value;
            // Each case matches a distinct type, so the order of cases does not change the
            // outcome; any other value is logged and dropped.
            switch (o)
            {
                case HotKeysSettings hotKeysSettings:
                    ProcessHotkeysSettings(hotKeysSettings);
                    break;
                case OperationalMode operationalMode:
                    // The mode is set only here, on the consuming side, so ProcessHotkeyPress sees
                    // the latest mode entry consumed before the key press.
                    OperationalMode = operationalMode;
                    break;
                case KeyCombination key:
                    ProcessHotkeyPress(key);
                    break;
                default:
                    Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !");
                    break;
            }
        }

        private void EnqueueItem(object o, HotkeysPriority priority)
        {
            Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.HotkeysController.QueueCount", Queue.Count);
        }
    }
}
