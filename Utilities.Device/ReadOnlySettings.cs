using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Utilities.Device
{
    /// <summary>
    /// Interact with saved settings. As this class is not shared, it always load setting from file.
    /// </summary>
    public static class ReadOnlySettings
    {
        /// <summary>
        /// Return the value of the setting given as parameter
        /// </summary>
        /// <param name="name">Settings name</param>
        /// <returns>Setting value if successful.</returns>
        public static string Get(string name)
        {
            return Get(name, string.Empty);
        }

        /// <summary>
        /// Return the value of the setting given as parameter
        /// </summary>
        /// <param name="name">Settings name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Setting value if successful. Otherwise, return the given default value</returns>
        public static string Get(string name, string defaultValue)
        {
            Load();

            if (!Settings.TryGetValue(name, out var valueFromDictionary))
            {
                valueFromDictionary = defaultValue;
            }

            return valueFromDictionary;
        }

        /// <summary>
        /// Return the value of the setting given as parameter
        /// </summary>
        /// <param name="name">Settings name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Setting value if successful. Otherwise, return the given default value</returns>
        public static bool Get(string name, bool defaultValue)
        {
            // Bool defaults round-trip through "True"/"False", which bool.TryParse accepts.
            if (!bool.TryParse(Get(name, defaultValue.ToString()), out var parsedValue))
            {
                parsedValue = defaultValue;
            }

            return parsedValue;
        }

        /// <summary>
        /// Return the value of the setting given as parameter
        /// </summary>
        /// <param name="name">Settings name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Setting value if successful. Otherwise, return the given default value</returns>
        public static int Get(string name, int defaultValue)
        {
            // The default is written invariantly, but parsing uses the current culture.
            if (!int.TryParse(Get(name, defaultValue.ToString(CultureInfo.InvariantCulture)), out var parsedValue))
            {
                parsedValue = defaultValue;
            }

            return parsedValue;
        }

        /// <summary>
        /// Return the value of the setting given as parameter
        /// </summary>
        /// <param name="name">Settings name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Setting value if successful. Otherwise, return the given default value</returns>
        public static long Get(string name, long defaultValue)
        {
            if (!long.TryParse(Get(name, defaultValue.ToString(CultureInfo.InvariantCulture)), out var parsedValue))
            {
                parsedValue = defaultValue;
            }

            return parsedValue;
        }

        /// <summary>
        /// Return the value of the setting given as parameter
        /// </summary>
        /// <param name="name">Settings name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Setting value if successful. Otherwise, return the given default value</returns>
        public static double Get(string name, double defaultValue)
        {
            if (!double.TryParse(Get(name, defaultValue.ToString(CultureInfo.InvariantCulture)), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var parsedValue))
            {
                parsedValue = defaultValue;
            }

            return parsedValue;
        }

        /// <summary>
        /// Sets the loaded flag before reading, so a missing or failing file is not retried later.
        /// </summary>
        private static void Load()
        {
            if (alreadyLoaded)
            {
                return;
            }
            alreadyLoaded = true;

            const string filePath = "/rw/config/settings.xml";

            if (!new FileInfo(filePath).Exists)
            {
                return;
            }

            var path = new List<string>();
            // XmlResolver is null so external entities and DTD references are not fetched.
            using (var reader = new XmlTextReader(filePath) { XmlResolver = null })
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            path.Add(reader.Name);
                            break;
                        case XmlNodeType.Text:
                            // Text is stored under the current element path, for example
                            // <a><b>5</b></a> stores "a/b" = "5".
                            AddSetting(path, reader.Value);
                            break;
                        case XmlNodeType.EndElement:
                            if (path.Count > 0)
                            {
                                path.RemoveAt(path.Count - 1);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private static void AddSetting(List<string> path, string value)
        {
            if (path.Count == 0)
            {
                return;
            }

            var pathString = new StringBuilder();
            foreach (var p in path)
            {
                if (pathString.Length != 0)
                {
                    pathString.Append("/");
                }
                pathString.Append(p);
            }

            // A repeated path keeps the last value found in the file.
            Settings[pathString.ToString()] = value;
        }

        private static readonly Dictionary<string, string> Settings = new Dictionary<string, string>(40);
        private static bool alreadyLoaded = false;
    }
}
