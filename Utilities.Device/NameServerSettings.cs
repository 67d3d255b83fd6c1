using System.Collections.Generic;

namespace Utilities.Device
{
    /// <summary>
    /// Holds the Settings value for the Nameservers set from our Networking
    /// configuration file.
    /// </summary>
    public class NameServerSettings
    {
        /// <summary>
        /// Initializes a new NameServerSettings that holds the Settings data for the Nameservers.
        /// </summary>
        /// <param name="content">Contains the Settings read from networking configuration file for the Nameservers.</param>
        public NameServerSettings(List<string> content)
        {
            // Set NameServer with all nameservers separated by space.
            Nameservers = SettingParserExtention.GetAllSettingValues(content);
        }

        /// <summary>
        /// Returns the list of all Nameservers as a single string value with all the Nameservers, separated by space.
        /// </summary>
        /// <remarks>Could be empty if no Nameservers are set.</remarks>
        public string Nameservers { get; }
    }
}
