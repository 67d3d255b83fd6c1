/*
 * Lists the states of the connection; Uninitialized is 0, the default value.
 */
namespace Solnerel.Rx
{
    public enum ConnectionState : int
    {
        Uninitialized = 0,
        CanConnect,
        SuspendedConnection,
        SuspendedUnavailableNetwork,
    }
} // namespace Solnerel.Rx
