using static Solnerel.Device.NativeMethods;
using Solnerel.Device.XDirect;

namespace Solnerel.Rx {
    /// <summary>
    /// Defines the consumer part of the virtual X surface.
    /// </summary>
    public interface IVirtualXSurfaceConsumer {
        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        Xmsl_Size Size { get; }
        /// <summary>
        /// Gets the module.
        /// </summary>
        /// <value>
        /// The module.
        /// </value>
        IXModule Module { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is shown.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is shown; otherwise, <c>false</c>.
        /// </value>
        bool IsShown { get; }
    }
}
