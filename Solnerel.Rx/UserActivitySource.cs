/*
 * Source of detected user activity; Unknown is 0, the default.
 */
namespace Solnerel.Rx
{
    public enum UserActivitySource
    {
        Unknown,
        Keyboard,
        Pointer,
    } // UserActivitySource
} // Solnerel.Rx
