using Solnerel.Types;

namespace Utilities.Device
{
    /// <summary>
    /// Unicast forcing and congestion control both reduce to the same STUN/TURN test, so changing
    /// that test changes both.
    /// </summary>
    public static class OperationModeExtensions
    {
        /// <summary>
        /// Check if networkMode is setted for UNICAST transport
        /// </summary>
        /// <param name="operationalMode">Network communication mode</param>
        /// <returns>Value indicating if is unicast is forced or Not</returns>
        public static bool IsUnicastForced(this OperationalMode operationalMode)
        {
            return operationalMode.IsOverInternetMode();
        }
        /// <summary>
        /// Check if networkMode is configured for NetworkCongestionControl
        /// </summary>
        /// <param name="operationalMode">Network communication mode</param>
        /// <returns>Value indicating if Network Congestion Control is applicable</returns>
        public static bool IsNetworkCongestionControlApplicable(this OperationalMode operationalMode)
        {
            return operationalMode.IsOverInternetMode();
        }

        /// <summary>
        /// Check if operational mode is STUN or TURN
        /// </summary>
        /// <param name="operationalMode">Value of the setting monitored</param>
        /// <returns>True if the operation mode is Stun, False otherwise</returns>
        public static bool IsOverInternetMode(this OperationalMode operationalMode)
        {
            return operationalMode == OperationalMode.OperationalModeStun ||
                   operationalMode == OperationalMode.OperationalModeTurn;
        }
    }
}
