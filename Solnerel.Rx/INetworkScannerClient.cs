using System.Threading.Tasks;

namespace Solnerel.Rx
{
    /// <summary>
    /// Starts and stops network scans; the async start must not be run on a thread that needs to
    /// stay responsive.
    /// </summary>
    public interface INetworkScannerClient
    {
        /// <summary>
        /// In the current implementation, this method blocks while the scan is running. This interface may need to be
        /// priority-type for use in the UI.
        /// </summary>
        Task StartNetworkScanAsync();
        /// <summary>
        /// Stops a running scan.
        /// </summary>
        void StopNetworkScan();
    }
}
