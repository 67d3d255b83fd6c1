/*
 * Combines the USB client, events, controller, disposal and device-event contracts, and adds an
 * Initialization step that returns a Result.
 */
using System;
using Solnerel.Device.Interfaces;
using Solnerel.Types;

namespace Solnerel.Rx
{
    public interface IUsbController : IUsbControllerClient, IUsbControllerEvents, IController, IDisposable, IDeviceEvent
    {
        Solnerel.Types.Result Initialization();
    }
}
