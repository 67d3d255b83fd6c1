/*
 * Stop is 0 and Start follows implicitly as 1.
 */
namespace Solnerel.Types
{
    public enum UserAction
    {
        Stop = 0x00,
        Start
    }
}
