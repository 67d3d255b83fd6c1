using System;

namespace KVMClient
{
    /// <summary>
    /// Represents progress reported by an implementation of 
    /// <see cref="INetworkConfiguration.ScanUnitIPsAsync(bool, bool, bool, System.Threading.CancellationToken, Action&lt;UnitIPProgressInfo&gt;)"/>.
    /// </summary>
    public class UnitIPProgressInfo
    {
        /// <summary>
        /// Values are stored as given with no range check, so a current count above the total, or a
        /// zero total, reaches the progress callback unchanged.
        /// </summary>
        public UnitIPProgressInfo(int currentScannedCount, int totalScanCount)
        {
            CurrentScannedCount = currentScannedCount;
            TotalScanCount = totalScanCount;
        }

        public int CurrentScannedCount { get; }
        public int TotalScanCount { get; }               
    }
}
