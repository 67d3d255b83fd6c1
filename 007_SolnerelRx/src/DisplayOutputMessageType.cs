/*
 * Selects which message a display output shows, with 0 meaning none.
 */
namespace Solnerel.Rx
{
    public enum DisplayOutputMessageType : int
    {
        NoMessage = 0,
        RestoreConnection,
        UnavailableNetwork,
    }
} // namespace Solnerel.Rx
