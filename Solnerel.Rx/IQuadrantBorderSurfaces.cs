/*
 * Read-only view of border surfaces: a thickness, a vertical and a horizontal module, and a
 * started flag.
 */
using Solnerel.Device;
using Solnerel.Device.XDirect;

namespace Solnerel.Rx
{
    public interface IQuadrantBorderSurfaces
    {
        int Thickness { get; }
        IXModule VerticalSurface { get; }
        IXModule HorizontalSurface { get; }
        bool IsStarted { get; }
    } // interface IQuadrantBorderSurfaces
} // namespace Solnerel.Rx
