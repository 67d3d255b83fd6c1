/*
 * Reads optional device settings from a fixed text file once, in the static constructor. Lines are
 * split on '=' and stored trimmed in SettingsEntries. Typed getters then turn four entries into
 * properties, keeping the built-in default when an entry is absent or does not parse.
 */
using System.Collections.Generic;
using System.IO;

namespace Solnerel.Device
{
    public static class SimpleSettings
    {
        public static HashSet<string> SettingsContent { get; } = new HashSet<string>();
        public static Dictionary<string, string> SettingsEntries { get; } = new Dictionary<string, string>(20);

        /// <summary>
        /// The initializers give the defaults, which stay in effect when the file is absent or an
        /// entry is missing or unparsable; for example, XmslLogLevel=-1 keeps 2.
        /// </summary>
        public static uint XmslLogLevel { get; private set; } = 2u;
        public static bool IsXmslLogSentToFile { get; private set; } = true;
        public static bool EnableLatencyOverwrite { get; private set; } = true;
        public static bool AllowOnlyMouseAndTouchDevices { get; private set; } = false;

        static SimpleSettings()
        {
            string fileName = "/rw/config/rx.simplesettings";

            if (File.Exists(fileName))
            {
                // Loading into a HashSet drops lines that repeat exactly before any parsing.
                SettingsContent = new HashSet<string>(File.ReadAllLines(fileName));
                ParseContent();

                XmslLogLevel = GetValueForEntry(nameof(XmslLogLevel), XmslLogLevel);
                IsXmslLogSentToFile = GetValueForEntry(nameof(IsXmslLogSentToFile), IsXmslLogSentToFile);

                EnableLatencyOverwrite = GetValueForEntry(nameof(EnableLatencyOverwrite), EnableLatencyOverwrite);
                AllowOnlyMouseAndTouchDevices = GetValueForEntry(nameof(AllowOnlyMouseAndTouchDevices), AllowOnlyMouseAndTouchDevices);
            }
        }

        private static void ParseContent()
        {
            foreach (string line in SettingsContent)
            {
                // Only the first '=' splits, so a=b=c yields key a and value b=c.
                int delimiterPosition = line.IndexOf('=');

                if (delimiterPosition != -1)
                {
                    string key = line.Substring(0, delimiterPosition).Trim();
                    string value = line.Substring(delimiterPosition + 1, line.Length - delimiterPosition - 1).Trim();
                    // Two different lines with the same trimmed key: the one read last wins.
                    SettingsEntries[key] = value;
                }
                else
                {
                    string key = line.Trim();
                    if (key.Length > 0)
                    {
                        // A bare key is stored with an empty value, which every typed getter fails
                        // to parse, so the default stays even though IsValuePresent reports the
                        // key.
                        SettingsEntries[key] = string.Empty;
                    }
                }
            }
        }

        private static bool IsValuePresent(string key)
        {
            return SettingsEntries.ContainsKey(key);
        }

        private static string GetValueForEntry(string key, string defaultValue)
        {
            if (!SettingsEntries.TryGetValue(key, out string value))
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// The default's text goes through the string overload, so a missing key parses back to the
        /// default. bool.TryParse accepts true or false in any letter case.
        /// </summary>
        private static bool GetValueForEntry(string key, bool defaultValue)
        {
            if (!bool.TryParse(GetValueForEntry(key, defaultValue.ToString()), out bool value))
            {
                value = defaultValue;
            }

            return value;
        }

        private static int GetValueForEntry(string key, int defaultValue)
        {
            if (!int.TryParse(GetValueForEntry(key, defaultValue.ToString()), out int value))
            {
                value = defaultValue;
            }

            return value;
        }

        private static uint GetValueForEntry(string key, uint defaultValue)
        {
            if (!uint.TryParse(GetValueForEntry(key, defaultValue.ToString()), out uint value))
            {
                value = defaultValue;
            }

            return value;
        }

        private static double GetValueForEntry(string key, double defaultValue)
        {
            if (!double.TryParse(GetValueForEntry(key, defaultValue.ToString()), out double value))
            {
                value = defaultValue;
            }

            return value;
        }
    }
}
