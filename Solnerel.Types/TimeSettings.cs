using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    [DataContract]
    [Api(Description = "Time zone and NTP settings of the unit.")]
    [Serializable]
    public class TimeSettings : IEquatable<TimeSettings>, IDeepCloneable
    {
        [DataMember]
        [ApiMember(Name = "TimeZone", Description = "Time zone of the unit.", IsRequired = false)]
        [ApiAllowableValues("TimeZone", typeof(DeviceTimeZone))]
        public DeviceTimeZone TimeZone { get; set; }

        [DataMember]
        [ApiMember(Name = "NTPServerEnabled", Description = "Whether the time is taken from an NTP server.", IsRequired = false)]
        public bool NTPServerEnabled { get; set; }

        [DataMember]
        [ApiMember(Name = "NTPServerAddress", Description = "Address of the NTP server.", IsRequired = false)]
        public string NTPServerAddress { get; set; }

        public static bool operator ==(TimeSettings left, TimeSettings right)
        {
            return ReferenceEquals(left, right) || (left is object && left.Equals(right));
        }

        public static bool operator !=(TimeSettings left, TimeSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TimeSettings);
        }

        public bool Equals(TimeSettings other)
        {
            return other is object
                && TimeZone == other.TimeZone
                && NTPServerEnabled == other.NTPServerEnabled
                && NTPServerAddress == other.NTPServerAddress;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(TimeZone, NTPServerEnabled, NTPServerAddress);
        }

        public object DeepClone()
        {
            return new TimeSettings { TimeZone = TimeZone, NTPServerEnabled = NTPServerEnabled, NTPServerAddress = NTPServerAddress };
        }
    }
}
