/*
 * Holds the receiver's local audio and monitor settings as data-contract members, with value
 * equality and cloning. Equality and hash codes rest only on the two audio settings, so instances
 * that differ only in MonitorsSettings compare equal; DeepClone fills a fresh instance from the
 * current property values.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;

namespace Solnerel.Rx
{
    [DataContract]
    public class LocalSettings : IEquatable<LocalSettings>, IDeepCloneable
    {
        [DataMember]
        public AnalogAudioOutSettings AnalogAudioOutSettings { get; set; }
        [DataMember]
        public AnalogAudioInSettings AnalogAudioInSettings { get; set; }
        [DataMember]
        public MonitorSettings[] MonitorsSettings { get; set; }

        public static bool operator ==(LocalSettings left, LocalSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            // Casting to object keeps these null checks from calling this operator again.
            if ((object)left == null || (object)right == null)
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(LocalSettings left, LocalSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {

            return Equals(obj as LocalSettings);
        }

        public bool Equals(LocalSettings other)
        {
            if ((object)other == null)
            {
                return false;
            }
            else if (ReferenceEquals(this, other))
            {
                return true;
            }
            else if (GetType() != other.GetType())
            {
                return false;
            }
            // Each audio setting is compared with its own == operator; MonitorsSettings is left
            // out, matching GetHashCode.
            return AnalogAudioOutSettings == other.AnalogAudioOutSettings &&
                AnalogAudioInSettings == other.AnalogAudioInSettings;
        }

        public override int GetHashCode()
        {
            // A null AnalogAudioOutSettings or AnalogAudioInSettings hashes as zero, as Equals
            // accepts nulls there.
            var hashCode = (object)AnalogAudioOutSettings == null ? 0 : AnalogAudioOutSettings.GetHashCode();
            // Example: an out hash of 3 and an in hash of 5 give (12 | 0) + 5 = 17, while swapping
            // them gives 20 + 3 = 23, so the order of the two settings matters.
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) +
                ((object)AnalogAudioInSettings == null ? 0 : AnalogAudioInSettings.GetHashCode());
            return hashCode;
        }

        /// <summary>
        /// Assigns each property of this instance to the caller-supplied obj and returns it; the
        /// MonitorsSettings array is assigned as a whole, not element by element.
        /// </summary>
        public LocalSettings DeepClone(LocalSettings obj)
        {
            obj.AnalogAudioOutSettings = AnalogAudioOutSettings;
            obj.AnalogAudioInSettings = AnalogAudioInSettings;
            obj.MonitorsSettings = MonitorsSettings;
            return obj;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new LocalSettings());
        }
    }
}
