using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
	/// <summary>
	/// Information about the scan of IP addresses
	/// </summary>
	[DataContract]
	[Api("Information about the scan of IP addresses")]
	public class IPScanInfo : IEquatable<IPScanInfo>, IDeepCloneable
	{
		#region Constructor


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="inProgress">Indicates whether the scan is in progress.</param>
		/// <param name="completedCount">Number of tested IP addresses on the scan.</param>
		/// <param name="totalCount">Total number of IP addresses.</param>
		/// <param name="isCanceled">Indicates whether the scan is canceled</param>
		/// <param name="lastUpdate">The date of the last update to the scan state.</param>
		public IPScanInfo(bool inProgress, int completedCount, int totalCount, bool isCanceled, DateTime lastUpdate)
		{
			InProgress = inProgress;
			CompletedCount = completedCount;
			TotalCount = totalCount;
			IsCanceled = isCanceled;
			// The time is stored in UTC and the local offset is kept alongside, so the local time
			// can be rebuilt.
			UtcTime = new SystemTime(lastUpdate.ToUniversalTime());
			// The offset is taken for the given instant, so daylight saving at that moment is
			// included.
			UtcOffset = TimeZoneInfo.Local.GetUtcOffset(lastUpdate);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public IPScanInfo()
		{
			// The default instance uses the default time and a zero offset rather than leaving the
			// time null.
			UtcTime = SystemTime.Default;
			UtcOffset = TimeSpan.Zero;
		}
		#endregion

		#region Properties


		/// <summary>
		/// Gets or sets a boolean indicating whether a scan is in progress.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "InProgress", Description = "Indicates whether a scan for IP addresses is in progress.", IsRequired = true)]
		public bool InProgress
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the total number of addresses to test.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "TotalCount", Description = "The number of IP addresses to scan.", IsRequired = true)]
		public int TotalCount
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the total number of addresses already processed.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "CompletedCount", Description = "The number of addresses already scanned.", IsRequired = true)]
		public int CompletedCount
		{
			get;
			set;
		}

		/// <summary>
		/// Indicates whether the scan is canceled.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "IsCanceled", Description = "Indicates whether the scan is canceled.", IsRequired = true)]
		public bool IsCanceled
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the unit time when the data of the parent class was retrieved from the unit
		/// </summary>
		[DataMember]
		[ApiMember(Name = "UtcTime", Description = "Time on unit when the current context was created.", IsRequired = true)]
		public SystemTime UtcTime
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the unit time offset to UTC when the data of the parent class was retrieved from the unit
		/// </summary>
		[DataMember]
		[ApiMember(Name = "UtcOffset", Description = "Time zone offset in effect on the unit when the current context was created.", IsRequired = true)]
		public TimeSpan UtcOffset
		{
			get;
			set;
		}

		#endregion

		#region Object Override Methods

		/// <summary>
		/// Compare two objects
		/// </summary>
		/// <param name="left">The object to compare with <paramref name="right"/></param>
		/// <param name="right">The object to compare <paramref name="left"/> to</param>
		/// <returns>True if equals; false otherwise.</returns>
		public static bool operator ==(IPScanInfo left, IPScanInfo right)
		{
			if (ReferenceEquals(left, right))
			{
				return true;
			}
			if (left is null || right is null)
			{
				return false;
			}
			return left.Equals(right);
		}

		/// <summary>
		/// Compare two objects
		/// </summary>
		/// <param name="left">The object to compare with <paramref name="right"/></param>
		/// <param name="right">The object to compare <paramref name="left"/> to</param>
		/// <returns>True if different; false if equals.</returns>
		public static bool operator !=(IPScanInfo left, IPScanInfo right)
		{
			return !(left == right);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return Equals(obj as IPScanInfo);
		}

		/// <summary>
		/// Compare if two objects are the same.
		/// </summary>
		/// <param name="other">The object to be compared to.</param>
		/// <returns>True if equals; false otherwise</returns>
		public bool Equals(IPScanInfo other)
		{
			if (other is null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			if (GetType() != other.GetType())
			{
				return false;
			}
			// Every field takes part, including the time, so two snapshots of the same progress
			// taken at different moments are unequal.
			bool result = InProgress == other.InProgress && CompletedCount == other.CompletedCount && TotalCount == other.TotalCount && IsCanceled == other.IsCanceled && UtcTime == other.UtcTime && UtcOffset == other.UtcOffset;

			return result;

		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			int hashCode = InProgress.GetHashCode();
			hashCode = (hashCode << 2 | hashCode >> 30) + CompletedCount.GetHashCode();
			hashCode = (hashCode << 2 | hashCode >> 30) + TotalCount.GetHashCode();
			hashCode = (hashCode << 2 | hashCode >> 30) + IsCanceled.GetHashCode();
			// A null time adds zero, matching Equals, where two null times compare equal.
			hashCode = (hashCode << 2 | hashCode >> 30) + (UtcTime?.GetHashCode() ?? 0);
			hashCode = (hashCode << 2 | hashCode >> 30) + UtcOffset.GetHashCode();
			return hashCode;
		}

		#endregion

		#region IDeepCloneable impl

		/// <inheritdoc />
		public virtual object DeepClone()
		{
			return DeepClone(new IPScanInfo());
		}

		/// <summary>
		/// Perform a deep copy from the current instance to the given one.
		/// </summary>
		/// <param name="obj">The object to populate.</param>
		/// <returns>The deep clone <paramref name="obj"/>.</returns>
		protected IPScanInfo DeepClone(IPScanInfo obj)
		{
			obj.InProgress = InProgress;
			obj.CompletedCount = CompletedCount;
			obj.TotalCount = TotalCount;
			obj.IsCanceled = IsCanceled;
			// The time object is cloned so the copy can be changed independently; the offset is a
			// value type and is copied directly.
			obj.UtcTime = UtcTime?.DeepClone() as SystemTime;
			obj.UtcOffset = UtcOffset;

			return obj;
		}
		#endregion
	}
}
