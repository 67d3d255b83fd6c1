/*
 * Local console controller hook that receives changed TxSettings wrapped in EventArgs.
 */
using AppAndDevice;

using Solnerel.Types;

namespace Solnerel.Device
{
    public interface ILocalConsoleControllerEvents
    {
        void TxSettingsChangedHandler(object sender, EventArgs<TxSettings> e);
    }
}
