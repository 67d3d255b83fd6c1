namespace Utilities.Internal.Shared
{
    using System;


    /// <summary>
    /// Runtime helper
    /// </summary>
    internal static class RuntimeInfo
    {
        /// <summary>
        /// Returns true of running on mono
        /// </summary>
        public static bool IsRunningOnMono()
        {
            // Only checks whether the Mono runtime type can be resolved in this process.
            return Type.GetType("Mono.Runtime") != null;
        }
    }
}
