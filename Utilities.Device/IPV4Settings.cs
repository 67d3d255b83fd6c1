using System.Collections.Generic;

namespace Utilities.Device
{
    /// <summary>
    /// Holds the settings values for the ipv4 section in our Networking
    /// configuration file.
    /// </summary>
    public class IPV4Settings
    {
        /// <summary>
        /// Initializes a new IPV4Settings that holds the settings data
        /// for the ipv4 set from our Networking configuration file.
        /// </summary>
        /// <param name="content">An emun that contains the settings read from
        /// the ipv4 section of our Networking configuration file.</param>
        /// <param name="contentConfiguration">An emun that contains the settings read from
        /// the configuration section of our Networking configuration file.</param>
        public IPV4Settings(Dictionary<string, string> content, Dictionary<string, string> contentConfiguration)
        {
            // Set Address with the value from Address dictionary content key.
            Address = SettingParserExtention.GetSettingValue(nameof(Address), content);

            // Set Method with the value from Method dictionary content key.
            Method = SettingParserExtention.GetSettingValue(nameof(Method), content);

            // Set Netmask with the value from Netmask dictionary content key.
            Netmask = SettingParserExtention.GetSettingValue(nameof(Netmask), content);

            // Set Gateway with the value from Gateway dictionary content key.
            Gateway = SettingParserExtention.GetSettingValue(nameof(Gateway), content);

            // If Gateway is not set in LocalConfiguration, check in LocalConfigurationOverwrite configuration
            if ( string.IsNullOrWhiteSpace( Gateway ) )
            {
                // The fallback applies only to Gateway. A whitespace-only value in the ipv4
                // section counts as missing, and the configuration section is consulted instead.
                Gateway = SettingParserExtention.GetSettingValue(nameof( Gateway ), contentConfiguration);
            }
        }

        /// <summary>
        /// Gets the Ethernet IPV4 Address
        /// </summary>
        /// <remarks>Could be empty if no Address not found.</remarks>
        public string Address { get; }

        /// <summary>
        /// Gets the Ethernet IPV4 Method
        /// </summary>
        /// <remarks>Could be empty if no Method not found.</remarks>
        public string Method { get; }

        /// <summary>
        /// Gets the Ethernet IPV4 Netmask
        /// </summary>
        /// <remarks>Could be empty if no Netmask not found.</remarks>
        public string Netmask { get; }

        /// <summary>
        /// Gets the Ethernet IPV4 Gateway
        /// </summary>
        /// <remarks>Could be empty if no Gateway not found.</remarks>
        public string Gateway { get; }
    }
}
