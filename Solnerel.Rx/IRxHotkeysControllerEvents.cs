/*
 * The hotkeys controller raises QuickInvokeRequested and reacts to changes in RX settings.
 */
using System;
using Solnerel.Types;

namespace Solnerel.Rx
{
    public interface IRxHotkeysControllerEvents
    {
        event EventHandler<EventArgs> QuickInvokeRequested;

        void RxSettingsChangedHandler(object sender, AppAndDevice.EventArgs<RxSettings> e);
    }
}
