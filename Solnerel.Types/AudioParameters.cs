/*
 * Describes an audio stream by its sampling rate, sample size, channel count and PCM flag, as a
 * serializable data contract. Equality, hashing and cloning all work field by field over these
 * four values, so two instances with the same settings compare equal and hash alike.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Detailed audio parameters.
    /// </summary>
    [DataContract]
    [Api(Description = "Detailed audio parameters.")]
    public class AudioParameters : IEquatable<AudioParameters>, IDeepCloneable
    {
        /// <summary>
        /// Sampling rate, in Hz.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SamplingRate", Description = "Sampling rate, in Hz.", IsRequired = true)]
        public int SamplingRate { get; set; }

        /// <summary>
        /// Size, in bits, of each sample.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SampleSize", Description = "Size, in bits, of each sample.", IsRequired = true)]
        public int SampleSize { get; set; } // Size of each sample in bits

        /// <summary>
        /// Number of audio channels.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ChannelCount", Description = "Number of audio channels.", IsRequired = true)]
        public int ChannelCount { get; set; }

        /// <summary>
        /// Indicates whether data is in PCM (Pulse-Coded Modulation).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsPCM", Description = "Indicates whether data is in PCM (Pulse-Coded Modulation).", IsRequired = true)]
        public bool IsPCM { get; set; }

        /// <summary>
        /// Equal references or two nulls are equal and one null is unequal; any other pair is
        /// decided by Equals(AudioParameters).
        /// </summary>
        public static bool operator ==(AudioParameters left, AudioParameters right)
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

        public static bool operator !=(AudioParameters left, AudioParameters right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AudioParameters);
        }

        public bool Equals(AudioParameters other)
        {
            // This == binds to the operator above, whose reference checks handle null before
            // Equals could be reached again.
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The runtime types must match exactly, so a subclass instance is never equal to a
            // base instance.
            if (GetType() != other.GetType())
            {
                return false;
            }
            // All four fields must match exactly, and none is normalised first, so 48000 Hz stereo
            // and 48000 Hz mono are unequal.
            return SamplingRate == other.SamplingRate &&
                SampleSize == other.SampleSize &&
                ChannelCount == other.ChannelCount &&
                IsPCM == other.IsPCM;
        }

        /// <summary>
        /// Each step shifts the running hash left two bits, ORs in the bits shifted down by 30 and
        /// adds the next field. For 48000 Hz, 24 bits, 2 channels and PCM: 192000 + 24 = 192024,
        /// then 768096 + 2 = 768098, then 3072392 + 1 = 3072393, since an int hashes to itself and
        /// true hashes to 1.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = SamplingRate.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + SampleSize.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + ChannelCount.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + IsPCM.GetHashCode();
            return hash;
        }

        /// <summary>
        /// InvariantCulture keeps the output the same on every locale; the channel word is always
        /// plural, even for one channel.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Sampling Rate = {0} Hz, Sample size = {1} bits, {2} Channels, IsPCM = {3}", SamplingRate, SampleSize, ChannelCount, IsPCM);
        }

        /// <summary>
        /// All four fields are value types, so copying each one already gives a full deep copy.
        /// </summary>
        public virtual object DeepClone()
        {
            return new AudioParameters
            {
                SamplingRate = SamplingRate,
                SampleSize = SampleSize,
                ChannelCount = ChannelCount,
                IsPCM = IsPCM
            };
        }
    }
}
