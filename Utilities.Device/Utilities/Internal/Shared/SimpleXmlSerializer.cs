/*
 * Reads and writes objects as XML with XmlSerializer under one lock, so no two Load or Save calls
 * of this class overlap within a process. Load from a file or a stream returns null instead of
 * throwing when the file is missing, the XML is malformed or has a DTD, or it cannot be
 * deserialized to the expected type. Argument errors still throw. Save serializes into memory
 * first and then writes the whole file in one call, as indented UTF-8.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Utilities.Internal.Shared
{
    internal static class SimpleXmlSerializer
    {
        /// <summary>
        /// Shared by all three methods; it does not coordinate with other processes or with other
        /// code writing the same file.
        /// </summary>
        private static readonly object syncLock = new object();
        public static object Load(string file, Type expectedType)
        {
            if (expectedType == null)
                throw new ArgumentNullException(nameof(expectedType));
            if (string.IsNullOrEmpty(file))
                throw new ArgumentException("string is null or empty", nameof(file));

            object savedValue = null;
            // A missing file gives null without opening anything; this existence check happens
            // outside the lock.
            if (new FileInfo(file).Exists)
            {
                lock (syncLock)
                {
                    try
                    {
                        // With DtdProcessing.Prohibit, a document containing a DTD throws
                        // XmlException, which is caught below and turned into null; the null
                        // XmlResolver keeps external resources from being fetched.
                        using (XmlTextReader reader = new XmlTextReader(file) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                        {
                            XmlSerializer x = new XmlSerializer(expectedType);
                            savedValue = x.Deserialize(reader);
                        }
                    }
                    catch (XmlException) { }
                    catch (InvalidOperationException) { }
                }
            }
            // Null covers a missing file, malformed XML and a type mismatch alike, so callers
            // cannot tell these cases apart.
            return savedValue;
        }
        public static object Load(Stream stream, Type expectedType)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (expectedType == null)
                throw new ArgumentNullException(nameof(expectedType));

            object savedValue = null;
            lock (syncLock)
            {
                try
                {
                    // Reading starts at the stream's current position; the stream is not rewound
                    // first.
                    using (XmlTextReader reader = new XmlTextReader(stream) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                    {
                        XmlSerializer x = new XmlSerializer(expectedType);
                        savedValue = x.Deserialize(reader);
                    }
                }
                catch (XmlException) { }
                catch (InvalidOperationException) { }
            }
            return savedValue;
        }
        /// <summary>
        /// The file is written only once serialization has succeeded: a failed serialization
        /// reaches the caller and leaves the old file as it was.
        /// </summary>
        public static void Save(object valueToSave, string file)
        {
            if (valueToSave == null)
                throw new ArgumentNullException(nameof(valueToSave));
            if (string.IsNullOrEmpty(file))
                throw new ArgumentException("string is null or empty", nameof(file));

            lock (syncLock)
            {
                // Serialization goes into this buffer, so the target file is not touched until the
                // final write.
                MemoryStream ms = new MemoryStream();

                #region real write
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Encoding = Encoding.UTF8,
                    Indent = true,
                    NewLineOnAttributes = true,
                    NewLineHandling = NewLineHandling.Replace,
                    NewLineChars = Environment.NewLine
                };
                XmlWriter writer = null;
                try
                {
                    writer = XmlWriter.Create(ms, settings);
                    XmlSerializer x = new XmlSerializer(valueToSave.GetType());
                    x.Serialize(writer, valueToSave);
                }
                finally
                {
                    // Close flushes the writer's buffered output into ms, so it must run before
                    // ToArray or the end of the document would be missing.
                    writer?.Close();
                }
                File.WriteAllBytes(file, ms.ToArray());
                #endregion
            }
        }
    }
}
