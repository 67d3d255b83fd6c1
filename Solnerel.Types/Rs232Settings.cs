/*
 * Holds the RS232 settings of a unit as a mutable contract object with value equality, hashing, a
 * multi-line text dump and a deep copy. The constructor gives every property a default, so a fresh
 * instance already compares and hashes consistently. Equals compares all nine properties, while
 * GetHashCode folds in every one except Enable; equal objects therefore still hash alike.
 * DeepClone and its protected overload copy all nine into a new instance, and == and
 * Equals(object) both route through the typed Equals.
 */
namespace Solnerel.Types
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;
    using ServiceStack;

    /// <summary>
    /// RS232 settings of a unit.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("RS232 settings of a unit.")]
    public class Rs232Settings : IEquatable<Rs232Settings>, IDeepCloneable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Rs232Settings"/> class with default values.
        /// </summary>
        public Rs232Settings()
        {
            // must constuct with some default valid values in order to
            // calculate the correct checksum, which will be the basis
            // for change detection
            this.Enable = false;
            // Empty rather than null, so a fresh instance takes part in the address hash step and
            // prints an empty target instead of "null".
            this.TargetUnitAddress = string.Empty;
            this.BaudRate = RS232BaudRate.Baud115200;
            this.Parity = RS232ParityCheck.UseNone;
            this.DataBits = RS232DataBits.Use8;
            this.StopBits = RS232StopBits.Use1;
            this.FlowControl = RS232FlowControl.UseNone;
            this.TcpMode = RS232TcpMode.Client;
            this.RS232Destination = RxRS232Destination.TxOnMonitor1;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Indicates whether RS232 virtualization is enabled.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Enable", Description = "Indicates whether RS232 virtualization is enabled.", IsRequired = true)]
        public bool Enable { get; set; }

        /// <summary>
        /// RS232 communication speed.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BaudRate", Description = "RS232 communication speed.", IsRequired = true)]
        [ApiAllowableValues("BaudRate", typeof(RS232BaudRate))]
        public RS232BaudRate BaudRate { get; set; }

        /// <summary>
        /// RS232 parity.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Parity", Description = "RS232 parity.", IsRequired = true)]
        [ApiAllowableValues("Parity", typeof(RS232ParityCheck))]
        public RS232ParityCheck Parity { get; set; }

        /// <summary>
        /// RS232 data bits to use for communication.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DataBits", Description = "RS232 data bits to use for communication.", IsRequired = true)]
        [ApiAllowableValues("DataBits", typeof(RS232DataBits))]
        public RS232DataBits DataBits { get; set; }

        /// <summary>
        /// RS232 stop bits to use for communication.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "StopBits", Description = "RS232 stop bits to use for communication.", IsRequired = true)]
        public RS232StopBits StopBits { get; set; }

        /// <summary>
        /// RS232 flow control.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FlowControl", Description = "RS232 flow control.", IsRequired = true)]
        [ApiAllowableValues("FlowControl", typeof(RS232FlowControl))]
        public RS232FlowControl FlowControl { get; set; }

        /// <summary>
        /// IP address of the other unit to establish communication.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TargetUnitAddress", Description = "IP address of the other unit to establish communication.", IsRequired = true)]
        public string TargetUnitAddress { get; set; }

        /// <summary>
        /// TCP mode.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TcpMode", Description = "TCP mode.", IsRequired = true)]
        [ApiAllowableValues("TcpMode", typeof(RS232TcpMode))]
        public RS232TcpMode TcpMode { get; set; }

        /// <summary>
        /// Destination, in terms of the TX providing the signal to a given monitor on the RX.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "RS232Destination", Description = "Destination, in terms of the TX providing the signal to a given monitor on the RX.", IsRequired = false)]
        [ApiAllowableValues("RS232Destination", typeof(RxRS232Destination))]
        public RxRS232Destination RS232Destination { get; set; }

        #endregion

        #region Public operators

        /// <summary>
        /// Same reference or two nulls are equal, one null is unequal, otherwise the typed Equals
        /// compares field by field.
        /// </summary>
        public static bool operator ==(Rs232Settings left, Rs232Settings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(Rs232Settings left, Rs232Settings right)
        {
            return !(left == right);
        }

        #endregion

        #region Overrides of Object

        /// <summary>
        /// Anything that is not an Rs232Settings becomes null through the as cast and compares
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as Rs232Settings);
        }

        #endregion

        #region Implementation of IEquatable<Rs232Settings>

        public bool Equals(Rs232Settings other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Exact runtime types must match, so a derived settings object never equals a base one
            // with the same values.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // TargetUnitAddress uses string ==, an ordinal, case-sensitive comparison, so two
            // addresses differing only in letter case or surrounding spaces are unequal.
            return this.Enable == other.Enable &&
                   this.TargetUnitAddress == other.TargetUnitAddress &&
                   this.BaudRate == other.BaudRate &&
                   this.Parity == other.Parity &&
                   this.DataBits == other.DataBits &&
                   this.StopBits == other.StopBits &&
                   this.FlowControl == other.FlowControl &&
                   this.TcpMode == other.TcpMode &&
                   this.RS232Destination == other.RS232Destination;
        }

        /// <summary>
        /// Starts at 0 and, for each field in turn, shifts the hash left by two, ORs in the hash
        /// shifted right by 30 and adds the field's hash. Enable is left out, which still agrees
        /// with Equals because equal objects share every hashed field.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;

            // A null address is skipped rather than hashed, leaving the hash at 0 before the baud
            // rate step; an empty string is hashed like any other.
            if (this.TargetUnitAddress != null)
            {
                hash = ((hash << 2) | (hash >> 30)) + this.TargetUnitAddress.GetHashCode();
            }

            hash = ((hash << 2) | (hash >> 30)) + this.BaudRate.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.Parity.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.DataBits.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.StopBits.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.FlowControl.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.TcpMode.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.RS232Destination.GetHashCode();
            return hash;
        }

        #endregion

        #region Overrides of Object

        /// <summary>
        /// Writes one "Label: value" line per property, each ending with a newline, with the target
        /// address second rather than in declaration order.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Enable: ").AppendLine(this.Enable.ToString());
            // A null address prints as the word "null".
            sb.Append("Target IP: ").AppendLine(this.TargetUnitAddress ?? "null");
            sb.Append("Baud: ").AppendLine(this.BaudRate.ToString());
            sb.Append("Parity: ").AppendLine(this.Parity.ToString());
            sb.Append("Data Bits: ").AppendLine(this.DataBits.ToString());
            sb.Append("Stop Bits: ").AppendLine(this.StopBits.ToString());
            sb.Append("Flow Control: ").AppendLine(this.FlowControl.ToString());
            sb.Append("TCP Mode: ").AppendLine(this.TcpMode.ToString());
            sb.Append("Destination: ").AppendLine(this.RS232Destination.ToString());
            return sb.ToString();
        }

        #endregion

        #region Implementation of IDeepCloneable

        /// <summary>
        /// Creates a deep copy of this RS232 electrical settings structure.
        /// </summary>
        /// <returns>A new instance of RS232 electrical settings structure.</returns>
        public virtual object DeepClone()
        {
            // The new instance first gets constructor defaults, which the overload then overwrites
            // with this object's values.
            return this.DeepClone(new Rs232Settings());
        }

        /// <summary>
        /// Copies all of the properties of this RS232 electrical settings strucutre into new instance.
        /// </summary>
        /// <param name="obj">This instance.</param>
        /// <returns>A new instance of RS232 electrical settings strucutre.</returns>
        protected Rs232Settings DeepClone(Rs232Settings obj)
        {
            // Protected, so only this class and derived classes can call it, passing an instance
            // to fill; a null instance returns null instead of throwing.
            if (obj == null)
            {
                return null;
            }

            // Copies every property; the address string reference is shared, and since .NET
            // strings cannot change, the clone still stays independent.
            obj.Enable = this.Enable;
            obj.TargetUnitAddress = this.TargetUnitAddress;
            obj.BaudRate = this.BaudRate;
            obj.Parity = this.Parity;
            obj.DataBits = this.DataBits;
            obj.StopBits = this.StopBits;
            obj.FlowControl = this.FlowControl;
            obj.TcpMode = this.TcpMode;
            obj.RS232Destination = this.RS232Destination;
            return obj;
        }

        #endregion
    }
}
