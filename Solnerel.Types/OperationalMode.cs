/*
 * Network modes numbered 0 to 5; later names are aliases, e.g. P2P equals PointToPoint, 2.
 */
namespace Solnerel.Types
{
    public enum OperationalMode
    {
        Unknown,
        Network,
        PointToPoint,
        Vpn,
        Wan,
        FiberNode,
        P2P = PointToPoint,
        PointToPointModel = PointToPoint,
        NotConnected = Unknown,
        OperationalModeStun = Wan,
        OperationalModeTurn = Vpn,
    }
}
