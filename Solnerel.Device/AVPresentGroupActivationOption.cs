using System;

namespace Solnerel.Device
{
    /// <summary>
    /// Activation options of an AV presentation group
    /// </summary>
    [Flags]
    public enum AVPresentGroupActivationOption : int
    {
        /// <summary>
        /// No option
        /// </summary>
        None = 0,

        /// <summary>
        /// OSD visible
        /// </summary>
        OSDVisible = 1,

        /// <summary>
        /// Default backdrop color
        /// </summary>
        DefaultBackdropColor = 2,
    }
}
