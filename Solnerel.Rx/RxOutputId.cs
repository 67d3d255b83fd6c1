/*
 * Numbers the receiver's outputs: zero is Uninitialized, four display ports take one to four, then
 * Headphone and Lineout.
 */
namespace Solnerel.Rx
{
    public enum RxOutputId
    {
        Uninitialized = 0,
        DisplayPort0 = 1,
        DisplayPort1 = 2,
        DisplayPort2 = 3,
        DisplayPort3 = 4,
        Headphone = 5,
        Lineout = 6
    }
}
