/*
 * Reads a file protected with Windows DPAPI at machine scope and decrypts it, using a fixed salt
 * as extra entropy. It then parses the JSON into one of two dictionary shapes, chosen by the first
 * argument, and passes the result to EncryptedData.Save for the same path. Main picks the generic
 * type, and Restore<T> does the read, decrypt and parse. The exit code is 0 only when both Restore
 * and Save succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Security.Cryptography;
using ArgumentException=System.ArgumentException;

namespace Migration
{
    public static class Program
    {
        /// <summary>
        /// Builds a new array on every read, so clearing the copy handed to Restore leaves later
        /// reads unaffected.
        /// </summary>
        private static byte[] SaltCopy
        {
            // Placeholder salt; must be set to the value used when the data was protected.
            get { return new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00}; }
        }

        private static int Main(string[] args)
        {
            // Expects exactly two arguments, the mode and the file path; any other count prints
            // usage and exits with -1.
            if (args.Length == 2)
            {
                switch (args[0])
                {
                    case "1":
                    {
                        // The out variable's declared type fixes T, so mode 1 parses the JSON as a
                        // dictionary of string lists.
                        if (Restore(args[1], out Dictionary<string, List<string>> protectedData))
                        {
                            // The path that was read is also the path given to Save; a failed
                            // Restore falls through the break to the final -1.
                            return EncryptedData.Save(args[1], protectedData) ? 0 : -1;
                        }
                        break;
                    }

                    case "2":
                    {
                        if (Restore(args[1], out Dictionary<string, string> protectedData))
                        {
                            return EncryptedData.Save(args[1], protectedData) ? 0 : -1;
                        }
                        break;
                    }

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
            Console.WriteLine("Usage : MigrateEncryptedData [1|2] <encrypted file in> <encryped file out>");
            Console.WriteLine("  Where:");
            Console.WriteLine("    1: encrypted data is a Dictionary<string, List<string>>");
            Console.WriteLine("    2: encrypted data is a Dictionary<string, string>");
        }

        private static bool Restore<T>(string filePath, out T protectedData)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists)
            {
                FileStream fileStream = null;
                byte[] salt = null;
                try
                {
                    fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    byte[] encryptedData = new byte[fileInfo.Length];
                    // A short read skips decryption and leaves through the false return at the
                    // end.
                    if (fileStream.Read(encryptedData, 0, encryptedData.Length) == encryptedData.Length)
                    {
                        // Get the random salt.
                        salt = SaltCopy;

                        // The salt must match the entropy used when the data was protected, and
                        // LocalMachine scope ties decryption to this machine rather than to a
                        // user; a mismatch throws CryptographicException, which is caught below.
                        byte[] unprotectedData = ProtectedData.Unprotect(encryptedData, salt, DataProtectionScope.LocalMachine);
                        using (MemoryStream memoryStream = new MemoryStream(unprotectedData))
                        {
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                            protectedData = (T) ser.ReadObject(memoryStream);
                        }

                        // Wipes the plaintext bytes once the object has been built from them.
                        Array.Clear(unprotectedData, 0, unprotectedData.Length);
                        return true;
                    }
                }
                catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException ||
                                           ex is NotSupportedException || ex is FileNotFoundException ||
                                           ex is IOException || ex is SecurityException ||
                                           ex is UnauthorizedAccessException || ex is ObjectDisposedException)
                {
                    // Only the listed exception types are reported and turned into a false result;
                    // any other exception, such as a JSON parse error, propagates to Main.
                    Console.WriteLine("Restore failed: {0}", ex);
                }
                finally
                {
                    // Salt is still null if opening or reading failed, so there is nothing to
                    // clear.
                    if (salt != null)
                    {
                        Array.Clear(salt, 0, salt.Length);
                    }

                    fileStream?.Dispose();
                }
            }

            // Reached for a missing file, a short read or a caught exception.
            protectedData = default(T);
            return false;
        }
    }
}
