using System;
using System.Runtime.Serialization;

using ServiceStack;

using Solnerel.Types.FrameworkHelper;

namespace Solnerel.Types {
    /// <summary>
    /// EDID information about a transmitter input.
    /// </summary>
    [DataContract]
    [Api(Description = "EDID information about a transmitter input.")]
    public partial class TxEdidInformation: IEquatable<TxEdidInformation>, IDeepCloneable {
        /// <summary>
        /// Whether the <see cref="FrameworkHelper.IDDCBuffer"/> has been modified due to a changed "fixed EDID" setting.
        /// </summary>
        /// <example>&lt;State&gt;
        /// &lt;IsFixed&gt;false&lt;/IsFixed&gt;
        /// &lt;/State&gt;</example>
        [DataMember]
        [ApiMember(Name = "IsFixed", Description = "Indicates whether the EDID is fixed.", IsRequired = true)]
        public bool IsFixed { get; set; }

        /// <summary>
        /// Whether the <see cref="FrameworkHelper.IDDCBuffer"/> represents a buffer being a monitor EDID
        /// or it is an "empty" buffer.
        /// </summary>
        /// <example>&lt;State&gt;
        /// &lt;IsMonitorPresent&gt;false&lt;/IsMonitorPresent&gt;
        /// &lt;/State&gt;</example>
        [DataMember]
        [ApiMember(Name = "IsMonitorPresent", Description = "Indicates whether the fixed EDID has a valid buffer or is empty.", IsRequired = true)]
        public bool IsMonitorPresent { get; set; }

        /// <summary>
        /// Manufacturer code of the display.
        /// <example>&lt;State&gt;
        /// &lt;Manufacturer&gt;TPV&lt;/Manufacturer&gt;
        /// &lt;/State&gt;</example>
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "Manufacturer", Description = "Manufacturer of the monitor.", IsRequired = false)]
        public string Manufacturer { get; set; } = string.Empty;

        /// <summary>
        /// Model of the display.
        /// <example>&lt;State&gt;
        /// &lt;Model&gt;G27KW&lt;/Model&gt;
        /// &lt;/State&gt;</example>
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "Model", Description = "Model of the monitor.", IsRequired = false)]
        public string Model { get; set; } = string.Empty;

        /// <summary>
        /// The serial number of the display.
        /// <example>&lt;State&gt;
        /// &lt;SerialNumber&gt;1234ABCD&lt;/SerialNumber&gt;
        /// &lt;/State&gt;</example>
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "SerialNumber", Description = "Serial number of the monitor.", IsRequired = false)]
        public string SerialNumber { get; set; } = string.Empty;

        /// <summary>
        /// A default recommended/preferable <see cref="VideoMode"/> for the display EDID.
        /// <example>&lt;State&gt;
        /// &lt;RecommendedMode&gt;
        /// &lt;Horizontal&gt;1080&lt;/Horizontal&gt;
        /// &lt;Vertical&gt;2160&lt;/Vertical&gt;
        /// &lt;PixelClock&gt;30000&lt;/PixelClock&gt;
        /// &lt;Type&gt;1&lt;/Type&gt;
        /// &lt;/RecommendedMode&gt;
        /// &lt;/State&gt;</example>
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "RecommendedMode", Description = "Recommended video mode of the monitor.", IsRequired = false)]
        public VideoMode RecommendedMode { get; set; }

        /// <summary>
        /// Initialize a new instance of <see cref="TxEdidInformation"/>.
        /// </summary>
        public TxEdidInformation() {
        }

        /// <summary>
        /// Reference checks first, so that two nulls are equal and a single null is unequal without
        /// calling Equals.
        /// </summary>
        public static bool operator ==(TxEdidInformation left, TxEdidInformation right) {
            if (ReferenceEquals(left, right)) {
                return true; // both null or same instance
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) {
                return false;
            }

            return left.Equals(right);
        }


        public static bool operator !=(TxEdidInformation left, TxEdidInformation right) {
            return !(left == right);
        }


        public override bool Equals(object obj) {
            return Equals(obj as TxEdidInformation);
        }


        public bool Equals(TxEdidInformation other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // Exact runtime type must match, so subclasses never compare equal to this type.
            if (GetType() != other.GetType()) {
                return false;
            }

            // All six members take part. RecommendedMode uses VideoMode's == operator, and the
            // strings use ordinal equality.
            return
                this.IsFixed == other.IsFixed &&
                this.IsMonitorPresent == other.IsMonitorPresent &&
                this.Manufacturer == other.Manufacturer &&
                this.Model == other.Model &&
                this.SerialNumber == other.SerialNumber &&
                this.RecommendedMode == other.RecommendedMode;
        }


        /// <summary>
        /// The fields are hashed in the same order as Equals, each step rotating left by 2 and
        /// adding. Null strings and a null mode contribute 0.
        /// </summary>
        public override int GetHashCode() {
            var hash = this.IsFixed.GetHashCode();
            hash = (hash << 2 | hash >> 30) + this.IsMonitorPresent.GetHashCode();
            hash = (hash << 2 | hash >> 30) + (this.Manufacturer?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (this.Model?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (this.SerialNumber?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (this.RecommendedMode?.GetHashCode() ?? 0);
            return hash;
        }


        /// <summary>
        /// The text is one line ending in a trailing ", ". A null RecommendedMode renders as empty
        /// text.
        /// </summary>
        public override string ToString() {
            return
                $"{nameof(this.IsFixed)} = {this.IsFixed}, " +
                $"{nameof(this.IsMonitorPresent)} = {this.IsMonitorPresent}, " +
                $"Manufacturer = {this.Manufacturer}, Model = {this.Model}, SerialNumber = {this.SerialNumber}, " +
                $"{nameof(this.RecommendedMode)} = {this.RecommendedMode}, ";
        }
    }
}
