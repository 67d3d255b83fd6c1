using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using ServiceStack;

using Solnerel.Types.FrameworkHelper;

namespace Solnerel.Types {
    /// <summary>
    /// Information about the EDID of a Display device.
    /// </summary>
    [DataContract]
    public partial class EdidInformation : IEquatable<EdidInformation> {
        /// <summary>
        /// Manufacturer code of the display.
        /// <example>&lt;Information&gt;
        /// &lt;Manufacturer&gt;TPV&lt;/Manufacturer&gt;
        /// &lt;/Information&gt;</example>
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Manufacturer", Description = "Manufacturer of the monitor.", IsRequired = true)]
        public string Manufacturer { get; set; } = string.Empty;

        /// <summary>
        /// Model of the display.
        /// <example>&lt;Information&gt;
        /// &lt;Model&gt;G27KW&lt;/Model&gt;
        /// &lt;/Information&gt;</example>
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Model", Description = "Model of the monitor.", IsRequired = true)]
        public string Model { get; set; } = string.Empty;

        /// <summary>
        /// The serial number of the display.
        /// <example>&lt;Information&gt;
        /// &lt;SerialNumber&gt;1234ABCD&lt;/SerialNumber&gt;
        /// &lt;/Information&gt;</example>
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SerialNumber", Description = "Serial number of the monitor.", IsRequired = true)]
        public string SerialNumber { get; set; } = string.Empty;

        /// <summary>
        /// Initialize a new instance of <see cref="EdidInformation"/>.
        /// </summary>
        /// <param name="edid">Nonempty byte array representing the EDID to use. If <c>null</c> or 0 length buffer
        /// is provided an empty EDID will be used (<see cref="EmptyEDID"/>).</param>
        /// <remarks>This class makes a copy of the <paramref name="edid"/> array making it safe to reuse the array
        /// in the caller code after that.</remarks>
        public EdidInformation(byte[] edid) {
            // A null or zero-length buffer is replaced by the shared EmptyEDID, so Edid is never
            // null or empty after construction.
            if (edid == null || edid.Length == 0) {
                edid = EmptyEDID;
            }

            // In any case make a copy of the array of bytes provided as edid: this protects other EdidInformation
            // instances with same initial buffer from changes in the array elements.
            Edid = new byte[edid.Length];
            // Copying also keeps the shared EmptyEDID array out of this instance, so writing into
            // Edid cannot alter the static default.
            edid.CopyTo(Edid, 0);
        }

        /// <summary>
        /// Byte array that is the raw EDID.
        /// <example>&lt;Information&gt;
        /// &lt;Edid&gt;
        /// &lt;Edid0&gt;0&lt;/Edid0&gt;
        /// &lt;Edid1&gt;198&lt;/Edid1&gt;
        /// &lt;/Edid&gt;
        /// &lt;/Information&gt;</example>
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Edid", Description = "Array of bytes representing the EDID.", AllowMultiple = true, IsRequired = true)]
        public byte[] Edid { get; private set; }

        /// <summary>
        /// A default recommended/preferable <see cref="VideoMode"/> for the display EDID.
        /// <example>&lt;Information&gt;
        /// &lt;RecommendedMode&gt;
        /// &lt;Horizontal&gt;1080&lt;/Horizontal&gt;
        /// &lt;Vertical&gt;2160&lt;/Vertical&gt;
        /// &lt;PixelClock&gt;30000&lt;/PixelClock&gt;
        /// &lt;Type&gt;1&lt;/Type&gt;
        /// &lt;/RecommendedMode&gt;
        /// &lt;/Information&gt;</example>
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RecommendedMode", Description = "Recommended video mode of the monitor.", IsRequired = true)]
        public VideoMode RecommendedMode { get; set; }

        /// <summary>
        /// A flag that indicates whether the <see cref="Edid"/> passed informs audio is present on the display.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "IsAudioPresent", Description = "Indicates whether the audio is present in the monitor EDID.", IsRequired = false)]
        public bool IsAudioPresent { get; set; }

