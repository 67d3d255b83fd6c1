using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Utilities.Device
{
    /// <summary>
    /// Represents a set of network settings by Interface name.
    /// </summary>
    [DataContract]
    public class CompleteNetworkSettings
    {
        /// <summary>
        /// The dictionary is stored as given. It is serialized under the JSON name "Interfaces".
        /// </summary>
        public CompleteNetworkSettings(Dictionary<string, EthernetInterfaceSettings> settingsByInterfaceName)
        {
            this.EthernetInterfaceSettingsByInterfaceName = settingsByInterfaceName;
        }

        /// <summary>
        /// Gets the settings used for Ethernet Interfaces.
        /// </summary>
        [DataMember(Name = "Interfaces")]
        public Dictionary<string, EthernetInterfaceSettings> EthernetInterfaceSettingsByInterfaceName { get; private set; }
    }
}
