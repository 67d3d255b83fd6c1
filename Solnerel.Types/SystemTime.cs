using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    [DataContract]
    [Api(Description = "A point in time, in UTC.")]
    [Serializable]
    public class SystemTime : IEquatable<SystemTime>, IDeepCloneable
    {
        /// <summary>
        /// A fresh instance each time, so callers can change the one they get.
        /// </summary>
        public static SystemTime Default => new SystemTime(DateTime.MinValue);

        public SystemTime()
        {
        }

        public SystemTime(DateTime time)
        {
            Time = time;
        }

        [DataMember]
        [ApiMember(Name = "Time", Description = "Date and time, in UTC.", IsRequired = true)]
        public DateTime Time { get; set; }

        public static bool operator ==(SystemTime left, SystemTime right)
        {
            return ReferenceEquals(left, right) || (left is object && left.Equals(right));
        }

        public static bool operator !=(SystemTime left, SystemTime right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SystemTime);
        }

        public bool Equals(SystemTime other)
        {
            return other is object && Time == other.Time;
        }

        public override int GetHashCode()
        {
            return Time.GetHashCode();
        }

        public object DeepClone()
        {
            return new SystemTime(Time);
        }

        public override string ToString()
        {
            return Time.ToString("o");
        }
    }
}
