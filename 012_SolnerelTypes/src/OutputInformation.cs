using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Information about an output port.
    /// </summary>
    [DataContract]
    [Api(Description = "Information about an output port.")]
    public class OutputInformation : IEquatable<OutputInformation>, IDeepCloneable
    {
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
        /// Information about the audio portion of this output. Relevant only if the AVSupport property value includes audio.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Audio", Description = "Information about the audio portion of this output. Relevant only if the AVSupport property value includes audio.", IsRequired = true)]
        public AudioOutputInformation Audio { get;  set; }

        /// <summary>
        /// Information about the video portion of this output. Relevant only if the AVSupport property value includes video.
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

        /// <summary>
        /// Operator ==.
        /// </summary>
        /// <param name="left">left operand</param>
        /// <param name="right">right operand</param>
        /// <returns></returns>
        public static bool operator ==(OutputInformation left, OutputInformation right)
        {
            // The same reference, including both sides null, is equal without reading members.
            if (ReferenceEquals(left, right))
                return true;

            // The casts to object keep this check from calling this operator again.
            if (((object)left == null) || ((object)right == null))
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Operator !=.
        /// </summary>
        /// <param name="left">left operand</param>
        /// <param name="right">right operand</param>
        /// <returns></returns>
        public static bool operator !=(OutputInformation left, OutputInformation right)
        {
            // Defined through == so both operators stay consistent.
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified Object, is equal to this instance.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // An argument of another type becomes null through the as cast and so compares
            // unequal.
            return Equals(obj as OutputInformation);
        }

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="other">other object</param>
        /// <returns></returns>
        public bool Equals(OutputInformation other)
        {
            if ((object)other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The exact runtime type must match, so a subclass never equals a base instance.
            if (GetType() != other.GetType())
                return false;

            bool result = PortIndex == other.PortIndex
                       && AVSupport == other.AVSupport
                       && IsConnected == other.IsConnected;

            // Video is compared only when AVSupport has the video flag. Otherwise its contents are
            // ignored, as the property docs say.
            if (result && AVSupport.HasFlag(AVCombination.Video))
                result = Video == other.Video;

            // Audio is compared only when AVSupport has the audio flag.
            if (result && AVSupport.HasFlag(AVCombination.Audio))
                result = Audio == other.Audio;

            return result;
        }

        /// <summary>
        /// GetHashCode.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Each step rotates left by 2 bits and adds the next field. Audio and Video count only
            // under their flags, matching Equals.
            int result = PortIndex.GetHashCode();
            result = (result << 2) | (result >> (32 - 2)); result += AVSupport.GetHashCode();
            result = (result << 2) | (result >> (32 - 2)); result += IsConnected.GetHashCode();
            result = (result << 2) | (result >> (32 - 2)); result += AVSupport.HasFlag(AVCombination.Audio) ? Audio?.GetHashCode() ?? 0 : 0;
            result = (result << 2) | (result >> (32 - 2)); result += AVSupport.HasFlag(AVCombination.Video) ? Video?.GetHashCode() ?? 0 : 0;

            return result;
        }

        /// <summary>
        /// DeepClone.
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            // Unlike InputInformation, a new instance has the default AVSupport and IsConnected
            // false, but the overload copies over both.
            return DeepClone(new OutputInformation());
        }

        /// <summary>
        /// DeepClone.
        /// </summary>
        /// <param name="obj">Object to deep clone</param>
        /// <returns></returns>
        public OutputInformation DeepClone(OutputInformation obj)
        {
            obj.PortIndex = PortIndex;
            obj.AVSupport = AVSupport;
            obj.IsConnected = IsConnected;
            // Null sub-objects stay null. Others are cloned, not shared.
            obj.Audio = Audio?.DeepClone() as AudioOutputInformation;
            obj.Video = Video?.DeepClone() as VideoOutputInformation;
            return obj;
        }

        /// <summary>
        /// Converts this instance to a printable string.
        /// </summary>
        /// <returns>A printable string</returns>
        public override string ToString()
        {
            // The EDID bytes appear as continuous hex with the dashes removed. A null Video or
            // EDID prints an empty value. The other audio and video details are not printed.
            return $"{nameof(PortIndex)}={PortIndex}, {nameof(AVSupport)}={AVSupport}, "
                + $"{nameof(IsConnected)}={IsConnected}, {nameof(VideoOutputInformation.Edid)}={BitConverter.ToString(Video?.Edid ?? new byte[0]).Replace("-", string.Empty)}";
        }
    }
}
