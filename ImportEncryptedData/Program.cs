/*
 * Takes a mode, an output path and JSON text from the command line, and deserializes the JSON into
 * one of two dictionary shapes chosen by the mode. It then re-serializes the dictionary as JSON,
 * encrypts it with an ASP.NET Core Data Protection protector whose keys live under /rw/, and
 * writes the ciphertext to the path. Main returns 0 only when both parsing and writing succeed,
 * otherwise -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.DataProtection;

namespace ImportEncryptedData
{
    public static class Program
    {
        /// <summary>
        /// Data Protection ties payloads to this purpose string, so a reader must build its
        /// protector with the same string and key directory to unprotect the file.
        /// </summary>
        private static readonly IDataProtector Protector =
            DataProtectionProvider.Create(new DirectoryInfo("/rw/")).CreateProtector(
                "Utilities.Device.ProtectedFile");

        #region Methods

        private static int Main(string[] args)
        {
            // Expects exactly: mode ("1" or "2"), output file path, JSON text.
            if (args.Length == 3)
            {
                switch (args[0])
                {
                    case "1":
                        // The && short-circuits, so no file is created or overwritten when the
                        // JSON fails to parse.
                        if (FromJson(args[2], out Dictionary<string, List<string>> dictStringToListString) &&
                            Save(args[1], dictStringToListString))
                        {
                            return 0;
                        }

                        break;

                    case "2":
                        if (FromJson(args[2], out Dictionary<string, string> dictStringToString) &&
                            Save(args[1], dictStringToString))
                        {
                            return 0;
                        }

                        break;

                    default:
                        Usage();
                        break;
                }
            }
            else
            {
                Usage();
            }

            return -1;
        }

        private static void Usage()
        {
        }

        /// <summary>
        /// Returns true only after the whole ciphertext is written; any of the listed exceptions
        /// yields false.
        /// </summary>
        private static bool Save<T>(string filePath, T dataToProtect)
        {
            // First, write the data to a byte stream
            var serialized = new DataContractJsonSerializer(typeof(T));

            byte[]? buf = null;
            using (var ms = new MemoryStream())
            {
                serialized.WriteObject(ms, dataToProtect);
                buf = ms.ToArray();
            }

            // Encrypt the data in the byte stream
            var bufEnc = Protector.Protect(buf);

            // Clear out the plaintext from memory
            Array.Clear(buf, 0, buf.Length);

            // Now write the encrypted data to a file
            FileStream? fs = null;
            try
            {
                // FileMode.Create truncates an existing file, so a failed write can leave it empty
                // or partial.
                fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                fs.Write(bufEnc, 0, bufEnc.Length);

                return true;
            }
            catch (Exception ex) when (ex is CryptographicException or
                                           ArgumentException or
                                           NotSupportedException or
                                           FileNotFoundException or
                                           IOException or
                                           SecurityException or
                                           UnauthorizedAccessException or
                                           ObjectDisposedException)
            {
            }
            finally
            {
                // Closes the handle whether the write succeeded or threw.
                fs?.Dispose();
            }

            return false;
        }

        /// <summary>
        /// DataContractJsonSerializer's default dictionary form is an array of {"Key":…,"Value":…}
        /// objects, so input JSON must use that shape.
        /// </summary>
        private static bool FromJson<T>(string serializedString, out T deserializedObject)
        {
            // Ensures the out value is set even when parsing fails.
            deserializedObject = default(T);

            try
            {
                using (Stream stream = serializedString.ToStream())
                {
                    var serializer = new DataContractJsonSerializer(typeof(T));

                    deserializedObject = (T) serializer.ReadObject(stream);
                }

                return true;
            }
            catch
            {
            }

            return false;
        }

        private static Stream ToStream(this string s)
        {
            // A null string becomes empty input here instead of throwing.
            return new MemoryStream(Encoding.UTF8.GetBytes(s ?? string.Empty));
        }

        #endregion
    }
}
