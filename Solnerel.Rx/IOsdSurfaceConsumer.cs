/*
 * Read-only contract giving a consumer's size as an Xmsl_Size, its IXModule and whether it has
 * started.
 */
using Solnerel.Device;
using Solnerel.Device.XDirect;

namespace Solnerel.Rx
{
    public interface IOsdSurfaceConsumer
    {
        NativeMethods.Xmsl_Size Size { get; }
        IXModule Module { get; }
        bool IsStarted { get; }
    }
}
