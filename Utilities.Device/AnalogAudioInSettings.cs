using System;
using System.Runtime.Serialization;

namespace Utilities.Device
{
    /// <summary>
    /// Represents analog audio input settings, for example if you are using a device
    /// with analog line in and microphone input.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AnalogAudioInSettings
    {
        /// <summary>
        /// Gets or sets the gain of the LineIn input.
        /// </summary>
        [DataMember]
        public int LineInGain { get; set; }

        /// <summary>
        /// Gets or sets the Mute state of the LineIn input.
        /// </summary>
        [DataMember]
        public bool LineInMute { get; set; }

        /// <summary>
        /// Gets or sets the Gain of the Microphone input.
        /// </summary>
        [DataMember]
        public int MicrophoneGain { get; set; }

        /// <summary>
        /// Gets or sets the Mute state of the Microphone input.
        /// </summary>
        [DataMember]
        public bool MicrophoneMute { get; set; }

        /// <summary>
        /// Compare two objects.
        /// </summary>
        /// <param name="left">The left hand side object.</param>
        /// <param name="right">The right hand side object.</param>
        /// <returns>The result of the compare as a boolean.</returns>
        public static bool operator ==(AnalogAudioInSettings left, AnalogAudioInSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            // Both sides are known to be non-null here.
            return left.Equals(right);
        }

        /// <summary>
        /// Compare two objects.
        /// </summary>
        /// <param name="left">The left hand side object.</param>
        /// <param name="right">The right hand side object.</param>
        /// <returns>The result of the compare as a boolean.</returns>
        public static bool operator !=(AnalogAudioInSettings left, AnalogAudioInSettings right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with</param>
        /// <returns><see langword="true"/> if the specified object is equal to the current object; otherwise, <see langword="false"/></returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as AnalogAudioInSettings);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with</param>
        /// <returns><see langword="true"/> if the specified object is equal to the current object; otherwise, <see langword="false"/></returns>
        public bool Equals(AnalogAudioInSettings other)
        {
            // check for null
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // check whether the compared object references to the same location
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // check whether the compared objects type match
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return this.LineInGain == other.LineInGain && this.LineInMute == other.LineInMute && this.MicrophoneGain == other.MicrophoneGain && this.MicrophoneMute == other.MicrophoneMute;
        }

        /// <summary>
        /// Get HashCode of the current object of type.
        /// </summary>
        /// <returns>The hash code of the current <see cref="AnalogAudioInSettings"/> object as an integer.</returns>
        public override int GetHashCode()
        {
            // Each step rotates the running hash left by 2 bits and then adds the next field. The
            // >> is arithmetic, so a negative value sets the low bits as well.
            var result = this.LineInGain.GetHashCode();
            result = (result << 2) | (result >> (32 - 2)); result += this.LineInMute.GetHashCode();
            result = (result << 2) | (result >> (32 - 2)); result += this.MicrophoneGain.GetHashCode();
            result = (result << 2) | (result >> (32 - 2)); result += this.MicrophoneMute.GetHashCode();

            return result;
        }

        /// <summary>
        /// Deep clone an object
        /// </summary>
        /// <returns>A deep cloned copy of the AnalogAudioInSettings data type.</returns>
        public virtual object DeepClone()
        {
            // The virtual overload lets a derived type create its own instance and pass it to the
            // protected copy.
            return this.DeepClone(new AnalogAudioInSettings());
        }

        /// <summary>
        /// Deep clone an object.
        /// </summary>
        /// <param name="obj">The object to be cloned.</param>
        /// <returns>A deep cloned copy of the AnalogAudioInSettings data type.</returns>
        protected AnalogAudioInSettings DeepClone(AnalogAudioInSettings obj)
        {
            // All members are value types, so a field-by-field copy is a full deep copy.
            obj.LineInGain = this.LineInGain;
            obj.LineInMute = this.LineInMute;
            obj.MicrophoneGain = this.MicrophoneGain;
            obj.MicrophoneMute = this.MicrophoneMute;

            return obj;
        }
    }
}
