/*
 * Holds one ImageFiles instance, created once, for code inside this assembly.
 */
using Images.Core;

namespace Solnerel.Device
{
    public static class SharedResources
    {
        internal static ImageFiles Images { get; } = new ImageFiles();
    }
}
