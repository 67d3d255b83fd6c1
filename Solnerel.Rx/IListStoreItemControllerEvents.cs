/*
 * List store item handlers for authentication, RX settings, connectable item and network changes.
 * Only the settings handler receives typed data, the new RxSettings; the others take plain
 * EventArgs.
 */
using System;

using Solnerel.Types;

using AppAndDevice;

namespace Solnerel.Rx
{
    public interface IListStoreItemControllerEvents
    {
        void AuthenticationChangedHandler(object s, EventArgs e);

        void RxSettingsChangedHandler(object sender, EventArgs<Types.RxSettings> e);

        void ConnectableItemChangedHandler(object sender, EventArgs arg);

        void NetworkChangedHandler(object sender, EventArgs e);
    } // IListStoreItemControllerEvents
} // namespace Solnerel.Rx
