using System.Collections.Generic;

namespace Utilities.Device
{
    /// <summary>
    /// Holds the Settings data for the Domains.
    /// </summary>
    public class DomainSettings
    {
        /// <summary>
        /// Initializes a new DomainSettings that holds the Settings data for the Domains.
        /// </summary>
        /// <param name="content">Contains the Settings read from the networking configuration file for the Domains.</param>
        public DomainSettings(List<string> content)
        {
            // Set Domains with all Domains separated by space.
            Domains = SettingParserExtention.GetAllSettingValues(content);
        }

        /// <summary>
        /// Returns the list of all Domains as a single string value with all the Domains separated by space.
        /// </summary>
        /// <remarks>Could be empty if no Domains are set.</remarks>
        public string Domains { get; }
    }
}
