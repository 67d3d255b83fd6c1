using System.Collections.Generic;

namespace Utilities.Device
{
    /// <summary>
    /// Holds the Settings data for the Proxy server.
    /// </summary>
    public class ProxySettings
    {
        /// <summary>
        /// Initializes a new ProxySettings that holds the Settings data for the Proxy servers.
        /// </summary>
        /// <param name="content">Contains the Settings read from the networking configuration file for the Proxy.</param>
        public ProxySettings(Dictionary<string, string> content)
        {
            // Set Method with the value from Method dictionary content key.
            Method = SettingParserExtention.GetSettingValue(nameof(Method), content);

            // Set URL with the value from URL dictionary content key.
            URL = SettingParserExtention.GetSettingValue(nameof(URL), content);
        }

        /// <summary>
        /// Returns the Proxy URL.
        /// </summary>
        /// <remarks>Could be empty if no URL found.</remarks>
        public string URL { get; }

        /// <summary>
        /// Returns the Proxy Method.
        /// </summary>
        /// <remarks>Could be empty if no Method found.</remarks>
        public string Method { get; }
    }
}
