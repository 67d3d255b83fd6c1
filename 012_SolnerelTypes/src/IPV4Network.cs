using System;

namespace Solnerel.Types
{

	/// <summary>
	/// Represents an ip v4 network with a netmask.
	/// </summary>
	public class IPV4Network : IDeepCloneable
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="ipAddress">The IP address of the network interface.</param>
		/// <param name="netmaskBitCount">The properly information of the network interface in bit numbers.</param>
		public IPV4Network(string ipAddress, int netmaskBitCount)
		{
			// The address is stored as text without validation or parsing.
			IPAddress = ipAddress;
			NetmaskBitCount = netmaskBitCount;
		}

		/// <summary>
		/// Constructor for serialization.
		/// </summary>
		private IPV4Network()
		{
		}

		#region Properties

		/// <summary>
		/// Gets or sets the IP address of the network inteface.
		/// </summary>
		public string IPAddress
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the number of bits used in the IP address to identify the network.
		/// </summary>
		public int NetmaskBitCount
		{
			get;
			set;
		}


		#endregion Properties

		#region Overrides

		#region Object Override

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// Equality is by text: the same address written differently counts as a different
			// network.
			if (obj is IPV4Network network)
			{
				return IPAddress == network.IPAddress && NetmaskBitCount == network.NetmaskBitCount;
			}

			return false;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Uses the same fields as Equals, so equal networks hash equally.
			int hashCode = (IPAddress?.GetHashCode() ?? 0);
			hashCode = (hashCode << 2 | hashCode >> 30) + NetmaskBitCount.GetHashCode();
			return hashCode;
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return $"{IPAddress}/{NetmaskBitCount}";
		}

		#endregion

		#region IDeepCloneable impl

		/// <summary>
		/// Perform a deep copy of the current instance.
		/// </summary>
		/// <returns>The deep clone instance.</returns>
		public virtual object DeepClone()
		{
			return DeepClone(new IPV4Network());
		}

		/// <summary>
		/// Perform a deep copy from the current instance to the given one.
		/// </summary>
		/// <param name="obj">The object to populate.</param>
		/// <returns>The deep clone <paramref name="obj"/>.</returns>
		protected IPV4Network DeepClone(IPV4Network obj)
		{
			// Strings are immutable, so copying the reference is enough for a deep copy.
			obj.IPAddress = IPAddress;
			obj.NetmaskBitCount = NetmaskBitCount;

			return obj;
		}

		#endregion

		#endregion
	}
}
