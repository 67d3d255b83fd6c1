using System;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Container Class for Ethernet Configuration specific a single device Interface.
    /// </summary>
    [DataContract]
    // ReSharper disable once InconsistentNaming
    [Api(Description = "Network configuration for a single Ethernet interface.")]
    public class EthernetInterface : IEquatable<EthernetInterface>, IDeepCloneable
    {
        private String interfaceID;
        private String ipv4Address = String.Empty;
        private String ipv4Gateway = String.Empty;
        private String ipv4NetMask = String.Empty;
        private IPv4Mode ipv4Mode;
        private int? mtu;
        private string dnsServers = String.Empty;

        /// <summary>
        /// Constructs an instance from the required parameters.
        /// </summary>
        /// <param name="interfaceID">The name of the interface.</param>
        public EthernetInterface(String interfaceID)
        {
            InterfaceID = interfaceID;
        }
        
        /// <summary>
        /// Gets/Sets the ID of a given interface (ex: ENMP3S0).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "InterfaceID", Description = " ID of a given interface (ex: ENMP6S0).", IsRequired = true)]
        public String InterfaceID
        {
            get => interfaceID;
            // The value is trimmed on entry, so " enp3s0 " is stored as "enp3s0". Null stays null.
            private set => interfaceID = value?.Trim();
        }

        /// <summary>
        /// Gets/Sets the IPv4 method used to obtain the address (DHCP versus static).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IPv4Mode", Description = "IPv4 method used to obtain the address (DHCP versus static).",
                                      IsRequired = true)]
        [ApiAllowableValues("IPv4Mode", typeof(IPv4Mode))]
        public IPv4Mode IPv4Mode
        {
            get => ipv4Mode;
            set => ipv4Mode = value;
        }

        /// <summary>
        /// The assigned Ipv4 address.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Ipv4Address", Description = " IPv4 address.", IsRequired = true)]
        public string Ipv4Address
        {
            get => ipv4Address;
            // Values are trimmed so that equality and hashing ignore surrounding whitespace.
            set => ipv4Address = value?.Trim();
        }

        /// <summary>
        /// The assigned Ipv4 default gateway address.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Ipv4Gateway", Description = "IPv4 gateway.", IsRequired = true)]
        public string Ipv4Gateway
        {
            get => ipv4Gateway;
            set => ipv4Gateway = value?.Trim();
        }

        /// <summary>
        /// The assigned Ipv4 net mask.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Ipv4NetMask", Description = "IPv4 subnet mask.", IsRequired = true)]
        public string Ipv4NetMask
        {
            get => ipv4NetMask;
            set => ipv4NetMask = value?.Trim();
        }

        /// <summary>
        /// The assigned ipv4 name servers, delimited by ' ' (space)
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DnsServers", Description = "DNS servers, delimited by a space.", IsRequired = true)]
        public string DnsServers
        {
            get => dnsServers;
            set => dnsServers = value?.Trim();
        }

        /// <summary>
        /// Maximum transmission unit, the number of octets allowed in each packet.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "MTU",
                   Description = "Maximum transmission unit, the number of octets allowed in each packet.",
                   IsRequired = true)]
        public int? MTU
        {
            get => mtu;
            // Null is kept, meaning no MTU is set. A value outside 1280 to 1500 is replaced by
            // 1500 rather than rejected. For example, 9000 becomes 1500 and 1400 stays 1400.
            set => mtu = (value == null) || ((value >= 1280) && (value <= 1500)) ? value : 1500;
        }

        /// <summary>
        /// Equality operator override.
        /// </summary>
        /// <param name="left">Left operand.</param>
        /// <param name="right">Right operand.</param>
        /// <returns>True if the objects are the same, else false.</returns>
        public static bool operator ==(EthernetInterface left, EthernetInterface right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (left is null || right is null)
                return false;
            return left.Equals(right);
        }

        /// <summary>
        /// Not Equal operator override.
        /// </summary>
        /// <param name="left">Left operand.</param>
        /// <param name="right">Right operand.</param>
        /// <returns>False if the objects are the same, else true.</returns>
        public static bool operator !=(EthernetInterface left, EthernetInterface right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Compute the broadcast address for an interface, given its address and subnet mask.
        /// </summary>
        /// <param name="ipAddress">The IP address.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <returns>Returns a broadcast address as a string.</returns>
        public static string GetBroadcastAddress(string ipAddress, string subnetMask)
        {
            // Convert the IP address and the mask to a byte array.
            var ipAddressBytes = ipAddress.Split('.');
            var subnetMaskBytes = subnetMask.Split('.');

            // Now, OR the inverse of the mask bits against the IP address (pairwise).
            var sb = new StringBuilder();
            // Both inputs need exactly four dot-separated parts, otherwise the result is an empty
            // string. A part that is not numeric makes Convert.ToInt32 throw a FormatException. A
            // null argument throws at Split.
            if ((ipAddressBytes.Length == 4) && (subnetMaskBytes.Length == 4))
            {
                for (var i = 0; i < ipAddressBytes.Length; ++i)
                {
                    var ipByte = Convert.ToInt32(ipAddressBytes[i]);
                    var subnetByte = Convert.ToInt32(subnetMaskBytes[i]);
                    var broadcastByte = ((byte)ipByte) | ((byte)~subnetByte);
                    sb.Append(broadcastByte + ".");
                }

                // This removes the dot that the loop appended after the last octet.
                return sb.ToString().TrimEnd('.');
            }

            return String.Empty;
        }

        #region Object Overrides 
        /// <summary>
        /// Equals override.
        /// </summary>
        /// <param name="obj">Object to compare.</param>
        /// <returns>True if the object is equal, else false.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as EthernetInterface);
        }

        /// <summary>
        /// Determines if both objects are equal.
        /// </summary>
        /// <param name="other">Object to compare.</param>
        /// <returns>True if the object is equal, else false.</returns>
        public bool Equals(EthernetInterface other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }
            // The backing fields are compared directly, and they already hold trimmed values.
            return ((interfaceID == other.interfaceID) && (ipv4Address == other.ipv4Address) &&
                    (ipv4Gateway == other.ipv4Gateway) && (ipv4NetMask == other.ipv4NetMask) &&
                    (ipv4Mode == other.ipv4Mode) && (dnsServers == other.dnsServers) && (mtu == other.mtu));
        }

        /// <summary>
        /// Returns a hash code of the object.
        /// </summary>
        /// <returns>A hash code of the object.</returns>
        public override int GetHashCode()
        {
            // Overflow is fine, just wrap
            // ReSharper disable NonReadonlyMemberInGetHashCode
            var hash = interfaceID?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> (32 - 2))) + (ipv4Address?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + (ipv4Gateway?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + (ipv4NetMask?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + (dnsServers?.GetHashCode() ?? 0);
            // The enum and nullable MTU are mixed in with the same two-bit rotation as the
            // strings. A null MTU contributes 0.
            hash = ((hash << 2) | (hash >> (32 - 2))) + ipv4Mode.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + (mtu?.GetHashCode() ?? 0);
            return hash;
        }

        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns>A string representation of the object.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // When the ID is null, an empty line is appended, and the regex below removes it.
            sb.AppendLine(!(InterfaceID is null) ? "Interface ID : " + interfaceID : null);
            sb.AppendLine(nameof(Ipv4Address) + ": " + (!String.IsNullOrWhiteSpace(ipv4Address) ? ipv4Address : "None"));
            sb.AppendLine("Ipv4 method: " + IPv4Mode.ToString());
            sb.AppendLine(nameof(Ipv4Gateway) + ": " + (!String.IsNullOrWhiteSpace(ipv4Gateway) ? ipv4Gateway : "None"));
            sb.AppendLine(nameof(Ipv4NetMask) + ": " + (!String.IsNullOrWhiteSpace(ipv4NetMask) ? ipv4NetMask : "None"));
            sb.AppendLine(nameof(DnsServers) + ": " + (!String.IsNullOrWhiteSpace(dnsServers) ? dnsServers : "None"));
            // A null MTU prints as an empty value after the colon.
            sb.AppendLine(nameof(MTU) + ": " + MTU);
            // remove empty lines and collapse multiple empty lines to make things easier on the eyes.
            return Regex.Replace(sb.ToString(), @"^\s*$\n", string.Empty, RegexOptions.Multiline);
        }
        #endregion Object Overrides

        #region ICloneable Members
        /// <summary>
        /// Creates and returns a deep copy of the object.
        /// </summary>
        /// <returns>Returns a deep copy of the EthernetInterface object.</returns>
        public virtual Object DeepClone()
        {
            // The constructor trims the ID, and the field copy below then overwrites it with the
            // stored value.
            return DeepClone(new EthernetInterface(InterfaceID));
        }

        /// <summary>
        /// Explicit deep copy obj to the supplied ref EthernetInterface object
        /// </summary>
        /// <param name="obj">Supplied EthernetInterface object reference to be copied to.</param>
        /// <returns>Returns a deep copied EthernetInterface object.</returns>
        protected EthernetInterface DeepClone(EthernetInterface obj)
        {
            // A null target gives null back rather than throwing.
            if (obj is null)
            {
                return null;
            }
            // Fields are copied directly so the setters do not trim or clamp again. Strings are
            // immutable, so sharing them is enough for a deep copy.
            obj.interfaceID = interfaceID;
            obj.ipv4Address = ipv4Address;
            obj.ipv4Gateway = ipv4Gateway;
            obj.ipv4NetMask = ipv4NetMask;
            obj.ipv4Mode = ipv4Mode;
            obj.dnsServers = dnsServers;
            obj.mtu = mtu;
            return obj;
        }
        #endregion ICloneable Members
    }
}
