/*
 * Reads and writes objects as XML with XmlSerializer, from a file path or a stream. One static
 * lock covers the deserialization in both loads and the whole of each save, so a load and a save
 * in this class never overlap. Loads return null instead of throwing when the XML is malformed or
 * does not match the expected type.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Utilities.Internal.Shared
{
   internal static class SimpleXmlSerializer
   {
      // Lock object to synchronize resource access
      private static readonly object syncLock = new object();

      /// <summary>
      /// Argument checks throw. After them, a missing file, malformed XML or a root element that
      /// does not fit expectedType gives null. Other exceptions, such as I/O errors while reading,
      /// still reach the caller.
      /// </summary>
      public static object Load(string file, Type expectedType)
      {
         if (expectedType == null)
            throw new ArgumentNullException("expectedType");

         if (string.IsNullOrEmpty(file))
            throw new ArgumentException("string is null or empty", "file");

         FileInfo fileInfo = new FileInfo(file);
         object result = null;

         // File must exist
         if (fileInfo.Exists)
         {
            // The lock is taken only when the file exists, and it covers both opening and
            // deserializing.
            lock (syncLock)
            {
               try
               {
                  // With DTD processing prohibited, a document that has a DOCTYPE declaration is
                  // rejected, and the load returns null.
                  using (var reader = new XmlTextReader(file) { DtdProcessing = DtdProcessing.Prohibit })
                  {
                     XmlSerializer serializer = new XmlSerializer(expectedType);
                     result = serializer.Deserialize(reader);
                  }
               }
               catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
               {
               };
            }
         }

         return result;
      }

      /// <summary>
      /// Reads from the stream's current position. Null here means the XML was malformed or did not
      /// match expectedType.
      /// </summary>
      public static object Load(Stream stream, Type expectedType)
      {
         if (stream == null)
            throw new ArgumentNullException("stream");

         if (expectedType == null)
            throw new ArgumentNullException("expectedType");

         object result = null;

         lock (syncLock)
         {
            try
            {
               using (var reader = new XmlTextReader(stream) { DtdProcessing = DtdProcessing.Prohibit })
               {
                  XmlSerializer serializer = new XmlSerializer(expectedType);
                  result = serializer.Deserialize(reader);
               }
            }
            catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
            {
            };
         }

         return result;
      }

      /// <summary>
      /// The file is written once serialization has succeeded. A serialization failure reaches
      /// the caller and leaves the old file as it was.
      /// </summary>
      public static void Save(object valueToSave, string file)
      {
         if (valueToSave == null)
            throw new ArgumentNullException("valueToSave");

         if (string.IsNullOrEmpty(file))
            throw new ArgumentException("string is null or empty", "file");

         lock (syncLock)
         {
            // Serialization goes into memory. Closing the writer in the finally block flushes the
            // buffered XML into the stream before its bytes are taken.
            MemoryStream stream = new MemoryStream();

            XmlWriter writer = null;

            try
            {
               // Output is UTF-8, indented, with each attribute on its own line, and newlines
               // inside text are replaced with Environment.NewLine.
               XmlWriterSettings settings = new XmlWriterSettings();
               settings.Encoding = Encoding.UTF8;
               settings.Indent = true;
               settings.NewLineOnAttributes = true;
               settings.NewLineHandling = NewLineHandling.Replace;
               settings.NewLineChars = Environment.NewLine;

               writer = XmlWriter.Create(stream, settings);
               XmlSerializer serializer = new XmlSerializer(valueToSave.GetType());
               serializer.Serialize(writer, valueToSave);
            }
            finally
            {

               // Cleanup
               if (writer != null)
                  writer.Close();
            }

            // Creates or fully overwrites the file while the lock is still held.
            File.WriteAllBytes(file, stream.ToArray());
         }
      }
   }
}
