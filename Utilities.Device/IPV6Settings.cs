using System.Collections.Generic;

namespace Utilities.Device
{
    /// <summary>
    /// Holds the settings values for the ipv6 section in our Networking
    /// configuration file.
    /// </summary>
    public class IPV6Settings
    {
        /// <summary>
        /// Initializes a new IPV6Settings that holds the settings data
        /// for the ipv6 set from our Networking configuration file.
        /// </summary>
        /// <param name="content">An emun that contains the settings read from
        /// the ipv6 section of our Networking configuration file.</param>
        public IPV6Settings(Dictionary<string, string> content)
        {
            // Set Address with the value from Address dictionary content key.
            Address = SettingParserExtention.GetSettingValue(nameof(Address), content);

            // Set Method with the value from Method dictionary content key.
            Method = SettingParserExtention.GetSettingValue(nameof(Method), content);

            // Set Gateway with the value from Gateway dictionary content key.
            Gateway = SettingParserExtention.GetSettingValue(nameof(Gateway), content);

            // Set PrefixLenght with the value from PrefixLenght dictionary content key.
            PrefixLength = SettingParserExtention.GetSettingValue(nameof(PrefixLength), content);

            // Set Privacy with the value from Privacy dictionary content key.
            Privacy = SettingParserExtention.GetSettingValue(nameof(Privacy), content);
        }

        /// <summary>
        /// Returns the Ethernet IPV6 Address.
        /// </summary>
        /// <remarks>Could be empty if no Address not found.</remarks>
        public string Address { get; }

        /// <summary>
        /// Returns the Ethernet IPV6 Method.
        /// </summary>
        /// <remarks>Could be empty if no Method not found.</remarks>
        public string Method { get; }

        /// <summary>
        /// Returns the Ethernet IPV6 PrefixLength.
        /// </summary>
        /// <remarks>Could be empty if no PrefixLength not found.</remarks>
        public string PrefixLength { get; }

        /// <summary>
        /// Returns the Ethernet IPV6 Gateway.
        /// </summary>
        /// <remarks>Could be empty if no Gateway not found.</remarks>
        public string Gateway { get; }

        /// <summary>
        /// Returns the Ethernet IPV6 Privacy.
        /// </summary>
        /// <remarks>Could be empty if no Privacy not found.</remarks>
        public string Privacy { get; }
    }
}
