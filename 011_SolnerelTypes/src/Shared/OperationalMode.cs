namespace Solnerel.Types
{
    /// <summary>
    /// Unknown is zero, so an unset mode matches none of the real modes.
    /// </summary>
    public enum OperationalMode
    {
        Unknown,
        Network,
        PointToPoint,
        Vpn,
        Wan
    }
}
