/*
 * Runs local console work through a priority queue: ChangeInput and TxSettingsChangedHandler only
 * enqueue items, and the ProcessConsumption override handles each entry according to its runtime
 * type. A TxSettings entry is compared with the cached enable flag and input source, and only
 * changed values are passed to the USB controller and the media client. The change-input token
 * asks the media client to step to the next local console input. Queue length is published to
 * WriterAccess on both enqueue and consumption.
 */
using System;
using Solnerel.Device;
using AppAndDevice;
using Solnerel.Types;
using Utilities.Device;
using Logger = AppAndDevice.LoggerExt;

namespace Solnerel.Tx
{
    public class LocalConsoleController : ControllerBase<object, LocalConsolePriority, object>, ILocalConsoleController
    {
        /// <summary>
        /// Marker string queued for user input changes; ProcessConsumption matches it by value, so
        /// any other string entry falls through to the warning.
        /// </summary>
        private const string ChangeInputToken = "ChangeInputToken";

        private readonly Solnerel.Device.Interfaces.IUsbXmslController usbController;
        private readonly IAVControllerLocalConsoleClient mediaControllerClient;

        /// <summary>
        /// Cached last-applied values start as false and the enum default, so a first settings
        /// entry that matches these defaults sends nothing downstream.
        /// </summary>
        private bool allowLocalConsole = false;
        private LocalConsoleInputSourceId localConsoleInputSource;

        internal LocalConsoleController(Solnerel.Device.Interfaces.IUsbXmslController usbController, IAVControllerLocalConsoleClient mediaControllerClient)
            : base(new BasicImplementationQueue<LocalConsolePriority, object>())
        {
            this.usbController = usbController;
            this.mediaControllerClient = mediaControllerClient;
        }

        private static readonly Logger Log = new Logger(NLog.LogManager.GetCurrentClassLogger());

        protected override string ControllerTag => "[LocalConsole]";

        #region ILocalConsoleController Realization

        public void ChangeInput()
        {
            // Only queued here; the media client is called later, when the entry is consumed.
            this.EnqueueItem(ChangeInputToken, LocalConsolePriority.UserAction);
        }

        public void TxSettingsChangedHandler(object sender, EventArgs<TxSettings> e)
        {
            this.EnqueueItem(e.Value, LocalConsolePriority.InitAction);
        }
        #endregion

        #region ControllerBase Realization

        protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
        {
            WriterAccess.Instance.AddOrUpdate("Controller.LocalConsoleController.QueueCount", Queue.Count);

            // TxSettings entries are checked first and strings second; any other value, including
            // null, reaches the warning and is dropped.
            var txSettings = entry.Value as TxSettings;

            if (txSettings != null)
            {
                this.ProcessTxSettings(txSettings);
                return;
            }

            var action = entry.Value as string;

            if (action != null)
            {
                switch(action)
                {
                    case ChangeInputToken:
                        this.ProcessInputChange();
                        return;
                }
            }

            Log.Warn($"{this.ControllerTag} Unknown action request {entry} - no processing done !");
        }
        #endregion

        private void EnqueueItem(object o, LocalConsolePriority priority)
        {
            this.Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.LocalConsoleController.QueueCount", Queue.Count);
        }

        private void ProcessInputChange()
        {
            this.mediaControllerClient.MoveToNextInputForLocalConsole();
        }

        private void ProcessTxSettings(TxSettings txSettings)
        {
            // Example: cached false and incoming true updates the cache, requests USB activation
            // with true and tells the media client it is enabled; the same settings again trigger
            // no calls.
            if (allowLocalConsole != txSettings.AllowLocalConsole)
            {
                allowLocalConsole = txSettings.AllowLocalConsole;
                this.usbController.RequestLocalConsoleActivationUpdate(allowLocalConsole);
                this.mediaControllerClient.SetLocalConsoleEnabledState(allowLocalConsole);
            }

            // Checked independently of the flag above, so one settings entry can cause both
            // updates, either one, or neither.
            if(localConsoleInputSource != txSettings.LocalConsoleInputSource)
            {
                localConsoleInputSource = txSettings.LocalConsoleInputSource;
                this.mediaControllerClient.SetLocalConsoleInputSource(localConsoleInputSource);
            }
        }
    }
}
