/*
 * Converts between the four display output values and indices 0 to 3, sending anything else to -1
 * or Uninitialized so that the two methods reverse each other.
 */
namespace Solnerel.Types
{
    public static class RxDisplayOutputIdExtensions
    {
        public static int ToIndex(this RxDisplayOutputId rxDisplayOutputId)
        {
            // Any other value, including Uninitialized, yields -1, so a negative result means
            // there is no display index.
            return rxDisplayOutputId switch
            {
                RxDisplayOutputId.Display0 => 0,
                RxDisplayOutputId.Display1 => 1,
                RxDisplayOutputId.Display2 => 2,
                RxDisplayOutputId.Display3 => 3,
                _ => -1,
            };
        }

        public static RxDisplayOutputId ToRxDisplayOutputId(this int index)
        {
            // Out-of-range input such as 4 or -1 falls back to Uninitialized; for example,
            // (-1).ToRxDisplayOutputId().ToIndex() gives -1 again.
            return index switch
            {
                0 => RxDisplayOutputId.Display0,
                1 => RxDisplayOutputId.Display1,
                2 => RxDisplayOutputId.Display2,
                3 => RxDisplayOutputId.Display3,
                _ => RxDisplayOutputId.Uninitialized,
            };
        }
    }
}
