namespace Solnerel.Rx
{
    /// <summary>
    /// Each color names a backdrop state; zero marks a backdrop not yet set.
    /// </summary>
    internal enum BackdropColor : int
    {
        Uninitialized = 0,

        // Order here does not matter
        RxConnected = 1,
        RxDisconnected,

        // Debug
        Debug1,
        Debug2,
        Debug3,
    }
} // namespace Solnerel.Rx
