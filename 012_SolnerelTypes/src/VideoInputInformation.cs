using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Information about a video input.
    /// </summary>
    [DataContract]
    [Api(Description = "Information about a video input.")]
    public class VideoInputInformation : CommonVideoInformation, IEquatable<VideoInputInformation>
    {
        /// <summary>
        /// Indicates whether a video signal is detected at the input.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsVideoSignalPresent", Description = "Indicates whether a video signal is detected at the input.", IsRequired = true)]
        public bool IsVideoSignalPresent { get; set; }

        /// <summary>
        /// Operator ==.
        /// </summary>
        /// <param name="left">left operand</param>
        /// <param name="right">right operand</param>
        /// <returns></returns>
        public static bool operator ==(VideoInputInformation left, VideoInputInformation right)
        {
            if (ReferenceEquals(left, right))
                return true;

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
        public static bool operator !=(VideoInputInformation left, VideoInputInformation right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified Object, is equal to this instance.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as VideoInputInformation);
        }

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="other">other object</param>
        /// <returns></returns>
        public bool Equals(VideoInputInformation other)
        {
            if ((object)other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // The flag is checked first, so base.Equals runs only when the flags already match.
            return IsVideoSignalPresent == other.IsVideoSignalPresent
                && base.Equals(other);
        }

        /// <summary>
        /// GetHashCode.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Starts from the base hash so that base fields and the flag both contribute, keeping
            // it consistent with Equals.
            int result = base.GetHashCode();
            result = ( result << 2 ) | ( result >> ( 32 - 2 ) ); result += IsVideoSignalPresent.GetHashCode();

            return result;
        }

        /// <summary>
        /// DeepClone.
        /// </summary>
        /// <returns></returns>
        public override object DeepClone()
        {
            // Overrides the base method, so a clone made through the base type keeps the derived
            // type and the flag.
            return DeepClone(new VideoInputInformation());
        }

        /// <summary>
        /// DeepClone.
        /// </summary>
        /// <param name="obj">Object to deep clone</param>
        /// <returns></returns>
        public VideoInputInformation DeepClone(VideoInputInformation obj)
        {
            // The base fields are copied into obj first, then the flag owned by this class.
            base.DeepClone(obj);
            obj.IsVideoSignalPresent = IsVideoSignalPresent;
            return obj;
        }
    }
}
