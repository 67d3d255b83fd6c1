/*
 * Power-recovery policies; None aliases Unknown at 0, the default value.
 */
namespace Solnerel.Types
{
    public enum PowerRecoveryPolicy
    {
        Unknown,
        NoBoot,
        AutoBoot,
        LastState,
        None = Unknown,
    }
}
