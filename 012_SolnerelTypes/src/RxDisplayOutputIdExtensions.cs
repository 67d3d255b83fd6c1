/*
 * Converts between the four display outputs and the zero-based indices 0 to 3; each direction is
 * the inverse of the other.
 */
namespace Solnerel.Types
{
    public static class RxDisplayOutputIdExtensions
    {
        public static int ToIndex(this RxDisplayOutputId rxDisplayOutputId)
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
            }

            // Any other output, Uninitialized included, yields -1.
            return -1;
        }

        public static RxDisplayOutputId ToRxDisplayOutputId(this int index)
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
            }

            // Indices outside 0 to 3, such as the -1 that ToIndex returns for Uninitialized, map
            // to Uninitialized.
            return RxDisplayOutputId.Uninitialized;
        }
    }
}
