/*
 * Holds a progress snapshot of an IP address scan: the in-progress and canceled flags, the
 * completed and total counts, and a timestamp split into a UTC SystemTime plus the local UTC
 * offset in effect at that moment. Instances compare by value across all six properties, and
 * GetHashCode mixes the same six in a fixed order so equal objects hash alike. DeepClone builds an
 * empty instance and passes it to a protected overload that copies every property, so a derived
 * type can reuse the copying step.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
    [Serializable]
    [DataContract]
    [Api("Information about the scan of IP addresses")]
    public class IPScanInfo : IEquatable<IPScanInfo>, IDeepCloneable
    {
        /// <summary>
        /// The caller's time is converted to UTC for storage. The offset is taken from the local
        /// time zone for that same instant, so a value recorded during daylight saving time keeps
        /// the daylight offset.
        /// </summary>
        public IPScanInfo(bool inProgress, int completedCount, int totalCount, bool isCanceled, DateTime lastUpdate)
        {
            InProgress = inProgress;
            CompletedCount = completedCount;
            TotalCount = totalCount;
            IsCanceled = isCanceled;

            UtcTime = new SystemTime(lastUpdate.ToUniversalTime());
            UtcOffset = TimeZoneInfo.Local.GetUtcOffset(lastUpdate);
        }

        /// <summary>
        /// Counts stay zero and both flags stay false. The time properties get fixed defaults, so
        /// UtcTime is not null after construction; DeepClone starts from this state.
        /// </summary>
        public IPScanInfo()
        {
            UtcTime = SystemTime.Default;
            UtcOffset = TimeSpan.Zero;
        }

        [DataMember]
        [ApiMember(Name = "InProgress", Description = "Indicates whether a scan for IP addresses is in progress.", IsRequired = true)]
        public bool InProgress { get; set; }

        [DataMember]
        [ApiMember(Name = "TotalCount", Description = "The number of IP addresses to scan.", IsRequired = true)]
        public int TotalCount { get; set; }

        [DataMember]
        [ApiMember(Name = "CompletedCount", Description = "The number of addresses already scanned.", IsRequired = true)]
        public int CompletedCount { get; set; }

        [DataMember]
        [ApiMember(Name = "IsCanceled", Description = "Indicates whether the scan is canceled.", IsRequired = true)]
        public bool IsCanceled { get; set; }

        [DataMember]
        [ApiMember(Name = "UtcTime", Description = "Time on unit when the current context was created.", IsRequired = true)]
        public SystemTime UtcTime { get; set; }

        [DataMember]
        [ApiMember(Name = "UtcOffset", Description = "Time zone offset in effect on the unit when the current context was created.", IsRequired = true)]
        public TimeSpan UtcOffset { get; set; }

        public static bool operator ==(IPScanInfo left, IPScanInfo right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(IPScanInfo left, IPScanInfo right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as IPScanInfo);
        }

        public bool Equals(IPScanInfo? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The exact runtime type must match, so a base instance never equals a derived one
            // even when every field matches, and Equals gives the same answer in either direction.
            if (GetType() != other.GetType())
                return false;

            return (InProgress == other.InProgress && CompletedCount == other.CompletedCount
                && TotalCount == other.TotalCount && IsCanceled == other.IsCanceled
                && UtcTime == other.UtcTime
                && UtcOffset == other.UtcOffset);
        }

        public override int GetHashCode()
        {
            int hash = InProgress.GetHashCode();

            // The running hash is shifted left two bits, its top bits are ORed back in, and the
            // next field is added, so field order changes the result. Worked example: InProgress
            // true gives 1, the shift gives 4, and adding CompletedCount 3 gives 7; the next step
            // gives 28 before TotalCount is added.
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += CompletedCount.GetHashCode();
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += TotalCount.GetHashCode();
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += IsCanceled.GetHashCode();
            hash = (hash << 2) | (hash >> (32 - 2));
            // UtcTime has a public setter and can be null, which adds 0 here instead of throwing.
            hash += UtcTime?.GetHashCode() ?? 0;
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += UtcOffset.GetHashCode();

            return hash;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new IPScanInfo());
        }

        /// <summary>
        /// Fills the object the caller supplies and returns that same object, so a derived
        /// DeepClone can pass in an instance of its own type.
        /// </summary>
        protected IPScanInfo DeepClone(IPScanInfo obj)
        {
            obj.InProgress = InProgress;
            obj.CompletedCount = CompletedCount;
            obj.TotalCount = TotalCount;
            obj.IsCanceled = IsCanceled;
            // The timestamp is cloned through its own DeepClone, so the copy does not share it
            // with the original. A null stays null.
            obj.UtcTime = UtcTime?.DeepClone() as SystemTime;
            obj.UtcOffset = UtcOffset;

            return obj;
        }
    }
}
