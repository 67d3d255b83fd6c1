using AppAndDevice;
using NLog;
using System;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Images.Core
{
    /// <summary> File found in Images/ subdirectory of entry assembly. </summary>
    public class ImageFile
    {
        /// <inheritdoc cref="LoggerExt"/>
        static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger(), "C:\\Build\\workspace\\Images.Core\\ImageFile.cs");

        /// <summary> File path of images directory and file where filename is a path relative to images directory. </summary>
        public ImageFile(string filename, bool throwOnMissingOrEmptyFile = true)
        {
            // Resolved against the entry assembly's folder, not the current working directory.
            Path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Images", filename);
            FileInfo fileInfo = new FileInfo(Path);
            if (!fileInfo.Exists)
            {
                // With throwing disabled the object is still built, and this flag is the caller's
                // only sign of a missing file.
                IsFilePresentWithContent = false;
                if (throwOnMissingOrEmptyFile)
                    throw new FileNotFoundException("The image file is missing: " + Path);
            }
            else
            {
                if (0 == fileInfo.Length)
                {
                    IsFilePresentWithContent = false;
                    if (throwOnMissingOrEmptyFile)
                        throw new IOException("The following image file is empty: " + Path);
                }
            }
        }

        /// <summary> Shared memory stream holding the content of the image file. </summary>
        MemoryStream stream;
        /// <summary> True if the file at <see cref="Path"/> exists and is not empty. </summary>
        public bool IsFilePresentWithContent { get; } = true;
        /// <summary> Full path of an image file. </summary>
        public string Path { get; }

        /// <summary> Shared memory stream with the content of the image file, positioned at its start. </summary>
        public MemoryStream AsSharedStream
        {
            get
            {
                if (stream is null)
                {
                    FileStream file = null;
                    try
                    {
                        file = System.IO.File.OpenRead(Path);
                        // The file length only presizes the buffer; CopyTo still grows the stream
                        // if the file got longer.
                        stream = new MemoryStream(unchecked((int)file.Length));
                        file.CopyTo(stream);
                    }
                    catch (IOException x)
                    {
                        // Only IOException is logged and swallowed; any other exception from
                        // opening or copying reaches the caller.
                        Log.Error("Failed to retrieve content of image file " + Path, x);
                    }
                    finally
                    {
                        file?.Close();
                    }
                }
                // If loading failed, the field stays null, so the next get tries to read the file
                // again.
                if (stream is null)
                    return null;
                // The same stream instance is handed to every caller, so a previous reader may
                // have moved its position; rewinding here makes each get start at the beginning.
                stream.Position = 0;
                return stream;
            }
        }

        /// <summary> Byte array that represents the content of the underlying image file. </summary>
        public byte[] AsBytes => AsSharedStream?.ToArray() ?? ZeroElementByteArray;
        /// <summary>
        /// One shared empty array, so AsBytes never returns null when the content can't be read.
        /// </summary>
        static readonly byte[] ZeroElementByteArray = new byte[0];
    }
}
