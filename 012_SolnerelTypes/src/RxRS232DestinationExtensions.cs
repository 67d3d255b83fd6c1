/*
 * Maps each serial destination on a transmitter monitor to the display output in the same
 * position.
 */
namespace Solnerel.Types
{
    public static  class RxRS232DestinationExtensions
    {
        public static RxDisplayOutputId ToRxDisplayOutputId(this RxRS232Destination rxRS232Destination)
        {
            switch (rxRS232Destination)
            {
                // Monitor numbers start at 1 and outputs at 0, so TxOnMonitor1 becomes Display0.
                case RxRS232Destination.TxOnMonitor1:
                    return RxDisplayOutputId.Display0;
                case RxRS232Destination.TxOnMonitor2:
                    return RxDisplayOutputId.Display1;
                case RxRS232Destination.TxOnMonitor3:
                    return RxDisplayOutputId.Display2;
                case RxRS232Destination.TxOnMonitor4:
                    return RxDisplayOutputId.Display3;
            }

            // Any other destination gives Uninitialized.
            return RxDisplayOutputId.Uninitialized;
        }
    }
}
