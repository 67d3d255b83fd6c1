/*
 * Lists six message states for a display port output, numbered zero to five, with NoMessage as
 * zero.
 */
namespace Solnerel.Rx
{
    public enum DisplayPortOutputMessageType
    {
        NoMessage = 0,
        ConnectingTo = 1,
        NotPresent = 2,
        SignalLost = 3,
        FailSecure = 4,
        UnavailableNetwork = 5
    }
}
