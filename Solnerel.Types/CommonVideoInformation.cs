/*
 * Abstract base that carries the video parameters shared by derived video-information types and
 * gives them value equality, hashing and a copy helper over that one member. Derived types must
 * supply DeepClone() and can fill their new instance's VideoParameters through the protected typed
 * overload.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Video information common to a receiver and a transmitter.
    /// </summary>
    [Serializable, DataContract, Api(Description = "Video information common to a receiver and a transmitter.")]
    public abstract class CommonVideoInformation : IEquatable<CommonVideoInformation>, IDeepCloneable
    {
        /// <summary>
        /// Gets or sets the video parameters of the signal.
        /// </summary>
        [DataMember, ApiMember(Name = "VideoParameters", Description = "Video parameters of the signal.", IsRequired = true)]
        public VideoParameters VideoParameters { get; set; }

        public static bool operator ==(CommonVideoInformation left, CommonVideoInformation right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(CommonVideoInformation left, CommonVideoInformation right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public override bool Equals([AllowNull] object obj)
        {
            return Equals(obj as CommonVideoInformation);
        }

        /// <inheritdoc/>
        public bool Equals([AllowNull] CommonVideoInformation other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact runtime type must match, so two different derived types holding equal
            // VideoParameters are still unequal.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Compared with the == operator of VideoParameters, so two null values count as equal.
            return VideoParameters == other.VideoParameters;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Only VideoParameters is hashed, and a null value hashes to 0.
            return VideoParameters?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Deep copies <see cref="CommonVideoInformation"/>.
        /// </summary>
        /// <param name="obj">The object to be copied to.</param>
        /// <returns>A deep copy of the <see cref="CommonVideoInformation"/>.</returns>
        protected CommonVideoInformation DeepClone(CommonVideoInformation obj)
        {
            // Protected because the abstract class cannot create its own instance; the caller
            // supplies obj, which receives a clone of the parameters rather than a shared
            // reference, or null when the source has none.
            obj.VideoParameters = VideoParameters?.DeepClone() as VideoParameters;
            return obj;
        }

        /// <inheritdoc/>
        public abstract object DeepClone();
    }
}
