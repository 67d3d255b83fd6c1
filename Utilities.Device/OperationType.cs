using System;

namespace Utilities.Device
{
    /// <summary>
    /// Operation that led to the IP change: could be the addition of a new IP or the deletion of a previously existing one.
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// The specified IP have been added
        /// </summary>
        ADD = 0,
        /// <summary>
        /// The specified IP have been removed
        /// </summary>
        DELETE = 1,

        /// <summary>
        /// Bonding option has changed (default interface change)
        /// </summary>
        BONDINGCHANGE = 2,

        // The names the device's NetworkController reads: an address came up or went down.
        Up = ADD,
        Down = DELETE
    }

    /// <summary>
    /// OperationType Extention class
    /// </summary>
    public static class OperationTypeAndExtensions
    {
        /// <summary>
        /// Returns the friendly text for the IP change operation.
        /// </summary>
        /// <param name="operationType">Operation put in native library were IP changed.</param>
        /// <returns>Returns the string representation of the Operation type Enum.</returns>
        public static string ToFriendlyString(this OperationType operationType)
        {
            // DELETE and BONDINGCHANGE map to text shown in place of an address. ADD returns empty
            // because callers use the real address instead.
            switch (operationType)
            {
                case OperationType.DELETE: return "None";
                case OperationType.BONDINGCHANGE: return "Not relevant";
                case OperationType.ADD: return string.Empty;
                // Any value outside the three defined members throws, for example an integer cast
                // from native data.
                default: throw new NotSupportedException();
            }
        }
    }
}
