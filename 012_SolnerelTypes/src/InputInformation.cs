using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Information about an input port.
    /// </summary>
    [DataContract]
    [Api(Description = "Information about an input port.")]
    public class InputInformation : IEquatable<InputInformation>, IDeepCloneable
    {
        /// <summary>
        /// Index (0-based) of the input port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Index (0-based) of the input port.", Description = "PortIndex", IsRequired = true)]
        public int PortIndex { get; set; }

        /// <summary>
        /// Types of signals this input supports.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "AVSupport", Description = "Types of signals this input supports.", IsRequired = true)]
        [ApiAllowableValues("AVSupport", typeof(AVCombination))]
        public AVCombination AVSupport { get; set; } = AVCombination.AudioAndVideo;

        /// <summary>
        /// Information about the audio signal of this input port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Audio", Description = "Information about the audio signal of this input port.", IsRequired = true)]
        public AudioInputInformation Audio { get; set; }

        /// <summary>
        /// Information about the video signal of this input port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Video", Description = "Information about the video signal of this input port.", IsRequired = true)]
        public VideoInputInformation Video { get; set; }

        /// <summary>
        /// Indicates whether a cable is connected at the input.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "IsConnected", Description = "Indicates whether a cable is connected at the input.", IsRequired = false)]
        public bool IsConnected { get; set; } = true;

        /// <summary>
        /// Operator ==.
        /// </summary>
        /// <param name="left">left operand</param>
        /// <param name="right">right operand</param>
        /// <returns></returns>
        public static bool operator ==(InputInformation left, InputInformation right)
        {
            // The same reference, including both sides null, counts as equal before any member is
            // read.
            if (ReferenceEquals(left, right))
                return true;

            // Exactly one null side is unequal. The casts to object keep this check from calling
            // this operator again.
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
        public static bool operator !=(InputInformation left, InputInformation right)
        {
            // Defined through == so the two operators can never disagree.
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
            return Equals(obj as InputInformation);
        }

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="other">other object</param>
        /// <returns></returns>
        public bool Equals(InputInformation other)
        {
            if ((object)other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The exact runtime type must match, so a subclass instance never equals a base
            // instance, even with equal fields.
            if (GetType() != other.GetType())
                return false;

            bool result = PortIndex == other.PortIndex
                       && AVSupport == other.AVSupport
                       && IsConnected == other.IsConnected;

            // Video is compared only when AVSupport includes the video flag. Without that flag,
            // differing Video objects do not affect equality.
            if (result && AVSupport.HasFlag(AVCombination.Video))
                result = Video == other.Video;

            // Same rule for Audio, keyed on the audio flag.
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
            // Each step rotates the running value left by 2 bits and adds the next field, so field
            // order matters. For example, 1 rotates to 4 and then the next hash is added.
            int result = PortIndex.GetHashCode();
            result = ( result << 2 ) | ( result >> ( 32 - 2 ) ); result += AVSupport.GetHashCode();
            result = ( result << 2 ) | ( result >> ( 32 - 2 ) ); result += IsConnected.GetHashCode();
            // Audio and Video count only when their flag is set, matching Equals so equal
            // instances hash alike. A null member adds 0.
            result = ( result << 2 ) | ( result >> ( 32 - 2 ) ); result += AVSupport.HasFlag(AVCombination.Audio) ? Audio?.GetHashCode() ?? 0 : 0;
            result = ( result << 2 ) | ( result >> ( 32 - 2 ) ); result += AVSupport.HasFlag(AVCombination.Video) ? Video?.GetHashCode() ?? 0 : 0;

            return result;
        }

        /// <summary>
        /// DeepClone.
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            // A new instance starts with AVSupport AudioAndVideo and IsConnected true, but the
            // overload below overwrites every field.
            return DeepClone(new InputInformation());
        }

        /// <summary>
        /// DeepClone.
        /// </summary>
        /// <param name="obj">Object to deep clone</param>
        /// <returns></returns>
        public InputInformation DeepClone(InputInformation obj)
        {
            obj.PortIndex = PortIndex;
            obj.AVSupport = AVSupport;
            obj.IsConnected = IsConnected;
            // Null sub-objects stay null in the copy. Non-null ones are cloned, not shared.
            obj.Audio = Audio?.DeepClone() as AudioInputInformation;
            obj.Video = Video?.DeepClone() as VideoInputInformation;
            return obj;
        }
    }
}
