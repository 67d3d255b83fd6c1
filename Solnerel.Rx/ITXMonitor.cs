using Utilities.Device;

namespace Solnerel.Rx {
    /// <summary>
    /// Defines an interface on the TXMonitor
    /// </summary>
    public interface ITXMonitor {
        /// <summary>
        /// Gets or sets a value indicating whether to delay monitor activation.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [delay monitor activation]; otherwise, <c>false</c>.
        /// </value>
        bool DelayMonitorActivation { get; set; }
    }
}
