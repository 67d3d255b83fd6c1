using System;

using Solnerel.Types;
using KVM.Types;

namespace Solnerel.Rx
{
  /// <summary>
  /// Maintains the current connection state with a Transmitter device
  /// </summary>
  internal class EstablishedConnectionState : IEquatable<EstablishedConnectionState>
  {
    /// <summary>
    /// Creates a brand new active established connection to the transmitter
    /// </summary>
    /// <param name="txUuid">The transmitter UUID</param>
    /// <param name="bootMark">The transmitter KVM settings signature</param>
    /// <param name="routingScheme">The agreed routing scheme</param>
    /// <param name="txIpAddressUsed">The transmitter IP address actually used for connecting</param>
    /// <param name="basePortLowerBound">The 'control' port of the transmitter</param>
    /// <param name="rxIpAddressUsed">The receiver IP address actually used for connecting</param>
    /// <param name="isGuest">whether the client IP address is a Guest one</param>
    /// <param name="netChannelBasePort">The base port assigned on the receiver side (client)</param>
    /// <param name="edidMark">The EDID mark</param>
    public EstablishedConnectionState
    (
      string txUuid, long bootMark, RoutingScheme routingScheme, string txIpAddressUsed, int basePortLowerBound, int netChannelBasePort,
      bool isGuest, string rxIpAddressUsed, long edidMark
    )
      : this(txUuid, bootMark, routingScheme, txIpAddressUsed, basePortLowerBound, rxIpAddressUsed, edidMark)
    {
      // Only this overload sets the port and guest flag at construction; the shorter overload
      // leaves them at 0 and false until CompleteAcceptedConnection runs.
      NetChannelBasePort = netChannelBasePort;
      IsConnectionGuest = isGuest;
    }

    /// <summary>
    /// Not yet established connection to the transmitter
    /// </summary>
    /// <param name="txUuid">The transmitter UUID</param>
    /// <param name="bootMark">The transmitter KVM settings signature</param>
    /// <param name="routingScheme">The agreed routing scheme</param>
    /// <param name="txIpAddressUsed">The transmitter IP address actually used for connecting</param>
    /// <param name="basePortLowerBound">The 'control' port of the transmitter</param>
    /// <param name="rxIpAddressUsed">The receiver IP address actually used for connecting</param>
    public EstablishedConnectionState
    (
      string txUuid, long bootMark, RoutingScheme routingScheme, string txIpAddressUsed, int basePortLowerBound,
      string rxIpAddressUsed, long edidMark
    )
    {
      // Identity and addressing values are fixed here and never change afterwards; only the port,
      // guest flag and progress flags are mutable.
      TxUuid = txUuid;
      BootMark = bootMark;
      RoutingScheme = routingScheme;
      TxIpAddressUsed = txIpAddressUsed;
      BasePortLowerBound = basePortLowerBound;
      RxIpAddressUsed = rxIpAddressUsed;
      EdidMark = edidMark;
    }

    /// <summary>
    /// Gets the transmitter UUID
    /// </summary>
    public string TxUuid { get; }

    /// <summary>
    /// Gets the transmitter IP address actually used for connecting
    /// </summary>
    public string TxIpAddressUsed { get; }

    /// <summary>
    /// Gets the 'control' port of the transmitter
    /// </summary>
    public int BasePortLowerBound { get; }

    /// <summary>
    /// Gets the base netChannel port on the transmitter side
    /// </summary>
    public int NetChannelBasePort { get; private set;}

    /// <summary>
    /// Whether the client IP address is a Guest one
    /// </summary>
    public bool IsConnectionGuest { get; set;}

    /// <summary>
    /// Gets the transmitter KVM settings signature
    /// </summary>
    public long BootMark { get;}

    /// <summary>
    /// Gets the transmitter EDID mark
    /// </summary>
    public long EdidMark { get;}

    /// <summary>
    /// Gets the agreed routing scheme
    /// </summary>
    public RoutingScheme RoutingScheme { get; }

    /// <summary>
    /// Gets whether the back channel connection has been established
    /// </summary>
    public bool BackChannelConnectionEstablished { get; private set;}

    /// <summary>
    /// Whether the RS232 backchannel has been actually started on the TX device
    /// </summary>
    public bool IsRS232StartedOnTx { get; private set;}

    /// <summary>
    /// Gets the receiver IP address actually used for connecting
    /// </summary>
    public string RxIpAddressUsed { get; }

    /// <summary>
    ///  Gets whether the connection process has reached the point of exchanging the connection result status
    /// </summary>
    public bool IsConnectionCompleted { get; private set; }

    /// <summary>
    /// Gets whether the connection process has been accepted or refused
    /// </summary>
    public bool IsConnectionAccepted { get; private set; }

    /// <summary>
    /// Value equality, not reference equality. Two null operands compare equal, and a single null
    /// operand compares unequal without calling Equals.
    /// </summary>
    public static bool operator ==(EstablishedConnectionState left, EstablishedConnectionState right)
    {
      if (ReferenceEquals(left, right)) { return true; }
      if (left is null || right is null) { return false; }
      return left.Equals(right);
    }

    public static bool operator !=(EstablishedConnectionState left, EstablishedConnectionState right) => !(left == right);

    /// <summary>
    /// Updates the state of the back channel (typically after re-establishing of the back channel)
    /// </summary>
    /// <param name="backChannelConnectionEstablished">Whether the backchannel is operational</param>
    public void UpdateBackChannelState(bool backChannelConnectionEstablished)
    {
      // This feeds Equals and GetHashCode, so a state stored in a hashed collection must not be
      // updated while it is stored there.
      BackChannelConnectionEstablished = backChannelConnectionEstablished;
    }

