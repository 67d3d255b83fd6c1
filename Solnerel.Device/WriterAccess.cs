/*
 * Holds one process-wide BoardWriter. Instance is null until CreateInstance runs, and each later
 * call replaces the stored writer.
 */
using Pinboard.Writer;

namespace Solnerel.Device
{
    public class WriterAccess
    {
        private static Pinboard.Writer.BoardWriter instance;

        public static BoardWriter Instance => instance;

        public static void CreateInstance(string filename, Mono.Unix.Native.Signum? unixSignal = null)
        {
            WriterAccess.instance = new BoardWriter(filename, unixSignal);
        }
    }
}
