/*
 * Carries an Ethernet interface's MTU as a data-contract value, defaulting to 1500 bytes when
 * built without an argument.
 */
using System.Runtime.Serialization;

namespace Utilities.Device
{
    /// <summary>
    /// Settings for ethernet interface
    /// </summary>
    [DataContract]
    public class EthernetInterfaceSettings
    {
        public EthernetInterfaceSettings()
        {
            MTU = 1500;
        }

        public EthernetInterfaceSettings(int mtu)
        {
            // The value is stored as given, without a range check.
            MTU = mtu;
        }

        [DataMember(Name = "MTU")]
        public int MTU { get; set; }
    }
}
