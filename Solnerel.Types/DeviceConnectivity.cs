namespace Solnerel.Types
{
    /// <summary>
    /// Indicates the device's connectivity on its network.
    /// </summary>
    public enum DeviceConnectivity
    {
        /// <summary>
        /// The device is not networked and the connectivity status is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The device is networked and is reachable.
        /// </summary>
        Networked,

        /// <summary>
        /// The device is not networked and is reachable through PointToPoint.
        /// </summary>
        PointToPoint,
    }
}
