using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
    /// <summary>
    /// Video information common to a receiver and a transmitter.
    /// </summary>
    [DataContract]
    [Api(Description = "Video information common to a receiver and a transmitter.")]
    public abstract class CommonVideoInformation : IEquatable<CommonVideoInformation>, IDeepCloneable
    {
        // Video parameters.
        [DataMember]
        [ApiMember(Name = "VideoParameters", Description = "Video parameters of the signal.", IsRequired = true)]
        public VideoParameters VideoParameters { get; set; }

        #region IEquatable<CommonVideoInformation>
        /// <summary>
        /// Equal to operator.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>True if equal</returns>
        public static bool operator ==(CommonVideoInformation left, CommonVideoInformation right)
        {
            // This also covers both operands being null, which compare equal.
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Not equal to operator.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>True if not equal</returns>
        public static bool operator !=(CommonVideoInformation left, CommonVideoInformation right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Test for equality with another <see cref="CommonVideoInformation" /> object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public override bool Equals(object obj)
        {
            // An argument of any other type becomes null through "as" and compares unequal.
            return Equals(obj as CommonVideoInformation);
        }

        /// <summary>
        /// Test for equality with another <see cref="CommonVideoInformation" /> object.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public bool Equals(CommonVideoInformation other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Because the class is abstract, this makes two different subclasses unequal even when
            // their VideoParameters match.
            if (this.GetType() != other.GetType())
                return false;

            // This uses the == operator of VideoParameters, so two null values compare equal.
            return this.VideoParameters == other.VideoParameters;
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // A null VideoParameters hashes to 0.
            return this.VideoParameters?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Protected helper that lets subclasses copy the shared part into the instance they
        /// create. The copy gets its own VideoParameters, or null.
        /// </summary>
        protected CommonVideoInformation DeepClone(CommonVideoInformation obj)
        {
            obj.VideoParameters = this.VideoParameters?.DeepClone() as VideoParameters;
            return obj;
        }

        /// <summary>
        /// Each subclass must create its own concrete instance and then call the helper above.
        /// </summary>
        public abstract object DeepClone();
        #endregion
    }
}
