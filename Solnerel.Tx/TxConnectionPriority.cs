/*
 * Priority keys for connection-side work, numbered implicitly from 0 in declaration order,
 * starting with ThirdPartyServer.
 */
namespace Solnerel.Tx
{
    public enum TxConnectionPriority
    {
        ThirdPartyServer,
        ServerAutomaticallyDestroyed,
        NetClientConnection,
        NetworkSettings,
        DisconnectAll,
        TxSettings,
        CommonSettings,
        Connection,
        BackChannel,
        UpdateConnection,
        CommonInformation
    }
}
