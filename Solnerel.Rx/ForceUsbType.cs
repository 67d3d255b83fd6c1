/*
 * Reason for forcing a USB device, as passed to RequestForceUsbToOSD; Unknown is 0.
 */
namespace Solnerel.Rx
{
    public enum ForceUsbType
    {
        Unknown = 0,
        GetAudits,
        GetPrivateLogs,
        GetPublicLogs,
        ImportVpnConfiguration,
    }
} // namespace Solnerel.Rx
