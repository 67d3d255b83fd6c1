/*
 * Names two routing schemes; Unicast is 0, the enum's default value.
 */
namespace Solnerel.Types
{
    public enum RoutingScheme
    {
        Unicast,
        Multicast
    }
}
