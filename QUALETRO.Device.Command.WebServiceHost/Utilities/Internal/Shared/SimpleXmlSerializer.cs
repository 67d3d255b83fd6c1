/*
 * Reads and writes objects as XML with XmlSerializer, and every load and save in the process goes
 * through one static lock so they never overlap. A load returns null instead of throwing when the
 * file is missing, the XML is malformed or it does not fit the expected type; argument errors and
 * other exceptions still reach the caller. A save serializes fully into memory before writing the
 * file.
 */
namespace Utilities.Internal.Shared
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;


    internal static class SimpleXmlSerializer
    {
        /// <summary>
        /// Shared by both Load overloads and Save, and covering all files, so work on unrelated
        /// files also waits.
        /// </summary>
        private static object syncLock = new object();

        public static object Load(string file, Type expectedType)
        {
            if (expectedType == null)
            {
                throw new ArgumentNullException(nameof(expectedType));
            }

            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentException("string is null or empty", nameof(file));
            }

            FileInfo fileInfo = new FileInfo(file);

            // A missing file returns null without taking the lock.
            if (fileInfo.Exists)
            {
                object valueToReturn = null;

                lock (syncLock)
                {
                    try
                    {
                        using (XmlTextReader reader = new XmlTextReader(file))
                        {
                            // A null resolver stops the reader from fetching external DTDs or
                            // entities.
                            reader.XmlResolver = null;
                            XmlSerializer deserializer = new XmlSerializer(expectedType);
                            // XmlSerializer reports content that does not fit the type as
                            // InvalidOperationException. The filter below swallows that along with
                            // XmlException, leaving the result null.
                            valueToReturn = deserializer.Deserialize(reader);
                        }
                    }
                    catch (Exception exception) when (exception is XmlException || exception is InvalidOperationException)
                    {
                        // Ignore this exception.
                    }
                }

                return valueToReturn;
            }

            return null; // No file to load from.
        }

        /// <summary>
        /// Works like the file overload but reads from the caller's stream, starting at its current
        /// position.
        /// </summary>
        public static object Load(Stream stream, Type expectedType)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (expectedType == null)
            {
                throw new ArgumentNullException(nameof(expectedType));
            }

            object valueToReturn = null;

            lock (syncLock)
            {
                try
                {
                    using (XmlTextReader reader = new XmlTextReader(stream))
                    {
                        reader.XmlResolver = null;
                        XmlSerializer serializer = new XmlSerializer(expectedType);
                        valueToReturn = serializer.Deserialize(reader);
                    }
                }
                catch (Exception exception) when (exception is XmlException || exception is InvalidOperationException)
                {
                    // Ignore this exception.
                }
            }

            return valueToReturn;
        }

        /// <summary>
        /// Replaces the file completely once serialization has succeeded. If serialization fails,
        /// the error reaches the caller and the old file stays as it was.
        /// </summary>
        public static void Save(object valueToSave, string file)
        {
            if (valueToSave == null)
            {
                throw new ArgumentNullException(nameof(valueToSave));
            }

            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentException("string is null or empty", nameof(file));
            }

            lock (syncLock)
            {
                MemoryStream stream = new MemoryStream();

                // Output is UTF-8 and indented, with each attribute on its own line and newlines
                // written as Environment.NewLine.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                settings.NewLineOnAttributes = true;
                settings.NewLineHandling = NewLineHandling.Replace;
                settings.NewLineChars = Environment.NewLine;
                XmlWriter writer = null;
                try
                {
                    writer = XmlWriter.Create(stream, settings);

                    XmlSerializer serializer = new XmlSerializer(valueToSave.GetType());
                    serializer.Serialize(writer, valueToSave);
                }
                finally
                {
                    if (writer != null)
                    {
                        // Closing flushes the writer's buffered XML into the memory stream, so it
                        // must happen before ToArray below.
                        writer.Close();
                    }
                }

                // Creates the file, or overwrites it, in a single call.
                File.WriteAllBytes(file, stream.ToArray());
            }
        }
    }
}
