using System.Runtime.Serialization;

namespace Utilities.Device
{
    /// <summary>
    /// Represents the Ethernet interface settings.
    /// </summary>
    [DataContract]
    public class EthernetInterfaceSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EthernetInterfaceSettings"/> class.
        /// </summary>
        public EthernetInterfaceSettings()
        {
            // 1500 bytes is the standard Ethernet MTU.
            this.MTU = 1500;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EthernetInterfaceSettings"/> class.
        /// </summary>
        /// <param name="mtu">The Maximum Transmission Unit.</param>
        public EthernetInterfaceSettings(int mtu)
        {
            this.MTU = mtu;
        }

        /// <summary>
        /// Gets or sets the Maximum Transmission Unit.
        /// </summary>
        [DataMember(Name = "MTU")]
        public int MTU { get; set; }
    }
}
