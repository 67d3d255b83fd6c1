/*
 * Holds one static BoardWriter shared process-wide; Instance returns null until CreateInstance has
 * run.
 */
using Mono.Unix.Native;
using PinboardWriterCore;

namespace Solnerel.Device
{
    public class WriterAccess
    {
        private static BoardWriter instance;
        public static BoardWriter Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// Each call builds a new BoardWriter from the file name and optional Unix signal and
        /// replaces the previous one.
        /// </summary>
        public static void CreateInstance(string filename, Signum? unixSignal = null)
        {
            instance = new BoardWriter(filename, unixSignal);
        }
    }
}
