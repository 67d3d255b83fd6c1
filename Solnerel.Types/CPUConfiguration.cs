namespace Solnerel.Types
{
    /// <summary>
    /// Indicates a CPU configuration.
    /// </summary>
    public enum CPUConfiguration
    {
        /// <summary>
        /// The transmitter configuration includes only the internal CPU.
        /// </summary>
        LocalCPUOnly,

        /// <summary>
        /// The transmitter configuration includes the internal CPU and additional external CPUs connected as guest.
        /// </summary>
        LocalCPUWithExternalCPU,

        /// <summary>
        /// The transmitter configuration includes only external CPUs connected as guest.
        /// </summary>
        ExternalCPUOnly,
    }
}
