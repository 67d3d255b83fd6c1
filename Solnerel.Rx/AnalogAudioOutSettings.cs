/*
 * Holds line-out and headphone volume and mute values as a serializable data contract; equality
 * and hashing cover all four fields, so equal instances hash alike, and DeepClone copies them into
 * a fresh or caller-supplied object.
 */
using System;
using System.Runtime.Serialization;

using Solnerel.Types;

namespace Solnerel.Rx
{
    [DataContract]
    public class AnalogAudioOutSettings 
    { 
        [DataMember]
        public int LineOutVolume { get; set; }
        [DataMember]
        public bool LineOutMute { get; set; }
        [DataMember]
        public int HeadphoneVolume { get; set; }
        [DataMember]
        public bool HeadphoneMute { get; set; }
        public static bool operator ==(AnalogAudioOutSettings left, AnalogAudioOutSettings right)
        {
            // Compares as object so the check uses references rather than recursing into this
            // operator; null == null is true, and null against a value is false.
            if ((object)left == (object)right)
                return true;
            if ((object)left == null || (object)right == null)
                return false;
            return left.Equals(right);
        }
        public static bool operator !=(AnalogAudioOutSettings left, AnalogAudioOutSettings right)
        {
            return !(left == right);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as AnalogAudioOutSettings);
        }

        public bool Equals(AnalogAudioOutSettings other)
        {
            if ((object)other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Exact runtime types must match, keeping equality symmetric between this class and
            // any subclass.
            if (GetType() != other.GetType())
                return false;
            bool res = LineOutVolume == other.LineOutVolume &&
                LineOutMute == other.LineOutMute &&
                HeadphoneVolume == other.HeadphoneVolume &&
                HeadphoneMute == other.HeadphoneMute;
            return res;
        }

        public override int GetHashCode()
        {
            // Values combine in declaration order, so swapping two fields changes the result; e.g.
            // LineOutVolume 2, LineOutMute true, HeadphoneVolume 0, HeadphoneMute false gives 2,
            // 9, 36, 144.
            var hashCode = LineOutVolume.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + LineOutMute.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + HeadphoneVolume.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + HeadphoneMute.GetHashCode();
            return hashCode;
        }

        public AnalogAudioOutSettings DeepClone(AnalogAudioOutSettings obj)
        {
            obj.LineOutVolume = LineOutVolume;
            obj.LineOutMute = LineOutMute;
            obj.HeadphoneVolume = HeadphoneVolume;
            obj.HeadphoneMute = HeadphoneMute;
            return obj;
        }

        /// <summary>
        /// Virtual and typed as object; unless overridden, it builds a base AnalogAudioOutSettings
        /// even when called on a subclass.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new AnalogAudioOutSettings());
        }
    }
}
