/*
 * Holds two fixed counts for a scan: how many have been scanned and the total. Nothing checks that
 * the first is within the second.
 */
namespace KVMClient
{
  public class UnitIPProgressInfo
  {
    public UnitIPProgressInfo(int currentScannedCount, int totalScanCount)
    {
      CurrentScannedCount = currentScannedCount;
      TotalScanCount = totalScanCount;
    }

    public int CurrentScannedCount { get; }

    public int TotalScanCount { get; }
  }
}
