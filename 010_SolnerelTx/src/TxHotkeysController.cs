/*
 * Connects Tx hotkey handling to the local console: a press of G with no dead keys, received
 * through ProcessHotkeyPress, becomes a ChangeInput request on the local console client. The
 * settings-change handler is empty, so settings have no effect on hotkeys.
 */
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Types;
using System;
using System.Linq;
using Logger = AppAndDevice.LoggerExt;

namespace Solnerel.Tx
{
    internal class TxHotkeysController : HotkeysController, ITxHotkeysController
    {
        private const string ArgumentNullMessageFormat = "Argument \"{0}\" is null";

        private readonly ILocalConsoleControllerClient localConsoleControllerClient;

        public TxHotkeysController(DetailedDeviceType detailedDeviceType, ILocalConsoleControllerClient localConsoleControllerClient)
            : base(detailedDeviceType)
        {
            // A null client is logged and rejected here, so ProcessHotkeyPress can use it without
            // a check.
            if(localConsoleControllerClient is null)
            {
                Log.Error($"{ControllerTag} {string.Format(ArgumentNullMessageFormat, nameof(localConsoleControllerClient))}.");
                throw new ArgumentNullException(nameof(localConsoleControllerClient));
            }

            this.localConsoleControllerClient = localConsoleControllerClient;
        }

        private static readonly Logger Log = new Logger(NLog.LogManager.GetCurrentClassLogger());

        public void TxSettingsChangedHandler(object sender, EventArgs<TxSettings> e)
        {
        }

        protected override void ProcessHotkeyPress(KeyCombination key)
        {
            // `DeadKeys?.Any() != true` holds when DeadKeys is null or empty, so G combined with
            // any dead key is ignored.
            if (key.ActiveKey == Key.KEY_G && key.DeadKeys?.Any() != true)
            {
                localConsoleControllerClient.ChangeInput();
            }
        }
    }
}
