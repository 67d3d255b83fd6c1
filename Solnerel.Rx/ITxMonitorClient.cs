/*
 * Requests to the TX monitor: delaying its activation, limiting it to the subnet, and restarting
 * it at once.
 */
namespace Solnerel.Rx
{
    public interface ITxMonitorClient
    {
        void RequestSetDelayMonitorActivation(bool activate);

        void RequestSetSubnetFiltering(bool acceptDeviceOnSubnetOnly);

        void ImmediateRestart();
    }
}
