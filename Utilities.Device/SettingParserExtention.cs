using System.Collections.Generic;
using System.Text;

namespace Utilities.Device
{
    /// <summary>
    /// Holds the Settings data parser for the networking configuration file.
    /// </summary>
    internal class SettingParserExtention
    {
        /// <summary>
        /// Construct a string of all List values, separated by space
        /// </summary>
        /// <param name="listContent">List wih string elements separated by space.</param>
        /// <returns>Returns list of string element separated by space.</returns>
        public static string GetAllSettingValues(List<string> listContent)
        {
            var valueBuilder = new StringBuilder();

            // For an empty list the method returns an empty string. A null list throws, unlike
            // GetSettingValue, which tolerates a null dictionary.
            if (listContent.Count == 0)
            {
                // Return empty value.
                valueBuilder.Append(string.Empty);
            }
            else
            {
                // List content was set, construct all the names separated by space value.
                foreach (var itemList in listContent)
                {
                    // Every item gets a trailing space, and TrimEnd removes the last one:
                    // ["a","b"] gives "a b". TrimEnd also strips trailing whitespace inside the
                    // final item.
                    valueBuilder.Append(itemList).Append(" ");
                }

                // Return list of all the Nameservers or Domains, separated by space.
                return valueBuilder.ToString().TrimEnd();
            }

            return valueBuilder.ToString();
        }

        /// <summary>
        /// Obtains the value from the dictionary with the name provided.
        /// </summary>
        /// <param name="settingName">Dictionary key name. </param>
        /// <param name="settingContent">Dictionary to read from.</param>
        /// <returns>Returns the dictionary value or string.Empty if not found.</returns>
        public static string GetSettingValue(string settingName, Dictionary<string, string> settingContent)
        {
            // Initialize a string to set the return value for this setting.
            var settingValue = string.Empty;

            // Check if the dictionary contains the name given.
            if (settingContent != null && settingContent.TryGetValue(settingName, out settingValue))
            {
                // Return the value associated with the name.
                return settingValue;
            }

            // The name was not found in the dictionary.
            return string.Empty;
        }
    }
}
