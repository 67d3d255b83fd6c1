/*
 * Opens one replay file, either for recording through a writer or for playback through a reader,
 * according to the debug options given to Init, and closes whichever was opened on Dispose.
 */
using System;
using System.IO;

namespace KVMClient
{
    internal class UnitAccessRecordingHelper : IDisposable
    {
        private bool isDisposed;
        public StreamWriter ReplayWriter { get; private set; }
        public StreamReader ReplayReader { get; private set; }

        public void Init(DebugOptions debugOptions)
        {
#pragma warning disable 618
            // Recording wins when both flags are set, and when both are off neither stream is
            // opened and both properties stay null; warning 618 is suppressed because the options
            // members used here are marked obsolete.
            if (debugOptions.IsRecordingActive)
            {
                // With IsRecordingAppended true, new records go after the existing content; with
                // false, the file is overwritten.
                ReplayWriter = new StreamWriter(debugOptions.RecordingLocation, debugOptions.IsRecordingAppended);
            }
            else if (debugOptions.IsPlaybackActive)
            {
                ReplayReader = new StreamReader(debugOptions.RecordingLocation);
            }
#pragma warning restore 618
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless, and the null-conditional calls cover
            // the case where Init opened nothing.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                ReplayWriter?.Dispose();
                ReplayReader?.Dispose();
            }

            isDisposed = true;
        }

        #endregion
    }
}
