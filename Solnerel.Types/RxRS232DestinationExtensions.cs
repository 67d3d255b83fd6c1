/*
 * Maps each transmitter-monitor RS-232 destination, numbered from 1, to the receiver display
 * output numbered from 0, so TxOnMonitor1 becomes Display0.
 */
namespace Solnerel.Types
{
    public static class RxRS232DestinationExtensions
    {
        public static RxDisplayOutputId ToRxDisplayOutputId(this RxRS232Destination rxRS232Destination)
        {
            switch (rxRS232Destination)
            {
                case RxRS232Destination.TxOnMonitor1:
                    return RxDisplayOutputId.Display0;
                case RxRS232Destination.TxOnMonitor2:
                    return RxDisplayOutputId.Display1;
                case RxRS232Destination.TxOnMonitor3:
                    return RxDisplayOutputId.Display2;
                case RxRS232Destination.TxOnMonitor4:
                    return RxDisplayOutputId.Display3;
                // Any other destination gives Uninitialized.
                default:
                    return RxDisplayOutputId.Uninitialized;
            }
        }
    }
}
