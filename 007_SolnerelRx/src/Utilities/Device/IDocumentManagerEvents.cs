/*
 * Document manager handlers for connection and transmitter changes; both take untyped EventArgs.
 */
using System;

namespace Utilities.Device
{
    public interface IDocumentManagerEvents
    {
        void ConnectionChangedHandler(object sender, EventArgs e);

        void OnTransmitterChangedHandler(object sender, EventArgs e);
    } // interface IDocumentManagerEvents
} // namespace Utilities.Device
