/*
 * Hotkeys controller hook that receives changed TxSettings wrapped in EventArgs.
 */
using AppAndDevice;

using Solnerel.Types;

namespace Solnerel.Tx
{
    public interface ITxHotkeysControllerEvents
    {
        void TxSettingsChangedHandler(object sender, EventArgs<TxSettings> e);
    }
}
