namespace Solnerel.Rx
{
    /// <summary>
    /// Zero means unknown; the others tell how the connection action started.
    /// </summary>
    public enum RxConnectionActionCode : int
    {
        Unknown = 0,
        AutoConnect,
        RemoteConnect,
        RemoteDisconnect,
        LocalConnect,
        LocalDisconnect,
        PeriodicProcessing,
    }
} // namespace Solnerel.Rx
