namespace Utilities.Device;

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Caching;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using AppAndDevice;
using Microsoft.AspNetCore.DataProtection;
using Mono.Unix.Native;
using NLog;

/// <summary>
/// Static class that allows saving the certificate info to disk
/// </summary>
public static class ProtectedFile
{
    /// <summary>
    /// Generates a new entropy and saves the data, protecting it using the entropy
    /// </summary>
    /// <typeparam name="T">Data type that will need to be protected</typeparam>
    /// <param name="filePath">File name to save data to</param>
    /// <param name="dataToProtect">Data to protect</param>
    /// <returns>Save successful result</returns>
    public static bool Save<T>(string filePath, T dataToProtect)
    {
        // retrieve the serialized data
        byte[] serializedData = null;
        // Serializes to JSON with DataContractJsonSerializer, so T must be serializable by that
        // serializer and Restore must use the same T.
        using (var memoryStream = new MemoryStream())
        {
            var ser = new DataContractJsonSerializer(typeof(T));
            ser.WriteObject(memoryStream, dataToProtect);
            serializedData = memoryStream.ToArray();
        }

        // protect data
        var saltCopy = SaltCopy;
        // The protector keeps its keys under /rw/, so data saved here can only be read back on a
        // system holding those same keys.
        byte[] cipherData = Protector.Protect(serializedData);

        // destroy all the sensitive data
        Array.Clear(serializedData, 0, serializedData.Length);
        Array.Clear(saltCopy, 0, saltCopy.Length);

        // save encrypted data
        FileStream fOut = null;
        try
        {
            // FileMode.Create truncates an existing file, so a failed write can leave the old
            // contents lost.
            fOut = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            fOut.Write(cipherData, 0, cipherData.Length);
            // Flushes file system buffers so the written settings survive a sudden power loss.
            Syscall.sync();

            return true;
        }
        catch (Exception ex) when (ex is CryptographicException or ArgumentException or NotSupportedException
                                       or FileNotFoundException or IOException or System.Security.SecurityException
                                       or UnauthorizedAccessException or ObjectDisposedException)
        {
            // Problem reading data.
            Log.Warn($"{nameof(Save)} failed {ex}");
        }
        finally
        {
            fOut?.Dispose();
        }

        // Reached only after a caught exception; serialization or protection errors before the try
        // are not caught and propagate.
        return false;
    }

    /// <summary>
    /// Loads the stored certificate info and returns this data
    /// </summary>
    /// <param name="filePath">File name to restore data from</param>
    /// <param name="protectedData">Certificate info saved on disk</param>
    /// <typeparam name="T">Expected data type from file</typeparam>
    /// <returns>Load successful result</returns>
    public static bool Restore<T>(string filePath, out T protectedData)
    {
        // check cache first
        var cacheKey = Path.GetFileNameWithoutExtension(filePath);
        var cache = MemoryCache.Default;
        try
        {
            // A cached object of another type makes the cast fail and the call returns false
            // instead of reading the file.
            protectedData = (T)cache[cacheKey];
        }
        catch (InvalidCastException)
        {
            protectedData = default;
            return false;
        }

        if (protectedData != null)
        {
            Log.Debug("ProtectedData was loaded from cache");
            return true;
        }

        // setup cache
        var policy = new CacheItemPolicy();
        var filepaths = new List<string> { filePath };
        // The change monitor evicts the entry when the file changes on disk, so the next call
        // reloads it.
        policy.ChangeMonitors.Add(new HostFileChangeMonitor(filepaths));

        // load from disk
        if (RestoreFromDisk(filePath, out protectedData))
        {
            // populate cache
            cache.Set(cacheKey, protectedData, policy);
            Log.Debug($"ProtectedData was loaded from file {filePath}");
            return true;
        }

        protectedData = default;
        return false;
    }

    /// <summary>
    /// Loads the stored certificate info and returns this data
    /// </summary>
    /// <param name="filePath">File name to restore data from</param>
    /// <param name="protectedData">Certificate info saved on disk</param>
    /// <typeparam name="T">Expected data type from file</typeparam>
    /// <returns>Load successful result</returns>
    public static bool RestoreFromDisk<T>(string filePath, out T protectedData)
    {
        var fileInfo = new FileInfo(filePath);
        if (fileInfo.Exists)
        {
            FileStream fIn = null;
            byte[] saltCopy = null;

            try
            {
                fIn = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                byte[] cipherDataFile = new byte[fileInfo.Length];
                int len = fIn.Read(cipherDataFile, 0, cipherDataFile.Length);
                // A single Read may return fewer bytes; in that case the load reports failure
                // rather than decrypting partial data.
                if (cipherDataFile.Length == len)
                {
                    saltCopy = SaltCopy;
                    var unprotectedData = Protector.Unprotect(cipherDataFile);

                    using (var memoryStream = new MemoryStream(unprotectedData))
                    {
                        var ser = new DataContractJsonSerializer(typeof(T));
                        protectedData = (T)ser.ReadObject(memoryStream)!;
                    }

                    Array.Clear(unprotectedData, 0, unprotectedData.Length);

                    return true;
                }
            }
            catch (Exception ex) when (ex is CryptographicException or ArgumentException or NotSupportedException
                                           or FileNotFoundException or IOException or System.Security.SecurityException
                                           or UnauthorizedAccessException or ObjectDisposedException)
            {
                // Problem reading data.
                Log.Warn("Restore failed", ex);
            }
            finally
            {
                if (saltCopy != null)
                {
                    // Ensure this copy is cleared from memory.
                    Array.Clear(saltCopy, 0, saltCopy.Length);
                }

                fIn?.Dispose();
            }
        }

        protectedData = default;
        return false;
    }

    /// <summary>
    ///     Logger for this class
    /// </summary>
    private static readonly LoggerExt Log = new(LogManager.GetCurrentClassLogger());

    /// <summary>
    ///     Data Protector storing its keys in the file system
    /// </summary>
    private static readonly IDataProtector Protector = DataProtectionProvider
        .Create(keyDirectory: new DirectoryInfo("/rw/"))
        .CreateProtector("Utilities.Device.ProtectedFile"); //can be considered the "password" for ProtectedData

    /// <summary>
    ///     Get a copy of the standard additional entropy. 
    /// </summary>
    private static byte[] SaltCopy
    {
        get
        {
            return new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, };
        }
    }
}
