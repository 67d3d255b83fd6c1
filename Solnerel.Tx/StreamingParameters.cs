namespace Solnerel.Tx
{
	/// <summary>
	/// Parameters of the streaming destination. The streaming destination can either be
	/// unicast or multicast group with certain routing scheme.
	/// </summary>
	public class StreamingParameters
	{
		/// <summary>
		/// The values are stored exactly as given and can only be set here, so each instance is
		/// fixed after construction. The multicast address is not checked and may be null.
		/// </summary>
		public StreamingParameters(Solnerel.Types.EncodingQualityLevel encodingQuality, Solnerel.Types.NetworkCongestionControlLevel networkCongestionControl, bool encrypStream, Solnerel.Types.RoutingScheme routingScheme, string multicastAddress)
		{
			this.EncodingQuality = encodingQuality;
			this.NetworkCongestionControl = networkCongestionControl;
			this.EncryptStream = encrypStream;
			this.RoutingScheme = routingScheme;
			this.MulticastAddress = multicastAddress;
		}

		/// <summary>
		/// Bitrate selection for video streaming.
		/// </summary>
		public Types.EncodingQualityLevel EncodingQuality { get; private set; }

		/// <summary>
		/// Setting for network congestion control
		/// </summary>
		public Types.NetworkCongestionControlLevel NetworkCongestionControl { get; private set; }

		/// <summary>
		/// Whether the stream should be encrypted.
		/// </summary>
		public bool EncryptStream { get; private set; }

		/// <summary>
		/// Whether it should be multicast or bidirectional communication
		/// </summary>
		public Types.RoutingScheme RoutingScheme { get; private set; }

		/// <summary>
		/// Address of the multicast group.
		/// </summary>
		public string MulticastAddress { get; private set; }
	}
}
