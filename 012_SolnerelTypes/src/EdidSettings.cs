/*
 * Pairs a fixed-EDID flag with an EDID record, and gives the pair value equality, a matching hash
 * and a text form. Equality and hashing delegate to EdidInformation's own operator and hash. As a
 * result, two settings match only when the flag agrees and both records compare equal field by
 * field, raw bytes included.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

using ServiceStack;

using Solnerel.Types.FrameworkHelper;

namespace Solnerel.Types {
    /// <summary>
    /// Information about the EDID of a Display device.
    /// </summary>
    [DataContract]
    [Api(Description = "Settings of the EDID of a monitor.")]
    public partial class EdidSettings: IEquatable<EdidSettings> {
        /// <summary>
        /// Initialize a new instance of <see cref="EdidSettings"/>.
        /// </summary>
        public EdidSettings() { }

        /// <summary>
        /// Whether the <see cref="Information"/> passed represent a fixed EDID.
        /// </summary>
        /// <example>&lt;Settings&gt;
        /// &lt;IsFixed&gt;true&lt;/IsFixed&gt;
        /// &lt;/Settings&gt;</example>
        [DataMember]
        [ApiMember(Name = "IsFixed", Description = "Indicates whether the EDID passed is fixed.", IsRequired = true)]
        public bool IsFixed { get; set; }

        /// <summary>
        /// The EDID information.
        /// </summary>
        /// <example>&lt;Settings&gt;
        /// &lt;Information&gt;
        /// &lt;Manufacturer&gt;TPV&lt;/Manufacturer&gt;
        /// &lt;Model&gt;G27KW&lt;/Model&gt;
        /// &lt;SerialNumber&gt;1234ABCD&lt;/SerialNumber&gt;
        /// &lt;Edid&gt;
        /// &lt;Edid0&gt;0&lt;/Edid0&gt;
        /// &lt;Edid1&gt;198&lt;/Edid1&gt;
        /// &lt;/Edid&gt;
        /// &lt;RecommendedMode&gt;
        /// &lt;Horizontal&gt;1080&lt;/Horizontal&gt;
        /// &lt;Vertical&gt;2160&lt;/Vertical&gt;
        /// &lt;PixelClock&gt;30000&lt;/PixelClock&gt;
        /// &lt;Type&gt;1&lt;/Type&gt;
        /// &lt;/RecommendedMode&gt;
        /// &lt;/Information&gt;
        /// &lt;/Settings&gt;</example>
        [DataMember]
        [ApiMember(Name = "Information", Description = "Information about the EDID of the monitor.", IsRequired = true)]
        public EdidInformation Information { get; set; }

        /// <summary>
        /// The reference check comes first, so two nulls are equal and Equals is never called on a
        /// null left operand. Otherwise the instance Equals decides.
        /// </summary>
        public static bool operator ==(EdidSettings left, EdidSettings right) {
            if (ReferenceEquals(left, right)) {
                return true; // both null or same instance
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) {
                return false;
            }

            return left.Equals(right);
        }


        public static bool operator !=(EdidSettings left, EdidSettings right) {
            return !(left == right);
        }


        public override bool Equals(object obj) {
            return Equals(obj as EdidSettings);
        }


        public bool Equals(EdidSettings other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // The runtime types must match exactly, so a derived instance never equals a base
            // instance and the comparison stays symmetric.
            if (GetType() != other.GetType()) {
                return false;
            }

            // Information is compared through EdidInformation's == operator, so two null records
            // are equal and a null record never equals a non-null one.
            return
                this.IsFixed == other.IsFixed &&
                this.Information == other.Information;
        }


        public override int GetHashCode() {
            var hash = this.IsFixed.GetHashCode();
            // The running hash is shifted left by 2 and OR-ed with itself shifted right by 30,
            // then the next field is added, and a null Information adds 0. For example, IsFixed
            // true hashes to 1, which becomes 4, and with a null Information the result is 4.
            hash = (hash << 2 | hash >> 30) + (this.Information?.GetHashCode() ?? 0);
            return hash;
        }


        public override string ToString() {
            var builder = new StringBuilder();
            builder.AppendLine($"{nameof(this.IsFixed)} = {this.IsFixed}");
            // The doubled braces print literal braces around the nested record's multi-line text,
            // and a null record prints as "null".
            builder.AppendLine($"{nameof(this.Information)} = {{{this.Information?.ToString() ?? "null"}}}");
            return builder.ToString();
        }
    }
}
