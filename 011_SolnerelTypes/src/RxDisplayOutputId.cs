namespace Solnerel.Types
{
    /// <summary>
    /// Physical display output IDs of an Rx device.
    /// </summary>
    public enum RxDisplayOutputId
    {
        /// <summary>
        /// Uninitialized is zero, so Display0 has the value 1.
        /// </summary>
        Uninitialized,
        Display0,
        Display1,
        Display2,
        Display3
    }
}
