using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using NLog;
using Utilities.Device;

namespace Images
{
    /// <summary>
    /// Wraps one image file in the Images folder beside the entry executable. Existence and
    /// emptiness are checked once at construction; contents are loaded lazily on first stream
    /// access.
    /// </summary>
    public class ImageFile
    {
        /// <summary>
        /// When throwOnMissingOrEmptyFile is false, a missing or zero-length file does not throw;
        /// IsFilePresentWithContent becomes false and the instance is still usable.
        /// </summary>
        public ImageFile(string filename, bool throwOnMissingOrEmptyFile = true)
        {
            // Resolving against the entry assembly rather than the working directory keeps the
            // path stable however the program was started.
            string executableDir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            this.Path = System.IO.Path.Combine(executableDir, Subdirectory, filename);

            FileInfo iFileInfo = new FileInfo( Path);

            if ( !iFileInfo.Exists )
            {
                this.IsFilePresentWithContent = false;

                if ( throwOnMissingOrEmptyFile )
                    throw new FileNotFoundException("The image file is missing: " + Path);
            }
            else if (iFileInfo.Length == 0)
            {
                this.IsFilePresentWithContent = false;

                if (throwOnMissingOrEmptyFile)
                    throw new IOException("The following image file is empty: " + Path);
            }
        }

        public string Path { get; }
        /// <summary>
        /// Defaults to true, so only the two failure branches in the constructor can clear it.
        /// </summary>
        public bool IsFilePresentWithContent { get; } = true;

        /// <summary>
        /// CAUTION: The caller should not copy over this stream as this will corrupt it for other users.
        /// Effectively this is can be seen as a read-only stream as the caller should not modify the stream in any way shape or form, despite it being a regular stream and thus possibly writable in the non-sharable sense.
        /// If the caller needs read-write access on its own then use the AsBytes property instead which will guarantee that every caller gets a dedidcted temporary copy.
        ///	The AsSharedStream property should be preferred as the AsBytes property requires copying the contents of the file for every time the property is accessed.
        /// </summary>
        public MemoryStream AsSharedStream
        {
            get
            {
                // Loads at most once per instance; after a success every caller gets the same
                // MemoryStream.
                if ( this.stream == null )
                {
                    FileStream fileStream = null;

                    try
                    {
                        //
                        // Cooperatively share the exclusive lock by disposing it when we have finished loading its data.
                        // We could also use a FileStream instance stored in a private field, but that would make it always open and then we cannot control when the exclusive lock is released and when it will be reaquired on next use.
                        // Instead we replicate its data into a separate stream that is shared between all clients that say nobody is using our shared stream.
                        // That separate stream can then be freely owned by this instance but it also excepts that extra memory will be consumed for as long as the object with a shared stream is kept alive.
                        // It may therefore be an advantage to keep that object alive if it frequently is used.
                        //
                        fileStream = File.OpenRead( this.Path);
                        // The capacity cast to int limits a single image to int.MaxValue bytes.
                        this.stream = new MemoryStream( (int)fileStream.Length);

                        // Transparently make an internal data copy. Otherwise, we could not dispose the input stream and release the exclusive lock while still using it.
                        fileStream.CopyTo( this.stream);
                    }
                    catch ( IOException e )
                    {
                        // Only IOException is caught; the stream stays null, so the next access
                        // retries the load and AsBytes returns an empty array.
                        Log.Error( "Failed to retrieve content of image file '" + Path + "'", e);
                    }
                    finally
                    {
                        if ( fileStream != null )
                            fileStream.Close();
                    }
                }

                // Rewinding on every access lets each caller read from the start even if an
                // earlier reader moved the position.
                if ( this.stream != null )
                    this.stream.Position = 0;
                return this.stream;
            }
        }

        /// <summary>
        /// The advantage of this property is that is offeres read/write access, but the disadvantage is that the entire contents of the file must be copied with every access.
        ///	Most clients likely don't need read/write access but read-only ditto and therefore likely should use the AsSharedStream property instead.
        /// </summary>
        public byte[] AsBytes
        {
            get
            {
                MemoryStream sharedStream = this.AsSharedStream;
                // A failed load yields the shared zero-length array instead of null, so callers
                // must check Length rather than null.
                return sharedStream?.ToArray() ?? ZeroElementByteArray;
            }
        }

        private MemoryStream stream;

        private static readonly LoggerExt Log = new LoggerExt( LogManager.GetCurrentClassLogger());

        /// <summary>
        /// One shared empty array avoids allocating a new one on each failed access.
        /// </summary>
        private static readonly byte[] ZeroElementByteArray = new byte[0];

        private const string Subdirectory = "Images";
    }
}