        /// <summary>
        /// An immutable EDID that represents an empty buffer.
        /// </summary>
        /// <remarks>
        /// The buffer represented is a 256 byte array with all its bytes having set 0 value.
        ///  <example>&lt;Information&gt;
        /// &lt;Edid&gt;
        /// &lt;Edid0&gt;0&lt;/Edid0&gt;
        /// &lt;Edid1&gt;0&lt;/Edid1&gt;
        /// &lt;/Edid&gt;
        /// &lt;/Information&gt;</example>
        /// </remarks>
        public static byte[] EmptyEDID {
            // The property has no setter, but the array it returns can still be written to; the
            // constructor copies it, which keeps instances independent of it.
            get;
        } = new byte[256];

        /// <summary>
        /// Reference checks come first so two nulls compare equal and a single null never reaches
        /// Equals on a null receiver.
        /// </summary>
        public static bool operator ==(EdidInformation left, EdidInformation right) {
            if (ReferenceEquals(left, right)) {
                return true; // both null or same instance
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) {
                return false;
            }

            return left.Equals(right);
        }


        public static bool operator !=(EdidInformation left, EdidInformation right) {
            return !(left == right);
        }


        /// <summary>
        /// A non-EdidInformation argument becomes null through "as" and so compares unequal.
        /// </summary>
        public override bool Equals(object obj) {
            return Equals(obj as EdidInformation);
        }


        public bool Equals(EdidInformation other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // Exact runtime types must match, so a derived instance never equals a base one even
            // with identical fields.
            if (GetType() != other.GetType()) {
                return false;
            }

            // RecommendedMode goes through its == operator. The final term requires both Edid
            // arrays to be null or both to be non-null before their contents are compared.
            var retVal =
                this.Manufacturer == other.Manufacturer &&
                this.Model == other.Model &&
                this.SerialNumber == other.SerialNumber &&
                this.RecommendedMode == other.RecommendedMode &&
                this.IsAudioPresent == other.IsAudioPresent &&
                this.Edid == null == (other.Edid == null);

            // Byte contents are compared, not references, so two separate copies of the same EDID
            // are equal.
            if (retVal && this.Edid != null) {
                retVal = this.Edid.SequenceEqual(other.Edid);
            }

            return retVal;
        }


        /// <summary>
        /// Each step rotates the hash left by 2 bits and adds the next field. For example, 1
        /// becomes 4 before the add, and bit 31 wraps into bit 0. The fields and their order match
        /// what Equals compares, so equal objects give equal hashes.
        /// </summary>
        public override int GetHashCode() {
            var hash = this.Manufacturer?.GetHashCode() ?? 0;
            hash = (hash << 2 | hash >> 30) + (this.Model?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (this.SerialNumber?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (this.RecommendedMode?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (this.IsAudioPresent).GetHashCode();
            if (this.Edid != null) {
                // Every byte is mixed in, so a 256-byte EDID costs 256 rotations per call.
                foreach (var b in this.Edid) {
                    hash = (hash << 2 | hash >> 30) + b.GetHashCode();
                }
            }
            return hash;
        }


        public override string ToString() {
            var builder = new StringBuilder();
            builder.AppendLine($"Manufacturer = {this.Manufacturer}");
            builder.AppendLine($"Model = {this.Model}");
            builder.AppendLine($"SerialNumber = {this.SerialNumber}");
            builder.AppendLine($"{nameof(this.RecommendedMode)} = {this.RecommendedMode}");
            // BitConverter renders the bytes as dash-separated hex pairs, such as "00-C6-...", so
            // the full buffer appears in the text.
            builder.AppendLine($"Edid = {(this.Edid != null ? BitConverter.ToString(this.Edid) : "null")}");
            builder.AppendLine($"{nameof(IsAudioPresent)} = {this.IsAudioPresent}");
            return builder.ToString();
        }
    }
}
