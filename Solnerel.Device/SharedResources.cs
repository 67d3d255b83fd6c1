/*
 * Holds one ImageFiles instance, created when the type initializes and shared within the assembly.
 */
using Images.Core;

namespace Solnerel.Device
{
    public static class SharedResources
    {
        internal static ImageFiles Images { get; } = new ImageFiles();
    }
}
