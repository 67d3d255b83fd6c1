namespace Solnerel.Rx
{
    /// <summary>
    /// Zero means no message; the other members name steps of point-to-point setup.
    /// </summary>
    public enum PointToPointProgressMessageId : int
    {
        None = 0,
        TxStaticIP,
        RxStaticIP,
        EnablingP2P
    }
}
