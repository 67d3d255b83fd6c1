/*
 * Priority levels, in declaration order, for entries in ConnectionQueue.
 */
namespace Solnerel.Tx
{
  internal enum ConnectionQueuePriority
  {
    NetworkSettings,
    DisconnectAll,
    TxSettings,
    CommonSettings,
    Connection,
    BackChannel,
    UpdateConnection
  }
}
