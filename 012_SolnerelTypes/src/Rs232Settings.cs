/*
 * Describes the serial-port settings of a unit. By default the settings are disabled, with 115200
 * baud, 8 data bits, no parity, one stop bit, no flow control, client TCP mode and an empty target
 * address. Equals compares all nine settings, and GetHashCode mixes the same fields, skipping only
 * a null address, so equal settings hash alike. Cloning is split in two: the virtual DeepClone
 * creates a new instance and hands it to the protected DeepClone, which copies every setting into
 * whatever instance it is given.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text;
using ServiceStack;

namespace Solnerel.Types
{
    [DataContract]
    [Api(Description = "RS232 settings of a unit.")]
    public class Rs232Settings : IEquatable<Rs232Settings>, IDeepCloneable
    {
        #region Public Instance Constructors

        /// <summary>
        /// Sets every property explicitly, so a new instance already holds a complete configuration
        /// and equals any other freshly built one.
        /// </summary>
        public Rs232Settings()
        {
            Enable = false;
            // Starts as an empty string rather than null; ToString and GetHashCode still handle a
            // null address assigned later.
            TargetUnitAddress = string.Empty;
            BaudRate = RS232BaudRate.Baud115200;
            Parity = RS232ParityCheck.UseNone;
            DataBits = RS232DataBits.Use8;
            StopBits = RS232StopBits.Use1;
            FlowControl = RS232FlowControl.UseNone;
            TcpMode = RS232TcpMode.Client;
            RS232Destination = RxRS232Destination.TxOnMonitor1;
        }

        #endregion

        #region Public Instance Properties

        [DataMember]
        [ApiMember(Name = "Enable", Description = "Indicates whether RS232 virtualization is enabled.",
            IsRequired = true)]
        public bool Enable { get; set; }

        [DataMember]
        [ApiMember(Name = "BaudRate", Description = "RS232 communication speed.", IsRequired = true)]
        [ApiAllowableValues("BaudRate", typeof(RS232BaudRate))]
        public RS232BaudRate BaudRate { get; set; }

        [DataMember]
        [ApiMember(Name = "Parity", Description = "RS232 parity.", IsRequired = true)]
        [ApiAllowableValues("Parity", typeof(RS232ParityCheck))]
        public RS232ParityCheck Parity { get; set; }

        [DataMember]
        [ApiMember(Name = "DataBits", Description = "RS232 data bits to use for communication.", IsRequired = true)]
        [ApiAllowableValues("DataBits", typeof(RS232DataBits))]
        public RS232DataBits DataBits { get; set; }

        [DataMember]
        [ApiMember(Name = "StopBits", Description = "RS232 stop bits to use for communication.", IsRequired = true)]
        public RS232StopBits StopBits { get; set; }

        [DataMember]
        [ApiMember(Name = "FlowControl", Description = "RS232 flow control.", IsRequired = true)]
        [ApiAllowableValues("FlowControl", typeof(RS232FlowControl))]
        public RS232FlowControl FlowControl { get; set; }

        [DataMember]
        [ApiMember(Name = "TargetUnitAddress",
            Description = "IP address of the other unit to establish communication.", IsRequired = true)]
        public string TargetUnitAddress { get; set; }

        [DataMember]
        [ApiMember(Name = "TcpMode", Description = "TCP mode.", IsRequired = true)]
        [ApiAllowableValues("TcpMode", typeof(RS232TcpMode))]
        public RS232TcpMode TcpMode { get; set; }

        /// <summary>
        /// Marked as optional for serialization, unlike the other settings.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "RS232Destination", Description = "Destination, in terms of the TX providing the signal to a given monitor on the RX.", IsRequired = false)]
        [ApiAllowableValues("RS232Destination", typeof(RxRS232Destination))]
        public RxRS232Destination RS232Destination { get; set; }

        #endregion

        #region Operators

        [SuppressMessage(
            "Microsoft.Usage",
            "CA2225:OperatorOverloadsHaveNamedAlternates",
            Justification = "Equality overrides named correctly")]
        public static bool operator ==(Rs232Settings left, Rs232Settings right)
        {
            // The same reference, or two nulls, is equal without reaching Equals.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Only one side can be null here, which makes the pair unequal.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        [SuppressMessage(
            "Microsoft.Usage",
            "CA2225:OperatorOverloadsHaveNamedAlternates",
            Justification = "Equality overrides named correctly")]
        public static bool operator !=(Rs232Settings left, Rs232Settings right)
        {
            return !(left == right);
        }

        #endregion

        #region Public Instance Methods

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as Rs232Settings);
        }

        /// <inheritdoc />
        public bool Equals(Rs232Settings other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // An exact runtime type check, so a derived settings object never equals a plain
            // Rs232Settings holding the same values.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // TargetUnitAddress uses string ==, which compares the text rather than the
            // references, so two separately built but identical addresses match.
            return Enable == other.Enable &&
                TargetUnitAddress == other.TargetUnitAddress &&
                BaudRate == other.BaudRate &&
                Parity == other.Parity &&
                DataBits == other.DataBits &&
                StopBits == other.StopBits &&
                FlowControl == other.FlowControl &&
                TcpMode == other.TcpMode &&
                RS232Destination == other.RS232Destination;
        }

        /// <inheritdoc />
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2303:DoNotHardcodeLocaleSpecificStrings",
            MessageId = "1",
            Justification = "Solnerel.Types is supposed to be language agnostic")]
        public override int GetHashCode()
        {
            // Starts from Enable, then folds in each further field by shifting the running hash
            // left two bits, OR-ing in its value shifted right 30 bits and adding that field's
            // hash.
            int hash = Enable.GetHashCode();

            // A null address is skipped rather than calling GetHashCode on null; two null
            // addresses still hash alike, which matches Equals.
            if (TargetUnitAddress != null)
            {
                hash = (hash << 2 | hash >> 30) + TargetUnitAddress.GetHashCode();
            }

            // The shift also runs when the address was skipped, so only the address term is
            // missing from the result.
            hash = (hash << 2 | hash >> 30) + BaudRate.GetHashCode();
            hash = (hash << 2 | hash >> 30) + Parity.GetHashCode();
            hash = (hash << 2 | hash >> 30) + DataBits.GetHashCode();
            hash = (hash << 2 | hash >> 30) + StopBits.GetHashCode();
            hash = (hash << 2 | hash >> 30) + FlowControl.GetHashCode();
            hash = (hash << 2 | hash >> 30) + TcpMode.GetHashCode();
            hash = (hash << 2 | hash >> 30) + RS232Destination.GetHashCode();

            return hash;
        }

        /// <inheritdoc />
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2303:DoNotHardcodeLocaleSpecificStrings",
            MessageId = "1",
            Justification = "Solnerel.Types is supposed to be language agnostic")]
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each setting goes on its own labelled line. AppendLine also ends the last line, so
            // the returned text finishes with a line break.
            sb.Append("Enable: ").AppendLine(Enable.ToString());
            // Writes the word null for a missing address instead of leaving the value blank.
            sb.Append("Target IP: ").AppendLine(TargetUnitAddress != null ? TargetUnitAddress : "null");
            sb.Append("Baud: ").AppendLine(BaudRate.ToString());
            sb.Append("Parity: ").AppendLine(Parity.ToString());
            sb.Append("Data Bits: ").AppendLine(DataBits.ToString());
            sb.Append("Stop Bits: ").AppendLine(StopBits.ToString());
            sb.Append("Flow Control: ").AppendLine(FlowControl.ToString());
            sb.Append("TCP Mode: ").AppendLine(TcpMode.ToString());
            sb.Append("Destination: ").AppendLine(RS232Destination.ToString());

            return sb.ToString();
        }

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            // Builds a fresh Rs232Settings and lets the protected overload copy every setting into
            // it.
            return DeepClone(new Rs232Settings());
        }

        /// <summary>
        /// Derived classes must use this API to deep clone this type
        /// </summary>
        /// <param name="obj">Object being deep cloned</param>
        /// <returns></returns>
        protected Rs232Settings DeepClone(Rs232Settings obj)
        {
            // A null target yields null instead of throwing, so callers have to check what comes
            // back.
            if (obj == null)
            {
                return null;
            }

            obj.Enable = Enable;
            // The address string is assigned by reference; strings are immutable, so the clone's
            // text cannot change through this object.
            obj.TargetUnitAddress = TargetUnitAddress;
            obj.BaudRate = BaudRate;
            obj.Parity = Parity;
            obj.DataBits = DataBits;
            obj.StopBits = StopBits;
            obj.FlowControl = FlowControl;
            obj.TcpMode = TcpMode;
            obj.RS232Destination = RS232Destination;
            // Returns the same instance it was given, now holding this object's settings.
            return obj;
        }
        #endregion
    }
}
