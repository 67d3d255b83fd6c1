/*
 * Keeps the language locale and keyboard layout code as key/value pairs. They are loaded once into
 * a process-wide instance from the localization file through FileManager and written back by Save.
 * Getters read the in-memory map, the Update overloads change only the map, and nothing reaches
 * storage until Save is called. FileExists records whether the file was found at load and is
 * refreshed after each successful save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using AppAndDevice;

using Solnerel.Types;

using Utilities.Device;
using Utilities.Device.Types.TreeNodes;
using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
    public class LocalizationHelper
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        internal const string EnvironmentLanguageTag = "LANG";
        internal const string EnvironmentKeyboardLayoutTag = "KBLAYOUT";

        /// <summary>
        /// Holds at most the LANG and KBLAYOUT entries, since Load ignores other keys and the
        /// Update methods write only these two.
        /// </summary>
        private readonly Dictionary<string, string> environmentData = new Dictionary<string, string>();

        public static LocalizationHelper Instance { get; } = new LocalizationHelper();

        public bool FileExists { get; private set; }

        private FileManager FileManager => FileManager.Instance;


        private LocalizationHelper()
        {
            Load();
        }

        /// <summary>
        /// Returns an empty string when no language has been loaded or set.
        /// </summary>
        public string GetLanguageLocale()
        {
            string result = string.Empty;
            if (environmentData.TryGetValue(EnvironmentLanguageTag, out string value))
            {
                result = value;
            }

            return result;
        }

        public string GetKeyboardLayoutCode()
        {
            string result = string.Empty;
            if (environmentData.TryGetValue(EnvironmentKeyboardLayoutTag, out string value))
            {
                result = value;
            }

            return result;
        }

        public List<KeyboardLayoutDetails> LoadAvailableKeyboardLayouts()
        {
            return FileManager.Load<List<KeyboardLayoutDetails>>(FileCode.AvailableKeyboardLayouts);
        }

        /// <summary>
        /// Null, empty or whitespace names are logged and ignored, keeping the previous value.
        /// </summary>
        public void Update(string localeName)
        {
            if (string.IsNullOrWhiteSpace(localeName))
            {
                Log.Error("Unable to update language, requested language is null.");
                return;
            }

            environmentData[EnvironmentLanguageTag] = localeName;
        }

        public void Update(KeyboardLayoutDetails keyboardLayout)
        {
            if (keyboardLayout == null)
            {
                Log.Error("Unable to update keyboard layout, requested layout is null.");
                return;
            }

            string layoutValue;
            // A variant is stored as parent code and name joined by '#', so parent "de" and name
            // "neo" give "de#neo"; a base layout stores just its name.
            if (keyboardLayout.IsVariant)
            {
                layoutValue = $"{keyboardLayout.ParentLayoutCode}#{keyboardLayout.Name}";
            }
            else
            {
                layoutValue = keyboardLayout.Name;
            }

            environmentData[EnvironmentKeyboardLayoutTag] = layoutValue;
        }

        /// <summary>
        /// Writes LANG then KBLAYOUT, one KEY=value line each, and omits any key not in the map.
        /// The file at the fixed path is deleted first when FileExists is set. IO and security
        /// exceptions are logged and swallowed, leaving FileExists unchanged; any other exception
        /// propagates.
        /// </summary>
        public void Save()
        {
            try
            {
                StringBuilder stb = new StringBuilder();
                if (environmentData.TryGetValue(EnvironmentLanguageTag, out string? langValue))
                {
                    string langLine = $"{EnvironmentLanguageTag}={langValue}";
                    stb.AppendLine(langLine);
                }

                if (environmentData.TryGetValue(EnvironmentKeyboardLayoutTag, out string? layout))
                {
                    string layoutLine = $"{EnvironmentKeyboardLayoutTag}={layout}";
                    stb.AppendLine(layoutLine);
                }

                if (FileExists)
                {
                    File.Delete("/rw/config/Solnerel.env");
                }

                FileManager.Save<(FileCode, object)>((FileCode.Localization, stb.ToString()));
                UpdateFileExists();
            }
            catch (Exception ex) when (ex is IOException || ex is System.Security.SecurityException)
            {
                Log.Error("Failed to write environment file '/rw/config/Solnerel.env'.", ex);
            }
        }

        private void Load()
        {
            environmentData.Clear();

            // A null result means no file, which leaves the map empty and FileExists false.
            var lines = FileManager.Load<string[]>(FileCode.Localization);
            FileExists = lines != null;
            if (FileExists)
            {
                foreach (string line in lines)
                {
                    // Splitting drops empty pieces, so a line must yield exactly one key and one
                    // value. "LANG=" yields one part and "A=b=c" yields three, and both are
                    // skipped.
                    string[]? parts = line?.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts != null && parts.Length == 2)
                    {
                        string key = parts[0].Trim();
                        string value = parts[1].Trim();
                        if (key == EnvironmentLanguageTag || key == EnvironmentKeyboardLayoutTag)
                        {
                            // A repeated key replaces the earlier value, so when a file lists
                            // LANG or KBLAYOUT twice the last line wins.
                            environmentData[key] = value;
                        }
                    }
                }
            }
        }

        private void UpdateFileExists()
        {
            FileExists = File.Exists("/rw/config/Solnerel.env");
        }
    }
}
