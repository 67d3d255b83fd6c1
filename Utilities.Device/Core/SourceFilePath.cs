using System.Runtime.CompilerServices;

namespace Utilities.Device.Core
{
    public static class SourceFilePath
    {
        /// <summary>
        /// The path of the calling source file, as the compiler fills it in.
        /// </summary>
        public static string Path([CallerFilePath] string path = "") => path;
    }
}
