using System;
using Solnerel.ServiceInterface;
using Solnerel.Types;


namespace Solnerel.Rx
{
    /// <summary>
    /// Sets the state of already connected displays.
    /// </summary>
    internal class EstablishedConnectionState : IEquatable<EstablishedConnectionState>
    {

        /// <summary>
        /// Initializes all the parameters corresponding to a successfully established connection.
        /// </summary>
        public EstablishedConnectionState(string txUuid, long bootMark, RoutingScheme routingScheme, string txIpAddressUsed, int basePortLowerBound, int netChannelBasePort, bool isGuest, string rxIpAddressUsed, long edidMark)
            : this(txUuid, bootMark, routingScheme, txIpAddressUsed, basePortLowerBound, rxIpAddressUsed, edidMark)
        {
            this.NetChannelBasePort = netChannelBasePort;
            this.IsConnectionGuest = isGuest;
        }

        /// <summary>
        /// Initializes following the request to connect.
        /// </summary>
        public EstablishedConnectionState(string txUuid, long bootMark, RoutingScheme routingScheme, string txIpAddressUsed, int basePortLowerBound, string rxIpAddressUsed, long edidMark)
        {
            this.TxUuid = txUuid;
            this.BootMark = bootMark;
            this.RoutingScheme = routingScheme;
            this.TxIpAddressUsed = txIpAddressUsed;
            this.BasePortLowerBound = basePortLowerBound;
            this.RxIpAddressUsed = rxIpAddressUsed;
            this.EdidMark = edidMark;
        }

        /// <summary>
        /// Gets the Transmitter device UUID.
        /// </summary>
        public string TxUuid { get; }

        /// <summary>
        /// Gets the transmitter IP address selected/used.
        /// </summary>
        public string TxIpAddressUsed { get; }

        /// <summary>
        /// Gets the security floor necessary to start the connection.
        /// </summary>
        public int BasePortLowerBound { get; private set; }

        /// <summary>
        /// Gets the communication port for exchanging data.
        /// </summary>
        public int NetChannelBasePort { get; private set; }

        /// <summary>
        /// Gets/Sets if a connection Guest or not.
        /// </summary>
        public bool IsConnectionGuest { get; set; }

        /// <summary>
        /// Gets the uptime of the transmitter during this connection.
        /// </summary>
        public long BootMark { get; }

        /// <summary>
        /// Gets the timestamp of the EDID being used in the connection.
        /// </summary>
        public long EdidMark { get; }

        /// <summary>
        /// Gets the routing scheme used for this connection.
        /// </summary>
        public RoutingScheme RoutingScheme { get; }

        /// <summary>
        /// Gets if the backchannel connection with the transmitter is established.
        /// </summary>
        public bool BackChannelConnectionEstablished { get; private set; }

        /// <summary>
        /// Gets if the RS232 has started on the transmitter.
        /// </summary>
        public bool IsRS232StartedOnTx { get; private set; }

        /// <summary>
        /// Gets the receiver IP address selected/used.
        /// </summary>
        public string RxIpAddressUsed { get; }


        public bool IsConnectionCompleted { get; private set; }

        public bool IsConnectionAccepted { get; private set; }

        public ResultValue ConnectionResultValue { get; private set; }

        public NetworkCongestionControlLevel NetworkCongestionControl { get; private set; }

        public bool IsInternetLinkHighBandwidth { get; private set; }

        public static bool operator !=(EstablishedConnectionState left, EstablishedConnectionState right)
        {
            // Defined in terms of == so the two operators can never disagree.
            return !(left == right);
        }

        public static bool operator ==(EstablishedConnectionState left, EstablishedConnectionState right)
        {
            // The same reference, including both null, counts as equal before any null check.
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// This method should be used to update backchannel state.
        /// </summary>
        /// <param name="backChannelConnectionEstablished"></param>
        public void UpdateBackChannelState(bool backChannelConnectionEstablished)
        {
            this.BackChannelConnectionEstablished = backChannelConnectionEstablished;
        }

        /// <summary>
        /// This method should be used to update RS232 state.
        /// </summary>
        public void UpdateRS232State(bool isRS232StartedOnTx)
        {
            this.IsRS232StartedOnTx = isRS232StartedOnTx;
        }

        /// <summary>
        /// Handles the case where all information about the connection has been received.
        /// </summary>
        public void CompleteAcceptedConnection(int netChannelBasePort, bool isGuest)
        {
            // Marks the connection both completed and accepted, and stores the OK result together
            // with the port that was granted.
            this.IsConnectionCompleted = true;
            this.IsConnectionAccepted = true;
            this.NetChannelBasePort = netChannelBasePort;
            this.IsConnectionGuest = isGuest;
            this.ConnectionResultValue = ResultValue.OK;
        }

        /// <summary>
        /// Handles the case where information about the connection has been received with a result value that indicates a failed attempt.
        /// </summary>
        public void CompleteRefusedConnection(ResultValue resultValue)
        {
            // A refusal resets the port values and the guest flag to 0 and false, so a refused
            // state compares equal to others with the same identity fields whatever ports were
            // requested.
            this.IsConnectionAccepted = false;
            this.IsConnectionCompleted = true;
            this.NetChannelBasePort = 0;
            this.IsConnectionGuest = false;
            this.ConnectionResultValue = resultValue;
            this.BasePortLowerBound = 0;
        }

        /// <summary>
        /// Updates the network congestion control level of the current connection.
        /// </summary>
        public void UpdateNetworkCongestionControlLevelState(NetworkCongestionControlLevel networkCongestionControl)
        {
            this.NetworkCongestionControl = networkCongestionControl;
        }

        /// <summary>
        /// Updates the internet high bandwith of the current connection.
        /// </summary>
        public void UpdateInternetLinkHighBandwidthState(bool isInternetLinkHighBandwith)
        {
            this.IsInternetLinkHighBandwidth = isInternetLinkHighBandwith;
        }

        /// <summary>
        /// Determines whether the specified <see cref="EstablishedConnectionState"/> is equal to the current <see cref="EstablishedConnectionState"/> offering a more relaxed comparer.
        /// </summary>
        /// <param name="obj">The other object to compare against.</param>
        /// <returns>True if both objects are considered as equivalent.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as EstablishedConnectionState);
        }

