/*
 * Reads and writes objects as XML through XmlSerializer, holding one shared lock around each load
 * and save so that, within this process, they never interleave. Loads return null instead of
 * throwing when the file is absent or its XML cannot be read as the expected type, while bad
 * arguments still throw. Save builds the whole document in memory before writing the file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

using NLog;

namespace Utilities.Internal.Shared {
    static class SimpleXmlSerializer {
        /// <summary>
        /// Shared by all three methods, so only one of them runs at a time.
        /// </summary>
        private static object syncLock = new object ();

        public static object Load (string file, Type expectedType) {
            if (expectedType == null) {
                throw new ArgumentNullException ("expectedType");
            }

            if (String.IsNullOrEmpty (file)) {
                throw new ArgumentException ("string is null or empty", "file");
            }

            FileInfo fi = new FileInfo (file);
            // A missing file is not an error: it falls through to the null return.
            if (fi.Exists) {
                lock (syncLock) {
                    try {
                        using (XmlTextReader xr = new XmlTextReader (file)) {
                            // A document carrying a DTD then raises XmlException, which the filter
                            // below turns into a null result.
                            xr.DtdProcessing = DtdProcessing.Prohibit;
                            var xs = new XmlSerializer (expectedType);
                            // XmlSerializer raises InvalidOperationException when the content does
                            // not fit expectedType; only that and XmlException are swallowed, so
                            // other failures such as IO errors still propagate.
                            return xs.Deserialize (xr);
                        }
                    } catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException) {}
                }
            }

            return null;
        }

        public static object Load (Stream stream, Type expectedType) {
            if (stream == null) {
                throw new ArgumentNullException ("stream");
            }
            if (expectedType == null) {
                throw new ArgumentNullException ("expectedType");
            }

            lock (syncLock) {
                try {
                    using (XmlTextReader xr = new XmlTextReader (stream)) {
                        xr.DtdProcessing = DtdProcessing.Prohibit;
                        var xs = new XmlSerializer (expectedType);
                        return xs.Deserialize (xr);
                    }
                } catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException) {}
            }
            return null;
        }

        public static void Save (object valueToSave, string file) {
            if (valueToSave == null) {
                throw new ArgumentNullException ("valueToSave");
            }

            if (String.IsNullOrEmpty (file)) {
                throw new ArgumentException ("string is null or empty", "file");
            }

            lock (syncLock) {
                var ms = new MemoryStream ();

                // Setup writer settings.
                var xws = new XmlWriterSettings ();
                xws.Encoding = System.Text.Encoding.UTF8;
                xws.Indent = true;
                xws.NewLineOnAttributes = true;
                xws.NewLineHandling = NewLineHandling.Replace;
                xws.NewLineChars = Environment.NewLine;
                XmlWriter xw = null;

                // Serialise object.
                try {
                    xw = XmlWriter.Create (ms, xws);
                    // Uses the runtime type, so Load must be given that same type to read the file
                    // back.
                    var xs = new XmlSerializer (valueToSave.GetType ());
                    xs.Serialize (xw, valueToSave);
                } finally {
                    if (xw != null) {
                        // Closing flushes the writer's buffered output into ms; without it ToArray
                        // could return a truncated document.
                        xw.Close ();
                    }
                }
                // Reached only when serialization succeeded, so a failure leaves any existing file
                // unchanged; otherwise the file is replaced whole.
                File.WriteAllBytes (file, ms.ToArray ());
            }
        }
    }
}
