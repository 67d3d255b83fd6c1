using System.Collections.Generic;

namespace Utilities.Device
{
    /// <summary>
    /// Holds the Settings data for the Ethernet.
    /// </summary>
    public class EthernetSettings
    {
        /// <summary>
        /// Initializes a new EthernetSettings that holds the Settings data for the Ethernet.
        /// </summary>
        /// <param name="content">Contains the Settings read from the networking configuration file for the Ethernet.</param>
        public EthernetSettings(Dictionary<string, string> content)
        {
            // Set Address with the value from Address dictionary key.
            Address = SettingParserExtention.GetSettingValue(nameof(Address), content);

            // Set Method with the value from Method dictionary key.
            Method = SettingParserExtention.GetSettingValue(nameof(Method), content);

            // Set Interface with the value from Interface dictionary key.
            Interface = SettingParserExtention.GetSettingValue(nameof(Interface), content);

            // Set MTU with the value from MTU dictionary key.
            MTU = SettingParserExtention.GetSettingValue(nameof(MTU), content);
        }

        /// <summary>
        /// Returns the Ethernet Address.
        /// </summary>
        /// <remarks>Could be empty if no Address not found.</remarks>
        public string Address { get; }

        /// <summary>
        /// Returns the Ethernet Method.
        /// </summary>
        /// <remarks>Could be empty if no Method not found.</remarks>
        public string Method { get; }

        /// <summary>
        /// Returns the Ethernet Interfaces.
        /// </summary>
        /// <remarks>Could be empty if no Interface not found.</remarks>
        public string Interface { get; }

        /// <summary>
        /// Returns the Ethernet Maximum transmission unit.
        /// </summary>
        /// <remarks>Could be empty if no MTU not found.</remarks>
        public string MTU { get; }
    }
}
