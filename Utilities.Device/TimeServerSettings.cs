using System.Collections.Generic;

namespace Utilities.Device
{
    /// <summary>
    /// Holds the Settings data for the Timeservers.
    /// </summary>
    public class TimeServerSettings
    {
        /// <summary>
        /// Initializes a new TimeServerSettings that holds the Settings data for the Timeservers.
        /// </summary>
        /// <param name="content">Contains the Settings read from the networking configuration file for the Timeservers.</param>
        public TimeServerSettings(List<string> content)
        {
            // Set TimeServer with all Timeservers separated by space.
            Timeservers = SettingParserExtention.GetAllSettingValues(content);
        }

        /// <summary>
        /// Returns the list of all Timeservers as a single string value with all the Timeservers separated by space.
        /// </summary>
        /// <remarks>Could be empty if no Timeservers are set.</remarks>
        public string Timeservers { get; }
    }
}
