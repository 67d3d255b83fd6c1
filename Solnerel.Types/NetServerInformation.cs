/*
 * Holds a server address, a port index and an analog-audio flag as a data contract whose three
 * properties are all serialized. Equality, hashing and cloning all read the same three properties.
 * Two instances are equal when they have the same runtime type and match on address, port index
 * and flag.
 */
using System.Runtime.Serialization;

namespace Solnerel.Types
{
	[DataContract]
	public class NetServerInformation : System.IEquatable<NetServerInformation>, IDeepCloneable
	{
		[DataMember]
		public string ServerDestinationIPAddress { get; set; }
		[DataMember]
		public int PortIndex { get; set; }
		[DataMember]
		public bool IsAnalogAudio { get; set; }

		#region IEquatable

		public static bool operator ==(NetServerInformation left, NetServerInformation right)
		{
			if (ReferenceEquals(left, right))
				return true;

			if (left is null || right is null)
				return false;

			return left.Equals(right);
		}

		public static bool operator !=(NetServerInformation left, NetServerInformation right) => !(left == right);

		public override bool Equals(object obj) => Equals(obj as NetServerInformation);
		
		public bool Equals(NetServerInformation other)
		{
			if (other is null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// The exact runtime type check keeps a base instance from equalling a derived one,
			// which keeps equality symmetric.
			if (GetType() != other.GetType())
				return false;

			return ServerDestinationIPAddress == other.ServerDestinationIPAddress
				&& PortIndex == other.PortIndex
				&& IsAnalogAudio == other.IsAnalogAudio;
		}

		public override int GetHashCode()
		{
			// A null address hashes as 0 rather than throwing.
			var hashCode = ServerDestinationIPAddress?.GetHashCode() ?? 0;
			// Rotates the running hash left by two bits before adding the next field, so field
			// order matters; for example, hash 1 becomes 4 before PortIndex is added.
			hashCode = (hashCode << 2 | hashCode >> 30) + PortIndex.GetHashCode();
			return (hashCode << 2 | hashCode >> 30) + IsAnalogAudio.GetHashCode();
		}

		#endregion

		#region IDeepCloneable

		/// <summary>
		/// The overload below copies the three properties into whatever instance it is given and
		/// returns that instance.
		/// </summary>
		public virtual object DeepClone() => DeepClone(new NetServerInformation());

		public NetServerInformation DeepClone(NetServerInformation obj)
		{
			obj.ServerDestinationIPAddress = ServerDestinationIPAddress;
			obj.PortIndex = PortIndex;
			obj.IsAnalogAudio = IsAnalogAudio;

			return obj;
		}

		#endregion
	}
}
