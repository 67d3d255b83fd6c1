/*
 * Converts between the four RxDisplayOutputId display values and port indexes 0 to 3. Each of
 * those four values round-trips through both methods.
 */
namespace Solnerel.Types
{
    public static class RxDisplayOutputIdHelper
    {
        public static int ToIndex(RxDisplayOutputId rxDisplayOutputId)
        {
            switch (rxDisplayOutputId)
            {
                case RxDisplayOutputId.Display0:
                    return 0;
                case RxDisplayOutputId.Display1:
                    return 1;
                case RxDisplayOutputId.Display2:
                    return 2;
                case RxDisplayOutputId.Display3:
                    return 3;
                // Any other id, including Uninitialized, maps to -1.
                default:
                    return -1;
            }
        }

        public static RxDisplayOutputId FromPortIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return RxDisplayOutputId.Display0;
                case 1:
                    return RxDisplayOutputId.Display1;
                case 2:
                    return RxDisplayOutputId.Display2;
                case 3:
                    return RxDisplayOutputId.Display3;
                // Indexes outside 0 to 3, such as -1, map back to Uninitialized.
                default:
                    return RxDisplayOutputId.Uninitialized;
            }
        }
    }
}
