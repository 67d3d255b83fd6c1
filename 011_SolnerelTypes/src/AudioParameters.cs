using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ServiceStack;
using System.Globalization;

namespace Solnerel.Types
{
    /// <summary>
    /// Describes the audio parameters.
    /// </summary>
    [Api(Description = "Detailed audio parameters.")]
    [DataContract]
    public class AudioParameters : IEquatable<AudioParameters>, IDeepCloneable
    {
        #region Data members

        /// <summary>
        /// Audio sampling rate, in Hz.
        /// </summary>
        [ApiMember(Description = "Sampling rate, in Hz.", IsRequired = true, Name = "SamplingRate")]
        [DataMember]
        public int SamplingRate { get; set; }

        /// <summary>
        /// Audio sample size, in bits.
        /// </summary>
        [ApiMember(Description = "Size, in bits, of each sample.", IsRequired = true, Name = "SampleSize")]
        [DataMember]
        public int SampleSize { get; set; }

        /// <summary>
        /// Audio channel count.
        /// </summary>
        [ApiMember(Description = "Number of audio channels.", IsRequired = true, Name = "ChannelCount")]
        [DataMember]
        public int ChannelCount { get; set; }

        /// <summary>
        /// Indicates whether the data is in PCM (Pulse Coded Modulation) format.
        /// </summary>
        [ApiMember(Description = "Indicates whether data is in PCM (Pulse-Coded Modulation).", IsRequired = true, Name = "IsPCM")]
        [DataMember]
        public bool IsPCM { get; set; }

        #endregion

        #region Operator overload

        /// <summary>
        /// Overload for == operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(AudioParameters left, AudioParameters right)
        {
            // The same reference, including both sides null, counts as equal without calling
            // Equals.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Exactly one side is null here, and checking it first keeps left.Equals from running
            // on a null reference.
            if ((ReferenceEquals(left, null)) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// overload of != operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(AudioParameters left, AudioParameters right)
        {
            return !(left == right);
        }
        #endregion

        #region IEquatable

        /// <summary>
        /// Comparison equal override
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as AudioParameters);
        }

        /// <summary>
        /// check if two object are equal
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(AudioParameters other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The runtime types must match exactly, so a derived instance never equals a base
            // instance even when all fields agree.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Any field added to this comparison must also go into GetHashCode, so that equal
            // objects keep equal hashes.
            return (this.SamplingRate == other.SamplingRate) &&
                   (this.SampleSize == other.SampleSize) &&
                   (this.ChannelCount == other.ChannelCount) &&
                   (this.IsPCM == other.IsPCM);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Each step shifts the running value left two bits, ORs in its top two bits and adds
            // the next field, so field order matters. Example: 48000 Hz, 16 bits, 2 channels, PCM
            // gives 192000+16=192016, then 768064+2=768066, then 3072264+1=3072265.
            int h = SamplingRate.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.SampleSize.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.ChannelCount.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.IsPCM.GetHashCode();

            return h;
        }

        #endregion

        #region Class overrides

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Invariant culture keeps the number formatting the same whatever the server locale
            // is.
            return string.Format(CultureInfo.InvariantCulture, "Sampling Rate = {0} Hz, Sample size = {1} bits, {2} Channels, IsPCM = {3}",
                                 this.SamplingRate, this.SampleSize, this.ChannelCount, this.IsPCM);
        }

        #endregion

        #region IDeepCloneable implementation

        /// <summary>
        /// Instanciate a deep clone of the object
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            // All fields are value types, so copying each member already gives a full deep copy.
            return new AudioParameters
            {
                SamplingRate = this.SamplingRate,
                SampleSize = this.SampleSize,
                ChannelCount = this.ChannelCount,
                IsPCM = this.IsPCM
            };
        }

        #endregion
    }
}
