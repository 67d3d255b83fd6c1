namespace Solnerel.Types
{
    /// <summary>
    /// The extensions class for the extended DetailedDeviceType enum.
    /// </summary>
    public static class DetailedDeviceTypeExtensions
    {
        /// <summary>
        /// Returns whether the device is a receiver
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns>True, if device is a receiver. Otherwise false.</returns>
        public static bool IsReceiver(this DetailedDeviceType deviceType)
        {
            // The role bits are isolated with RoleMask and must equal ReceiverRole exactly; bits
            // outside the mask play no part.
            return (deviceType & DetailedDeviceType.RoleMask) == DetailedDeviceType.ReceiverRole;
        }

        /// <summary>
        /// Returns whether the device is a transmitter
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns>True, if device is a transmitter. Otherwise false.</returns>
        public static bool IsTransmitter(this DetailedDeviceType deviceType)
        {
            return (deviceType & DetailedDeviceType.RoleMask) == DetailedDeviceType.TransmitterRole;
        }

        /// <summary>
        /// Returns whether the device is an appliance
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns>True, if device is a appliance. Otherwise false.</returns>
        public static bool IsAppliance(this DetailedDeviceType deviceType)
        {
            // Only the bits under FormatMask are compared, independently of the role and capacity
            // bits.
            return (deviceType & DetailedDeviceType.FormatMask) == DetailedDeviceType.ApplianceFormat;
        }

        /// <summary>
        /// Returns whether the device is a board
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns>True, if device is a board. Otherwise false.</returns>
        public static bool IsBoard(this DetailedDeviceType deviceType)
        {
            return (deviceType & DetailedDeviceType.FormatMask) == DetailedDeviceType.BoardFormat;
        }

        /// <summary>
        /// Returns whether the device is a Quad device
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns>True, if device is a quad. Otherwise false.</returns>
        public static bool IsQuad(this DetailedDeviceType deviceType)
        {
            // Only the bits under CapacityMask are compared, so the role and format bits do not
            // affect the result.
            return (deviceType & DetailedDeviceType.CapacityMask) == DetailedDeviceType.QuadCapacity;
        }

        /// <summary>
        /// Returns whether the device is a Dual device
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns>True, if device is a dual. Otherwise false.</returns>
        public static bool IsDual(this DetailedDeviceType deviceType)
        {
            return (deviceType & DetailedDeviceType.CapacityMask) == DetailedDeviceType.DualCapacity;
        }

        /// <summary>
        /// Returns the number of video input/outputs
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns>0 for non-video devices. 2, 4 for extenders. 0 for switchers with variable input/output counts</returns>
        public static int VideoIOCount(this DetailedDeviceType deviceType)
        {
            // Dual is tested first, and any other capacity value gives 0.
            return deviceType.IsDual() ? 2 : deviceType.IsQuad() ? 4 : 0;
        }

    }
}
