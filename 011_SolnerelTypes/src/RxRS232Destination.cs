/*
 * RS232 destinations: None is 0, then TxOnMonitor1 to TxOnMonitor4 hold 1 to 4.
 */
namespace Solnerel.Types
{
    public enum RxRS232Destination
    {
        None,
        TxOnMonitor1,
        TxOnMonitor2,
        TxOnMonitor3,
        TxOnMonitor4
    }
}
