using ServiceStack;
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace Solnerel.Types
{
   /// <summary>
   /// Network information for a single Ethernet interface.
   /// </summary>
   [Serializable]
   [DataContract]
   [Api(Description = "Network information for a single Ethernet interface.")]
   public class EthernetInterfaceInformation : IEquatable<EthernetInterfaceInformation>, IDeepCloneable
   {
      #region Contructors

      /// <summary>
      /// Parameterized constructor
      /// </summary>
      /// <param name="physicalAddress">Physical (MAC) address</param>
      /// <param name="type">Type of interface</param>
      /// <param name="status">Operational status of interface</param>
      /// <param name="ipv4Address">IPv4 address</param>
      /// <param name="ipv6Address">IPv6 address</param>
      /// <param name="inUse">Whether interface is in use</param>
      /// <param name="ethernetPort">Currently used physical Ethernet port</param>
      public EthernetInterfaceInformation(string physicalAddress, string type, OperationalStatus status, string ipv4Address, string ipv6Address, bool inUse, EthernetPort ethernetPort)
      {
         // Every property here stores its value as given, without trimming, unlike
         // EthernetInterface. InterfaceID is not a constructor argument, so it stays null until it
         // is assigned.
         PhysicalAddress = physicalAddress;
         Type = type;
         OperationalStatus = status;
         Ipv4Address = ipv4Address;
         Ipv6Address = ipv6Address;
         InUse = inUse;
         EthernetPort = ethernetPort;
      }

      /// <summary>
      /// Parameterized constructor of an interface without an IPv6 address (the device's NetworkController calls it)
      /// </summary>
      public EthernetInterfaceInformation(string physicalAddress, string type, OperationalStatus status, string ipv4Address, bool inUse, EthernetPort ethernetPort)
         : this(physicalAddress, type, status, ipv4Address, null, inUse, ethernetPort)
      {
      }

      /// <summary>
      /// Default constructor
      /// </summary>
      public EthernetInterfaceInformation()
      {
      }
      #endregion

      #region Properties

      /// <summary>
      /// Physical (MAC) address
      /// </summary>
      [DataMember]
      [ApiMember(Name = "PhysicalAddress", Description = "Physical (MAC) address of the interface.", IsRequired = true)]
      public string PhysicalAddress { get; private set; }

      /// <summary>
      /// Type of interface
      /// </summary>
      [DataMember]
      [ApiMember(Name = "Type", Description = "Type of a given interface.", IsRequired = true)]
      public string Type { get; private set; }

      /// <summary>
      /// Operational status of interface
      /// </summary>
      [DataMember]
      [ApiMember(Name = "OperationalStatus", Description = "Operational status of the interface.", IsRequired = true)]
      [ApiAllowableValues("OperationalStatus", typeof(OperationalStatus))]
      public OperationalStatus OperationalStatus { get; set; }

      /// <summary>
      /// IPv4 address
      /// </summary>
      [DataMember]
      [ApiMember(Name = "Ipv4Address", Description = "IPv4 address of the interface.", IsRequired = true)]
      public string Ipv4Address { get; set; }

      /// <summary>
      /// IPv6 address
      /// </summary>
      [DataMember(IsRequired = false)]
      [ApiMember(Name = "Ipv6Address", Description = "IPv6 address of the interface.", IsRequired = false)]
      public string Ipv6Address { get; set; }

      /// <summary>
      /// Whether this is interface is used
      /// </summary>
      [DataMember]
      [ApiMember(Name = "InUse", Description = "Indicates whether this interface is used.", IsRequired = true)]
      public bool InUse { get; set; }

      /// <summary>
      /// Ethernet port that is currently used
      /// </summary>
      [DataMember(IsRequired = false)]
      [ApiMember(Name = "EthernetPort", Description = "Ethernet port currently in use.", IsRequired = false)]
      [ApiAllowableValues("EthernetPort", typeof(EthernetPort))]
      public EthernetPort EthernetPort { get; set; }

      /// <summary>
      /// Ethernet interface ID name
      /// </summary>
      [DataMember(IsRequired = false)]
      [ApiMember(Name = "InterfaceID", Description = "Ethernet interface ID name.", IsRequired = false)]
      public string InterfaceID { get; set; }
      #endregion

      #region Operators

      /// <summary>
      /// Equality comparison operator
      /// </summary>
      /// <param name="left">first object</param>
      /// <param name="right">seconds object</param>
      /// <returns>true if equal</returns>
      public static bool operator ==(EthernetInterfaceInformation left, EthernetInterfaceInformation right)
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
      public static bool operator !=(EthernetInterfaceInformation left, EthernetInterfaceInformation right)
      {
         return !(left == right);
      }
      #endregion

      #region Methods

      /// <summary>
      /// Determines whether the specified object is equal to this instance
      /// </summary>
      /// <param name="obj">object to compare to</param>
      /// <returns>true if equal</returns>
      public override bool Equals(object obj)
      {
         return Equals(obj as EthernetInterfaceInformation);
      }

      /// <summary>
      /// Determines whether the specified object is equal to this instance
      /// </summary>
      /// <param name="other">object to compare to</param>
      /// <returns>true if equal</returns>
      public bool Equals(EthernetInterfaceInformation other)
      {
         // This uses the overloaded ==, which handles a null other without calling back into
         // Equals.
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

         // InterfaceID takes part in equality even though it is optional. Two otherwise identical
         // instances that differ only in it are not equal.
         return
         (
            OperationalStatus == other.OperationalStatus &&
            PhysicalAddress == other.PhysicalAddress &&
            Ipv4Address == other.Ipv4Address &&
            Ipv6Address == other.Ipv6Address &&
            Type == other.Type &&
            InUse == other.InUse &&
            EthernetPort == other.EthernetPort &&
            InterfaceID == other.InterfaceID
         );
      }

      /// <summary>
      /// Returns a hash code for this instance.
      /// </summary>
      /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
      public override int GetHashCode()
      {
         // The hash covers the same eight members that Equals compares, starting from the enum
         // value instead of a nullable member.
         int hashCode = OperationalStatus.GetHashCode();
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (PhysicalAddress?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (Ipv4Address?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (Ipv6Address?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (Type?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + InUse.GetHashCode();
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + EthernetPort.GetHashCode();
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (InterfaceID?.GetHashCode() ?? 0);

         return hashCode;
      }

      /// <summary>
      /// Return a string representation of this object
      /// </summary>
      /// <returns>string</returns>
      public override string ToString()
      {
         var info = new StringBuilder();

         // A null string is shown as "none", so no line is ever empty. The regex below only acts
         // on lines that are blank.
         info.AppendLine($"InterfaceID: {InterfaceID?.ToString() ?? "none"}");
         info.AppendLine($"{nameof(OperationalStatus)}: {OperationalStatus}");
         info.AppendLine($"PhysicalAddress: {PhysicalAddress?.ToString() ?? "none"}");
         info.AppendLine($"Ipv4Address: {Ipv4Address?.ToString() ?? "none"}");
         info.AppendLine($"Ipv6Address: {Ipv6Address?.ToString() ?? "none"}");
         info.AppendLine($"Type: {Type?.ToString() ?? "none"}");
         info.AppendLine($"{nameof(InUse)}: {InUse}");
         info.AppendLine($"{nameof(EthernetPort)}: {EthernetPort}");

         return Regex.Replace(info.ToString(), @"^\s*$\n", string.Empty, RegexOptions.Multiline);
      }
      #endregion

      #region IDeepCloneable implementation

      /// <summary>
      /// DeepClone object
      /// </summary>
      /// <returns>new EthernetInterfaceInformation object</returns>
      public virtual object DeepClone()
      {
         // The parameterless constructor leaves every member at its default, and the copy that
         // follows fills each one in.
         return DeepClone(new EthernetInterfaceInformation());
      }

      /// <summary>
      /// DeepClone object
      /// </summary>
      /// <returns>new EthernetInterfaceInformation object</returns>
      protected EthernetInterfaceInformation DeepClone(EthernetInterfaceInformation obj)
      {
         // Every member is a string, bool or enum, so copying the values is enough for a deep
         // copy. The private setters are reachable here because this code is inside the class.
         obj.OperationalStatus = OperationalStatus;
         obj.PhysicalAddress = PhysicalAddress;
         obj.Ipv4Address = Ipv4Address;
         obj.Ipv6Address = Ipv6Address;
         obj.Type = Type;
         obj.InUse = InUse;
         obj.EthernetPort = EthernetPort;
         obj.InterfaceID = InterfaceID;

         return obj;
      }
      #endregion
   }
}
