/*
 * Lists connection status messages, where None and Connecting are aliases that share the values of
 * NoMessage and ConnectingTo.
 */
namespace Solnerel.Types
{
	public enum ConnectionMessage
	{
		NoMessage,
		ConnectingTo,
		NotPresent,
		SignalLost,
		AuthenticationFailedFrom,
		None = NoMessage,
		Connecting = ConnectingTo,
	};
}
