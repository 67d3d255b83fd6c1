using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources.NetStandard;

using AppAndDevice;

using NLog;

namespace Utilities.Device
{
    /// <summary>
    /// A class for managing RESX content used for string table localization for a C# Asssembly
    /// </summary>
    public static class ResxManager
    {
        /// <summary>
        /// A shared logger instance for the class ResxManager
        /// </summary>
        private static readonly LoggerExt Log = new(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// File-name pattern used to watch for resource-file modifications
        /// </summary>
        private static readonly string FilenamePattern = "*.resx";

        /// <summary>
        /// Default culture name to be used when the ResourceName.{culture-name}.resx version is not found
        /// </summary>
        private static readonly string DefaultCultureName = "(default)";

        /// <summary>
        /// A cache for missing string resource keys.
        /// </summary>
        /// <remarks>This cache is meant to control the amount of logs generated from
        /// missing string resources. Therefore, although dependable, there is no effort done
        /// to remove items from this cache so as keep the implementation simple.
        /// </remarks>
        private static readonly HashSet<string> ResourceKeysNotFound = new HashSet<string>();

        /// <summary>
        /// A dictionary of string keys and values for each culture
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> resxContentDictionaryByLocale = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Folder path to which the resx files are stored
        /// </summary>
        private static string resxFolder;

        /// <summary>
        /// Store the locale for faster access
        /// </summary>
        private static string cachedLocale;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResxManager"/> class. 
        /// </summary>
        static ResxManager()
        {
            // The static constructor starts with en-US as the fallback locale and loads files
            // right away.
            resxFolder = FindResxFolder();
            cachedLocale = "en-US";
            LoadResxFiles();
        }

        /// <summary>
        /// Gets the current resource folder path
        /// </summary>
        public static string ResxFolder
        {
            get => resxFolder;
        }

        /// <summary>
        /// Update the cached locale after initialization of ResxManager
        /// </summary>
        /// <param name="newLocale">new locale</param>
        public static void UpdateCachedLocale(string newLocale)
        {
            cachedLocale = newLocale;
        }

        /// <summary>
        /// Force loading resx files from the default locations
        /// </summary>
        public static void LoadResxFilesFromDefaultLocations()
        {
            resxFolder = FindResxFolder();
            LoadResxFiles();
        }

        /// <summary>
        /// Load RESX files from a specified folder
        /// </summary>
        /// <param name="folder">Folder to load from</param>
        /// <returns>True if folder was correct</returns>
        public static bool LoadResxFiles(string folder)
        {
            if (Directory.Exists(folder) && Directory.GetFiles(folder, FilenamePattern).Length > 0)
            {
                resxFolder = folder;
                LoadResxFiles();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Load a RESX file from disk into the internal resx content dictionary.
        /// 
        /// The locale name is extracted from the file name.
        /// </summary>
        public static void LoadResxFiles()
        {
            var resxContentDictionary = new Dictionary<string, Dictionary<string, string>>(111);

            // Find all filenames in @path that match "Resource.resx" or "Resource.{culture-name}.resx"
            // Load the RESX content and assign to the culture name.
            foreach (var resxFilePath in Directory.GetFiles(ResxFolder, FilenamePattern))
            {
                string cultureName = null;
                var split = new FileInfo(resxFilePath).Name.Split('.');
                // Only "Resource.resx" (default culture) and "Resource.xx.resx" or
                // "Resource.xx-XX.resx" are loaded; other names are skipped.
                if (split[0].ToUpperInvariant() == "Resource".ToUpperInvariant())
                {
                    if (split.Length == 2)
                    {
                        cultureName = DefaultCultureName;
                    }
                    else if (split.Length == 3)
                    {
                        cultureName = split[1];
                    }
                }

                if (cultureName != null)
                {
                    // TryAdd keeps the first file per culture name if two differ only in case
                    // ordering.
                    resxContentDictionary.TryAdd(cultureName, LoadThisResxFile(resxFilePath));
                }
            }

            // Check for a default culture. If not specified then add an empty dictionary.
            if (!resxContentDictionary.ContainsKey(DefaultCultureName))
            {
                // Guarantees a default-culture entry so the last fallback lookup always finds a
                // dictionary.
                resxContentDictionary.Add(DefaultCultureName, new Dictionary<string, string>());
            }

            resxContentDictionaryByLocale = resxContentDictionary;
        }

        /// <summary>
        /// Load a string from RESX resources <br />
        /// This uses the current UI culture to determine which resource specialization to look at.
        /// </summary>
        /// <param name="key">String key to retrieve</param>
        /// <returns>Localized and translated string if found. Null if not found.</returns>
        public static string LoadString(string key)
        {
            return LoadString(key, !string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name)
                ? CultureInfo.CurrentUICulture.Name : cachedLocale);
        }

        /// <summary>
        /// Load a string from RESX resources <br />
        /// </summary>
        /// <param name="key">String key to retrieve</param>
        /// <param name="cultureName">Culture specialization to use</param>
        /// <returns>Localized and translated string if found. Null if not found.</returns>
        public static string LoadString(string key, string cultureName)
        {
            // only ResX cache available here
            string LoadStringFromCache(string key, string cultureName)
            {
                if (resxContentDictionaryByLocale.TryGetValue(cultureName, out var dictionary))
                {
                    if (dictionary.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }

                return null;
            }

            // CultureName is either xx-XX or xx depending on how I, browser, or Operating System is configured
            var twoLetterCultureName = cultureName.Split('-')[0];

            // Fallback HIERARCHY:
            // 1) Load String from xx-XX RESX culture resources
            // 2) Otherwise load String from xx RESX culture resources
            // 3) Otherwise load String from (default) RESX culture resources
            // 4) Otherwise log the missing key once and return null
            var value = LoadStringFromCache(key, cultureName);

            if (string.IsNullOrEmpty(value))
            {
                value = LoadStringFromCache(key, twoLetterCultureName);

                if (string.IsNullOrEmpty(value))
                {
                    value = LoadStringFromCache(key, DefaultCultureName);
                    // Logs each missing key once per process, whatever culture asked, to limit log
                    // volume.
                    if (ResourceKeysNotFound.Add(key))
                    {
                        if (string.IsNullOrEmpty(value))
                        {
                            Log.Error($"[Resource] String '{key}' not found for '{cultureName}', '{twoLetterCultureName}' or '{DefaultCultureName}'.");
                        }
                        else
                        {
                            Log.Error($"[Resource] String '{key}' not found for '{cultureName}' or '{twoLetterCultureName}' but was found in default culture '{DefaultCultureName}'.");
                        }
                    }
                }
            }

            // Null when no culture has a non-empty value for the key; empty strings count as
            // missing.
            return value;
        }

        /// <summary>
        /// Load a specific RESX file content from a given filepath
        /// </summary>
        /// <param name="filePath">Filepath of resx file to load content from</param>
        /// <returns>Dictionary of string keys and values</returns>
        private static Dictionary<string, string> LoadThisResxFile(string filePath)
        {
            if (filePath == null)
            {
                return new Dictionary<string, string>();
            }

            try
            {
                // Any read error yields an empty dictionary for that culture; entries whose key or
                // value are not strings are stored as null.
                using (var rr = new ResXResourceReader(filePath))
                {
                    var d = new Dictionary<string, string>(111);
                    var r = rr.GetEnumerator();
                    while (r.MoveNext())
                    {
                        d.TryAdd(r.Key as string, r.Value as string);
                    }

                    return d;
                }
            }
            catch (Exception)
            {
                // ignore
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Evaluate the resource folder path by iterating over possible locations
        /// </summary>
        /// <returns>Path to the search location of the resource files</returns>
        private static string FindResxFolder()
        {
            string result;
            var currentAssemblyLocation =
                Path.GetDirectoryName(Assembly.GetAssembly(typeof(ResxManager)).Location);
            // For QUALETRO, the dlls need to be linked to the current build. This is to help QUALETRO to 
            // find its localization
            var localizationPathForQUALETRO = Path.Combine(currentAssemblyLocation, "Localization");

            // For a library, we need to search for the cs as well
            var launchLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var localizationPathForLibraries = Path.Combine(launchLocation, "Localization");

            if (Directory.GetFiles(currentAssemblyLocation, FilenamePattern).Length > 0)
            {
                result = currentAssemblyLocation;
            }
            else if (Directory.Exists(localizationPathForQUALETRO) &&
                     Directory.GetFiles(localizationPathForQUALETRO, FilenamePattern).Length > 0)
            {
                result = localizationPathForQUALETRO;
            }
            else if (Directory.Exists(localizationPathForLibraries) &&
                     Directory.GetFiles(localizationPathForLibraries, FilenamePattern).Length > 0)
            {
                result = localizationPathForLibraries;
            }
            else
            {
                result = launchLocation;
            }

            return result;
        }
    }
}