    /// <summary>
    /// Updates the state of the RS232 channel (typically after re-establishing of the back channel)
    /// </summary>
    /// <param name="isRS232StartedOnTx">Whether the RS232 communication in the back channel has been started</param>
    public void UpdateRS232State(bool isRS232StartedOnTx)
    {
      // Like the back channel flag, this takes part in equality and hashing.
      IsRS232StartedOnTx = isRS232StartedOnTx;
    }

    /// <summary>
    /// Completes and set the connection state to accepted status, along with details regarding the
    /// coninuation of the connection process 
    /// </summary>
    /// <param name="netChannelBasePort">Port used for the rest of the connection for IP netChannels-based streams</param>
    /// <param name="isGuest">Whether the connection uses Guest state</param>
    public void CompleteAcceptedConnection(int netChannelBasePort, bool isGuest)
    {
      // Completed marks that the result exchange took place, and Accepted marks its outcome. Both
      // are true only after this call.
      IsConnectionCompleted = true;
      IsConnectionAccepted = true;
      NetChannelBasePort = netChannelBasePort;
      IsConnectionGuest = isGuest;
    }

    /// <summary>
    /// Completes and set the connection state to refused status
    /// </summary>
    public void CompleteRefusedConnection()
    {
      // A refused connection is still completed. The port and guest flag are reset to 0 and false,
      // so every refused state with the same identity and addresses compares equal.
      IsConnectionAccepted = false;
      IsConnectionCompleted = true;
      NetChannelBasePort = 0;
      IsConnectionGuest = false;
    }

    public override bool Equals(object obj) => Equals(obj as EstablishedConnectionState);

    public bool Equals(EstablishedConnectionState other)
    {
      if (other is null)
      {
        return false;
      }
      if (ReferenceEquals(this, other))
      {
        return true;
      }
      // An exact runtime type match is required, so a derived instance never equals a base
      // instance even when all fields match.
      if (GetType() != other.GetType())
      {
        return false;
      }

      // BootMark, EdidMark, RoutingScheme and BasePortLowerBound are not compared. States that
      // differ only in those values are equal. String fields use ordinal comparison, where null
      // equals only null.
      return TxIpAddressUsed == other.TxIpAddressUsed && IsConnectionGuest == other.IsConnectionGuest && NetChannelBasePort == other.NetChannelBasePort && BackChannelConnectionEstablished == other.BackChannelConnectionEstablished && TxUuid == other.TxUuid && IsRS232StartedOnTx == other.IsRS232StartedOnTx && RxIpAddressUsed == other.RxIpAddressUsed && IsConnectionCompleted == other.IsConnectionCompleted && IsConnectionAccepted == other.IsConnectionAccepted;
    }

    public override int GetHashCode()
    {
      // Shifts and additions may overflow. Unchecked lets them wrap instead of throwing.
      unchecked
      {
        // The hash uses the same fields as Equals, so equal states produce equal hashes. If a
        // field is added to Equals, it must be added here too.
        var hashCode = IsConnectionCompleted.GetHashCode();
        hashCode = (hashCode << 2) | (hashCode >> 30); hashCode = (hashCode + TxUuid?.GetHashCode()) ?? 0;
        hashCode = (hashCode << 2) | (hashCode >> 30); hashCode = (hashCode + TxIpAddressUsed?.GetHashCode()) ?? 0;
        hashCode = (hashCode << 2) | (hashCode >> 30); hashCode += IsConnectionGuest.GetHashCode();
        hashCode = (hashCode << 2) | (hashCode >> 30); hashCode += NetChannelBasePort.GetHashCode();
        hashCode = (hashCode << 2) | (hashCode >> 30); hashCode += BackChannelConnectionEstablished.GetHashCode();
        hashCode = (hashCode << 2) | (hashCode >> 30); hashCode += IsRS232StartedOnTx.GetHashCode();
        hashCode = (hashCode << 2) | (hashCode >> 30); hashCode = (hashCode + RxIpAddressUsed?.GetHashCode()) ?? 0;
        return ((hashCode << 2) | (hashCode >> 30)) + IsConnectionAccepted.GetHashCode();
      }
    }

    /// <summary>
    /// Dumps the current state into a string
    /// </summary>
    /// <returns>Current state dump</returns>
    public override string ToString()
    {
      // Null, empty and whitespace-only addresses all print as "none", so the dump cannot tell
      // these cases apart.
      var txIpAddress = string.IsNullOrWhiteSpace(TxIpAddressUsed) ? "none" : TxIpAddressUsed;
      var rxIpAddress = string.IsNullOrWhiteSpace(RxIpAddressUsed) ? "none" : RxIpAddressUsed;
      return "EstablishedConnectionState: " + $"TxUuid={TxUuid}," +
             $"TxIpAddressUsed={txIpAddress}, " +
             $"{nameof(NetChannelBasePort)}={NetChannelBasePort}, " +
             $"{nameof(IsConnectionGuest)}={IsConnectionGuest}, " +
             $"{nameof(BackChannelConnectionEstablished)}={BackChannelConnectionEstablished}, " +
             $"{nameof(IsRS232StartedOnTx)}={IsRS232StartedOnTx}, " +
             $"RxIpAddressUsed={rxIpAddress}," +
             $"{nameof(IsConnectionCompleted)}={IsConnectionCompleted}," +
             $"{nameof(IsConnectionAccepted)}={IsConnectionAccepted}";
    }

  }
}
