/*
 * Defines ten monitor priority values, numbered implicitly from zero in declaration order.
 */
namespace Solnerel.Device
{
    public enum TxMonitorPriority
    {
        /// <summary>
        /// Value zero, so also the default of any unassigned TxMonitorPriority.
        /// </summary>
        Blocking,

        SubnetFiltering,

        ActivationDelayed,

        Network,

        Authentication,

        CommonInfo,

        CommonSettings,

        UnitSnapshotUpdate,

        SecureLinkChanged,

        RxSettings
    }
}
