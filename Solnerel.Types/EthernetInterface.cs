using ServiceStack;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace Solnerel.Types
{
   /// <summary>
   /// Network configuration for a single Ethernet interface.
   /// </summary>
   [Serializable]
   [DataContract]
   [Api(Description = "Network configuration for a single Ethernet interface.")]
   public class EthernetInterface : IEquatable<EthernetInterface>, IDeepCloneable
   {
      #region Fields 

      /// <summary>
      /// Every string field except interfaceID starts empty rather than null, so a new instance
      /// prints "None" and compares equal to other new instances.
      /// </summary>
      string interfaceID;
      string ipv4Address = string.Empty;
      string ipv4Gateway = string.Empty;
      string ipv4NetMask = string.Empty;
      string ipv4DnsServers = string.Empty;
      string ipv6Address = string.Empty;
      string ipv6Gateway = string.Empty;
      /// <summary>
      /// 64 is also the value the Ipv6PrefixLength setter falls back to when given something out of
      /// range.
      /// </summary>
      int ipv6PrefixLength = 64;
      string ipv6DnsServers = string.Empty;
      /// <summary>
      /// A null MTU means no value is set; null is kept as null and is not replaced by a default.
      /// </summary>
      int? mtu;
      string linkSpeed = string.Empty;
      string duplexMode = string.Empty;
      #endregion

      #region Contructors

      /// <summary>
      /// Parameterized constructor
      /// </summary>
      /// <param name="interfaceID"></param>
      public EthernetInterface(string interfaceID)
      {
         // This assignment goes through the setter, so the ID is trimmed on the way in. A null ID
         // stays null.
         InterfaceID = interfaceID;
      }
      #endregion

      #region Properties

      /// <summary>
      /// Specifies whether the network interface should be IPv4 only, IPv6 only, or both (default: IPv4).
      /// </summary>
      [DataMember(IsRequired = false)]
      [ApiMember(Name = "IpConfiguration", Description = "The network interface IP version configuration (Unknown (0), Disable (1), IPv4 (2), IPv6 (4)).")]
      [ApiAllowableValues("IpConfiguration", typeof(IpConfiguration))]
      public IpConfiguration IpConfiguration { get; set; } = IpConfiguration.IPv4;

      /// <summary>
      /// ID of a given interface (ex: ENMP6S0)
      /// </summary>
      [DataMember]
      [ApiMember(Name = "InterfaceID", Description = " ID of a given interface (ex: ENMP6S0).", IsRequired = true)]
      public string InterfaceID
      {
         get { return interfaceID; }
         // The setter is private, so the ID is fixed after construction. Only DeepClone writes the
         // field directly.
         private set { interfaceID = value?.Trim(); }
      }

      /// <summary>
      /// Method used to obtain the IPv4 address: e.g., DHCP versus static.
      /// </summary>
      [DataMember]
      [ApiMember(Name = "IPv4Mode", Description = "Method used to obtain the IPv4 address (DHCP versus static).", IsRequired = true)]
      [ApiAllowableValues("IPv4Mode", typeof(IPv4Mode))]
      public IPv4Mode IPv4Mode { get; set; }

      /// <summary>
      /// IP address
      /// </summary>
      [DataMember]
      [ApiMember(Name = "Ipv4Address", Description = " IPv4 address.", IsRequired = true)]
      public string Ipv4Address
      {
         get { return ipv4Address; }
         set { ipv4Address = value?.Trim(); }
      }

      /// <summary>
      /// IP gateway
      /// </summary>
      [DataMember]
      [ApiMember(Name = "Ipv4Gateway", Description = "IPv4 gateway.", IsRequired = true)]
      public string Ipv4Gateway
      {
         get { return ipv4Gateway; }
         set { ipv4Gateway = value?.Trim(); }
      }

      /// <summary>
      /// IP address subnet mask
      /// </summary>
      [DataMember]
      [ApiMember(Name = "Ipv4NetMask", Description = "IPv4 subnet mask.", IsRequired = true)]
      public string Ipv4NetMask
      {
         get { return ipv4NetMask; }
         set { ipv4NetMask = value?.Trim(); }
      }

      /// <summary>
      /// IPv4 DNS servers, delimited by a space
      /// </summary>
      [DataMember]
      [ApiMember(Name = "DnsServers", Description = "IPv4 DNS servers, delimited by a space.", IsRequired = true)]
      public string DnsServers
      {
         get { return ipv4DnsServers; }
         set { ipv4DnsServers = value?.Trim(); }
      }

      /// <summary>
      /// Method used to obtain the IPv6 address: e.g., DHCP, SLAAC or static.
      /// </summary>
      [DataMember]
      [ApiMember(Name = "IPv6Mode", Description = "IPv6 method used to obtain the IPv6 address (DHCP, SLAAC or static).", IsRequired = false)]
      [ApiAllowableValues("IPv6Mode", typeof(IPv6Mode))]
      public IPv6Mode IPv6Mode { get; set; }

      /// <summary>
      /// IPv6 address 
      /// </summary>
      [DataMember]
      [ApiMember(Name = "Ipv6Address", Description = " IPv6 address.", IsRequired = false)]
      public string Ipv6Address
      {
         get { return ipv6Address; }
         set { ipv6Address = value?.Trim(); }
      }

      /// <summary>
      /// IPv6 gateway
      /// </summary>
      [DataMember]
      [ApiMember(Name = "Ipv6Gateway", Description = "IPv6 gateway.", IsRequired = false)]
      public string Ipv6Gateway
      {
         get { return ipv6Gateway; }
         set { ipv6Gateway = value?.Trim(); }
      }

      /// <summary>
      /// IPv6 prefix length: between 1 and 128
      /// </summary>
      [DataMember]
      [ApiMember(Name = "Ipv6PrefixLength", Description = "IPv6 prefix length, between 1 and 128.", IsRequired = false)]
      [ApiAllowableValues(1,128)]
      public int Ipv6PrefixLength
      {
         get { return ipv6PrefixLength; }
         // Values outside 1..128 are not rejected; they are silently replaced by 64. For example,
         // 0 becomes 64, 129 becomes 64, and 48 is kept as 48.
         set { ipv6PrefixLength = (value > 0 && value <= 128 ? value : 64); }
      }

      /// <summary>
      /// IPv6 DNS servers, delimited by a space
      /// </summary>
      [DataMember]
      [ApiMember(Name = "Ipv6DnsServers", Description = "IPv6 DNS servers, delimited by a space.", IsRequired = false)]
      public string Ipv6DnsServers
      {
         get { return ipv6DnsServers; }
         set { ipv6DnsServers = value?.Trim(); }
      }

      /// <summary>
      /// Maximum transmission unit: the number of octets allowed in each packet.
      /// </summary>
      [DataMember(IsRequired = false)]
      [ApiMember(Name = "MTU", Description = "Maximum transmission unit, the number of octets allowed in each packet.", IsRequired = false)]
      public int? MTU
      {
         get
         {
            return mtu;
         }
         set
         {
            // Null and values from 576 to 64000 are kept. Anything else silently becomes 1500; for
            // example, 100 becomes 1500 and 9000 is kept as 9000.
            mtu = (value == null || (value >= 576 && value <= 64000) ? value : 1500);
         }
      }

      /// <summary>
      /// Established speed of the network link, in a human-readable format.
      /// </summary>
      [DataMember(IsRequired = false)]
      [ApiMember(Name = "LinkSpeed", Description = "Established speed of the network link.", IsRequired = false)]
      public string LinkSpeed
      {
         get { return linkSpeed; }
         set { linkSpeed = value?.Trim(); }
      }

      /// <summary>
      /// Established duplex mode of the network link, in a human-readable format.
      /// </summary>
      [DataMember(IsRequired = false)]
      [ApiMember(Name = "DuplexMode", Description = "Established duplex mode of the network link.", IsRequired = false)]
      public string DuplexMode
      {
         get { return duplexMode; }
         set { duplexMode = value?.Trim(); }
      }
      #endregion

      #region Operators

      /// <summary>
      /// Equality comparison operator
      /// </summary>
      /// <param name="left">first object</param>
      /// <param name="right">seconds object</param>
      /// <returns>true if equal</returns>
      public static bool operator ==(EthernetInterface left, EthernetInterface right)
      {
         if (ReferenceEquals(left, right)) return true;

         if (left is null || right is null) return false;

         return left.Equals(right);
      }

      /// <summary>
      /// Inequality comparison operator
      /// </summary>
      /// <param name="left">first object</param>
      /// <param name="right">seconds object</param>
      /// <returns>true if not equal</returns>
      public static bool operator !=(EthernetInterface left, EthernetInterface right)
      {
         return !(left == right);
      }
      #endregion

      #region Methods

      /// <summary>
      /// Get the IPv4 Broadcast Address, based on the client's specified IP subnet mask
      /// </summary>
      /// <returns>The broadcast address</returns>
      public static string GetBroadcastAddress(string ipAddress, string subnetMask)
      {
         // This expects dotted-quad strings. A null argument throws here, before the length check
         // below is reached.
         var ipOctets = ipAddress.Split('.');
         var maskOctets = subnetMask.Split('.');
         var broadcastAddress = new StringBuilder();

         // When either string does not split into exactly four parts, the method returns an empty
         // string instead of throwing.
         if (ipOctets.Length == 4 && maskOctets.Length == 4)
         {
            // An IPv4 address's apparent group membership is addressed by a subnet mask, otherwise known as network mask. The subnet mask has a numerical pattern of ones in the most-significant bit positions and zeros in the least-significant bits.

            // Calculate the broadcast address by hosting machine function 
            for (int i = 0; i < ipOctets.Length; i++)
            {
               // A part that is not numeric throws a FormatException. An empty part converts to 0,
               // because Convert.ToInt32 maps null to 0 but throws on "".
               int ipOctet = Convert.ToInt32(ipOctets[i]);
               int maskOctet = Convert.ToInt32(maskOctets[i]);
               int broadcastOctet = ((byte)ipOctet | (byte)~maskOctet);
               broadcastAddress.Append(broadcastOctet.ToString() + ".");
            }

            // This removes the trailing dot added by the last loop pass.
            return broadcastAddress.ToString().TrimEnd(new char[] { '.' });
         }
         else
         {
            return string.Empty;
         }
      }

      /// <summary>
      /// Determines whether the specified object is equal to this instance
      /// </summary>
      /// <param name="obj">object to compare to</param>
      /// <returns>true if equal</returns>
      public override bool Equals(object obj)
      {
         return Equals(obj as EthernetInterface);
      }

      /// <summary>
      /// Determines whether the specified object is equal to this instance
      /// </summary>
      /// <param name="other">object to compare to</param>
      /// <returns>true if equal</returns>
      public bool Equals(EthernetInterface other)
      {
         if (other == null)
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

         // This compares the raw fields, which all setters have already trimmed. It must stay in
         // step with GetHashCode and DeepClone whenever a field is added.
         return
         (
            interfaceID == other.interfaceID &&
            IpConfiguration == other.IpConfiguration &&
            ipv4Address == other.ipv4Address &&
            ipv4Gateway == other.ipv4Gateway &&
            ipv4NetMask == other.ipv4NetMask &&
            IPv4Mode == other.IPv4Mode &&
            IPv6Mode == other.IPv6Mode &&
            ipv4DnsServers == other.ipv4DnsServers &&
            mtu == other.mtu &&
            ipv6Address == other.ipv6Address &&
            ipv6Gateway == other.ipv6Gateway &&
            ipv6PrefixLength == other.ipv6PrefixLength &&
            Ipv6DnsServers == other.Ipv6DnsServers &&
            linkSpeed == other.linkSpeed &&
            duplexMode == other.duplexMode
         );
      }

      /// <summary>
      /// Returns a hash code for this instance.
      /// </summary>
      /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
      public override int GetHashCode()
      {
         // The hash covers the same 15 values that Equals compares, using the same rotate-and-add
         // pattern as Context.
         var hashCode = interfaceID?.GetHashCode() ?? 0;
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (IpConfiguration.GetHashCode());
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (ipv4Address?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (ipv4Gateway?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (ipv4NetMask?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (ipv4DnsServers?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (ipv6Address?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (ipv6Gateway?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + ipv6PrefixLength.GetHashCode();
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (ipv6DnsServers?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + IPv4Mode.GetHashCode();
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + IPv6Mode.GetHashCode();
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (mtu?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (linkSpeed?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (duplexMode?.GetHashCode() ?? 0);

         return hashCode;
      }

      /// <summary>
      /// Return a string representation of this object
      /// </summary>
      /// <returns>string</returns>
      public override string ToString()
      {
         var info = new StringBuilder();

         // When InterfaceID is null this appends an empty line, which the regex at the end
         // removes.
         info.AppendLine(InterfaceID != null ? $"Interface ID : {interfaceID}" : null);
         info.AppendLine("IpConfiguration: " + IpConfiguration.ToString());
         info.AppendLine($"Ipv4Address: {(string.IsNullOrWhiteSpace(ipv4Address) == false ? ipv4Address : "None")}");
         info.AppendLine($"{nameof(IPv4Mode)}: {IPv4Mode}");
         info.AppendLine($"{nameof(IPv6Mode)}: {IPv6Mode}");
         info.AppendLine($"Ipv4Gateway: {(string.IsNullOrWhiteSpace(ipv4Gateway) == false ? ipv4Gateway : "None")}");
         info.AppendLine($"Ipv4NetMask: {(string.IsNullOrWhiteSpace(ipv4NetMask) == false ? ipv4NetMask : "None")}");
         info.AppendLine($"DnsServers: {(string.IsNullOrWhiteSpace(ipv4DnsServers) == false ? ipv4DnsServers : "None")}");
         info.AppendLine($"Ipv6Address: {(string.IsNullOrWhiteSpace(ipv6Address) == false ? ipv6Address : "None")}");
         info.AppendLine($"Ipv6PrefixLength: {ipv6PrefixLength.ToString()}");
         info.AppendLine($"Ipv6Gateway: {(string.IsNullOrWhiteSpace(ipv6Gateway) == false ? ipv6Gateway : "None")}");
         info.AppendLine($"Ipv6DnsServers: {(string.IsNullOrWhiteSpace(ipv6DnsServers) == false ? ipv6DnsServers : "None")}");
         info.AppendLine("MTU: " + MTU.ToString());
         info.AppendLine($"Established link speed: {(string.IsNullOrWhiteSpace(linkSpeed) == false ? linkSpeed : "Unknown")}");
         info.AppendLine($"Established duplex mode: {(string.IsNullOrWhiteSpace(duplexMode) == false ? duplexMode : "Unknown")}");

         // Multiline mode lets this pattern drop every blank or whitespace-only line. When the MTU
         // is null, its line still keeps the "MTU: " text and is not removed.
         return Regex.Replace(info.ToString(), @"^\s*$\n", string.Empty, RegexOptions.Multiline);
      }
      #endregion

      #region IDeepCloneable implementation

      /// <summary>
      /// DeepClone object
      /// </summary>
      /// <returns>new EthernetInterface object</returns>
      public virtual object DeepClone()
      {
         // The ID is passed through the constructor, and the copy below then writes the same ID
         // again.
         return DeepClone(new EthernetInterface(InterfaceID));
      }

      #endregion

      #region Implementation

      /// <summary>
      /// DeepClone object
      /// </summary>
      /// <param name="obj">object to fill with copy information</param>
      /// <returns>new EthernetInterface object</returns>
      protected EthernetInterface DeepClone(EthernetInterface obj)
      {
         if (obj == null)
         {
            return null;
         }

         // Fields are assigned directly, skipping the setters, so the stored values are copied
         // exactly. This also sets the ID, which outside code cannot change.
         obj.interfaceID = interfaceID;
         obj.IpConfiguration = IpConfiguration;
         obj.ipv4Address = ipv4Address;
         obj.ipv4Gateway = ipv4Gateway;
         obj.ipv4NetMask = ipv4NetMask;
         obj.IPv4Mode = IPv4Mode;
         obj.IPv6Mode = IPv6Mode;
         obj.ipv4DnsServers = ipv4DnsServers;
         obj.ipv6Address = ipv6Address;
         obj.ipv6Gateway = ipv6Gateway;
         obj.ipv6PrefixLength = ipv6PrefixLength;
         obj.ipv6DnsServers = ipv6DnsServers;
         obj.mtu = mtu;
         obj.linkSpeed = linkSpeed;
         obj.duplexMode = duplexMode;

         return obj;
      }
      #endregion
   }
}
