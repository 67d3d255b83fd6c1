using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using Microsoft.AspNetCore.DataProtection;

namespace Migration
{
    public class EncryptedData
    {
        /// <summary>
        /// One protector for all calls; keys live under /rw/, so data saved here only decrypts with
        /// those same keys and purpose string.
        /// </summary>
        private static IDataProtector protector = DataProtectionProvider.Create(new DirectoryInfo("/rw/")).CreateProtector("Utilities.Device.ProtectedFile");

        public static bool Save<T>(string filePath, T dataToProtect) 
        {
            //the object will be serialized into a json formatted string
            //this will be then encrypted and written to the file
            //returns true on success

            byte[] serializedData = null;
            using(MemoryStream ms = new MemoryStream())
            {
                // Serializing also sits outside the try, so a type the serializer rejects throws
                // rather than reporting failure.
                new DataContractJsonSerializer(typeof(T)).WriteObject(ms, dataToProtect);
                serializedData = ms.ToArray();
            }

            // Protect runs before the try, so a CryptographicException here propagates to the
            // caller instead of returning false; only the file steps below are covered by the
            // catch.
            byte[] protectedData = protector.Protect(serializedData);
            //clear the serialized data first
            Array.Clear(serializedData, 0, serializedData.Length);

            FileStream sw = null;

            try
            {
                // The data goes to a temporary file first, which then replaces the original, so a
                // failed write leaves an existing file intact.
                string tempPath = filePath + ".tmp";
                sw = new FileStream(tempPath,FileMode.Create, FileAccess.Write);
                sw.Write(protectedData, 0, protectedData.Length);
                sw.Dispose();
                if (File.Exists(filePath)) File.Replace(tempPath, filePath, null);
                else File.Move(tempPath, filePath);
            }
            catch (Exception ex) when (
                ex is CryptographicException ||
                ex is ArgumentException ||
                ex is NotSupportedException ||
                ex is FileNotFoundException ||
                ex is IOException ||
                ex is System.Security.SecurityException ||
                ex is UnauthorizedAccessException ||
                ex is ObjectDisposedException
            )
            {
                System.Console.WriteLine($"{System.Reflection.MethodInfo.GetCurrentMethod().Name} failed {ex}");
                return false;
            }
            finally
            {
                if (sw != null) sw.Dispose();
            }

            return true;
        }
    }
}
