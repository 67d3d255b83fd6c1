using System.Diagnostics.CodeAnalysis;
using Solnerel.Types;

namespace Solnerel.Tx
{
    /// <summary>
    /// Specific to encapsulate saved settings
    /// </summary>
    internal class TxSavedSettings
    {
        /// <summary>
        /// Gets or sets the common settings
        /// </summary>
        public CommonSettings CommonSettings { get; set; }

        /// <summary>
        /// Gets or sets the tx settings
        /// </summary>
        public TxSettings TxSettings { get; set; }

        /// <summary>
        /// Tells whether point-to-point mode is enabled in the saved settings.
        /// </summary>
        public bool IsPointToPointModeEnabled { get; set; }
    }
}
