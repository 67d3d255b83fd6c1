/*
 * Congestion levels Off to High; Medium and Default both equal Mid, 2.
 */
namespace Solnerel.Types
{
    public enum NetworkCongestionControlLevel
    {
        Off,
        Low,
        Mid,
        High,
        Medium = Mid,
        Default = Mid,
    }
}
