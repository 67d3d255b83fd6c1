/*
 * Priority keys for TxPipelineQueue, which needs an initialization case for every member; values
 * run upward from 0 in declaration order.
 */
namespace Solnerel.Tx.Pipeline
{
    public enum TxPipelinePriority
    {
        SuspendNetworkAccess = 0,
        DestroyClients,
        Capture,
        AudioOutputs,
        BackChannel,
        LocalPreview,
        BackChannelUpdate,
        RemoveAllServers,
        RemoveSpecificServers,
        CreateMulticastServers,
        RemoveUnicastServer,
        CreateUnicastServer,
        NetClientConnectionState,
        Update,
        Failure,
        PeriodicProcessing
    }
}
