/*
 * Sub-device kinds; Invalid is 0, the default, distinct from Unknown, 3.
 */
namespace Solnerel.Types
{
    public enum SubDeviceType
    {
        Invalid,
        Sv2Chip,
        Fpga,
        Unknown
    };
}
