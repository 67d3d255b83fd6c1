using System;
using System.Runtime.Serialization;

namespace Utilities.Device
{
    /// <summary>
    /// Represents analog audio output settings, for example if you are using a device
    /// with an analog Headphone and Line out.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AnalogAudioOutSettings
    {
        /// <summary>
        /// Gets or sets the Volume of the LineOut.
        /// </summary>
        [DataMember]
        public int LineOutVolume { get; set; }

        /// <summary>
        /// Gets or sets the Mute state of the LineOut.
        /// </summary>
        [DataMember]
        public bool LineOutMute { get; set; }

        /// <summary>
        /// Gets or sets the Volume of the Headphone output.
        /// </summary>
        [DataMember]
        public int HeadphoneVolume { get; set; }

        /// <summary>
        /// Gets or sets the Mute state of the Headphone output.
        /// </summary>
        [DataMember]
        public bool HeadphoneMute { get; set; }

        /// <summary>
        /// Compare two objects.
        /// </summary>
        /// <param name="left">The left hand side object.</param>
        /// <param name="right">The right hand side object.</param>
        /// <returns>The result of the compare as a boolean.</returns>
        public static bool operator ==(AnalogAudioOutSettings left, AnalogAudioOutSettings right)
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
        public static bool operator !=(AnalogAudioOutSettings left, AnalogAudioOutSettings right)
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
            return this.Equals(obj as AnalogAudioOutSettings);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with</param>
        /// <returns><see langword="true"/> if the specified object is equal to the current object; otherwise, <see langword="false"/></returns>
        public bool Equals(AnalogAudioOutSettings other)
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

            return this.LineOutVolume == other.LineOutVolume &&
                this.LineOutMute == other.LineOutMute &&
                this.HeadphoneVolume == other.HeadphoneVolume &&
                this.HeadphoneMute == other.HeadphoneMute;
        }

        /// <summary>
        /// Get HashCode of the current object of type.
        /// </summary>
        /// <returns>The hash code of the current <see cref="AnalogAudioOutSettings"/> object as an integer.</returns>
        public override int GetHashCode()
        {
            // Each step rotates the running hash left by 2 bits and then adds the next field. The
            // >> is arithmetic, so a negative value sets the low bits as well.
            var result = this.LineOutVolume.GetHashCode();
            result = (result << 2) | (result >> (32 - 2)); result += this.LineOutMute.GetHashCode();
            result = (result << 2) | (result >> (32 - 2)); result += this.HeadphoneVolume.GetHashCode();
            result = (result << 2) | (result >> (32 - 2)); result += this.HeadphoneMute.GetHashCode();

            return result;
        }

        /// <summary>
        /// Deep clone an object
        /// </summary>
        /// <returns>A deep cloned copy of the AnalogAudioOutSettings data type.</returns>
        public virtual object DeepClone()
        {
            // The virtual overload lets a derived type create its own instance and pass it to the
            // protected copy.
            return this.DeepClone(new AnalogAudioOutSettings());
        }

        /// <summary>
        /// Deep clone an object.
        /// </summary>
        /// <param name="obj">The object to be cloned.</param>
        /// <returns>A deep cloned copy of the AnalogAudioOutSettings data type.</returns>
        protected AnalogAudioOutSettings DeepClone(AnalogAudioOutSettings obj)
        {
            // All members are value types, so a field-by-field copy is a full deep copy.
            obj.LineOutVolume = this.LineOutVolume;
            obj.LineOutMute = this.LineOutMute;
            obj.HeadphoneVolume = this.HeadphoneVolume;
            obj.HeadphoneMute = this.HeadphoneMute;

            return obj;
        }
    }
}
