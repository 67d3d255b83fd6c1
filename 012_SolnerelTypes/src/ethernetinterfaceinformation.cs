using System;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Container Class for Information specific a single device Ethernet Interface.
    /// </summary>
    [DataContract]
    // ReSharper disable once InconsistentNaming
    [Api(Description = "Network information for a single Ethernet interface.")]
    public class EthernetInterfaceInformation: IDeepCloneable
    {
        /// <summary>
        /// Default constructor for ServiceStack.
        /// </summary>
        public EthernetInterfaceInformation()
        {
        }

        /// <summary>
        /// Constructs an EthernetInterfaceInformation from the non-optional parameters.
        /// </summary>
        /// <param name="physicalAddress">Physical (MAC) address of the interface.</param>
        /// <param name="type">Type of a given interface.</param>
        /// <param name="status">Operational status of the interface.</param>
        /// <param name="ipv4Address">IPv4 address of the interface.</param>
        /// <param name="inUse">Indicates whether this interface is used.</param>
        /// <param name="ethernetPort">Ethernet port currently in use.<see cref="Solnerel.Types.EthernetPort"/></param>
        public EthernetInterfaceInformation(string physicalAddress,
                                            string type,
                                            OperationalStatus status,
                                            string ipv4Address,
                                            bool inUse,
                                            EthernetPort ethernetPort)
        {
            // PhysicalAddress and Type have private setters, so they can only be set here or
            // through DeepClone on the same class.
            PhysicalAddress = physicalAddress;
            Type = type;
            OperationalStatus = status;
            Ipv4Address = ipv4Address;
            InUse = inUse;
            EthernetPort = ethernetPort;
        }

        /// <summary>
        /// Gets Physical (MAC) address of the interface.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PhysicalAddress",
                   Description = "Physical (MAC) address of the interface.",
                   IsRequired = true)]
        public string PhysicalAddress { get; private set; }

        /// <summary>
        /// Gets Type of a given interface.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Type",
                   Description = "Type of a given interface.",
                   IsRequired = true)]
        public string Type { get; private set; }

        /// <summary>
        /// Gets/Sets Operational status of the interface.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "OperationalStatus",
                   Description = "Operational status of the interface.",
                   IsRequired = true)]
        [ApiAllowableValues("OperationalStatus", typeof(OperationalStatus))]
        public OperationalStatus OperationalStatus { get; set; }

        /// <summary>
        /// Gets/Sets IPv4 address of the interface
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Ipv4Address",
                   Description = "IPv4 address of the interface.",
                   IsRequired = true)]
        public string Ipv4Address { get; set; }

        /// <summary>
        /// Gets/Sets Indicates whether this interface is used.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "InUse",
                   Description = "Indicates whether this interface is used.",
                   IsRequired = true)]
        public bool InUse { get; set; }

        /// <summary>
        /// Gets/Sets Ethernet port currently used.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "EthernetPort",
                   Description = "Ethernet port currently in use.",
                   IsRequired = false)]
        [ApiAllowableValues("EthernetPort", typeof(EthernetPort))]
        public EthernetPort EthernetPort { get; set; }

        /// <summary>
        /// Gets/Sets Ethernet interface ID name.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "InterfaceID",
                   Description = "Ethernet interface ID name.",
                   IsRequired = false)]
        public string InterfaceID { get; set; }


        #region Operators and methods
        /// <summary>
        /// Equality operator override.
        /// </summary>
        /// <param name="left">Left operand.</param>
        /// <param name="right">Right operand.</param>
        /// <returns>True if the objects are the same, else false.</returns>
        // ReSharper disable once InconsistentNaming
        public static bool operator ==(EthernetInterfaceInformation left,
                                       EthernetInterfaceInformation right)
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
        // ReSharper disable once InconsistentNaming
        public static bool operator !=(EthernetInterfaceInformation left,
                                       EthernetInterfaceInformation right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Equals override.
        /// </summary>
        /// <param name="obj">Object to compare.</param>
        /// <returns>True if the object is equal, else false.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as EthernetInterfaceInformation);
        }

        /// <summary>
        /// Determines if both objects are equal.
        /// </summary>
        /// <param name="other">Object to compare.</param>
        /// <returns>True if the object is equal, else false.</returns>
        // ReSharper disable once InconsistentNaming
        public bool Equals(EthernetInterfaceInformation other)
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
            // InterfaceID and EthernetPort are optional in the contract but still take part in
            // equality.
            return ((OperationalStatus == other.OperationalStatus) &&
                    (PhysicalAddress == other.PhysicalAddress) &&
                    (Ipv4Address == other.Ipv4Address) &&
                    (Type == other.Type) && (InUse == other.InUse) &&
                    (EthernetPort == other.EthernetPort) &&
                    (InterfaceID == other.InterfaceID));
        }
        
        /// <summary>
        /// Returns a hash code of the object.
        /// </summary>
        /// <returns>A hash code of the object.</returns>
        public override int GetHashCode()
        {
            // The hash starts from the status enum, and each further member is mixed in with a
            // two-bit left rotation before it is added.
            var hash = OperationalStatus.GetHashCode();
            // Overflow is fine, just wrap
            // ReSharper disable NonReadonlyMemberInGetHashCode
            hash = ((hash << 2) | (hash >> (32 - 2))) + (PhysicalAddress?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + (Ipv4Address?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + (Type?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + InUse.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + EthernetPort.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + (InterfaceID?.GetHashCode() ?? 0);
            return hash;
        }

        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns>A string representation of the object.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Null strings print as "none" so every line is always present.
            sb.AppendLine(nameof(InterfaceID) + ": " + (InterfaceID?.ToString() ?? "none"));
            sb.AppendLine($"{nameof(OperationalStatus)}: {OperationalStatus}");
         // ReSharper disable RedundantToStringCall
            sb.AppendLine(nameof(PhysicalAddress) + ": " + (PhysicalAddress?.ToString() ?? "none"));
            sb.AppendLine(nameof(Ipv4Address) + ": " + (Ipv4Address?.ToString() ?? "none"));
            sb.AppendLine(nameof(Type) + ": " + (Type?.ToString() ?? "none"));
            // ReSharper restore RedundantToStringCall
            sb.AppendLine($"{nameof(InUse)}: {InUse}");
            sb.AppendLine($"{nameof(EthernetPort)}: {EthernetPort}");
            // remove empty lines and collapse multiple empty lines to make things easier on the eyes.
            return Regex.Replace(sb.ToString(), @"^\s*$\n", string.Empty, RegexOptions.Multiline);
        }
        #endregion Operators and methods

        #region ICloneable Members
        /// <summary>
        /// Creates and returns a deep copy of the object.
        /// </summary>
        /// <returns>Returns a deep copy of the EthernetInterfaceInformation object.</returns>
        public virtual object DeepClone()
        {
            // The parameterless constructor is used because the copy overwrites every member,
            // including the privately set ones.
            return DeepClone(new EthernetInterfaceInformation());
        }

        /// <summary>
        /// Explicit deep copy obj to the supplied ref EthernetInterfaceInformation object
        /// </summary>
        /// <param name="obj">Supplied EthernetInterfaceInformation object reference to be copied to.</param>
        /// <returns>Returns a deep copied EthernetInterfaceInformation object.</returns>
        // ReSharper disable once AssignNullToNotNullAttribute
        protected EthernetInterfaceInformation DeepClone(EthernetInterfaceInformation obj)
        {
            // Strings and enums are immutable or value types, so plain assignment gives an
            // independent copy.
            obj.OperationalStatus = OperationalStatus;
            obj.PhysicalAddress = PhysicalAddress;
            obj.Ipv4Address = Ipv4Address;
            obj.Type = Type;
            obj.InUse = InUse;
            obj.EthernetPort = EthernetPort;
            obj.InterfaceID = InterfaceID;
            return obj;
        }
        #endregion ICloneable Members
    }
}
