/*
 * Outcome of a connection attempt: either allowed, or refused with a reason; Uninitialized is 0.
 */
namespace Solnerel.Rx
{
    public enum EstablishedConnectionResult : int
    {
        Uninitialized,
        ConnectionAllowed,
        ConnectionNotAllowed,
        ConnectionNotAllowedRefusedGuests,
        ConnectionNotAllowedProtectedContent,
    }
} // namespace Solnerel.Rx
