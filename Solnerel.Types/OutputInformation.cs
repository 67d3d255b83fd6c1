/*
 * Describes one output port and gives it value semantics. Equality and hashing always compare port
 * index, signal types and connection state, and look at the audio or video details only when the
 * AVSupport flags say that part applies. The == operator and Equals(object) route through the
 * typed Equals, and GetHashCode follows the same flag rules so equal ports hash alike. DeepClone
 * copies the nested audio and video objects through their own DeepClone, and ToString prints the
 * port with the video Edid bytes as hex.
 */
namespace Solnerel.Types
{
    using System;
    using System.Runtime.Serialization;
    using ServiceStack;

    /// <summary>
    /// Information about an output port.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("Information about an output port.")]
    public class OutputInformation : IEquatable<OutputInformation>, IDeepCloneable
    {
        #region Constructors

        public OutputInformation()
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Index (0-based) of the output port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PortIndex", Description = "Index (0-based) of the output port.", IsRequired = true)]
        public int PortIndex { get; set; }

        /// <summary>
        /// Types of signals this output supports.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "AVSupport", Description = "Types of signals this output supports.", IsRequired = true)]
        [ApiAllowableValues("AVSupport", typeof(AVCombination))]
        public AVCombination AVSupport { get; set; }

        /// <summary>
        /// Information about the audio portion of this output. Relevant only if the <see cref="AVSupport"/> property value includes audio.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Audio", Description = "Information about the audio portion of this output. Relevant only if the AVSupport property value includes audio.", IsRequired = true)]
        public AudioOutputInformation Audio { get; set; }

        /// <summary>
        /// Information about the video portion of this output. Relevant only if the <see cref="AVSupport"/> property value includes video.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Video", Description = "Information about the video portion of this output. Relevant only if the AVSupport property value includes video.", IsRequired = true)]
        public VideoOutputInformation Video { get; set; }

        /// <summary>
        /// Indicates whether the output is connected.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "IsConnected", Description = "Indicates whether the output is connected.", IsRequired = false)]
        public bool IsConnected { get; set; }

        #endregion

        #region Public operators

        /// <summary>
        /// Two references to the same object, including two nulls, are equal; a single null is
        /// unequal; otherwise the typed Equals decides.
        /// </summary>
        public static bool operator ==(OutputInformation left, OutputInformation right)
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

        public static bool operator !=(OutputInformation left, OutputInformation right)
        {
            return !(left == right);
        }

        #endregion

        #region Overrides of Object

        /// <summary>
        /// A null or an object of another type becomes null through the as cast and so compares
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as OutputInformation);
        }

        #endregion

        #region Implementation of IEquatable<OutputInformation>

        public bool Equals(OutputInformation other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Exact runtime types must match, so an instance of a derived class never equals a
            // base instance with the same values.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            bool equal = this.PortIndex == other.PortIndex && this.AVSupport == other.AVSupport && this.IsConnected == other.IsConnected;
            // Audio and Video are compared with their own == operators only when the matching
            // AVSupport flag is set, so ports that differ only in an unused part still count as
            // equal.
            if (equal && this.AVSupport.HasFlag(AVCombination.Video))
            {
                equal = this.Video == other.Video;
            }

            if (equal && this.AVSupport.HasFlag(AVCombination.Audio))
            {
                equal = this.Audio == other.Audio;
            }

            return equal;
        }

        /// <summary>
        /// Each step shifts the running hash left by two, ORs in the hash shifted right by 30, then
        /// adds the next field; with PortIndex 1, AVSupport at its zero value, IsConnected false
        /// and no Audio or Video, the hash goes 1, 4, 16, 64, 256.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = this.PortIndex.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.AVSupport.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.IsConnected.GetHashCode();
            // Audio and Video contribute only under their flags, matching Equals, so equal ports
            // hash alike; a null part counts as 0.
            hash = ((hash << 2) | (hash >> 30)) + (this.AVSupport.HasFlag(AVCombination.Audio) ? (this.Audio?.GetHashCode() ?? 0) : 0);
            hash = ((hash << 2) | (hash >> 30)) + (this.AVSupport.HasFlag(AVCombination.Video) ? (this.Video?.GetHashCode() ?? 0) : 0);
            return hash;
        }

        #endregion

        #region Implementation of IDeepCloneable

        /// <summary>
        /// Virtual, so derived classes can override it; this version fills a fresh
        /// OutputInformation through the overload below.
        /// </summary>
        public virtual object DeepClone()
        {
            return this.DeepClone(new OutputInformation());
        }

        /// <summary>
        /// Fills the supplied instance and returns it; obj must not be null. Audio and Video are
        /// cloned whether or not their flag is set, and a null part stays null.
        /// </summary>
        public OutputInformation DeepClone(OutputInformation obj)
        {
            obj.PortIndex = this.PortIndex;
            obj.AVSupport = this.AVSupport;
            obj.IsConnected = this.IsConnected;
            obj.Audio = this.Audio?.DeepClone() as AudioOutputInformation;
            obj.Video = this.Video?.DeepClone() as VideoOutputInformation;
            return obj;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Prints index, signal types and connection state, then the Video Edid bytes as unbroken
        /// hex, e.g. bytes 0x00 and 0xFF give "Edid=00FF"; a null Video or Edid gives "Edid=".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}={1}, {2}={3}, ", nameof(PortIndex), PortIndex, nameof(AVSupport), AVSupport) +
                   string.Format("{0}={1}, ", nameof(IsConnected), IsConnected) +
                   "Edid=" + BitConverter.ToString(this.Video?.Edid ?? new byte[0]).Replace("-", string.Empty);
        }

        #endregion
    }
}
