/*
 * Holds line-in and microphone gain and mute values as a serializable data contract, with value
 * equality over all four fields, a matching hash, and copy methods that transfer the values into a
 * new or supplied instance.
 */
using System;
using System.Runtime.Serialization;

using Solnerel.Types;

namespace Solnerel.Rx
{
    [DataContract]
    public class AnalogAudioInSettings 
    {
        [DataMember]
        public int LineInGain { get; set; }
        [DataMember]
        public bool LineInMute { get; set; }
        [DataMember]
        public int MicrophoneGain { get; set; }
        [DataMember]
        public bool MicrophoneMute { get; set; }
        public static bool operator ==(AnalogAudioInSettings left, AnalogAudioInSettings right)
        {
            // Casting to object compares references, so this operator is not re-entered; two nulls
            // are equal here.
            if ((object)left == (object)right)
                return true;
            if ((object)left == null || (object)right == null)
                return false;
            return left.Equals(right);
        }
        public static bool operator !=(AnalogAudioInSettings left, AnalogAudioInSettings right)
        {
            return !(left == right);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as AnalogAudioInSettings);
        }

        public bool Equals(AnalogAudioInSettings other)
        {
            if ((object)other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // An instance of a derived type never equals a base instance, even with matching field
            // values.
            if (GetType() != other.GetType())
                return false;
            bool res = LineInGain == other.LineInGain &&
                LineInMute == other.LineInMute &&
                MicrophoneGain == other.MicrophoneGain &&
                MicrophoneMute == other.MicrophoneMute;
            return res;
        }

        public override int GetHashCode()
        {
            // Each step shifts the running hash left two bits and adds the next field's hash; e.g.
            // LineInGain 1, LineInMute false, MicrophoneGain 0, MicrophoneMute true gives 1, 4,
            // 16, 65.
            var hashCode = LineInGain.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + LineInMute.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + MicrophoneGain.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + MicrophoneMute.GetHashCode();
            return hashCode;
        }

        public AnalogAudioInSettings DeepClone(AnalogAudioInSettings obj)
        {
            // Overwrites all four values of obj, which must not be null, and returns that same
            // instance.
            obj.LineInGain = LineInGain;
            obj.LineInMute = LineInMute;
            obj.MicrophoneGain = MicrophoneGain;
            obj.MicrophoneMute = MicrophoneMute;
            return obj;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new AnalogAudioInSettings());
        }
    }
}