        /// <summary>
        /// Determines whether the specified <see cref="EstablishedConnectionState"/> is equal to the current <see cref="EstablishedConnectionState"/> offering a more relaxed comparer.
        /// </summary>
        /// <param name="other">The other object to compare against.</param>
        /// <returns>True if both objects are considered as equivalent.</returns>
        public bool Equals(EstablishedConnectionState other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Rejects derived types so equality stays symmetric.
            if (this.GetType() != other.GetType())
                return false;

            // This relaxed comparison ignores BootMark, EdidMark, RoutingScheme,
            // BasePortLowerBound, the result value, congestion level and bandwidth flag; two
            // states differing only in those are equal.
            return TxIpAddressUsed == other.TxIpAddressUsed
                && IsConnectionGuest == other.IsConnectionGuest
                && NetChannelBasePort == other.NetChannelBasePort
                && BackChannelConnectionEstablished == other.BackChannelConnectionEstablished
                && TxUuid == other.TxUuid
                && IsRS232StartedOnTx == other.IsRS232StartedOnTx
                && RxIpAddressUsed == other.RxIpAddressUsed
                && IsConnectionCompleted == other.IsConnectionCompleted
                && IsConnectionAccepted == other.IsConnectionAccepted;
        }

        public override int GetHashCode()
        {
            // Hashes exactly the fields compared in Equals, keeping equal objects at equal hashes.
            // Each step rotates the running hash left by 2 bits before adding the next field.
            var hash = IsConnectionCompleted.GetHashCode();
            // The right shift is arithmetic on int, so a negative hash fills the rotated bits with
            // ones; this changes the value, but hashes stay consistent.
            var x = (hash << 2) | (hash >> (32 - 2));
            // When the string is null the sum is null and the ?? turns it into 0, which also
            // throws away the hash gathered so far.
            hash = (x + TxUuid?.GetHashCode()) ?? 0;
            x = (hash << 2) | (hash >> (32 - 2));
            hash = (x + TxIpAddressUsed?.GetHashCode()) ?? 0;
            x = (hash << 2) | (hash >> (32 - 2));
            hash = x + IsConnectionGuest.GetHashCode();
            x = (hash << 2) | (hash >> (32 - 2));
            hash = x + NetChannelBasePort.GetHashCode();
            x = (hash << 2) | (hash >> (32 - 2));
            hash = x + BackChannelConnectionEstablished.GetHashCode();
            x = (hash << 2) | (hash >> (32 - 2));
            hash = x + IsRS232StartedOnTx.GetHashCode();
            x = (hash << 2) | (hash >> (32 - 2));
            hash = (x + RxIpAddressUsed?.GetHashCode()) ?? 0;
            x = (hash << 2) | (hash >> (32 - 2));
            hash = x + IsConnectionAccepted.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            // Blank addresses print as "none" so log lines keep a fixed shape.
            var txMsg = string.IsNullOrWhiteSpace(TxIpAddressUsed)
                ? "none"
                : TxIpAddressUsed;

            var rxMsg = string.IsNullOrWhiteSpace(RxIpAddressUsed)
                ? "none"
                : RxIpAddressUsed;

            return $"{nameof(EstablishedConnectionState)}: {nameof(TxUuid)}={TxUuid}," +
                $"{nameof(TxIpAddressUsed)}={txMsg}, " +
                $"{nameof(NetChannelBasePort)}={NetChannelBasePort}, " +
                $"{nameof(IsConnectionGuest)}={IsConnectionGuest}, " +
                $"{nameof(BackChannelConnectionEstablished)}={BackChannelConnectionEstablished}, " +
                $"{nameof(IsRS232StartedOnTx)}={IsRS232StartedOnTx}, " +
                $"{nameof(RxIpAddressUsed)}={rxMsg}," +
                $"{nameof(IsConnectionCompleted)}={IsConnectionCompleted}," +
                $"{nameof(IsConnectionAccepted)}={IsConnectionAccepted}";
        }
    }
}
