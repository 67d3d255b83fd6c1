/*
 * Reads and writes objects as XML with XmlSerializer, guarded by one static lock, so no two loads
 * or saves in the process overlap. Both Load overloads return null instead of throwing for
 * malformed XML or content that does not fit the expected type, and the file overload also returns
 * null for a missing file. Bad arguments still throw. Callers cast the returned object to the type
 * they asked for.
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
    /// One lock shared by every Load and Save call, whatever file or stream is used.
    /// </summary>
    private static object syncLock = new object();

    public static object Load(string file, Type expectedType)
    {
      if (expectedType == (Type) null)
      {
        string message = "expectedType";
        throw new ArgumentNullException(message);
      }
      if (string.IsNullOrEmpty(file))
      {
        string message = "string is null or empty";
        throw new ArgumentException(message, "file");
      }
      // A missing file returns null without taking the lock.
      if (!new FileInfo(file).Exists)
        return (object) null;
      object obj;
      lock (SimpleXmlSerializer.syncLock)
      {
        try
        {
          XmlTextReader reader = new XmlTextReader(file);
          // With no resolver and DTDs ignored, the reader neither fetches external resources nor
          // processes DTD declarations.
          reader.XmlResolver = (XmlResolver) null;
          reader.DtdProcessing = DtdProcessing.Ignore;
          try
          {
            obj = new XmlSerializer(expectedType).Deserialize((XmlReader) reader);
          }
          finally
          {
            reader?.Dispose();
          }
        }
        catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
        {
          // Malformed XML raises XmlException, and XmlSerializer reports bad content or an
          // unsupported type as InvalidOperationException; both become null, while other
          // exceptions, such as I/O errors, propagate.
          return (object) null;
        }
      }
      return obj;
    }

    public static object Load(Stream stream, Type expectedType)
    {
      object obj;
      if (stream == null)
      {
        string message = "stream";
        throw new ArgumentNullException(message);
      }
      if (expectedType == (Type) null)
      {
        string message = "expectedType";
        throw new ArgumentNullException(message);
      }
      lock (SimpleXmlSerializer.syncLock)
      {
        try
        {
          XmlTextReader reader = new XmlTextReader(stream);
          reader.XmlResolver = (XmlResolver) null;
          reader.DtdProcessing = DtdProcessing.Ignore;
          try
          {
            obj = new XmlSerializer(expectedType).Deserialize((XmlReader) reader);
          }
          finally
          {
            reader?.Dispose();
          }
        }
        catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
        {
          // Same mapping as the file overload: parse or serializer failures give null.
          return (object) null;
        }
      }
      return obj;
    }

    /// <summary>
    /// The file is written once serialization has succeeded. An InvalidOperationException during
    /// serialization propagates to the caller, and the old file stays as it was.
    /// </summary>
    public static void Save(object valueToSave, string file)
    {
      if (valueToSave == null)
      {
        string message = "valueToSave";
        throw new ArgumentNullException(message);
      }
      if (string.IsNullOrEmpty(file))
      {
        string message = "string is null or empty";
        throw new ArgumentException(message, "file");
      }
      lock (SimpleXmlSerializer.syncLock)
      {
        MemoryStream stream = new MemoryStream();
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Encoding = Encoding.UTF8;
        settings.Indent = true;
        // Each attribute goes on its own line, and line breaks are written as the platform
        // newline.
        settings.NewLineOnAttributes = true;
        settings.NewLineHandling = NewLineHandling.Replace;
        settings.NewLineChars = Environment.NewLine;
        XmlWriter writer = (XmlWriter) null;
        try
        {
          writer = XmlWriter.Create(stream, settings);
          new XmlSerializer(valueToSave.GetType()).Serialize(writer, valueToSave);
        }
        catch (InvalidOperationException)
        {
          throw;
        }
        finally
        {
          // Closing the writer flushes its buffered output into the memory stream; ToArray before
          // this could miss the tail of the document.
          writer?.Close();
        }
        // Writes the whole file while still holding the lock, so a concurrent Load waits until the
        // new content is complete.
        File.WriteAllBytes(file, stream.ToArray());
      }
    }
  }
}
