/*
 * Exposes a secure device's identifier, its address, and whether its dedicated network module is
 * ready.
 */
using Solnerel.KeepAlive;
using Solnerel.Types;
using Solnerel.Device.XDirect;
using Images;
using NLog;
using ServiceStack;
using Mono.Unix.Native;

namespace Solnerel.Device
{
    public interface ISecureDevice
    {
        string Uuid { get; }
        string Address { get; }
        bool IsDedicatedNetModuleReady { get; }
    }
}
