/*
 * Read-only state of a virtual surface: its size, backing module, whether it is shown, and its
 * border visibility and fullscreen flags.
 */
using Solnerel.Device;
using Solnerel.Device.XDirect;

namespace Solnerel.Rx
{
    public interface IVirtualXSurfaceConsumer
    {
        NativeMethods.Xmsl_Size Size { get; }

        IXModule Module { get; }

        bool IsShown { get; }

        bool IsBorderVisible { get; }

        bool IsBorderFullscreen { get; }
    }
} // namespace Solnerel.Rx
