using System;
using Solnerel.Types;


namespace Solnerel.Rx
{
	public class StreamId : IEquatable<StreamId>, IComparable<StreamId>, IDeepCloneable
	{
		/// <summary>
		/// Sentinel for "no stream", with port index -1.
		/// </summary>
		public static StreamId Unused { get; private set; } = new StreamId ("unused", -1);

		public string Uuid {
			get;
			private set;
		}

		public int PortIndex {
			get;
			private set;
		}


		public StreamId (string uuid, int portIndex) {
			this.Uuid = uuid;
			this.PortIndex = portIndex;
		}

		private StreamId () {
		}

		public static bool operator == (StreamId left, StreamId right)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(left, right))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)left == null) || ((object)right == null))
			{
				return false;
			}

			return left.Equals(right);
		}

		public static bool operator != (StreamId left, StreamId right)
		{
			return !(left == right);
		}

		public override bool Equals (Object obj)
		{
			return this.Equals (obj as StreamId);
		}

		public bool Equals (StreamId other)
		{
			// If parameter is null, return false.
			if (Object.ReferenceEquals(other, null))
			{
				return false;
			}

			// Optimization for a common success case.
			if (Object.ReferenceEquals(this, other))
			{
				return true;
			}

			// If run-time types are not exactly the same, return false.
			if (this.GetType() != other.GetType())
			{
				return false;
			}

			// Return true if the fields match.
			return (PortIndex == other.PortIndex) && String.Equals (this.Uuid, other.Uuid, StringComparison.InvariantCultureIgnoreCase);
		}

		public override int GetHashCode()
		{
			int hashCode = (Uuid == null) ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Uuid);

			// Rotates the uuid hash left by two bits before adding the port index, so 0x40000001
			// becomes 0x00000005 before the add.
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + PortIndex.GetHashCode ();

			return hashCode;
		}

		public int CompareTo (StreamId other)
		{
			// Ordering is by port index first, then by uuid with a culture-sensitive,
			// case-sensitive comparison; other must not be null.
			int initialResult = this.PortIndex.CompareTo (other.PortIndex);

			if (0 == initialResult) {
				initialResult = this.Uuid?.CompareTo (other.Uuid) ?? 0;
			}

			return initialResult;
		}

		public virtual object DeepClone ()
		{
			// The private constructor exists so that cloning can make an empty instance and fill
			// it.
			return this.DeepClone (new StreamId());
		}

		public StreamId DeepClone (StreamId obj)
		{
			obj.PortIndex = this.PortIndex;
			obj.Uuid = this.Uuid;

			return obj;
		}

		public override string ToString ()
		{
			string uuidAsString = String.IsNullOrWhiteSpace (this.Uuid) ? "none" : this.Uuid;

			return string.Format ("{0} = {1}, ", "Uuid", uuidAsString) + string.Format ("{0} = {1}", "PortIndex", this.PortIndex);
		}
	}
}
